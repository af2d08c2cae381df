/*
 * Lifecycle contract of initialise and terminate, plus optional capabilities a driver may add:
 * user notification events, a device test, and extra configuration with its label.
 */
namespace Torrador.DeviceManager.Drivers.Interfaces
{
  public interface IDriver
  {
    void DeviceInitialize();
    void DeviceTerminate();
  }
  
  public delegate void NotifyUserMessageHandler(object sender, NotifyUserMessageEventArgs e);

  public interface ISupportsNotifyMessage
  {
    event NotifyUserMessageHandler OnNotifyMessage;
  }

  public interface IDriverTestable
  {
    void DeviceTest();
  }

  public interface IHasExtraConfig
  {
    void ExtraConfigure();

    string ExtraConfigLabel { get; }
  }
}
