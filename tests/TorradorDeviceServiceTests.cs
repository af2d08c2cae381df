using Torrador.Apis.Devices.Client;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

public class TorradorDeviceServiceTests : IClassFixture<TorradorDeviceServiceTests.StandIn>
{
    public class StandIn : DevicesApiStandIn
    {
        /// <summary>
        /// These arguments fix the values the tests assert: gate 2 is the only exit gate, M100 is
        /// allowed only at gate 1, and the port and size limits reappear in the settings test.
        /// </summary>
        public StandIn() : base("--setup-token SETUP-OK", "--workstation " + Environment.MachineName, "--gate 1", "--gate 2:exit",
            "--allow M100:1", "--payment-login pinuser:pinpass:opt1", "--ws-port 41234", "--max-message-size 65536")
        {
        }
    }

    private readonly StandIn _api;
    private readonly string _registrationFile = Path.GetTempFileName();

    public TorradorDeviceServiceTests(StandIn api)
    {
        _api = api;
        // GetTempFileName creates an empty file, so it is deleted to make each test start with no
        // stored registration.
        File.Delete(_registrationFile);
    }

    private (TorradorDeviceService Service, TorradorDeviceConfigurationService Store) NewService()
    {
        var store = new TorradorDeviceConfigurationService();
        store.Initialize(_registrationFile);
        return (new TorradorDeviceService(store, _api.Url, Path.GetTempFileName()), store);
    }

    private async Task<(TorradorDeviceService Service, TorradorDeviceConfigurationService Store)> RegisteredAsync()
    {
        var (service, store) = NewService();
        // The lower-cased machine name is accepted, so these tests rely on the workstation name
        // being matched without regard to case.
        await service.RegisterDeviceAsync(Environment.MachineName.ToLowerInvariant(), "SETUP-OK");
        return (service, store);
    }

    [Fact]
    public async Task Register_stores_the_workstation_and_a_wrong_setup_token_is_refused_with_the_api_message()
    {
        var (service, store) = NewService();

        // A refused registration must leave the store empty, as the next assert checks.
        var refused = await Assert.ThrowsAsync<ApiException<ApiErrorResponse>>(() => service.RegisterDeviceAsync(Environment.MachineName, "WRONG"));
        Assert.Equal(401, refused.StatusCode);
        Assert.Equal("The setup token is not valid", refused.Result.Message);
        Assert.Null(store.GetRegisterationInfo());

        await service.RegisterDeviceAsync(Environment.MachineName, "SETUP-OK");

        // The record survives a restart of the program.
        var reloaded = new TorradorDeviceConfigurationService();
        reloaded.Initialize(_registrationFile);
        Assert.True(reloaded.GetRegisterationInfo()!.IsRegistered);
        Assert.Equal(Environment.MachineName, reloaded.GetRegisterationInfo()!.WorkstationLocationName);
    }

    [Fact]
    public async Task Register_refuses_a_token_issued_to_another_workstation()
    {
        var (service, store) = NewService();

        // The setup token is valid here, so the refusal is a plain Exception rather than an API
        // error.
        var ex = await Assert.ThrowsAsync<Exception>(() => service.RegisterDeviceAsync("OTHER-TILL", "SETUP-OK"));

        Assert.Contains("OTHER-TILL", ex.Message);
        Assert.Null(store.GetRegisterationInfo());
    }

    [Fact]
    public async Task Refresh_replaces_both_tokens_and_an_unknown_access_token_is_refused()
    {
        var (service, store) = await RegisteredAsync();
        var before = store.GetRegisterationInfo()!;
        var (oldAccess, oldRefresh) = (before.AccessJwt, before.RefreshToken!.Value);

        await service.RefreshTokenAsync();

        Assert.NotEqual(oldAccess, store.GetRegisterationInfo()!.AccessJwt);
        Assert.NotEqual(oldRefresh, store.GetRegisterationInfo()!.RefreshToken);
        Assert.True(await service.IsDeviceActiveAsync());

        // A junk access token with a current time keeps the token counted as fresh. The 401 then
        // comes from the access token itself and not from a refresh.
        store.UpdateRefreshToken("not-a-token", oldRefresh, DateTime.Now);
        var inactive = await Assert.ThrowsAsync<ApiException<ApiErrorResponse>>(() => service.IsDeviceActiveAsync());
        Assert.Equal(401, inactive.StatusCode);

        // The used refresh token is spent.
        var spent = await Assert.ThrowsAsync<ApiException<ApiErrorResponse>>(() => service.RefreshTokenAsync());
        // The stored refresh token is now the one already spent at the first refresh, so the API
        // answers 403 rather than 401.
        Assert.Equal(403, spent.StatusCode);
    }

    [Fact]
    public async Task RefreshIfNeeded_leaves_a_fresh_token_and_renews_an_old_one()
    {
        var (service, store) = await RegisteredAsync();
        var fresh = store.GetRegisterationInfo()!.AccessJwt;
        var refreshedAt = new List<DateTime>();
        service.OnTokenRefresh += (s, t) => { refreshedAt.Add(t); return Task.CompletedTask; };

        // Straight after registration the token is fresh, so nothing is renewed and the handler is
        // not called.
        await service.RefreshTokenIfNeededAsync();
        Assert.Equal(fresh, store.GetRegisterationInfo()!.AccessJwt);

        var info = store.GetRegisterationInfo()!;
        // Backdating by two hours puts the token past the renewal threshold.
        store.UpdateRefreshToken(info.AccessJwt, info.RefreshToken!.Value, DateTime.Now.AddHours(-2));
        await service.RefreshTokenIfNeededAsync();

        Assert.NotEqual(fresh, store.GetRegisterationInfo()!.AccessJwt);
        // One entry shows that only the second call refreshed.
        Assert.Single(refreshedAt);
    }

    [Fact]
    public async Task Settings_and_gates_come_from_the_workstation_configuration()
    {
        var (service, store) = await RegisteredAsync();

        await service.InitializeSettingsAsync();
        var gates = (await service.GetGatesAsync(store.GetRegisterationInfo()!.WorkstationLocationGuid!.Value)).ToList();

        Assert.Equal(41234, service.WebSocketPort);
        Assert.True(service.BrowserConnectionEnabled);
        Assert.Equal(65536, service.MaxMessageSizeLimit);
        Assert.Equal(new[] { 1, 2 }, gates.Select(g => g.GateNumber));
        Assert.Equal(new[] { false, true }, gates.Select(g => g.IsExitGate));
    }

    [Fact]
    public async Task Settings_need_a_registration()
    {
        var (service, _) = NewService();

        var ex = await Assert.ThrowsAsync<Exception>(() => service.InitializeSettingsAsync());

        Assert.Contains("not registered", ex.Message);
        Assert.False(service.IsRegistered());
        // With no registration this returns without throwing.
        await service.RefreshTokenIfNeededAsync();
    }

    [Fact]
    public async Task Access_entry_and_barcode_process_type_follow_the_gate_rules()
    {
        var (service, _) = await RegisteredAsync();

        Assert.True((await service.AccessControlEntrySummaryAsync("M100", 1, true)).EntryAllowed);
        var denied = await service.AccessControlEntrySummaryAsync("M100", 2, true);
        Assert.False(denied.EntryAllowed);
        // The denial details are JSON written with a space after each colon.
        Assert.Contains("\"Allowed\": false", denied.DetailsJson);

        var member = await service.GetBarcodeProcessTypeAsync("M100", null);
        Assert.True(member.IsAccessControl && member.GateNumberNeeded);
        Assert.False((await service.GetBarcodeProcessTypeAsync("SOMETHING-ELSE", 1)).IsAccessControl);
    }

    [Fact]
    public async Task Payment_configuration_and_saved_card_payment_reach_the_api()
    {
        var (service, store) = await RegisteredAsync();
        var workstation = store.GetRegisterationInfo()!.WorkstationLocationGuid!.Value;

        var login = await service.GetPaymentDeviceConfigurationAsync(workstation);
        var id = await service.SaveCardPaymentAsync(new CardPaymentModel { Approved = true, AuthCode = "A1", Total = 12.5, TranNo = "T77", WorkstationLocationGuid = workstation });

        Assert.Equal(("pinuser", "pinpass", "opt1"), (login.UserName, login.Password, login.Options));
        Assert.True(id > 0);
        Assert.Contains("\"TranNo\": \"T77\"", await _api.GetAsync("stub/payments"));
    }
}
