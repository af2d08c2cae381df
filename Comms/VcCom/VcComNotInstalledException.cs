using System;

namespace Torrador.DeviceManager.Comms.VcCom;

/// <summary>
/// Exception for when VcCom is not installed / registered
/// </summary>
public class VcComNotInstalledException(string message) : Exception(message)
{
}
