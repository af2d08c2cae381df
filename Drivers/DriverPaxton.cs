using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Legacy.Integrations;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Paxton Net2 doors through the legacy PaxtonClient: a card swiped at a door becomes a
    /// barcode with the door's number as the scanner number, and OpenGate opens that door.
    /// </summary>
    public class DriverPaxton : Devices.Paxton, IDriver
    {
        private PaxtonClient _client;

        public override event BarcodeReceivedHandler OnBarcodeReceived;

        /// <summary>
        /// Connects and logs in as LoginName; a failure to connect or log in throws. No door is
        /// monitored until the gate list arrives (ProcessGateList).
        /// </summary>
        public void DeviceInitialize()
        {
            _client = new PaxtonClient();
            _client.OnPaxtonCardSwipped += _client_OnPaxtonCardSwipped;
            _client.Connect(Host, Port, LoginName, Password, Logfile);
        }

        public void DeviceTerminate()
        {
            if (_client != null)
            {
                _client.OnPaxtonCardSwipped -= _client_OnPaxtonCardSwipped;
                _client.CleanUp();
                _client = null;
            }
        }

        /// <summary>
        /// The gates sent by the POS are the doors to watch.
        /// </summary>
        public override void ProcessGateList(List<GateItem> gates)
        {
            foreach (var gate in gates)
            {
                if (int.TryParse(gate.GateNumber, out var gateId))
                {
                    _client.MonitorGate(gateId);
                }
            }
        }

        public override void OpenGate(string gateNumber)
        {
            _client.OpenGate(int.Parse(gateNumber), GateOpenTime);
        }

        public override void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
        {
            OpenGate(gateNumber);
        }

        private void _client_OnPaxtonCardSwipped(object sender, PaxtonCardSwippedEventArgs args)
        {
            OnBarcodeReceived?.Invoke(this, new BarcodeReceivedEventArgs(this, Convert.ToString(args.CardNo), Convert.ToString(args.GateNo)));
        }
    }
}
