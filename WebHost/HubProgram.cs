using System.Diagnostics;

namespace Torrador.DeviceManager.WebHost;

/// <summary>
/// Start of the hub program: arguments port, allowed origins, max message size (both may be
/// empty) and the id of the Device Manager process, whose end ends the hub.
/// </summary>
public static class HubProgram
{
  public static async Task Main(string[] args)
  {
    var port = int.Parse(args[0]);
    var allowedOrigins = args.Length > 1 && args[1].Length > 0 ? args[1] : null;
    int? maxMessageSizeLimit = args.Length > 2 && int.TryParse(args[2], out var max) ? max : null;

    using var host = WebHostBuilder.CreateHostBuilder(port, allowedOrigins, maxMessageSizeLimit).Build();
    await host.StartAsync();
    Console.WriteLine("LISTENING " + port);

    if (args.Length > 3)
    {
      using var parent = Process.GetProcessById(int.Parse(args[3]));
      while (!parent.HasExited)
      {
        await Task.Delay(1000);
      }
    }
    else
    {
      await host.WaitForShutdownAsync();
    }

    await host.StopAsync();
  }
}
