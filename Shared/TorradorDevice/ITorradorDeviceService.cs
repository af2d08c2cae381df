/*
 * Contract for the device service: the registration lifecycle, access-token upkeep, access-control
 * and barcode lookups, gate and payment calls, and WebSocket settings loaded from the server. The
 * swipe and barcode lookups fill in the stored workstation themselves, while the gate and payment
 * calls take the workstation id from the caller. The settings properties hold server values only
 * after InitializeSettingsAsync has completed.
 */
using Microsoft.VisualStudio.Threading;
using Torrador.Apis.Devices.Client;

namespace Torrador.DeviceManager.Shared.TorradorDevice
{
    public interface ITorradorDeviceService
    {
        TorradorDeviceConfigurationModel GetRegisterationInfo();
        /// <summary>
        /// Throws when no record is stored instead of returning null.
        /// </summary>
        TorradorDeviceConfigurationModel GetRegisterationInfoOrThrow();
        Task<bool> IsDeviceActiveAsync();
        Task RefreshTokenAsync();
        Task RefreshTokenIfNeededAsync();
        Task RegisterDeviceAsync(string currentMachineName, string setupToken);
        void UnRegisterDevice();
        bool IsRegistered();
        Task<AccessControlEntrySummaryResponse> ProcessSwipeAsync(AccessControlEntryRequest request);
        Task<AccessControlEntrySummaryResponse> AccessControlEntrySummaryAsync(string barcode, int? gateNumber, bool isMemberNo);
        /// <summary>
        /// These four properties are filled by InitializeSettingsAsync and keep their type defaults
        /// until it succeeds.
        /// </summary>
        int WebSocketPort { get; }
        string WebSocketAllowedOrigin { get; }
        bool BrowserConnectionEnabled { get; }
        int? MaxMessageSizeLimit { get; }
        Task InitializeSettingsAsync();
        Task<IEnumerable<GateModel>> GetGatesAsync(Guid WorkstationLocationGuid);
		Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(BarcodeProcessTypeRequestModel request);
		Task<BarcodeProcessTypeResponseModel> GetBarcodeProcessTypeAsync(string barcode, int? gateNumber);
        Task<PaymentDeviceConfigurationModel> GetPaymentDeviceConfigurationAsync(Guid WorkstationLocationGuid);
        Task<int> SaveCardPaymentAsync(CardPaymentModel cardPayment);
		/// <summary>
		/// Raised with the local time after a token refresh triggered by
		/// RefreshTokenIfNeededAsync. A direct RefreshTokenAsync call does not raise it.
		/// </summary>
		event AsyncEventHandler<DateTime> OnTokenRefresh;
    }
}
