namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums
{
    /// <summary>
    /// Defines the types of commands in the Pelnorex communication protocol.
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Values follow declaration order, so adding members only at the end keeps stored numbers.
        /// </summary>
        ServerRequest,
        ServerResponse,
        ServerNotification,
        ClientRequest,
        ClientResponse,
        InAndOut,
    }
}
