using System.Linq;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Authentication request B command. Second step of two-step authentication process
    /// using the authentication string obtained from AuthenticationRequestA.
    /// </summary>
    public class AuthenticationRequestB : CommandBase
    {
        /// <summary>
        /// Gets or sets the authentication string obtained from AuthenticationRequestA.
        /// Required for completing the authentication process.
        /// </summary>
        public string AuthenticationString { get; set; }

        /// <summary>
        /// Sent after AuthenticationResponseA; AuthenticationString should carry the value returned
        /// there.
        /// </summary>
        public AuthenticationRequestB()
        {
            // Caption follows the class name, so renaming the class changes it.
            Caption = GetType().Name;
        }
    }
}
