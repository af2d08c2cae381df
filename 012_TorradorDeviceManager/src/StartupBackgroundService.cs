using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.VcCom;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Torrador.DeviceManager.WebHost;
using Microsoft.Extensions.Hosting;
using Microsoft.VisualStudio.Threading;
using System.Windows.Forms;

namespace Torrador.DeviceManager;

internal class StartupBackgroundService : BackgroundService
{
  private DeviceCollection _deviceList;
  private DeviceManagerProgram? _deviceManagerProgram;
  private readonly ITorradorDeviceService _torradorDeviceService;
  private readonly Control _ctl;
  private IHost? _host;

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
      _deviceManagerProgram.Communicator.OnErrorOccurred += Communicator_OnErrorOccurredAsync;
    }
    catch (VcComNotInstalledException e)
    {
      await OnError.InvokeAsync(this, e.Message);
    }

    if (_torradorDeviceService.BrowserConnectionEnabled)
    {
      await OnProgress.InvokeAsync(this, DeviceManagerStrings.Startup_Progress_SettingUpListener);
      SetupSocketServer();
    }

    await OnProgress.InvokeAsync(this, DeviceManagerStrings.Startup_Progress_InitializingConnection);

    try
    {
      await _deviceManagerProgram.InitLinkAsync();
      await OnEnd.InvokeAsync(this, _deviceManagerProgram);
    }
    catch (Exception ex)
    {
      SharedUtilities.AddToLogFile(DateTime.Now.ToString() + " " + ex.Message + " " + ex.StackTrace);
      await OnError.InvokeAsync(this, ex.Message);
    }
  }

  private async Task Communicator_OnErrorOccurredAsync(object? sender, Comms.ErrorOccurredEventArgs args)
  {
    await OnError.InvokeAsync(this, args.Data);
  }

  private void SetupSocketServer()
  {
    _host = WebHostBuilder.CreateHostBuilder(_torradorDeviceService.WebSocketPort,
                                             _torradorDeviceService.WebSocketAllowedOrigin,
                                             _torradorDeviceService.MaxMessageSizeLimit).Build();
    _host.StartAsync();
  }
}
