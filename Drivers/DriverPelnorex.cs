/*
 * Bridges a networked access-control client to the device manager's barcode and gate interfaces.
 * `DeviceInitialize` builds the client from the connection settings and a devices file, subscribes
 * to its events, starts a cleanup timer and connects, tearing everything down again if the
 * connection fails. Each card identification request is either answered at once for exit gates or
 * recorded in `_links` as the device's pending request with a deadline, and raised as a barcode
 * whose source is the device id. A later `OpenGate` or `OpenGateWithReleaseOption` with that id
 * answers the pending request. The timer denies any request still unanswered after the timeout.
 * Gate exit flags come from `ProcessGateList`, and both reading and replacing that list happen
 * under a lock.
 */
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex;
using Torrador.DeviceManager.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverPelnorex : Pelnorex, IDriver, IHasExtraConfig, IProvidesBarcodes, ISupportsNotifyMessage
    {
        public const string Default_Devices_File = "pelnorex_devices.xml";
        /// <summary>
        /// Compared as a string with the request's `AntennaNumber`.
        /// </summary>
        public const string Antenna_2 = "2";

        public event NotifyUserMessageHandler OnNotifyMessage;
        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;

        private Timer _timerCleanup;
        /// <summary>
        /// Holds at most one pending request per device id, with its deadline; a `RequestId` of
        /// `Guid.Empty` marks the device as having nothing awaiting an answer.
        /// </summary>
        private DeviceRequestLinkCollection _links = new DeviceRequestLinkCollection();
        /// <summary>
        /// Milliseconds a request may wait for an answer before the cleanup tick denies it.
        /// </summary>
        private int _timeout = 2500;

        /// <summary>
        /// With a 500 ms tick, a request is denied roughly 2500 to 3000 ms after it arrives.
        /// </summary>
        private int _intervalCleanup = 500;
        /// <summary>
        /// Guards `_gates`, which `SetGates` replaces and the card request handler reads through
        /// `GetGatesSafe`.
        /// </summary>
        private object _gatesLock = new object();
        private List<GateItem> _gates;
        private PelnorexClient _pelnorexClient;
        
        public void SetGates(List<GateItem> gates)
        {
            lock (_gatesLock)
            {
                // Stores the caller's list reference, not a copy.
                _gates = gates;
            }
        }

        public List<GateItem> GetGatesSafe()
        {
            lock (_gatesLock)
            {
                // Hands back a new list so callers iterate without holding the lock; a null
                // `_gates` yields an empty list rather than null.
                var itms = new List<GateItem>();

                if (_gates == null)
                {
                    return itms;
                }

                foreach (var gt in _gates)
                {
                    itms.Add(gt);
                }

                return itms;
            }
        }

        public void DeviceInitialize()
        {
            // `getConfiguredDevicesFileFullName` may throw `DriverInitialisationFailure` here,
            // before any handler or timer exists.
            _pelnorexClient = new PelnorexClient(IpAddress, Port, Password, ClientName, getConfiguredDevicesFileFullName());

            _pelnorexClient.ErrorOccurred += _client_ErrorOccurred;
            _pelnorexClient.ClientDisconnected += _client_ClientDisconnected;
            _pelnorexClient.CardIdentificationRequest += _client_CardIdentificationRequest;
            _pelnorexClient.CardDetected += _client_CardDetected;
            _pelnorexClient.InitializationStepOccurred += _pelnorexClient_InitializationStepOccurred;

            // A Windows Forms timer raises `Tick` through the message loop of the thread that
            // created it, so cleanup only runs if that thread pumps messages.
            _timerCleanup = new Timer();
            _timerCleanup.Tick += _timerCleanup_Tick;
            _timerCleanup.Interval = _intervalCleanup;
            _timerCleanup.Enabled = true;

            try
            {
                // A false return and a thrown exception both lead to `DeviceTerminate` disposing
                // the timer and client before the failure is rethrown.
                if (!_pelnorexClient.Connect())
                {
                    throw new DriverInitialisationFailure(string.Format(Strings.PELNOREX_CONNECTIONFAILURE, IpAddress, Port));
                }
            }
            catch (DriverInitialisationFailure)
            {
                DeviceTerminate();
                // Rethrown unchanged so its own message is not wrapped into the generic one below.
                throw;
            }
            catch (Exception ex)
            {
                DeviceTerminate();
                throw new DriverInitialisationFailure(string.Format(Strings.PELNOREX_CONNECTIONFAILURE_GENERIC, IpAddress, Port, ex.Message));
            }
        }

        private void _pelnorexClient_InitializationStepOccurred(object sender, InitializationStepEventArgs e)
        {
            this.raiseNotifyClient("GAT Connect", e.Message);
        }

        private void _client_ClientDisconnected(object sender, EventArgs e)
        {
            raiseNotifyClient("GAT Connect", "Connection Lost");
        }

        private void _client_CardDetected(object sender, CardDetectedEventArgs e)
        {
            var cardNo = formatCardNo(e.CardNo);

            if (OnBarcodeReceived != null)
            {
                // Plain detections carry an empty device id and are not recorded in `_links`, so
                // nothing is answered or timed out for them.
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, cardNo, ""));
            }
        }

        private void _client_ErrorOccurred(object sender, Torrador.DeviceManager.ExternalFrameworks.Pelnorex.ErrorOccuredEventArgs e)
        {
            raiseNotifyClient("GAT Connect", e.Error);
        }

        private void _client_CardIdentificationRequest(object src, Torrador.DeviceManager.ExternalFrameworks.Pelnorex.CardIdentificationRequestEventArgs args)
        {
            // On exit gates these two cases are answered directly, and no barcode is raised for
            // them.
            if (isGateExit(args.DeviceId))
            {
                // The second antenna on an exit gate is allowed and released at once.
                if (args.AntennaNumber == Antenna_2) 
                {
                    //which is the second antenna on @ exit
                    //just allow them out
                    _pelnorexClient.SendCardIdentificationResponse(args.RequestId, true, TextExitAllowed, true);
                    return;
                }

                if (args.LockerInUse)
                {
                    //sanity check incase eventing missing or tardy..
                    _pelnorexClient.SendCardIdentificationResponse(args.RequestId, false, TextLockerInUse, false);
                    return;
                }
            }

            // Replaces any earlier pending request for this device; the deadline is a time of day,
            // so a request at 14:00:00.000 expires at 14:00:02.500.
            _links.SetLastRequest(args.DeviceId, args.RequestId, DateTime.Now.TimeOfDay.Add(TimeSpan.FromMilliseconds(_timeout)));

            var cardNo = formatCardNo(args.CardNo);

            if (OnBarcodeReceived != null)
            {
                // The device id goes out as the barcode source so that the handler can later pass
                // it back as the gate number to `OpenGate`.
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, cardNo, args.DeviceId));
            }
        }
        

        private void _timerCleanup_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled for the pass so it cannot be re-entered while the loop or the message
                // box is running; `finally` re-enables it even after an exception.
                _timerCleanup.Enabled = false;

                foreach (DeviceRequestLink link in _links)
                {
                    if (link.RequestId != Guid.Empty)
                    {
                        var ea = link.ExpiresAt;

                        if (ea.CompareTo(DateTime.Now.TimeOfDay) < 0)
                        {
                            // Denied without release. The private overload looks the link up again
                            // by device id and clears it, and the extra clear below leaves it
                            // empty as well, so each expired request is denied once.
                            SendCardIdentificationResponse(link.DeviceId, false, TextAccessDenied, false);
                            link.RequestId = Guid.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                _timerCleanup.Enabled = true;
            }
        }

        public void DeviceTerminate()
        {
            // Also reached from the failure paths of `DeviceInitialize`, where both fields may
            // already be set; the null checks cover calls made before initialization.
            _timerCleanup?.Dispose();
            _pelnorexClient?.Dispose();
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_PELNOREX;
        }

        public override string GetDeviceDetails()
        {
            return string.Format(Strings.DETAILS_PELNOREX, Port, IpAddress);
        }

        public override string GetDeviceDescription()
        {
            // `IpAddress` and `Port` joined by colons, with a trailing colon.
            return IpAddress + ":" + Port.ToString() + ":";
        }

        public string ExtraConfigLabel => "Configure";

        public void ExtraConfigure()
        {
            using (frmConfiguration frm = new frmConfiguration())
            {
                // The form receives the live client, which is null before `DeviceInitialize`.
                frm.InitializeMe(_pelnorexClient);
                frm.ShowDialog();
            }
        }

        #region Non Interface Implementations

        public override void OpenGate(string gateNumber)
        {
            // Answers the pending request of the device whose id is `gateNumber`: allowed, with
            // the entry text and immediate release.
            SendCardIdentificationResponse(gateNumber, true, TextEntryAllowed, true);
        }

        public override void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
        {
            // Same lookup as `OpenGate`, but with the exit text, and the caller decides whether to
            // release.
            SendCardIdentificationResponse(gateNumber, true, TextExitAllowed, releaseImmediately);
        }

        public override void ProcessGateList(List<GateItem> gts)
        {
            SetGates(gts);
        }

        public override bool HasGateNumber(string gateNumber)
        {
            // Every number is accepted here; whether anything is sent depends on a pending request
            // existing in `SendCardIdentificationResponse`.
            return true;
        }

        private void SendCardIdentificationResponse(string gateNumber, bool authroized, string texts, bool releaseImmediately)
        {
            DeviceRequestLink link = _links.GetLastRequest(gateNumber);

            Guid guid = link.RequestId;

            // Empty means the request was already answered, timed out or never received; then
            // nothing is sent, so an open command arriving after the timeout is dropped.
            if (guid != Guid.Empty)
            {
                _pelnorexClient.SendCardIdentificationResponse(guid, authroized, texts, releaseImmediately);

                link.RequestId = Guid.Empty;
            }
        }

        private string getConfiguredDevicesFileFullName()
        {
            string configuredDevicesFileFullName = SharedUtilities.GetPelnorexConfiguredDevicesFileFullName();

            try
            {
                // Only checks for the file and creates it empty when absent; any IO error becomes
                // `DriverInitialisationFailure`.
                if (!File.Exists(configuredDevicesFileFullName))
                {
                    // Create an empty file so that the driver doesn't crash
                    File.WriteAllText(configuredDevicesFileFullName, "");
                }
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(string.Format("Error accessing GAT file.Details {0}", ex.Message));
            }
        
            return configuredDevicesFileFullName;
        }

        private string formatCardNo(string cardNo)
        {
            // Decimal text to uppercase hexadecimal, for example "255" gives "FF" and "123456"
            // gives "1E240"; a null value converts to 0 and gives "0", while non-numeric or
            // out-of-range text throws inside the client's event handler.
            return Convert.ToInt64(cardNo).ToString("X");
        }

        private void raiseNotifyClient(string title, string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs(title, message));
            }
        }

        private bool isGateExit(string gateNumber)
        {
            List<GateItem> gtitems = GetGatesSafe();

            if (gtitems == null)
            {
                return false;
            }
            
            bool isExit = false;

            // The first gate with a matching number decides; an unknown device id counts as not an
            // exit, so its request goes down the normal pending path.
            foreach (var gtitem in gtitems)
            {
                if (gtitem.GateNumber == gateNumber)
                {
                    isExit = gtitem.IsExit;
                    break;
                }
            }

            return isExit;
        }
        #endregion
    }
}
