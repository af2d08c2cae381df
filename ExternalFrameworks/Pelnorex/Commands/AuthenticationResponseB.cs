namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Authentication response B command. Confirms successful authentication on the device.
    /// </summary>
    public class AuthenticationResponseB : CommandResponse
    {
        /// <summary>
        /// Caption comes from the type name; it marks the second login step's reply.
        /// </summary>
        public AuthenticationResponseB()
        {
            Caption = GetType().Name;
        }
    }
}
