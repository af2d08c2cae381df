/*
 * COM identities: the interface, class and event-interface GUIDs that the contract attributes
 * reference and that registered COM clients bind to.
 */
namespace Torrador.DeviceManager.Legacy.Contracts
{
    public class Guids
    {
        public const string ILegacyIntegrationServer = "c9244183-df94-4621-b621-1069595e9ca7";
        public const string CLSID_LegacyIntegrationServer = "8a6a4125-e7ee-47c7-a493-629c3a6857d6";
        public const string ILegacyIntegrationServerEvents = "3cf48130-b256-4934-b239-22fa98e3158a";
    }
}
