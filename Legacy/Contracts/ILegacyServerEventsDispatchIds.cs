namespace Torrador.DeviceManager.Legacy.Contracts
{
    /// <summary>
    /// Dispatch ids for the event interface. COM sinks receive OnPaxtonCardSwipped under id 1, so
    /// that value must not change.
    /// Event DispIds must match the dispatch IDs the host expects on ILegacyIntegrationServerEvents.
    /// </summary>
    public class ILegacyServerEventsDispatchIds
    {
        public const int OnPaxtonCardSwipped = 1;
    }
}
