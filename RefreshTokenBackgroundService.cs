/*
 * Asks the device service to refresh its token on a PeriodicTimer, with the interval in minutes
 * read from SharedConstants, and reports each failure through OnError instead of letting it end
 * the loop. A 401 or 403 from either API exception form gets the auth message with the status
 * code, and any other exception gets the general message with its text.
 */
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Microsoft.Extensions.Hosting;
using Microsoft.VisualStudio.Threading;

namespace Torrador.DeviceManager;

internal class RefreshTokenBackgroundService : BackgroundService
{
  private ITorradorDeviceService _torradorDeviceService;
  public event AsyncEventHandler<string>? OnError;
  public bool IsEnabled { get; private set; }
  internal RefreshTokenBackgroundService(ITorradorDeviceService torradorDeviceService)
  {
    _torradorDeviceService = torradorDeviceService;
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    var intervalMins = SharedConstants.GetRefreshTokenIntervalMins();
    using PeriodicTimer timer = new(TimeSpan.FromMinutes(intervalMins));
    // The first refresh happens one full interval after start, not at once. Cancelling
    // stoppingToken stops the wait and ends the loop.
    while (!stoppingToken.IsCancellationRequested && await timer.WaitForNextTickAsync(stoppingToken))
    {
      try
      {
        await _torradorDeviceService.RefreshTokenIfNeededAsync();
      }
      catch (Apis.Devices.Client.ApiException<Apis.Devices.Client.ApiErrorResponse> e) when (
          e.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized ||
          e.StatusCode == (int)System.Net.HttpStatusCode.Forbidden)
      {
        // Covers 401/403 responses that carry a typed error body. The next handler gives the
        // untyped form the same message.
        await OnError.InvokeAsync(this, string.Format(DeviceManagerStrings.Periodic_TokenRefresh_Failed_Auth, e.StatusCode));
      }
      catch (Apis.Devices.Client.ApiException e) when (
          e.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized ||
          e.StatusCode == (int)System.Net.HttpStatusCode.Forbidden)
      {
        await OnError.InvokeAsync(this, string.Format(DeviceManagerStrings.Periodic_TokenRefresh_Failed_Auth, e.StatusCode));
      }
      catch (Exception ex)
      {
        // Any other failure is reported and the loop goes on to the next tick, so one failed
        // refresh never stops later ones.
        await OnError.InvokeAsync(this, string.Format(DeviceManagerStrings.Periodic_TokenRefresh_Failed_General, ex.Message));
      }
    }
  }
}
