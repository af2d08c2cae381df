using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Legacy.Contracts;

public class Guids
{
    public const string ILegacyIntegrationServer        = "c9244183-df94-4621-b621-1069595e9ca7";
    public const string CLSID_LegacyIntegrationServer   = "8a6a4125-e7ee-47c7-a493-629c3a6857d6";
    public const string ILegacyIntegrationServerEvents  = "3cf48130-b256-4934-b239-22fa98e3158a";
}

/// <summary>
/// Clients bind by this IID, so changing it or reordering members breaks every compiled host; add
/// members with new DispIds instead.
/// </summary>
[Guid(Guids.ILegacyIntegrationServer)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[ComVisible(true)]
public interface ILegacyIntegrationServer
{
    /// <summary>
    /// DispIds are the wire contract for late-bound callers and must stay unique and unchanged once
    /// published.
    /// </summary>
    [DispId(1)]
    string PaxtonConnect(string host, int port, string userName, string password, string logFile);
    
    [DispId(2)]
    string PaxtonMonitorGate(int gateId);
    
    [DispId(3)]
    string PaxtonOpenGate(int gateId, int openTime);
    
    [DispId(4)]
    void PaxtonCleanUp();
    
    [DispId(5)]
    void PaxtonRaiseCardSwipeEvent(int cardNumber, int gateNumber);
    
    
    #region Capita
    
    [DispId(50)]
    string CapitaInitialize(string url, int timeout);
    
    [DispId(51)]
    string CapitaStatusCheck(string request);

    [DispId(52)]
    string ExtendedPayment(string request);

    #endregion
}

/// <summary>
/// Event DispIds must match the dispatch IDs the host expects on ILegacyIntegrationServerEvents.
/// </summary>
public class ILegacyServerEventsDispatchIds
{
    public const int OnPaxtonCardSwipped = 1;
}
