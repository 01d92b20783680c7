// Stand-in for Topshelf's HostFactory: runs the configured service in the console.
using System;

namespace Topshelf
{
    public static class HostFactory
    {
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            host.Run();
        }
    }
}
