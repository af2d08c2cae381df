namespace Torrador.DeviceManager.Configuration;

/// <summary>
/// Thrown when the devices file cannot be loaded or one of its entries is not valid.
/// </summary>
internal class ConfigurationException(string message) :
    Exception(message)
{
}
