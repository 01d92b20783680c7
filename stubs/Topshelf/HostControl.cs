// Stand-in for Topshelf's host control, handed to the power event and session change callbacks.
namespace Topshelf
{
    public interface HostControl
    {
    }
}
