// Stand-in for the FenleLio web service's hub: grants access when the agent's activation code is the
// one the stand-in was started with, answers pings and prints what the agents send.
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

public class SecureConnectHub : Hub
{
    private readonly IConfiguration _configuration;

    public SecureConnectHub(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public override async Task OnConnectedAsync()
    {
        var query = Context.GetHttpContext().Request.Query;
        Console.WriteLine($"Agent {query["secureConnectId"]} ({query["secureConnectVersion"]}) connected");
        var activationCode = _configuration["ActivationCode"];
        if (!string.IsNullOrEmpty(activationCode) && query["activationCode"] == activationCode)
        {
            await Clients.Caller.SendAsync("connection-access-to-web-service-granted", "");
        }
        else
        {
            await Clients.Caller.SendAsync("connection-access-to-web-service-denied", "The activation code is not valid.");
        }
    }

    public Task Ping()
    {
        Console.WriteLine($"Ping from {Context.ConnectionId}");
        return Clients.Caller.SendAsync("ping", "");
    }

    public void UpdateMachines(JToken machines)
    {
        Console.WriteLine($"UpdateMachines: {machines.ToString(Newtonsoft.Json.Formatting.None)}");
    }
}
