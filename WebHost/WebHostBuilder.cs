/*
 * Builds a generic host running Kestrel with Startup, passing the allowed origin and message size
 * limit through to it.
 */
using Torrador.DeviceManager.Shared;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Net;

namespace Torrador.DeviceManager.WebHost;

public static class WebHostBuilder
{
  public static IHostBuilder CreateHostBuilder(int port, string? allowedOrigins, int? maxMessageSizeLimit)
  {
    var url = SharedUtilities.GetWebSocketServerUrl(port);
    return new HostBuilder()
      .ConfigureWebHostDefaults(webBuilder =>
      {
        webBuilder.UseStartup(context => new Startup(allowedOrigins, maxMessageSizeLimit));
        webBuilder.UseUrls(url);
        webBuilder.UseKestrel(serverOptions =>
        {
          // An explicit Listen overrides the UseUrls setting, so the server accepts connections
          // only on the loopback address at this port.
          serverOptions.Listen(IPAddress.Loopback, port);
        });
      });
  }
}
