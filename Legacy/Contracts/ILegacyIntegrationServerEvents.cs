using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Legacy.Contracts
{
    /// <summary>
    /// The events COM callers sink from the legacy integration server.
    /// </summary>
    [Guid(Guids.ILegacyIntegrationServerEvents)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ILegacyIntegrationServerEvents
    {
        [DispId(ILegacyServerEventsDispatchIds.OnPaxtonCardSwipped)]
        void OnPaxtonCardSwipped(int cardNumber, int gateNumber);
    }
}
