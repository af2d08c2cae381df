/*
 * Persistence contract for the device's registration record. Initialize takes a configuration file
 * name, and SaveRegisterationInfo overwrites every field at once. UpdateRefreshToken takes only
 * the new token pair and its timestamp.
 */
namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    public interface ITorradorDeviceConfigurationService
    {
        void Initialize(string configFileName);
        /// <summary>
        /// Null means no record is stored.
        /// </summary>
        TorradorDeviceConfigurationModel? GetRegisterationInfo();
        void SaveRegisterationInfo(Guid? locationGuid, string? locationName, string? accessJwt, Guid? refreshToken, Guid? worksationLocationGuid, string? worksatationLocationName, string? deviceName, DateTime? refreshTokenDateTime);
        void UpdateRefreshToken(string accessToken, Guid refreshToken, DateTime refreshTokenDatetime);
    }
}
