/*
 * Declares void UI event callbacks; the test and extra-configuration callbacks receive an integer
 * device id.
 */
namespace Torrador.DeviceManager.UI;

public delegate void RequestLogHandler();
public delegate void RequestRepairHandler();
public delegate void TestClickedHandler(int deviceId);
public delegate void ExtraConfigurationClickedHandler(int deviceId);
