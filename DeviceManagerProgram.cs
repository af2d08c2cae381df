/*
 * Connects local devices to a remote client application. Device events become outgoing messages,
 * and incoming messages are matched by subject and become device calls. The constructor picks a
 * websocket communicator or a session communicator from the browser-connection setting and
 * subscribes to the communicator and device-collection events; InitLinkAsync then opens the link.
 * In browser mode each barcode scan is routed through the device service: an access-control check
 * and gate opening, or forwarding to the client, with a one-shot redirect flag that can force
 * forwarding. When CONNECT turns retry on, each sent payment-result message is kept and resent
 * once after three seconds unless an acknowledgement clears it first.
 */
using Torrador.Apis.Devices.Client;
using Torrador.DeviceManager.Comms;
using Torrador.DeviceManager.Comms.Models;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers;
using Torrador.DeviceManager.Drivers.Constants;
using Torrador.DeviceManager.Drivers.Extensions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Extensions;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Shared.Extensions;
using Torrador.DeviceManager.Shared.TorradorDevice;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevicesClient = Torrador.Apis.Devices.Client;

namespace Torrador.DeviceManager
{
    /// <summary>
    /// Shared state here is touched from several threads. Device handlers run on whatever thread
    /// the device collection raises them on, incoming messages arrive from the communicator, and
    /// the retry timer ticks on the message loop of the thread that built this object. The lock and
    /// the semaphore below guard the two values that cross those threads.
    /// </summary>
    public class DeviceManagerProgram
    {
        /// <summary>
        /// Raised and awaited with each incoming message before its subject is dispatched, so a
        /// slow subscriber delays the handling of every message.
        /// </summary>
        public event AsyncEventHandler<Message> OnMessageReceived;
        /// <summary>
        /// Raised after a message has been sent, once any payment-result message has been stored
        /// for retry.
        /// </summary>
        public event AsyncEventHandler<Message> OnMessageSent;
        /// <summary>
        /// Invoked synchronously for short user notices such as access-control results and client
        /// or hub connection changes; with no subscriber the notice is dropped.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;

        /// <summary>
        /// Guards _paymentMessagePrevious. Sent-message callbacks and acknowledgements write that
        /// field, and the retry timer clears it.
        /// </summary>
        private readonly object _paymentMessagePreviousLock = new object();
        /// <summary>
        /// Count of one, so writes to _redirectBarcodeToPos happen one at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _redirectBarcodeToPosSemaphore = new System.Threading.SemaphoreSlim(1);

        /// <summary>
        /// One-shot flag set by SETBARCODESCANNERMODE. The next eligible scan consumes and clears
        /// it, and that barcode is sent to the client instead of being processed.
        /// </summary>
        private bool _redirectBarcodeToPos;
        private CommunicatorBase m_Communicator;
        private DeviceCollection m_DeviceCollection;

        /// <summary>
        /// Control whose thread receives barcode events and most incoming-message handlers. The
        /// session communicator is also built with it.
        /// </summary>
        private Control _ctl;

        private string _citrixServerName;
        private string _citrixLoginName;

        /// <summary>
        /// Copied from RETRYPAYMENTMSG on CONNECT. While it is false, no payment message is stored
        /// for retry and acknowledgements are ignored.
        /// </summary>
        private bool _retryPaymentMessage;
        private System.Windows.Forms.Timer _paymentRetryTimer;
        /// <summary>
        /// Copy of the last payment-result message still waiting for acknowledgement; null when
        /// nothing is pending.
        /// </summary>
        private Message _paymentMessagePrevious = null;

        private readonly ITorradorDeviceService _torradorDeviceService;

        /// <summary>
        /// When true, barcode events are handled on the thread that raised them instead of being
        /// marshalled to _ctl.
        /// </summary>
        private bool _disableBeginInvoke = false;

        public DeviceManagerProgram(DeviceCollection devices, Control ctl, ITorradorDeviceService torradorDeviceService, bool disableBeginInvoke)
        {
            _ctl = ctl;
            _torradorDeviceService = torradorDeviceService;
            // Only the websocket communicator uses this version string.
            var deviceManagerVersion = GetType().Assembly.GetName().Version.AsString();

            // Browser connection selects the websocket communicator; otherwise the session
            // communicator is tied to the supplied control.
            if (torradorDeviceService.BrowserConnectionEnabled)
            {
                var serverUrl = SharedUtilities.GetWebSocketServerUrl(_torradorDeviceService.WebSocketPort);
                // A registration with a workstation guid must exist. Calling .Value on an empty
                // Nullable<Guid> throws InvalidOperationException, so construction fails in
                // browser mode without one.
                var regInfo = _torradorDeviceService.GetRegisterationInfoOrThrow();
                var physicalWorkstationGuid = regInfo.WorkstationLocationGuid.Value;


                m_Communicator =
                  new Torrador.DeviceManager.Comms.WebSockets.WebSocketCommunicator(
                  ConfigurationConstants.LeegndDeviceManagerHubUserName
                  , serverUrl
                  , Environment.UserName
                  , Environment.MachineName
                  , physicalWorkstationGuid
                  , _torradorDeviceService
                  , deviceManagerVersion
                  );
            }
            else
            {
                m_Communicator =
                   new Torrador.DeviceManager.Comms.VcCom.VcComSessionCommunicator(
                   ConfigurationConstants.Identifer
                   , ""
                   , ctl
                   , AppConfiguration.MaxMessageSize
                   , ""
                   , Environment.UserName
                   , Environment.MachineName
                   , false
                   );
            }

            // Handlers are attached before InitLinkAsync opens the link, so no status change or
            // message from the link arrives unhandled.
            m_Communicator.CommunicatorStatus.OnClientAdded += CommunicatorStatus_OnClientAddedAsync;
            m_Communicator.CommunicatorStatus.OnClientRemoved += CommunicatorStatus_OnClientRemovedAsync;
            m_Communicator.CommunicatorStatus.OnConnectionStatusChanged += CommunicatorStatus_OnConnectionStatusChangedAsync;

            m_Communicator.OnMessageReceived += Communicator_MessageReceivedAsync;
            m_Communicator.OnMessageSent += Communicator_OnMessageSentAsync;
            m_Communicator.OnErrorOccurred += Communicator_OnErrorOccurredAsync;
            m_DeviceCollection = devices;

            // Each device-collection event is subscribed once, here. The Devices setter does not
            // move these subscriptions, so a collection assigned later does not reach these
            // handlers.
            m_DeviceCollection.OnBarcodeReceived += Device_OnBarcodeScan;
            m_DeviceCollection.OnBarcodeError += Device_OnBarcodeError;
            m_DeviceCollection.OnSmartcardReceived += Device_OnSmartcardReceived;
            m_DeviceCollection.OnSmartcardError += Device_OnSmartcardError;
            m_DeviceCollection.OnPhotoReceived += Device_OnPhotoReceived;
            m_DeviceCollection.OnPhotoCancelled += Device_OnPhotoCancelled;
            m_DeviceCollection.OnPhotoError += Device_OnPhotoError;
            m_DeviceCollection.OnPaymentProcessed += Device_OnPaymentProcessed;
            m_DeviceCollection.OnPaymentRefused += Device_OnPaymentRefused;
            m_DeviceCollection.OnPaymentError += Device_OnPaymentError;
            m_DeviceCollection.OnPaymentCancelled += m_DeviceCollection_OnPaymentCancelled;
            m_DeviceCollection.OnTokenGenerated += m_DeviceCollection_OnTokenGenerated;
            m_DeviceCollection.OnTokenGeneratedPartially += m_DeviceCollection_OnTokenGeneratedPartially;
            m_DeviceCollection.OnTokenRefused += m_DeviceCollection_OnTokenRefused;
            m_DeviceCollection.OnSavePaymentData += m_DeviceCollection_OnSavePaymentData;
            m_DeviceCollection.OnPaymentVoidProcessed += m_DeviceCollection_OnPaymentVoidProcessed;

            m_DeviceCollection.OnDocumentScanned += m_DeviceCollection_OnDocumentScanned;
            m_DeviceCollection.OnDocumentScanCancelled += m_DeviceCollection_OnDocumentScanCancelled;
            m_DeviceCollection.OnDocumentScanError += m_DeviceCollection_OnDocumentScanError;

            m_DeviceCollection.OnPaymentProgress += m_DeviceCollection_OnPaymentProgress;

            m_DeviceCollection.OnCustomCommandCallBack += M_DeviceCollection_OnCustomCommandCallBack;

            // A WinForms timer, so Tick runs on the message loop. The 3000 ms interval is the wait
            // between sending a payment result and its single resend. The timer stays off until
            // SetPaymentMessageForRetry turns it on.
            _paymentRetryTimer = new System.Windows.Forms.Timer();
            _paymentRetryTimer.Interval = 3000;
            _paymentRetryTimer.Enabled = false;
            _paymentRetryTimer.Tick += PaymentRetryTimer_Tick;


            _disableBeginInvoke = disableBeginInvoke;
        }

        /// <summary>
        /// Call once after construction; until the communicator link is up, no messages flow either
        /// way.
        /// </summary>
        public async Task InitLinkAsync()
        {
            await m_Communicator.InitLinkAsync();
        }

        #region "Driver Events"

        /// <summary>
        /// Turns the card read into a single SMARTCARDRECEIVED message that carries every field,
        /// even empty ones. Date fields go through a parameterless ToString, so for date types the
        /// text follows the machine's culture settings.
        /// </summary>
        async private void Device_OnSmartcardReceived(object sender, SmartcardReceivedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "SMARTCARDRECEIVED");
            // The card id goes under BARCODENUMBER, the same key barcode messages use for their
            // value.
            msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", e.SmartcardId));
            msg.MessageParameters.Add(new MessageParameter("CARDNO", e.CardholderNumber));
            msg.MessageParameters.Add(new MessageParameter("SURNAME", e.Surname));
            msg.MessageParameters.Add(new MessageParameter("TITLE", e.Title));
            msg.MessageParameters.Add(new MessageParameter("FORENAMES", e.Forenames));
            msg.MessageParameters.Add(new MessageParameter("INITIALS", e.Initials));
            msg.MessageParameters.Add(new MessageParameter("DOB", e.DOB.ToString()));
            msg.MessageParameters.Add(new MessageParameter("HOUSE NUMBER", e.HouseNumber));
            msg.MessageParameters.Add(new MessageParameter("SUBDWELLING", e.Subdwelling));
            msg.MessageParameters.Add(new MessageParameter("STREET", e.StreetName));
            msg.MessageParameters.Add(new MessageParameter("LOCALITY", e.Locality));
            msg.MessageParameters.Add(new MessageParameter("POSTAL TOWN", e.PostTown));
            msg.MessageParameters.Add(new MessageParameter("COUNTY", e.County));
            msg.MessageParameters.Add(new MessageParameter("POSTCODE", e.Postcode));
            msg.MessageParameters.Add(new MessageParameter("ADDRESS VALID", e.AddressValid));
            msg.MessageParameters.Add(new MessageParameter("DISTRICT", e.District));
            msg.MessageParameters.Add(new MessageParameter("HOMETEL", e.HomeTel));
            msg.MessageParameters.Add(new MessageParameter("WORKTEL", e.WorkTel));
            msg.MessageParameters.Add(new MessageParameter("MOBILETEL", e.MobileTel));
            msg.MessageParameters.Add(new MessageParameter("EMAIL", e.Email));
            msg.MessageParameters.Add(new MessageParameter("PRIVACY", e.Privacy));
            msg.MessageParameters.Add(new MessageParameter("NAME", e.Name));
            msg.MessageParameters.Add(new MessageParameter("AUTHORITY", e.Authority));
            msg.MessageParameters.Add(new MessageParameter("CONCESSION", e.Concession));
            msg.MessageParameters.Add(new MessageParameter("GENDER", e.Gender));
            msg.MessageParameters.Add(new MessageParameter("GENDERCODE", e.GenderCode));
            msg.MessageParameters.Add(new MessageParameter("RESIDENT", e.Resident));
            msg.MessageParameters.Add(new MessageParameter("ETHNICCODE", e.EthnicCode));
            msg.MessageParameters.Add(new MessageParameter("PASSWORD", e.Password));
            msg.MessageParameters.Add(new MessageParameter("ETHNICITY1", e.Ethnicity1));
            msg.MessageParameters.Add(new MessageParameter("ETHNICITY2", e.Ethnicity2));
            msg.MessageParameters.Add(new MessageParameter("NOTES", e.Notes));
            msg.MessageParameters.Add(new MessageParameter("AUTHLEVEL", e.AuthLevel));
            msg.MessageParameters.Add(new MessageParameter("VERIFIEDDATE", e.VerifiedDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("EXPIRYDATE", e.ExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("AGEVERIFIED", e.AgeVerified));
            msg.MessageParameters.Add(new MessageParameter("STUDENT", e.Student));
            msg.MessageParameters.Add(new MessageParameter("SPECIALNEEDSCODE", e.SpecialNeedsCode));
            msg.MessageParameters.Add(new MessageParameter("MOBILITYCODE", e.MobilityCode));
            msg.MessageParameters.Add(new MessageParameter("UNEMPLOYED", e.Unemployed));
            msg.MessageParameters.Add(new MessageParameter("INCOMELEVELCODE", e.IncomeLevelCode));
            msg.MessageParameters.Add(new MessageParameter("STUDENTEXPIRYDATE", e.StudentExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("MOBILITYEXPIRYDATE", e.MobilityExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("UNEMPLOYMENTEXPIRYDATE", e.UnemploymentExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("INCOMELEVELEXPIRYDATE", e.IncomeLevelExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("ALLERGIES", e.Allergies));
            msg.MessageParameters.Add(new MessageParameter("BLOODGROUP", e.Bloodgroup));
            msg.MessageParameters.Add(new MessageParameter("SERIOUSILLNESS", e.SeriousIllness));
            msg.MessageParameters.Add(new MessageParameter("NHSNUMBER", e.NHSNumber));
            msg.MessageParameters.Add(new MessageParameter("PRACTICE", e.Practice));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Passes the device's own failure text to the client as SMARTCARDERROR.
        /// </summary>
        async private void Device_OnSmartcardError(object sender, SmartcardErrorEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "SMARTCARDERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Entry point for every scan from any scanner in the collection.
        /// </summary>
        async private void Device_OnBarcodeScan(object sender, BarcodeReceivedEventArgs e)
        {
            // Invoke re-enters this method on the control's thread, where InvokeRequired is false,
            // so the else branch runs there. Because the method is async void, Invoke returns once
            // the handler reaches its first await, not when its server calls and sends finish.
            if (!_disableBeginInvoke && _ctl.InvokeRequired)
            {
                var handler = new EventHandler<BarcodeReceivedEventArgs>(Device_OnBarcodeScan);
                _ctl.Invoke(handler, new object[] { sender, e });
            }
            else
            {
                // In browser mode a scan is routed by the kind of device that sent it. Otherwise
                // the raw barcode goes to the client with no server call and no redirect check.
                if (_torradorDeviceService.BrowserConnectionEnabled)
                {
                    // Three routes follow from these flags. An access-control device of the QR
                    // type without a scanner number checks redirect mode first, then access
                    // control. Any other access-control device goes straight to access control.
                    // Any other scanner lets the server decide the route through
                    // CheckForBarcodeProcessTypeAndProcessAsync.
                    var isPelnorex = sender is Devices.Pelnorex;
                    var isAccessControlDevice = sender is Devices.ISupportsGateOpening;
                    var hasGateNumber = e.ScannerNumber.ContainsData();

                    int deviceId = e.Device.DeviceId;
                    var barcode = e.Barcode;
                    var scannerNumber = e.ScannerNumber;
                    bool isMemberNo = e.IsMemberNo;

                    if (isAccessControlDevice)
                    {
                        // A Pelnorex scan with no scanner number comes from its QR area. Only this
                        // path honours the redirect mode. Pelnorex scans that do carry a gate
                        // number always go straight to access control.
                        if (isPelnorex && !hasGateNumber)
                        {
                            //Its from Pelnorex QR area, we need to wait for any key press to decide if barcode should be sent to POS/Browser OR process as access control.
                            if (!await ProcessRedirectModeIfEnabledAsync(deviceId, barcode, scannerNumber, isMemberNo))
                            {
                                await ProcessAccessControlAsync(deviceId, barcode, scannerNumber, isMemberNo);
                            }
                        }
                        else
                        {
                            //Other Access Control devices.
                            await ProcessAccessControlAsync(deviceId, barcode, scannerNumber, isMemberNo);
                        }
                    }
                    else
                    {
                        // Non-gate scanners, such as a till scanner, let the server decide whether
                        // the barcode is an access-control swipe or a plain barcode for the
                        // client.
                        await CheckForBarcodeProcessTypeAndProcessAsync(deviceId, barcode, scannerNumber, isMemberNo);
                    }
                }
                else
                {
                    var msg =
                        new Message(e.Device.DeviceId, "BARCODE");

                    msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", e.Barcode));
                    msg.MessageParameters.Add(new MessageParameter("SCANNERNUMBER", e.ScannerNumber));
                    // Convert.ToString on a bool gives "True" or "False".
                    msg.MessageParameters.Add(new MessageParameter("ISMEMBERNO", Convert.ToString(e.IsMemberNo)));

                    await SendMessageAsync(msg);
                }
            }
        }

        /// <summary>
        /// Checks a swipe in four steps: validate the gate text, time the server entry check,
        /// notify the tray and the client, then open the gate if entry is allowed. Any failure is
        /// logged and reported through DisplayErrorAsync, so the tray and the client both see it.
        /// </summary>
        async private Task ProcessAccessControlAsync(int deviceId, string barcode, string gateNumber, bool isMemberNo)
        {
            int? gateNumberInteger;

            // A gate number that is not an integer has already produced a tray notice, and the
            // client is sent nothing. An empty gate number passes with null, and the server is
            // asked without a gate.
            if (!ValidateGateOrNotify(gateNumber, out gateNumberInteger))
            {
                return;
            }

            // Times only the server check, so PROCESSING_TIME leaves out the notifications and the
            // gate opening.
            var swp = Stopwatch.StartNew();

            try
            {
                var serverResponse = await _torradorDeviceService.AccessControlEntrySummaryAsync(barcode, gateNumberInteger, isMemberNo);

                swp.Stop();

                SendSwipeNotificationToSystemTray(barcode, gateNumber, serverResponse);

                await SendSwipeNotificationToClientAsync(deviceId, barcode, gateNumber, swp.Elapsed, serverResponse);

                // The gate opens only after both notifications have gone out.
                if (serverResponse.EntryAllowed)
                {
                    await OpenGateIfEntryAllowedAsync(deviceId, gateNumber, serverResponse);
                }

            }
            catch (DevicesClient.ApiException<DevicesClient.ApiErrorResponse> ex)
            {
                // The catches run from most specific to Exception. This typed API error already
                // carries a message fit for display.
                SharedUtilities.AddToLogFile(ex);
                await DisplayErrorAsync(deviceId, barcode, gateNumber, ex.Message);
            }
            catch (DevicesClient.ApiException ex)
            {
                SharedUtilities.AddToLogFile(ex);
                var userMessage = "Error:" + ex.Message;

                try
                {
                    // Tries to read the error body as an entry summary so that the server's own
                    // message is shown. If parsing throws, the empty catch keeps "Error:" followed
                    // by the exception text.
                    var serverResponse = SharedUtilities.ParseJson<DevicesClient.AccessControlEntrySummaryResponse>(ex.Response);
                    userMessage = serverResponse.Message;
                }
                catch
                {
                }

                await DisplayErrorAsync(deviceId, barcode, gateNumber, userMessage);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a network error, is logged and shown with the raw
                // exception message.
                SharedUtilities.AddToLogFile(ex);
                await DisplayErrorAsync(deviceId, barcode, gateNumber, ex.Message);
            }
        }

        /// <summary>
        /// Uses the server's title and text. HideNotification set to true suppresses only this tray
        /// notice; the client message is still sent.
        /// </summary>
        private void SendSwipeNotificationToSystemTray(string barcode, string gateNumber, DevicesClient.AccessControlEntrySummaryResponse response)
        {
            if (response.HideNotification)
            {
                return;
            }

            var title = response.NotificationTitle;
            var message = response.NotificationMessage;

            NotifyMessage(title, message);
        }

        async private Task SendSwipeNotificationToClientAsync(int deviceId, string barcode, string gateNumber, TimeSpan elapsed, DevicesClient.AccessControlEntrySummaryResponse response)
        {
            // For example 1.2345 seconds becomes "1.23" and PROCESSING_TIME "1.23sec". The format
            // uses the current culture, so a comma-decimal culture gives "1,23sec".
            var seconds = elapsed.TotalSeconds.ToString("0.00");
            var msg = new Message(deviceId, "ACCESSCONTROLCHECK");

            msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", barcode));
            msg.MessageParameters.Add(new MessageParameter("SCANNERNUMBER", gateNumber));
            msg.MessageParameters.Add(new MessageParameter("ALLOWED", GetSwipeStatus(response.EntryAllowed)));
            msg.MessageParameters.Add(new MessageParameter("NOTE", response.EntryNote.ContainsData() ? response.EntryNote : "<none>"));
            msg.MessageParameters.Add(new MessageParameter("PROCESSING_TIME", seconds + "sec"));
            // The server's detail JSON goes to the client unchanged.
            msg.MessageParameters.Add(new MessageParameter("ACCESSCONTROLCHECKRESULT", response.DetailsJson));

            await SendMessageAsync(msg);
        }

        async private Task SendSwipeErrorNotificationToClientAsync(int deviceId, string barcode, string gateNumber, string errorMessage)
        {
            // Uses the same BARCODENUMBER and SCANNERNUMBER keys as the success message, so the
            // client can match an error to its swipe.
            var msg = new Message(deviceId, "ACCESSCONTROLCHECK_ERROR");

            msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", barcode));
            msg.MessageParameters.Add(new MessageParameter("SCANNERNUMBER", gateNumber));
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", errorMessage));

            await SendMessageAsync(msg);
        }

        /// <summary>
        /// Returns early when entry is refused or there is no gate number; in both cases no gate
        /// opens and no GATEOPENED is sent.
        /// </summary>
        async private Task OpenGateIfEntryAllowedAsync(int deviceId, string gateNumber, DevicesClient.AccessControlEntrySummaryResponse response)
        {
            if (!response.EntryAllowed)
            {
                return;
            }

            if (!gateNumber.ContainsData())
            {
                return;
            }

            // Devices here is this class's collection property. Its first gate-capable device
            // drives the gate, whichever device scanned. If that device is a GateKicker, OpenGate
            // searches all GateKicker units for the gate number.
            Devices.Device deviceToOpenGate = Devices.FirstOrDefault(x => x is Devices.ISupportsGateOpening);

            if (deviceToOpenGate != null)
            {
                if (response.ReleaseGateImmediately)
                {
                    OpenGateWithReleaseOption(deviceToOpenGate, gateNumber, true);
                }
                OpenGate(deviceToOpenGate, gateNumber);
                // GATEOPENED carries the scanning device's id, not the id of the device that
                // opened the gate.
                await SendOnGateOpenedMessageAsync(deviceId, gateNumber);
            }
        }

        /// <summary>
        /// Sends the same text to the tray under the access-control error title and to the client
        /// as ACCESSCONTROLCHECK_ERROR.
        /// </summary>
        async private Task DisplayErrorAsync(int deviceId, string barcode, string gateNumber, string errorMessage)
        {
            NotifyMessage(DeviceManagerStrings.NotifyIcon_AccessControl_Title_Error, errorMessage);
            await SendSwipeErrorNotificationToClientAsync(deviceId, barcode, gateNumber, errorMessage);
        }

        /// <summary>
        /// Null-conditional invoke, so nothing happens when no one has subscribed.
        /// </summary>
        private void NotifyMessage(string title, string message)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs(title, message));
        }

        /// <summary>
        /// Gives the "Yes"/"No" text for the ALLOWED parameter.
        /// </summary>
        private string GetSwipeStatus(bool allowed)
        {
            if (!allowed)
            {
                return "No";
            }

            return "Yes";
        }

        /// <summary>
        /// Tells the client which gate number was opened.
        /// </summary>
        async private Task SendOnGateOpenedMessageAsync(int deviceId, string gateNumber)
        {
            Message msg = new Message(deviceId, "GATEOPENED");
            msg.MessageParameters.Add(new MessageParameter("GATENUMBER", gateNumber));
            await SendMessageAsync(msg);
        }

        /// <summary>
        /// Handles scans from non-gate scanners in browser mode. It validates the gate text, asks
        /// the server how this barcode should be processed, lets a pending redirect take the
        /// barcode, and otherwise acts on the server's answer.
        /// </summary>
        async private Task CheckForBarcodeProcessTypeAndProcessAsync(int deviceId, string barcode, string scannerNumber, bool isMemberNo)
        {

            int? gateNumberInteger;

            // Uses the same gate validation as access control. Invalid text stops here, before the
            // server call and before the redirect flag is looked at.
            if (!ValidateGateOrNotify(scannerNumber, out gateNumberInteger))
            {
                return;
            }

            try
            {
                // The lookup runs before the redirect check. If it throws, the error path reports
                // it, the redirect flag stays set, and the barcode is not forwarded.
                var response = await _torradorDeviceService.GetBarcodeProcessTypeAsync(barcode, gateNumberInteger);
                // When redirect mode consumes the barcode, the lookup result is discarded.
                if (!await ProcessRedirectModeIfEnabledAsync(deviceId, barcode, scannerNumber, isMemberNo))
                {

                    // Only an access-control barcode that needs a gate goes to the entry check.
                    // Both other outcomes forward the barcode to the client with the server's
                    // owner type and id.
                    if (response.IsAccessControl && response.GateNumberNeeded)
                    {
                        await ProcessAccessControlAsync(deviceId, barcode, scannerNumber, isMemberNo);
                    }
                    else if (response.IsAccessControl && !response.GateNumberNeeded)
                    {
                        //PelnorexBarcode case.
                        await SendBarcodeNotificationToPosAsync(deviceId, barcode, scannerNumber, isMemberNo, response.OwnerType, response.OwnerId);
                    }
                    else
                    {
                        await SendBarcodeNotificationToPosAsync(deviceId, barcode, scannerNumber, isMemberNo, response.OwnerType, response.OwnerId);
                    }
                }
            }
            catch (DevicesClient.ApiException<DevicesClient.ApiErrorResponse> ex)
            {
                SharedUtilities.AddToLogFile(ex);
                await DisplayErrorAsync(deviceId, barcode, scannerNumber, ex.Message);
            }
            catch (DevicesClient.ApiException ex)
            {
                SharedUtilities.AddToLogFile(ex);
                var userMessage = "Error:" + ex.Message;

                try
                {
                    var serverResponse = SharedUtilities.ParseJson<DevicesClient.AccessControlEntrySummaryResponse>(ex.Response);
                    userMessage = serverResponse.Message;
                }
                catch
                {
                }

                await DisplayErrorAsync(deviceId, barcode, scannerNumber, userMessage);
            }
            catch (Exception ex)
            {
                SharedUtilities.AddToLogFile(ex);
                await DisplayErrorAsync(deviceId, barcode, scannerNumber, ex.Message);
            }
        }

        /// <summary>
        /// Sends a BARCODE message with owner details. A null owner type or id becomes an empty
        /// string, and 12 becomes "12". The redirect path passes null for both.
        /// </summary>
        async private Task SendBarcodeNotificationToPosAsync(int deviceId, string barcode, string gateNumber, bool isMemberNo, int? ownerType, int? ownerId)
        {
            var msg =
                new Message(deviceId, "BARCODE");

            msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", barcode));
            msg.MessageParameters.Add(new MessageParameter("SCANNERNUMBER", gateNumber));
            msg.MessageParameters.Add(new MessageParameter("ISMEMBERNO", Convert.ToString(isMemberNo)));
            msg.MessageParameters.Add(new MessageParameter("BARCODEOWNERTYPE", ownerType == null ? "" : Convert.ToString(ownerType)));
            msg.MessageParameters.Add(new MessageParameter("BARCODEOWNERID", ownerId == null ? "" : Convert.ToString(ownerId)));

            await SendMessageAsync(msg);
        }

        /// <summary>
        /// Turns the scanner number into an optional gate number. "12" gives true and 12. "A1"
        /// gives a tray notice and false. Text that fails ContainsData gives true and null, so the
        /// caller goes on without a gate.
        /// </summary>
        private bool ValidateGateOrNotify(string gateNumber, out int? gateNumberInteger)
        {
            gateNumberInteger = null;

            if (gateNumber.ContainsData())
            {
                int gateNumberTempValue;

                // int.TryParse with default styles accepts surrounding whitespace and a leading
                // sign, so " 7" gives 7 and "-1" gives -1. "7A" and values outside the int range
                // fail.
                if (int.TryParse(gateNumber, out gateNumberTempValue))
                {
                    gateNumberInteger = gateNumberTempValue;
                }
                else
                {
                    NotifyMessage(DeviceManagerStrings.NotifyIcon_AccessControl_Title_Error, string.Format(DeviceManagerStrings.NotifyIcon_AccessControl_Error_GateNoInvalid, gateNumber));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In browser mode this replaces the SAVEPAYMENTDATA message: the payment record is stored
        /// through the device service, tagged with this workstation's guid. A null Total stays null
        /// after conversion from decimal to double.
        /// </summary>
        async private Task SaveCardPaymentAsync(SavePaymentDataEventArgs args)
        {
            try
            {
                // Read inside the try, so a missing registration is also reported to the client as
                // PAYMENTERROR.
                var deviceConfiguration = _torradorDeviceService.GetRegisterationInfoOrThrow();

                await _torradorDeviceService.SaveCardPaymentAsync(new DevicesClient.CardPaymentModel
                {
                    Approved = args.Approved,
                    AuthCode = args.AuthCode,
                    DeviceType = GetDeviceType(args.Device),
                    IsRecovered = args.IsRecovered,
                    MerchantRef = args.MerchantRef,
                    OrderId = args.OrderId,
                    TerminalId = args.TerminalId,
                    Total = args.Total.HasValue ? Convert.ToDouble(args.Total) : (double?)null,
                    TranContents = args.Contents,
                    TranDate = args.DateTime,
                    TranNo = args.TranNo,
                    TranType = args.TransactionType,
                    WorkstationLocationGuid = deviceConfiguration.WorkstationLocationGuid.Value,
                });
            }
            catch (Exception ex)
            {
                // The client is told first, with the message prefixed "Error saving payment data:
                // ", then the message and stack trace are logged.
                await SendPaymentErrorOnLoginAsync(args.Device.DeviceId, "Error saving payment data: " + ex.Message);
                SharedUtilities.AddToLogFile(ex.Message + ", " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps each known pinpad driver class to a fixed label; the two classes tested together
        /// share one label. The checks run in order, and any other device returns an empty string.
        /// </summary>
        private string GetDeviceType(Torrador.DeviceManager.Devices.Device device)
        {
            if (device is DriverCapitaPinpad)
            {
                return "Capita";
            }
            if (device is DriverGlobalPaymentsUKPinpad)
            {
                return "GlobalPaymentsUK";
            }
            if (device is DriverOcius || device is DriverOciusPayware)
            {
                return "Ocius";
            }

            return "";
        }

        /// <summary>
        /// Returns true when it has taken the barcode. It clears the flag before forwarding, so one
        /// SETBARCODESCANNERMODE redirects a single scan, and the forwarded message carries empty
        /// owner fields.
        /// </summary>
        async private Task<bool> ProcessRedirectModeIfEnabledAsync(int deviceId, string barcode, string gateNumber, bool isMemberNo)
        {
            if (_redirectBarcodeToPos)
            {
                await SetRedirectBarcodeToPosAsync(false);
                await SendBarcodeNotificationToPosAsync(deviceId, barcode, gateNumber, isMemberNo, null, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dispatcher for every incoming message. Subscribers see the message first, then the
        /// subject picks one handler.
        /// </summary>
        async public Task Communicator_MessageReceivedAsync(object sender, Message message)
        {

            await OnMessageReceived.InvokeAsync(this, message);

            // Processes pending window messages on the current thread before dispatch, so queued
            // UI work, including other handlers, can run here first.
            Application.DoEvents();

            // A C# string switch is an exact, case-sensitive match. A subject not listed is
            // ignored once OnMessageReceived has seen it.
            switch (message.Subject)
            {
                // Stores the client's connection options (see ConnectInitRecieved) on the
                // control's thread.
                case "CONNECT":
                    {

                        _ctl.InvokeOrCall(() =>
                        {
                            ConnectInitRecieved(message);

                        });

                        break;
                    }
                // The acknowledgement of a connection gets the full device list in reply.
                case "CONNECTACKNOWLEDGE":
                    {
                        await ConnectRecievedAsync(message);
                        break;
                    }
                // Awaited directly, not marshalled, so device announcements go out before this
                // dispatcher returns.
                case "REQUESTDEVICES":
                    {
                        await MessageReceivedRequestDevicesAsync(message);

                        break;
                    }
                // Most subjects from here on run through _ctl.InvokeOrCall. PAYMENTLOGIN_PROTECTED
                // is awaited directly instead. The async void handlers QueryStatusRecieved and
                // SetBarcodeScannerMode return at their first await, so their work may finish
                // after this method has moved on.
                case "REQUESTBARCODE":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestScan(message);

                        });
                        break;
                    }
                case "REQUESTPHOTO":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestPhoto(message);

                        });

                        break;
                    }
                case "REQUESTSMARTCARD":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestSmartcardScan(message);

                        });
                        break;
                    }

                case "PRINTRECEIPT":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPrintReceipt(message);

                        });
                        break;

                    }
                case "OPENDRAWER":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedOpenDrawer(message);

                        });
                        break;
                    }

                case "OPENGATE":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedOpenGate(message);

                        });

                        break;
                    }

                case "REQUESTPAYMENT":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestPayment(message);

                        });

                        break;
                    }

                case "PAYMENTLOGIN":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPaymentLogin(message);

                        });

                        break;
                    }

                case "PAYMENTLOGOUT":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPaymentLogout(message);

                        });

                        break;
                    }

                case "PRINTCARD":
                    {

                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPrintCard(message);

                        });

                        break;
                    }

                case "PRINTRECEIPTIMAGE":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPrintReceiptImage(message);

                        });
                        break;
                    }

                case "PAYMENTCANCEL":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageRecievedCancelPayment(message);

                        });

                        break;
                    }

                case "SENDGATELIST":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedSendGateList(message);

                        });

                        break;
                    }

                case "OPENGATEWITHRELEASEOPTION":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedOpenGateWithReleaseOption(message);

                        });

                        break;
                    }

                case "REQUESTTOKEN":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestToken(message);

                        });

                        break;
                    }

                case "PRINTPAYMENTDATA":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPrintPaymentData(message);

                        });

                        break;
                    }

                case "PAYMENTVOID":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedPaymentVoid(message);

                        });
                        break;
                    }
                // An acknowledgement from the client cancels the pending single retry of a payment
                // result.
                case "PAYMENTMSGACK":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageRecievedPaymentMessageAck(message);

                        });

                        break;
                    }

                case "SCANDOCUMENT":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedScanDocument(message);

                        });
                        break;
                    }

                case "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestCustomCommand(message);

                        });
                        break;
                    }

                // The client checks the link by sending a token and waiting for it to come back.
                case "QUERYCONNECTIONSTATUS":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            QueryStatusRecieved(message);

                        });

                        break;
                    }

                case "PRINTSTICKYLABELS":
                    {
                        //sync to ui thread
                        _ctl.InvokeOrCall(() =>
                        {
                            MessageReceivedRequestStickyLabels(message);

                        });

                        break;
                    }

                // Arms or disarms the one-shot redirect of the next eligible scan.
                case "SETBARCODESCANNERMODE":
                    {
                        _ctl.InvokeOrCall(() =>
                        {
                            SetBarcodeScannerMode(message);

                        });
                        break;
                    }

                // Not marshalled: runs on the receiving thread and awaits the server for
                // credentials.
                case "PAYMENTLOGIN_PROTECTED":
                    {
                        await MessageReceivedPaymentLoginProtectedAsync(message);
                        break;
                    }
            }


        }

        #endregion

        #region "Message Received"


        /// <summary>
        /// Each handler in this region follows one pattern: look up the device by id and cast it to
        /// the needed capability. An unknown id, or a device without that capability, is ignored
        /// with no reply to the client.
        /// </summary>
        public void MessageReceivedRequestScan(Message message)
        {
            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.IProvidesBarcodes;

            if (dev != null)
                dev.RequestBarcodeScan();
        }

        public void MessageReceivedRequestSmartcardScan(Message message)
        {
            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.IProvidesSmartcards;

            if (dev != null)
                dev.RequestSmartcardScan();
        }

        async public Task MessageReceivedRequestDevicesAsync(Message message)
        {
            await SendDevicesAsync(message);
        }

        /// <summary>
        /// WIDTH and HEIGHT are parsed before the device lookup, so non-numeric text throws
        /// FormatException even when there is no camera.
        /// </summary>
        public void MessageReceivedRequestPhoto(Message message)
        {
            var width = Convert.ToInt32(message.MessageParameters["WIDTH"].Value);
            var height = Convert.ToInt32(message.MessageParameters["HEIGHT"].Value);

            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.IProvidesPhotos;

            if (dev != null)
                dev.RequestPhoto(width, height);
        }

        /// <summary>
        /// The receipt text goes to the printer as received.
        /// </summary>
        public void MessageReceivedPrintReceipt(Message message)
        {

            var text = message.MessageParameters["RECEIPTTEXT"].Value;

            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.ISupportsReceiptPrinting;

            if (dev != null)
                dev.PrintText(text);


        }

        /// <summary>
        /// CARDDATA is passed to the card printer as a single string.
        /// </summary>
        public void MessageReceivedPrintCard(Message message)
        {
            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var text = message.MessageParameters["CARDDATA"].Value;

            var printer = dev as Devices.ISupportsCardPrinting;

            if (printer != null)
                printer.PrintCard(text);
        }

        /// <summary>
        /// The image is decoded from base64 before the lookup, so bad base64 throws FormatException
        /// whether or not a printer exists.
        /// </summary>
        public void MessageReceivedPrintReceiptImage(Message message)
        {
            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var imageData = Convert.FromBase64String(message.MessageParameters["RECEIPTIMAGEDATA"].Value);

            var printer = dev as Devices.ISupportsReceiptImagePrinting;

            if (printer != null)
                printer.PrintReceiptImage(imageData);
        }

        /// <summary>
        /// Opens the till drawer on the addressed device only if it supports that.
        /// </summary>
        public void MessageReceivedOpenDrawer(Message message)
        {
            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.ISupportsTillDrawerOpening;

            if (dev != null)
                dev.OpenDrawer();


        }

        /// <summary>
        /// The device may be null; OpenGate then opens nothing.
        /// </summary>
        public void MessageReceivedOpenGate(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            var gateNumber = message.MessageParameters["GATENUMBER"].Value;
            OpenGate(device, gateNumber);

        }

        /// <summary>
        /// Every parameter except PINPADCARDTYPE is read without a null check, so the client must
        /// send each one.
        /// </summary>
        public void MessageReceivedRequestPayment(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var merchantAccount = message.MessageParameters["MERCHANTACCOUNTNUMBER"].Value;
            var merchantRef = message.MessageParameters["MERCHANTREFERENCE"].Value;
            var amount = message.MessageParameters["AMOUNT"].Value;
            var cashback = message.MessageParameters["CASHBACKAMOUNT"].Value;
            var refund = message.MessageParameters["REFUND"].Value;
            var isOffline = message.MessageParameters["OFFLINE"].Value;
            var forceOnline = message.MessageParameters["FORCEONLINE"].Value;
            var notPresent = message.MessageParameters["CARDHOLDERNOTPRESENT"].Value;
            var authoriseOnly = message.MessageParameters["AUTHORISEONLY"].Value;
            var continousAuthority = message.MessageParameters["CONTINUOUSAUTHORITY"].Value;
            var recovered = message.MessageParameters["RECOVEREDTRANSACTION"].Value;
            var allowZeroValue = message.MessageParameters["ALLOWZEROVALUE"].Value;
            var unattendedDevice = message.MessageParameters["UNATTENDEDDEVICE"].Value;
            var electronicCommerce = message.MessageParameters["ELECTRONICCOMMERCE"].Value;
            var allowCnpBetting = message.MessageParameters["ALLOWCNPBETTING"].Value;
            var accountId = message.MessageParameters["ACCOUNTID"].Value;
            var pinpadCardType = message.MessageParameters["PINPADCARDTYPE"] == null ? "" : message.MessageParameters["PINPADCARDTYPE"].Value;

            // Convert.ToDecimal follows the current culture, so "12.50" reads as twelve and a half
            // only where "." is the decimal separator. Convert.ToBoolean accepts "True" or "false"
            // in any case and gives false for null; "1" or "yes" throws FormatException.
            decimal amountVal = Convert.ToDecimal(amount);
            decimal cashbackVal = Convert.ToDecimal(cashback);
            bool refundVal = Convert.ToBoolean(refund);
            bool forceOfflineVal = Convert.ToBoolean(isOffline);
            bool forceOnlineVal = Convert.ToBoolean(forceOnline);
            bool cardHolderNotPresentVal = Convert.ToBoolean(notPresent);
            bool authoriseOnlyVal = Convert.ToBoolean(authoriseOnly);
            bool continuousAuthorityVal = Convert.ToBoolean(continousAuthority);
            bool recoveredTransactionVal = Convert.ToBoolean(recovered);
            bool allowZeroValueVal = Convert.ToBoolean(allowZeroValue);
            bool unattendedDeviceVal = Convert.ToBoolean(unattendedDevice);
            bool electronicCommerceVal = Convert.ToBoolean(electronicCommerce);
            bool allowCnpBettingVal = Convert.ToBoolean(allowCnpBetting);

            // Missing or blank text gives value 0, and "2" gives (PinpadCardType)2. Non-numeric
            // text throws FormatException.
            Devices.PinpadCardType pinpadCardTypeVal = (Devices.PinpadCardType)(string.IsNullOrEmpty(pinpadCardType) || pinpadCardType.Trim().Length == 0 ? 0 : Convert.ToInt32(pinpadCardType));

            var dev = device as Devices.ISupportsPayment;

            // Arguments are positional, so this order must match the RequestPayment signature
            // exactly.
            if (dev != null)
                dev.RequestPayment(merchantAccount, merchantRef, amountVal, cashbackVal, refundVal, forceOfflineVal, forceOnlineVal, cardHolderNotPresentVal, authoriseOnlyVal, continuousAuthorityVal, recoveredTransactionVal, allowZeroValueVal, unattendedDeviceVal, electronicCommerceVal, allowCnpBettingVal, accountId, pinpadCardTypeVal);


        }

        /// <summary>
        /// Logs the payment device in with credentials sent in the message itself, unlike
        /// PAYMENTLOGIN_PROTECTED.
        /// </summary>
        public void MessageReceivedPaymentLogin(Message message)
        {

            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var user = message.MessageParameters["USERID"].Value;
            var pw = message.MessageParameters["PASSWORD"].Value;
            var opts = message.MessageParameters["OPTIONS"].Value;

            var dev = device as Devices.ISupportsPayment;

            if (dev != null)
                dev.Login(user, pw, opts);
        }

        /// <summary>
        /// Logs out the addressed payment device.
        /// </summary>
        public void MessageReceivedPaymentLogout(Message message)
        {

            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.ISupportsPayment;

            if (dev != null)
                dev.Logout();
        }

        /// <summary>
        /// Asks the payment device to cancel its current payment.
        /// </summary>
        public void MessageRecievedCancelPayment(Message message)
        {

            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId) as Devices.ISupportsPayment;

            if (dev != null)
                dev.CancelPayment();
        }

        /// <summary>
        /// Builds the gate list from the message's parameters and hands it to the addressed gate
        /// device.
        /// </summary>
        public void MessageReceivedSendGateList(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var gateItemList = new List<Devices.GateItem>();

            // Every parameter becomes a gate, so this message must carry no other parameters. For
            // example "1"="True" and "2"="False" give gate 1 marked as exit and gate 2 not. A
            // value that is not boolean text throws FormatException.
            foreach (var parameter in message.MessageParameters)
            {
                var gateItem = new Devices.GateItem();
                gateItem.GateNumber = parameter.Name;
                gateItem.IsExit = Convert.ToBoolean(parameter.Value);
                gateItemList.Add(gateItem);
            }

            var dev = device as Devices.ISupportsGateOpening;

            if (dev != null)
                dev.ProcessGateList(gateItemList);
        }

        /// <summary>
        /// Both GATENUMBER and GATE_RELEASE_IMMEDIATELY are required, and the latter must be
        /// boolean text.
        /// </summary>
        public void MessageReceivedOpenGateWithReleaseOption(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var gateNumber = message.MessageParameters["GATENUMBER"].Value;

            var releaseImmediately = Convert.ToBoolean(message.MessageParameters["GATE_RELEASE_IMMEDIATELY"].Value);

            OpenGateWithReleaseOption(device, gateNumber, releaseImmediately);

        }

        /// <summary>
        /// Asks the payment device for a card token. Only the cardholder-not-present flag is
        /// converted; the other values go through as text.
        /// </summary>
        public void MessageReceivedRequestToken(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var merchantAccount = message.MessageParameters["MERCHANTACCOUNTNUMBER"].Value;
            var merchantRef = message.MessageParameters["MERCHANTREFERENCE"].Value;
            var notPresent = message.MessageParameters["CARDHOLDERNOTPRESENT"].Value;
            var accountId = message.MessageParameters["ACCOUNTID"].Value;

            bool cardHolderNotPresentVal = Convert.ToBoolean(notPresent);

            var dev = device as Devices.ISupportsPayment;

            if (dev != null)
                dev.RequestToken(merchantAccount, merchantRef, accountId, cardHolderNotPresentVal);
        }

        /// <summary>
        /// PAYMENTDATA is passed unchanged to a device that implements IStoresPaymentData.
        /// </summary>
        public void MessageReceivedPrintPaymentData(Message message)
        {
            var dev = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var payData = message.MessageParameters["PAYMENTDATA"].Value;

            var supportsPaymentDataDev = dev as Devices.IStoresPaymentData;

            if (supportsPaymentDataDev != null)
                supportsPaymentDataDev.RequestPrintPaymentData(payData);
        }

        /// <summary>
        /// AMOUNT is parsed with Convert.ToDecimal and so follows the current culture. A parse
        /// failure throws before the device is called.
        /// </summary>
        public void MessageReceivedPaymentVoid(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var orderId = message.MessageParameters["ORDERID"].Value;
            var transactionNumber = message.MessageParameters["TRANNO"].Value;
            var amount = Convert.ToDecimal(message.MessageParameters["AMOUNT"].Value);
            var notPresent = Convert.ToBoolean(message.MessageParameters["CARDHOLDERNOTPRESENT"].Value);

            var dev = device as Devices.ISupportsPayment;

            if (dev != null)
                dev.RequestPaymentVoid(orderId, transactionNumber, amount, notPresent);

        }

        /// <summary>
        /// A request for a GateKicker device is sent to whichever GateKicker in the collection owns
        /// the gate number. Any other device is called directly if it supports gates.
        /// </summary>
        private void OpenGateWithReleaseOption(Devices.Device device, string gateNumber, bool releaseImmediately)
        {
            if (device is Devices.GateKicker)
            {
                foreach (var item in m_DeviceCollection)
                {
                    var gate = item as Devices.ISupportsGateOpening;
                    if (gate != null)
                    {

                        // The first GateKicker reporting the number wins. For example, with two
                        // units where the second owns gate "5", a request addressed to the first
                        // still opens gate 5 through the second.
                        if ((item is Devices.GateKicker) && gate.HasGateNumber(gateNumber))
                        {
                            gate.OpenGateWithReleaseOption(gateNumber, releaseImmediately);
                            // Returns after the first match. When no unit owns the number, nothing
                            // opens and nothing is reported.
                            return;
                        }
                    }
                }
            }
            else
            {
                var gate = device as Devices.ISupportsGateOpening;
                if (gate != null)
                    gate.OpenGateWithReleaseOption(gateNumber, releaseImmediately);
            }
        }

        /// <summary>
        /// Same routing as OpenGateWithReleaseOption, but for a plain open.
        /// </summary>
        private void OpenGate(Devices.Device device, string gateNumber)
        {
            if (device is Devices.GateKicker)
            {
                foreach (Devices.Device item in m_DeviceCollection)
                {
                    var gate = item as Devices.ISupportsGateOpening;
                    if (gate != null)
                    {
                        if ((item is Devices.GateKicker) && gate.HasGateNumber(gateNumber))
                        {
                            gate.OpenGate(gateNumber);
                            return;
                        }
                    }
                }
            }
            else
            {
                var gate = device as Devices.ISupportsGateOpening;
                if (gate != null)
                    gate.OpenGate(gateNumber);
            }

        }



        /// <summary>
        /// Prints the STICKYLABELSTEXT text on a device that implements IStickyLabelPrinter.
        /// </summary>
        public void MessageReceivedRequestStickyLabels(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var stickyLabels = message.MessageParameters["STICKYLABELSTEXT"].Value;

            var supportsStickyLabelDev = device as Devices.IStickyLabelPrinter;

            if (supportsStickyLabelDev != null)
                supportsStickyLabelDev.Print(stickyLabels);
        }
        #endregion

        #region "DeviceManager Events"


        #region "Race condition on subject CONNECT"
        /// <summary>
        /// All three parameters are optional. The two names default to an empty string, and retry
        /// stays off unless RETRYPAYMENTMSG is present.
        /// </summary>
        private void ConnectInitRecieved(Message msg)
        {
            _citrixServerName = msg.MessageParameters["SERVERNAME"] == null ? "" : msg.MessageParameters["SERVERNAME"].Value;
            _citrixLoginName = msg.MessageParameters["WINLOGINNAME"] == null ? "" : msg.MessageParameters["WINLOGINNAME"].Value;
            // When RETRYPAYMENTMSG is present it must be boolean text, or Convert.ToBoolean
            // throws.
            _retryPaymentMessage = msg.MessageParameters["RETRYPAYMENTMSG"] != null && Convert.ToBoolean(msg.MessageParameters["RETRYPAYMENTMSG"].Value);
        }

        private void MessageRecievedPaymentMessageAck(Message message)
        {
            if (!_retryPaymentMessage)
                return;

            var theMsgId = message.MessageParameters["ACKMSGID"];
            // new Guid throws FormatException for malformed ACKMSGID text.
            var theMsgGuid = theMsgId == null || string.IsNullOrEmpty(theMsgId.Value) ? Guid.Empty : new Guid(message.MessageParameters["ACKMSGID"].Value);

            // Clears only a stored message whose id matches, so acknowledgements of older messages
            // change nothing. The timer may stay on; its next tick finds null and does nothing.
            lock (_paymentMessagePreviousLock)
            {
                if (_paymentMessagePrevious != null && _paymentMessagePrevious.MsgId == theMsgGuid)
                    _paymentMessagePrevious = null;
            }
        }
        #endregion

        /// <summary>
        /// Hands the scan job to an IScansDocument device. The upload target, file name, type,
        /// colour mode, size bounds and options all come from the message.
        /// </summary>
        public void MessageReceivedScanDocument(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var uniqueId = message.MessageParameters["UNIQUEDOCSCANID"].Value;
            var fileUploadUrl = message.MessageParameters["UPLOADURL"].Value;
            var filename = message.MessageParameters["FILENAME"].Value;
            var mimeType = message.MessageParameters["MIMETYPE"].Value;
            var bAndW = Convert.ToBoolean(message.MessageParameters["BLACKANDWHITE"].Value);
            var options = message.MessageParameters["OPTIONS"].Value;
            // Size bounds are parsed as Int64 and must be numeric text.
            var minSize = Convert.ToInt64(message.MessageParameters["MINSIZEBYTES"].Value);
            var maxSize = Convert.ToInt64(message.MessageParameters["MAXSIZEBYTES"].Value);

            var dev = device as Devices.IScansDocument;
            if (dev != null)
            {
                dev.ScanDocument(uniqueId, fileUploadUrl, filename, mimeType, bAndW, minSize, maxSize, options);
            }
        }


        /// <summary>
        /// Passes the COMMAND text to the payment device; its result comes back through
        /// OnCustomCommandCallBack.
        /// </summary>
        public void MessageReceivedRequestCustomCommand(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            var command = message.MessageParameters["COMMAND"].Value;

            var dev = device as Devices.ISupportsPayment;
            if (dev != null)
            {
                dev.RequestCustomCommand(command);
            }
        }

        /// <summary>
        /// Echoes TOKENID under DEVICE_NONE so the client can pair the reply with its query.
        /// </summary>
        async private void QueryStatusRecieved(Message msg)
        {
            var cid = msg.MessageParameters["TOKENID"].Value;

            var mb = new Message(MessageConstants.DEVICE_NONE, "QUERYCONNECTIONSTATUSACK");
            mb.MessageParameters.Add(new MessageParameter("TOKENID", cid));

            await SendMessageAsync(mb);
        }
        #region "Connection Received Events"


        /// <summary>
        /// A missing REDIRECTBARCODETOPOS turns redirect off; a present one must be boolean text.
        /// </summary>
        async private void SetBarcodeScannerMode(Message message)
        {
            var redirectParameter = message.MessageParameters["REDIRECTBARCODETOPOS"];

            var mode = redirectParameter != null && Convert.ToBoolean(redirectParameter.Value);

            await SetRedirectBarcodeToPosAsync(mode);
        }

        /// <summary>
        /// Announces every device as a NEWDEVICE message to the program that asked. An empty
        /// collection sends nothing.
        /// </summary>
        async private Task SendDevicesAsync(Message message)
        {

            foreach (Devices.Device device in m_DeviceCollection)
            {
                // Outside browser mode a Pelnorex device is announced under the driver name
                // "Nortech". In browser mode the real type name is always used.
                var devType = device is Devices.Pelnorex ? "Nortech" : device.GetType().Name;

                if (_torradorDeviceService.BrowserConnectionEnabled)
                {
                    devType = device.GetType().Name;
                }
                // Replace removes every occurrence of "Driver", so a type named DriverAbc is
                // announced as Abc.
                devType = devType.Replace("Driver", "");

                Message msg = new Message(MessageConstants.DEVICE_NONE, "NEWDEVICE");
                msg.MessageParameters.Add(new MessageParameter("ID", device.DeviceId.ToString()));
                msg.MessageParameters.Add(new MessageParameter("DRIVER", devType));

                // The reply goes to the PROGRAMNAME sender. When that parameter is missing, null
                // is passed on and the communicator decides where the message goes.
                var senderName = message.GetParameterValueOrNull("PROGRAMNAME");
                // Gate and payment devices also carry the device's own description under
                // DEVICEDETAIL.
                if (device is Devices.ISupportsGateOpening)
                {
                    msg.MessageParameters.Add(new MessageParameter("DEVICEDETAIL", device.GetDeviceDescription()));
                }
                if (device is Devices.ISupportsPayment)
                {
                    msg.MessageParameters.Add(new MessageParameter("DEVICEDETAIL", device.GetDeviceDescription()));
                }
                await SendMessageAsync(msg, senderName);

            }
        }

        /// <summary>
        /// The acknowledgement gets the same reply as REQUESTDEVICES, addressed to the same sender.
        /// </summary>
        private async Task ConnectRecievedAsync(Message message)
        {
            await MessageReceivedRequestDevicesAsync(message);
        }

        /// <summary>
        /// Writes the redirect flag under the semaphore. The release in finally keeps the semaphore
        /// usable for the next call.
        /// </summary>
        async private Task SetRedirectBarcodeToPosAsync(bool redirect)
        {
            try
            {
                await _redirectBarcodeToPosSemaphore.WaitAsync();
                _redirectBarcodeToPos = redirect;
            }
            finally
            {
                _redirectBarcodeToPosSemaphore.Release();
            }
        }


        #endregion


        #region Payment Login Using Configuration: 

        /// <summary>
        /// Logs the payment device in with credentials fetched from the server for this
        /// workstation, so none travel in the message. Every failure is reported to the client as
        /// PAYMENTERROR.
        /// </summary>
        async private Task MessageReceivedPaymentLoginProtectedAsync(Message message)
        {
            Devices.Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            var paymentDevice = device as Devices.ISupportsPayment;

            if (paymentDevice == null)
            {
                // DEVICE_NONE is used because no payment device matched.
                await SendPaymentErrorOnLoginAsync(MessageConstants.DEVICE_NONE, "Payment device not found");
                return;
            }

            try
            {
                var registerInfo = _torradorDeviceService.GetRegisterationInfoOrThrow();

                // Credentials are looked up by the registered workstation guid; a missing
                // registration throws into the catch below.
                var result = await _torradorDeviceService.GetPaymentDeviceConfigurationAsync(registerInfo.WorkstationLocationGuid.Value);

                // A server-reported error is passed to the client as PAYMENTERROR with that text,
                // and no login is tried.
                if (result.ErrorMessage.ContainsData())
                {
                    await SendPaymentErrorOnLoginAsync(message.DeviceId, result.ErrorMessage);
                    return;
                }

                paymentDevice.Login(result.UserName, result.Password, result.Options);

            }
            catch (Exception ex)
            {
                // Any exception, including a missing registration, reaches the client prefixed
                // "Error:".
                await SendPaymentErrorOnLoginAsync(message.DeviceId, "Error:" + ex.Message);
            }


        }

        /// <summary>
        /// Also used when saving payment data fails, not only for login errors.
        /// </summary>
        async private Task SendPaymentErrorOnLoginAsync(int deviceId, string errorMessage)
        {
            var msg = new Message(deviceId, "PAYMENTERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", errorMessage));
            await SendMessageAsync(msg);
        }

        #endregion

        #region "Event handlers for Device Events"

        /// <summary>
        /// The image bytes are sent as base64 in PHOTODATA.
        /// </summary>
        async private void Device_OnPhotoReceived(object sender, PhotoReceivedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PHOTO");
            var photoData = Convert.ToBase64String(e.Image);

            msg.MessageParameters.Add(new MessageParameter("PHOTODATA", photoData));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Passes the device's error text to the client as PHOTOERROR.
        /// </summary>
        async private void Device_OnPhotoError(object sender, PhotoErrorEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PHOTOERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// A PHOTOCANCELLED message with no parameters.
        /// </summary>
        async private void Device_OnPhotoCancelled(object sender, PhotoCancelledEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PHOTOCANCELLED");

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// PAYMENTRECEIVED is one of the subjects Communicator_OnMessageSentAsync keeps for a
        /// single retry. Amounts are converted with Convert.ToString, which follows the current
        /// culture.
        /// </summary>
        async private void Device_OnPaymentProcessed(object sender, PaymentProcessedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PAYMENTRECEIVED");

            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONVALUE", Convert.ToString(e.TransactionValue)));
            msg.MessageParameters.Add(new MessageParameter("CASHBACKVALUE", Convert.ToString(e.CashbackValue)));
            msg.MessageParameters.Add(new MessageParameter("GRATUITYVALUE", Convert.ToString(e.GratuityValue)));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.AsString()));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Sends every refused-payment field plus the result code. PAYMENTREFUSED is also kept for
        /// retry.
        /// </summary>
        async private void Device_OnPaymentRefused(object sender, PaymentRefusedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PAYMENTREFUSED");

            // The enum becomes its integer text, so a member with value 5 is sent as "5".
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONRESULT", Convert.ToString(Convert.ToInt32(e.OciusTransactionResult))));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONVALUE", Convert.ToString(e.TransactionValue)));
            msg.MessageParameters.Add(new MessageParameter("CASHBACKVALUE", Convert.ToString(e.CashbackValue)));
            msg.MessageParameters.Add(new MessageParameter("GRATUITYVALUE", Convert.ToString(e.GratuityValue)));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.AsString()));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            // This key is mixed case, unlike the rest, and clients must match it exactly.
            msg.MessageParameters.Add(new MessageParameter("ErrorString", e.ErrorString));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// PAYMENTERROR is not in the retry set, so it is sent once.
        /// </summary>
        async private void Device_OnPaymentError(object sender, PaymentErrorEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PAYMENTERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Passes the scanner's error text to the client as BARCODEERROR.
        /// </summary>
        async private void Device_OnBarcodeError(object sender, BarcodeErrorEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "BARCODEERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// PAYMENTCANCELLED is in the retry set; the device's reason goes under ERRORMSG.
        /// </summary>
        async private void m_DeviceCollection_OnPaymentCancelled(object sender, PaymentCancelledEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PAYMENTCANCELLED");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// TOKENGENERATED is in the retry set. The generated token goes last, under GENERATEDTOKEN.
        /// </summary>
        async private void m_DeviceCollection_OnTokenGenerated(object sender, TokenGeneratedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "TOKENGENERATED");

            msg.MessageParameters.Add(new MessageParameter("CARDNUMBER", e.CardNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.AsString()));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            msg.MessageParameters.Add(new MessageParameter("GENERATEDTOKEN", e.GeneratedToken));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// TOKENREFUSED is in the retry set and uses the same integer conversion for
        /// TRANSACTIONRESULT as a refused payment.
        /// </summary>
        async private void m_DeviceCollection_OnTokenRefused(object sender, TokenRefusedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "TOKENREFUSED");

            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONRESULT", Convert.ToString(Convert.ToInt32(e.OciusTransactionResult))));
            msg.MessageParameters.Add(new MessageParameter("CARDNUMBER", e.CardNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.AsString()));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            msg.MessageParameters.Add(new MessageParameter("ErrorString", e.ErrorString));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// In browser mode the data goes to the server through SaveCardPaymentAsync and the client
        /// gets no message. Otherwise it is sent as SAVEPAYMENTDATA.
        /// </summary>
        async private void m_DeviceCollection_OnSavePaymentData(object sender, SavePaymentDataEventArgs e)
        {
            if (_torradorDeviceService.BrowserConnectionEnabled)
            {
                await SaveCardPaymentAsync(e);
                return;
            }

            Message msg = new Message(e.Device.DeviceId, "SAVEPAYMENTDATA");

            msg.MessageParameters.Add(new MessageParameter("PAYMENTDATA", e.Contents));
            msg.MessageParameters.Add(new MessageParameter("ORDERID", e.OrderId));
            msg.MessageParameters.Add(new MessageParameter("TRANNO", e.TranNo));
            msg.MessageParameters.Add(new MessageParameter("DATETIME", e.DateTime.AsString()));
            msg.MessageParameters.Add(new MessageParameter("APPROVED", Convert.ToString(e.Approved)));
            // A null Total becomes an empty string; 12.5 becomes "12.5" under a culture that uses
            // "." as decimal separator.
            msg.MessageParameters.Add(new MessageParameter("AMOUNT", !e.Total.HasValue ? "" : Convert.ToString(e.Total)));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthCode));
            msg.MessageParameters.Add(new MessageParameter("ISRECOVERED", Convert.ToString(e.IsRecovered)));
            msg.MessageParameters.Add(new MessageParameter("TRANTYPE", e.TransactionType ?? ""));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTREFERENCE", e.MerchantRef ?? ""));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId ?? string.Empty));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// TOKENGENERATEDPARTIALLY is in the retry set; IsCreditCard is sent as "True" or "False".
        /// </summary>
        async private void m_DeviceCollection_OnTokenGeneratedPartially(object sender, TokenGeneratedPartiallyEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "TOKENGENERATEDPARTIALLY");

            msg.MessageParameters.Add(new MessageParameter("TRANNO", e.TransactionNo));
            msg.MessageParameters.Add(new MessageParameter("ORDERID", e.OrderId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("ISCREDITCARD", Convert.ToString(e.IsCreditCard)));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// PAYMENTVOIDPROCESSED is not in the retry set, so a lost send is not repeated.
        /// </summary>
        async private void m_DeviceCollection_OnPaymentVoidProcessed(object sender, PaymentVoidProcessedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PAYMENTVOIDPROCESSED");

            msg.MessageParameters.Add(new MessageParameter("TRANNO", e.TransactionNo));
            msg.MessageParameters.Add(new MessageParameter("SUCCESS", Convert.ToString(e.Success)));
            msg.MessageParameters.Add(new MessageParameter("ORDERID", e.OrderId));
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.ErrorMessage));

            await SendMessageAsync(msg);

        }


        /// <summary>
        /// Passes the result of a REQUESTCUSTOMCOMMANDONPAYMENTDEVICE request back to the client,
        /// with ISERROR as "True" or "False".
        /// </summary>
        private async void M_DeviceCollection_OnCustomCommandCallBack(object sender, CustomCommandCallBackEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "CUSTOMCOMMANDONPAYMENTDEVICECALLBACK");

            msg.MessageParameters.Add(new MessageParameter("ISERROR", Convert.ToString(e.IsError)));
            msg.MessageParameters.Add(new MessageParameter("MESSAGE", e.Message));

            await SendMessageAsync(msg);
        }

        #endregion

        #endregion

        /// <summary>
        /// Only asks the communicator to shut down its link.
        /// </summary>
        async public Task ClearGracefullyAsync()
        {
            await m_Communicator.ShutDownAsync();
        }

        /// <summary>
        /// Communicator errors are only logged, as the error type, data, exception message with
        /// stack trace and inner message, each on its own line. A null exception leaves those lines
        /// empty.
        /// </summary>
        private async Task Communicator_OnErrorOccurredAsync(object sender, ErrorOccurredEventArgs args)
        {
            var errorMessage = args.ErrorType + Environment.NewLine
                + args.Data + Environment.NewLine
                + (args.Error == null ? "" : args.Error.Message + args.Error.StackTrace) + Environment.NewLine
                + (args.Error?.InnerException == null ? "" : " INNER" + args.Error.InnerException.Message);

            SharedUtilities.AddToLogFile(DateTime.Now.ToString() + Environment.NewLine + errorMessage);

            // Awaits a completed task so the method fits the async handler signature without real
            // awaiting.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Progress updates go to the client as they come and are not kept for retry.
        /// </summary>
        async private void m_DeviceCollection_OnPaymentProgress(object sender, PaymentProgressEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "PAYMENTPROGRESS");

            msg.MessageParameters.Add(new MessageParameter("PAYMENTPROGRESSNORETURN", Convert.ToString(e.NoReturn)));
            msg.MessageParameters.Add(new MessageParameter("PAYMENTPROGRESSMESSAGE", e.Message));

            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Passes the scanner's error text to the client as DOCUMENTSCANERROR.
        /// </summary>
        async private void m_DeviceCollection_OnDocumentScanError(object sender, DocumentScanErrorEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "DOCUMENTSCANERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Error));
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// A DOCUMENTSCANCANCELLED message with no parameters.
        /// </summary>
        async private void m_DeviceCollection_OnDocumentScanCancelled(object sender, DocumentScanCancelledEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "DOCUMENTSCANCANCELLED");
            await SendMessageAsync(msg);

        }

        /// <summary>
        /// Only the unique id goes back to the client; the document itself is handled by the device
        /// through the upload URL given in SCANDOCUMENT.
        /// </summary>
        async private void m_DeviceCollection_OnDocumentScanned(object sender, DocumentScannedEventArgs e)
        {

            Message msg = new Message(e.Device.DeviceId, "DOCUMENTSCANNED");

            msg.MessageParameters.Add(new MessageParameter("UNIQUEDOCSCANID", e.UniqueDocId));

            await SendMessageAsync(msg);
        }

        /// <summary>
        /// Runs after each successful send. It stores payment results for retry first and then
        /// tells OnMessageSent subscribers.
        /// </summary>
        public async Task Communicator_OnMessageSentAsync(object sender, Message message)
        {
            switch (message.Subject)
            {
                // Only these result subjects are retried. Errors, progress, save-data and void
                // results are sent once.
                case "PAYMENTREFUSED":
                case "TOKENCANCELLED":
                case "TOKENGENERATED":
                case "PAYMENTCANCELLED":
                case "PAYMENTRECEIVED":
                case "TOKENGENERATEDPARTIALLY":
                case "TOKENREFUSED":

                    SetPaymentMessageForRetry(message);
                    break;

            }

            await OnMessageSent.InvokeAsync(this, message);


        }

        /// <summary>
        /// Same instance that GetCommunicator returns.
        /// </summary>
        public CommunicatorBase Communicator
        {
            get { return m_Communicator; }
        }

        /// <summary>
        /// Assigning a new collection leaves the event subscriptions on the original one made in
        /// the constructor.
        /// </summary>
        public DeviceCollection Devices
        {
            get { return m_DeviceCollection; }
            set { m_DeviceCollection = value; }
        }


        /// <summary>
        /// All outgoing messages go through the communicator; a null user is passed through
        /// unchanged. A failed send ends here: the communicator has already reported it through
        /// OnErrorOccurred, and the device handlers that send are async void on the devices' threads.
        /// </summary>
        async private Task SendMessageAsync(Message message, string user = null)
        {
            try
            {
                await m_Communicator.SendMessageAsync(message, user);
            }
            catch
            {
            }
        }



        /// <summary>
        /// Resends the stored payment result once. Because the resent copy has IsRetry set, its own
        /// sent callback does not store it again.
        /// </summary>
        private async void PaymentRetryTimer_Tick(object sender, EventArgs e)
        {
            // Disabled first, so each enable gives a single tick.
            _paymentRetryTimer.Enabled = false;

            // Read without the lock. The lock below compares against this same reference before
            // clearing.
            var resent = _paymentMessagePrevious;
            if (resent != null)
            {
                resent.IsRetry = true;

                await SendMessageAsync(resent);

                // Cleared after the resend, so only one retry happens per original message even if
                // no acknowledgement ever arrives. A newer message stored meanwhile is kept for its
                // own retry.
                lock (_paymentMessagePreviousLock)
                {
                    if (_paymentMessagePrevious == resent)
                        _paymentMessagePrevious = null;
                }

                // Logs each retry with a timestamp.
                SharedUtilities.AddToLogFile(DateTime.Now.ToString() + " Retrying payment message");

            }

        }

        /// <summary>
        /// Stores a copy of a sent payment result and starts the three-second timer. For example, a
        /// result sent at t=0 and acknowledged at t=1 is cleared and the tick at t=3 does nothing;
        /// with no acknowledgement it is resent once at t=3.
        /// </summary>
        private void SetPaymentMessageForRetry(Message msg)
        {

            // Resends are never stored again, which keeps retries to one per original message.
            if (msg.IsRetry) return;

            if (_retryPaymentMessage)
            {
                lock (_paymentMessagePreviousLock)
                {
                    // Replaces any message still pending, so only the latest payment result is
                    // retried when two are sent within the interval.
                    _paymentMessagePrevious = Message.Copy(msg);
                    _paymentRetryTimer.Enabled = true;
                }
            }

        }


        /// <summary>
        /// Returns the same communicator as the Communicator property.
        /// </summary>
        public CommunicatorBase GetCommunicator()
        {
            return m_Communicator;
        }

        /// <summary>
        /// The client string is turned into an application name by GetAppNameFromClient for a
        /// "disconnected" notice.
        /// </summary>
        private Task CommunicatorStatus_OnClientRemovedAsync(object sender, string args)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs(args.GetAppNameFromClient() + " disconnected"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same conversion as the removal handler, but for a "connected" notice.
        /// </summary>
        private Task CommunicatorStatus_OnClientAddedAsync(object sender, string args)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs(args.GetAppNameFromClient() + " connected"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Connected, disconnected and reconnecting each raise a notice; any other status raises
        /// nothing.
        /// </summary>
        private Task CommunicatorStatus_OnConnectionStatusChangedAsync(object sender, HubConnectionStatus args)
        {
            if (args == HubConnectionStatus.Connected)
                OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("Connected with Hub"));
            else if (args == HubConnectionStatus.Disconnected)
                OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("Disconnected from Hub"));
            else if (args == HubConnectionStatus.Reconnecting)
                OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("Reconnecting with Hub"));

            return Task.CompletedTask;
        }
    }
}
