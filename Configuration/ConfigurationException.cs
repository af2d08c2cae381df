namespace Torrador.DeviceManager.Configuration;

/// <summary>
/// Base exception type for those thrown by the
/// framework for general/undefined exceptions.
/// </summary>
internal class ConfigurationException(string message) :
    Exception(message)
{
}
