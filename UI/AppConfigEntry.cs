/*
 * Holds one configuration name/value pair, and both default to empty strings rather than null.
 */
namespace Torrador.DeviceManager.UI
{
  public class AppConfigEntry
    {
    private string _configName = "";

    public string ConfigName
        {
        get => _configName;
        set => _configName = value;
        }

    private string _configValue = "";

    public string ConfigValue
        {
        get => _configValue;
        set => _configValue = value;
        }

    }
}
