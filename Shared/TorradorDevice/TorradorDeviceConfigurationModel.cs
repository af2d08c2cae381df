namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    /// <summary>
    /// The stored registration of this workstation with the devices API.
    /// </summary>
    public class TorradorDeviceConfigurationModel
    {
        public Guid? LocationGuid { get; set; }
        public string LocationName { get; set; }
        public string AccessJwt { get; set; }
        public Guid? RefreshToken { get; set; }
        public Guid? WorkstationLocationGuid { get; set; }
        public string WorkstationLocationName { get; set; }
        public string DeviceName { get; set; }
        public DateTime? RefreshTokenDateTime { get; set; }

        /// <summary>
        /// Registered means the tokens, their time and the workstation are all known.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsRegistered => WorkstationLocationGuid.HasValue && RefreshToken.HasValue && RefreshTokenDateTime.HasValue && !string.IsNullOrEmpty(AccessJwt);
    }
}
