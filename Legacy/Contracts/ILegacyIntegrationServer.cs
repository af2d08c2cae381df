using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Legacy.Contracts
{
    /// <summary>
    /// Late-bound IDispatch interface, so COM callers bind by DispId. Existing DispIds must not be
    /// renumbered.
    /// Clients bind by this IID, so changing it or reordering members breaks every compiled host; add
    /// members with new DispIds instead.
    /// </summary>
    [Guid(Guids.ILegacyIntegrationServer)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ILegacyIntegrationServer
    {
        /// <summary>
        /// Connect to PaxtonNet2, error string or string.Empty
        /// DispIds are the wire contract for late-bound callers and must stay unique and unchanged once
        /// published.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="logFile"></param>
        /// <returns></returns>
        [DispId(1)]
        string PaxtonConnect(string host, int port, string userName, string password, string logFile);
        
        /// <summary>
        /// Monitor an gate
        /// </summary>
        /// <param name="gateId"></param>
        /// <returns></returns>
        [DispId(2)]
        string PaxtonMonitorGate(int gateId);
        
        /// <summary>
        /// Open a gate
        /// </summary>
        /// <param name="gateId"></param>
        /// <param name="openTime"></param>
        /// <returns></returns>
        [DispId(3)]
        string PaxtonOpenGate(int gateId, int openTime);
        
        /// <summary>
        /// Cleanup resrouces
        /// </summary>
        [DispId(4)]
        void PaxtonCleanUp();
        
        /// <summary>
        /// For Testing Only - raise a card swipe event from Paxton
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="gateNumber"></param>
        [DispId(5)]
        void PaxtonRaiseCardSwipeEvent(int cardNumber, int gateNumber);

        #region Capita

        /// <summary>
        /// Capita Iniatilie - custom card callouts
        /// </summary>
        /// <param name="url"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        [DispId(50)]
        string CapitaInitialize(string url, int timeout);

        /// <summary>
        /// Status check, theh syste five response
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [DispId(51)]
        string CapitaStatusCheck(string request);

        /// <summary>
        /// Recieve the amount, calculated by the system five system
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [DispId(52)]
        string ExtendedPayment(string request);
    
        #endregion
    }
}
