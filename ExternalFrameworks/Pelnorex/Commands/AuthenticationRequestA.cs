using System.Linq;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Authentication request A command. First step of two-step authentication process
    /// to obtain authentication token from Pelnorex device.
    /// </summary>
    public class AuthenticationRequestA : CommandBase
    {
        /// <summary>
        /// The caption is set from the runtime type name, so a subclass reports its own name.
        /// </summary>
        public AuthenticationRequestA()
        {
            // Caption matches the class name; renaming the class changes the caption sent and
            // logged.
            Caption = GetType().Name;
        }
    }
}
