using Newtonsoft.Json;

namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    /// <summary>
    /// Keeps the registration record as JSON in a local file.
    /// </summary>
    public class TorradorDeviceConfigurationService : ITorradorDeviceConfigurationService
    {
        private string _configFileName;
        private TorradorDeviceConfigurationModel _current;

        public void Initialize(string configFileName)
        {
            _configFileName = configFileName;
            // With no file, the record stays null until something is saved. The file is read only
            // here, so later edits to it on disk are not seen.
            _current = File.Exists(configFileName) ? JsonConvert.DeserializeObject<TorradorDeviceConfigurationModel>(File.ReadAllText(configFileName)) : null;
        }

        public TorradorDeviceConfigurationModel GetRegisterationInfo()
        {
            return _current;
        }

        public void SaveRegisterationInfo(Guid? locationGuid, string locationName, string accessJwt, Guid? refreshToken, Guid? worksationLocationGuid, string worksatationLocationName, string deviceName, DateTime? refreshTokenDateTime)
        {
            Save(new TorradorDeviceConfigurationModel()
            {
                LocationGuid = locationGuid,
                LocationName = locationName,
                AccessJwt = accessJwt,
                RefreshToken = refreshToken,
                WorkstationLocationGuid = worksationLocationGuid,
                WorkstationLocationName = worksatationLocationName,
                DeviceName = deviceName,
                RefreshTokenDateTime = refreshTokenDateTime
            });
        }

        public void UpdateRefreshToken(string accessToken, Guid refreshToken, DateTime refreshTokenDatetime)
        {
            // With no record yet, the new one holds only the token fields. Otherwise the current
            // record is changed in place before the write, so a caller holding it sees the new
            // tokens even if the write throws.
            var updated = _current ?? new TorradorDeviceConfigurationModel();

            updated.AccessJwt = accessToken;
            updated.RefreshToken = refreshToken;
            updated.RefreshTokenDateTime = refreshTokenDatetime;

            Save(updated);
        }

        private void Save(TorradorDeviceConfigurationModel model)
        {
            File.WriteAllText(_configFileName, JsonConvert.SerializeObject(model, Formatting.Indented));
            // Set only after the write succeeds, so a failed SaveRegisterationInfo keeps the
            // previous record.
            _current = model;
        }
    }
}
