namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Authentication response A command. Contains the authentication token
    /// needed to complete the authentication process.
    /// </summary>
    public class AuthenticationResponseA : CommandResponse
    {
        /// <summary>
        /// Gets or sets the authentication string that must be used in AuthenticationRequestB
        /// to complete the authentication process.
        /// </summary>
        public string AuthenticationString { get; set; }

        /// <summary>
        /// Its AuthenticationString is the input for the following AuthenticationRequestB.
        /// </summary>
        public AuthenticationResponseA()
        {
            // Caption is derived from the type name, so renaming changes it.
            Caption = GetType().Name;
        }
    }
}
