/*
 * Handler signatures for the transaction socket: connect and disconnect use plain EventArgs,
 * errors their own type, and received messages reuse OciusPaywareStatusMessageArgs.
 */
namespace Torrador.DeviceManager.Drivers
{
  public delegate void OciusPaywareTxnMessageRecievedHandler(object sender, OciusPaywareStatusMessageArgs e);
  
  public delegate void OciusPaywareTxnSocketConnectedHandler(object sender, System.EventArgs e);

  public delegate void OciusPaywareTxnSocketDisconnectedHandler(object sender, System.EventArgs e);

  public delegate void OciusPaywareTxnSocketErrorHandler(object sender, OciusPaywareTxnSocketErrorEventArgs e);
}
