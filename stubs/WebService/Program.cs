// Stand-in for the FenleLio web service and its relay, for trying the agent on one machine.
// Settings (command line): --urls, --ActivationCode, --Builds (folder served under /builds/), --RelayPort.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();
var app = builder.Build();

app.Use(async (context, next) =>
{
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}");
    await next();
});
app.MapHub<SecureConnectHub>("/secureconnecthub");

// A command JSON posted here goes to every connected agent.
app.MapPost("/commands", async (HttpRequest request, IHubContext<SecureConnectHub> hub) =>
{
    var command = await new StreamReader(request.Body).ReadToEndAsync();
    Console.WriteLine($"execute-command: {command}");
    await hub.Clients.All.SendAsync("execute-command", command);
});

app.MapPost("/logs/{secureConnectId}", async (string secureConnectId, HttpRequest request) =>
{
    var log = await new StreamReader(request.Body).ReadToEndAsync();
    Console.WriteLine($"Log of {secureConnectId}:{Environment.NewLine}{log}");
});

if (app.Configuration["Builds"] is string builds)
{
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(builds)), RequestPath = "/builds", ServeUnknownFileTypes = true });
}

// The relay: the agent's tunnel opens with a JSON line naming its hybrid connection, a viewer with a
// line holding the hybrid connection id; the two that name the same id are joined byte for byte.
var waiting = new Dictionary<string, TcpClient>();
var relay = new TcpListener(IPAddress.Loopback, int.Parse(app.Configuration["RelayPort"] ?? "5081"));
relay.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await relay.AcceptTcpClientAsync();
        _ = Task.Run(() => Join(client));
    }
});

async Task Join(TcpClient client)
{
    var opening = new List<byte>();
    int next;
    while ((next = client.GetStream().ReadByte()) >= 0 && next != '\n')
    {
        opening.Add((byte)next);
    }
    var line = Encoding.UTF8.GetString(opening.ToArray()).Trim();
    Console.WriteLine($"Relay: {line}");
    var id = line.StartsWith("{") ? (string)JObject.Parse(line)["HybridConnectionId"] : line;

    TcpClient other;
    lock (waiting)
    {
        if (!waiting.Remove(id, out other))
        {
            waiting[id] = client;
            return;
        }
    }

    Console.WriteLine($"Relay: {id} joined");
    using (client)
    using (other)
    {
        await Task.WhenAny(client.GetStream().CopyToAsync(other.GetStream()), other.GetStream().CopyToAsync(client.GetStream()));
    }
    Console.WriteLine($"Relay: {id} closed");
}

app.Run();
