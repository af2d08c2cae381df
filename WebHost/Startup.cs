/*
 * ASP.NET Core startup for the hub host. It registers a CORS policy allowing any header, GET and
 * POST, and the configured origin. It sets up SignalR with detailed errors, a 300-second client
 * timeout, the given receive limit and JSON payloads that keep property names as declared. It maps
 * DeviceManagerHub at hubs/devicemanager.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Torrador.DeviceManager.WebHost;

public class Startup
{
  private const string allowedOriginsWildCard = "*";
  private string? _allowedOrigins;
  private int? _maxMessageSizeLimit;
  private string[] allowedMethods;

  public Startup(string? allowedOrigins, int? maxMessageSizeLimit)
  {
    _allowedOrigins = allowedOrigins;
    _maxMessageSizeLimit = maxMessageSizeLimit;
    allowedMethods = new[] { HttpMethod.Get.Method, HttpMethod.Post.Method };
  }

  // This method gets called by the runtime. Use this method to add services to the container
  public void ConfigureServices(IServiceCollection services)
  {
    services.AddCors(options =>
    {
      options.AddPolicy("CorsPolicy",
      builder =>
      {
        builder
        .AllowAnyHeader()
        .WithMethods(allowedMethods);
        // With no origin given, the policy names no origins, so cross-origin browser requests are
        // not allowed.
        if (!string.IsNullOrWhiteSpace(_allowedOrigins))
        {
          // The whole string is passed as one origin entry.
          builder.WithOrigins(_allowedOrigins);
          if (_allowedOrigins.Contains(allowedOriginsWildCard))
          {
            // A "*" in the origin, such as in a subdomain position, is matched as a wildcard
            // subdomain.
            builder.SetIsOriginAllowedToAllowWildcardSubdomains();
          }
        }
      });
    });
    services
      .AddSignalR(options => {
        options.EnableDetailedErrors = true;
        options.ClientTimeoutInterval = TimeSpan.FromSeconds(300);//diagnostics
        // A null limit leaves SignalR with no receive size limit.
        options.MaximumReceiveMessageSize = _maxMessageSizeLimit;
      })
      .AddJsonProtocol(options =>
          {
            // Null keeps property names exactly as declared instead of the default camelCase.
            options.PayloadSerializerOptions.PropertyNamingPolicy = null;
          });
  }

  // This method gets called by the runtime. Use this method to configure the HTTP request pipeline
  public void Configure(IApplicationBuilder app)
  {
    app.UseRouting();
    // CORS must sit between UseRouting and UseEndpoints to apply to the hub endpoint.
    app.UseCors("CorsPolicy");

    app.UseEndpoints(endpoints =>
    {
      endpoints.MapHub<DeviceManagerHub>("hubs/devicemanager");
    });
  }
}
