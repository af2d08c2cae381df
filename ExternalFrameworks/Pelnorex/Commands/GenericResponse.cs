using System.Linq;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands
{
    /// <summary>
    /// Generic response command used for receiving responses from Pelnorex devices.
    /// Inherits from CommandResponse to provide standard response functionality.
    /// </summary>
    public sealed class GenericResponse : CommandResponse
    {
    }
}
