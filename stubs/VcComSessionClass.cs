// Stand-in for the VcCom session COM class (VCCOMLib.VcComSessionClass, Citrix virtual channel COM),
// which cannot be had here. It carries text between this program and a peer over loopback TCP:
// SendToName goes out as "SEND <toName> <base64 text>" lines, and each "RECV <fromName> <fromId>
// <base64 text>" line from the peer raises VcComReceive on the thread that created the session, as a
// COM event would. The peer's address comes from TORRADOR_VCCOM_PEER (host:port); without a peer the
// constructor fails, as creating the COM class fails where VcCom is not installed.
// The POS side of the channel is stubs/vccom_peer.py.
using System.Net.Sockets;
using System.Text;

namespace VCCOMLib
{
    public class VcComSessionClass : _IVcComSessionEvents_Event
    {
        public const string PeerVariable = "TORRADOR_VCCOM_PEER";

        private readonly TcpClient _tcp;
        private readonly StreamWriter _writer;
        private readonly SynchronizationContext _context;

        public event _IVcComSessionEvents_VcComReceiveEventHandler VcComReceive;

        public VcComSessionClass()
        {
            var peer = Environment.GetEnvironmentVariable(PeerVariable);
            if (string.IsNullOrWhiteSpace(peer))
            {
                throw new System.Runtime.InteropServices.COMException("No VcCom channel (" + PeerVariable + " is not set)");
            }

            var parts = peer.Split(':');
            _tcp = new TcpClient(parts[0], int.Parse(parts[1]));
            var stream = _tcp.GetStream();
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            _context = SynchronizationContext.Current;

            var reader = new StreamReader(stream, Encoding.UTF8);
            new Thread(() => Receive(reader)) { IsBackground = true, Name = "VcCom stand-in" }.Start();
        }

        public void SendToName(string toName, string message)
        {
            lock (_writer)
            {
                _writer.WriteLine("SEND " + toName + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
            }
        }

        private void Receive(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(' ');
                    if (parts.Length != 4 || parts[0] != "RECV")
                    {
                        continue;
                    }

                    var text = Encoding.UTF8.GetString(Convert.FromBase64String(parts[3]));
                    if (_context != null)
                    {
                        _context.Send(_ => VcComReceive?.Invoke(parts[1], parts[2], text), null);
                    }
                    else
                    {
                        VcComReceive?.Invoke(parts[1], parts[2], text);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
