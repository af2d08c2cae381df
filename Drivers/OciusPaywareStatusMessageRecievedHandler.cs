/*
 * Handler signatures for the status socket: received messages, connection with plain EventArgs,
 * and errors with their own args.
 */
namespace Torrador.DeviceManager.Drivers
{
  public delegate void OciusPaywareStatusMessageRecievedHandler(object sender, OciusPaywareStatusMessageArgs e);

  public delegate void OciusPaywareStatusSocketConnectedHandler(object sender, System.EventArgs e);

  public delegate void OciusPaywareStatusSocketErrorHandler(object sender, OciusPaywareStatusSocketErrorEventArgs e);
}
