/*
 * Runs the startup sequence once when the host starts the service. It builds DeviceManagerProgram,
 * starts the browser hub process if browser connections are enabled, and then initialises the
 * link, raising OnProgress before each stage. OnEnd receives the finished program only on success.
 * A VcComNotInstalledException during construction, or any failure in InitLinkAsync, raises
 * OnError and stops the sequence. Errors the communicator raises later are also forwarded to
 * OnError.
 */
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.VcCom;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Microsoft.Extensions.Hosting;
using Microsoft.VisualStudio.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace Torrador.DeviceManager;

internal class StartupBackgroundService : BackgroundService
{
  private DeviceCollection _deviceList;
  /// <summary>
  /// Stays null until construction succeeds, and is handed to OnEnd once the link is up.
  /// </summary>
  private DeviceManagerProgram? _deviceManagerProgram;
  private readonly ITorradorDeviceService _torradorDeviceService;
  private readonly Control _ctl;
  /// <summary>
  /// The hub process started by SetupSocketServerAsync; it stays null when browser connections are
  /// disabled.
  /// </summary>
  private Process? _host;

  public event AsyncEventHandler<string>? OnProgress;
  public event AsyncEventHandler<string>? OnError;
  public event AsyncEventHandler<DeviceManagerProgram>? OnEnd;

  internal StartupBackgroundService(DeviceCollection deviceList, Control ctl, ITorradorDeviceService torradorDeviceService)
  {
    _deviceList = deviceList;
    _ctl = ctl;
    _torradorDeviceService = torradorDeviceService;
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    await DoStartupAsync();
  }

  private async Task DoStartupAsync()
  {
    await OnProgress.InvokeAsync(this, DeviceManagerStrings.STARTUP_PROGRESS_DEVICEMANAGER);

    try
    {
      _deviceManagerProgram = new DeviceManagerProgram(_deviceList, _ctl, _torradorDeviceService, false);
      // Subscribed before InitLinkAsync, so communicator errors raised while the link is set up
      // also reach OnError.
      _deviceManagerProgram.Communicator.OnErrorOccurred += Communicator_OnErrorOccurredAsync;
    }
    catch (VcComNotInstalledException e)
    {
      await OnError.InvokeAsync(this, e.Message);
      // Returns without raising OnEnd, so for this case OnError is the only signal subscribers
      // get.
      return;
    }

    if (_torradorDeviceService.BrowserConnectionEnabled)
    {
      await OnProgress.InvokeAsync(this, DeviceManagerStrings.Startup_Progress_SettingUpListener);
      await SetupSocketServerAsync();
    }

    await OnProgress.InvokeAsync(this, DeviceManagerStrings.Startup_Progress_InitializingConnection);

    try
    {
      // OnEnd is raised only after the link is initialised. If InitLinkAsync throws, the catch
      // below handles it and OnEnd never fires.
      await _deviceManagerProgram.InitLinkAsync();
      await OnEnd.InvokeAsync(this, _deviceManagerProgram);
    }
    catch (Exception ex)
    {
      // The log entry keeps the stack trace, while subscribers get only the message.
      SharedUtilities.AddToLogFile(DateTime.Now.ToString() + " " + ex.Message + " " + ex.StackTrace);
      await OnError.InvokeAsync(this, ex.Message);
    }
  }

  private async Task Communicator_OnErrorOccurredAsync(object? sender, ErrorOccurredEventArgs args)
  {
    await OnError.InvokeAsync(this, args.Data);
  }

  /// <summary>
  /// Starts the hub program (built beside this one, in hub/) and waits until it listens. It ends
  /// when this process ends.
  /// </summary>
  private async Task SetupSocketServerAsync()
  {
    // The hub assembly sits in a "hub" folder under the application directory and is run through
    // the dotnet host.
    var hub = Path.Combine(SharedUtilities.GetApplicationDirectory(), "hub", "Torrador.DeviceManager.Hub.dll");
    // Arguments in order: the port, the quoted allowed origin, the quoted maximum message size,
    // and this process's ID.
    _host = Process.Start(new ProcessStartInfo("dotnet",
      $"\"{hub}\" {_torradorDeviceService.WebSocketPort} \"{_torradorDeviceService.WebSocketAllowedOrigin}\" \"{_torradorDeviceService.MaxMessageSizeLimit}\" {Process.GetCurrentProcess().Id}")
    {
      UseShellExecute = false,
      RedirectStandardOutput = true,
    });
    // Reading one line of standard output is the ready signal, and its text is ignored. If the hub
    // exits without writing, the read returns null and startup carries on.
    await _host.StandardOutput.ReadLineAsync();
  }
}
