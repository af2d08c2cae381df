using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Torrador.DeviceManager.UI;

namespace Torrador.DeviceManager;

internal static class Program
{
  private const string RegistrationFileName = "Registration.json";

  /// <summary>
  /// Reads the settings and the registration, loads and starts the configured devices, offers a
  /// waiting update, then runs the tray program; the devices are stopped when it ends.
  /// </summary>
  [STAThread]
  private static void Main()
  {
    Application.SetCompatibleTextRenderingDefault(false);

    AppConfiguration.Initialize();

    var registration = new TorradorDeviceConfigurationService();
    registration.Initialize(Path.Combine(SharedUtilities.GetApplicationDirectory(), RegistrationFileName));
    var torradorDeviceService = new TorradorDeviceService(registration, AppConfiguration.TorradorDevicesApiUrl, null!);

    var devices = ConfigurationController.GetConfiguredDevices(torradorDeviceService);
    StartDevices(devices);

    if (UpdaterService.Initailize())
    {
      UpdaterService.AutoUpdateWithPrompt();
    }

    var main = new frmMain(devices, torradorDeviceService);
    // Mono leaves the message loop waiting when Application.Exit is called from a modal dialog (the
    // device editors' save): once the main form is gone, the program ends all the same.
    new Thread(() => { while (!main.IsDisposed) Thread.Sleep(500); Thread.Sleep(3000); Environment.Exit(0); }) { IsBackground = true }.Start();
    Application.Run(main);

    foreach (var device in devices.OfType<IDriver>())
    {
      device.DeviceTerminate();
    }
  }

  /// <summary>
  /// A device that fails to start is reported and left out of work; the others still start.
  /// </summary>
  private static void StartDevices(DeviceCollection devices)
  {
    foreach (var device in devices)
    {
      try
      {
        (device as IDriver)?.DeviceInitialize();
      }
      catch (Exception ex)
      {
        SharedUtilities.AddToLogFile(ex);
        MessageBox.Show(device.ToFriendlyName() + " (" + device.DeviceId + "): " + ex.Message, "Device Manager", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }
  }
}
