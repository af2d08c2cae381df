/*
 * Runs a single-client TCP server for a payment terminal link. Start binds a listening socket to a
 * local IPv4 address chosen by GetLocalIpAddress and begins an asynchronous accept.
 * OnClientConnection keeps the accepted socket as the one receiver, and WaitForData and
 * OnDataReceived then loop to reassemble incoming messages. Each message on the wire, in both
 * directions, is a two-byte big-endian length followed by that many payload bytes. Complete
 * incoming payloads are raised through MessageRecieved, and SendMessage frames outgoing text the
 * same way and raises MessageSent. Errors inside callbacks are logged and reported through
 * HostError or ClientDisconnected rather than thrown.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalPaymentsUKServiceHost
    {
        /// <summary>
        /// Message Recieved event
        /// </summary>
        public event MessageRecievedHandler MessageRecieved;

        /// <summary>
        /// Message sent event
        /// </summary>
        public event MessageSentHandler MessageSent;

        /// <summary>
        /// Client connceted event
        /// </summary>
        public event ClientConnectedHandler ClientConnected;

        /// <summary>
        /// Client disconnected event
        /// </summary>
        public event ClientDisconnectedHandler ClientDisconnected;

        /// <summary>
        /// Host listening event
        /// </summary>
        public event HostListeningHandler HostListening;

        /// <summary>
        /// Host error event
        /// </summary>
        public event HostErrorHandler HostError;

        /// <summary>
        /// An empty path turns logging off, and each log line opens, appends to and closes the
        /// file.
        /// </summary>
        string _logFile;

        private int _ipPort;
        private System.Net.Sockets.Socket m_Server;            // Our listening socket
        /// <summary>
        /// Close sets this and nothing in this class clears it, so after Close every accept
        /// callback returns at once.
        /// </summary>
        private bool m_Closed;
        /// <summary>
        /// This is the single connected client that SendMessage writes to, and a new accept
        /// replaces it.
        /// </summary>
        private System.Net.Sockets.Socket m_reciever;
        /// <summary>
        /// Created on the first WaitForData call and reused for every later receive.
        /// </summary>
        private System.AsyncCallback _pfnWorkerCallBack;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="logFile"></param>
        /// <param name="ipPort"></param>
        public GlobalPaymentsUKServiceHost(String logFile, Int32 ipPort)
        {
            _logFile = logFile;
            _ipPort = ipPort;
        }

        /// <summary>
        /// Starts listening
        /// </summary>
        public void Start()
        {
            // Without a suitable IPv4 address the host refuses to start instead of binding to some
            // other address.
            IPAddress ipAdd = this.GetLocalIpAddress();
            if(ipAdd == null)
            {
                throw new GlobalsPaymentsUKHostInitException("IpAddress not found");
            }

            System.Net.IPEndPoint ipEnd = new System.Net.IPEndPoint(ipAdd, _ipPort);

            // Create the listening socket...
            m_Server = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);

            try
            {
                m_Server.Bind(ipEnd);
            }
            catch(Exception ex)
            {
                AddLog("Start>>Exception>>" + ex.Message);
                throw new GlobalsPaymentsUKHostInitException(ex.Message, ex);
            }

            // Listen has to come after Bind and before the first BeginAccept, and the backlog of 1
            // allows a single pending connection.
            m_Server.Listen(1);

            this.StartListening();

            AddLog("Started>>" + ipAdd.ToString() + ":" + this._ipPort.ToString());
        }

        /// <summary>
        /// Listens for data
        /// </summary>
        public void StartListening()
        {
            // This begins exactly one accept. OnClientConnection does not begin another, so a
            // further client is accepted only after StartListening is called again.
            m_Server.BeginAccept(new AsyncCallback(OnClientConnection), null);
            AddLog("StartListening>>");
        }

        /// <summary>
        /// Sends a message
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(String message)
        {
            AddLog("SendMessage>>" + message);
            // With no client connected, the message is logged and dropped without error, and
            // MessageSent is not raised.
            if(this.m_reciever == null)
            {
                AddLog("SendMessage>>end");
                return;
            }
            byte[] sendByteArray = Encoding.ASCII.GetBytes(message);

            // The first two bytes carry the payload length, high byte first, so a 300-byte payload
            // gives 0x01 0x2C. The third, zero byte is overwritten when the payload is copied in
            // at offset 2.
            byte[] lenBytes = new byte[]
            {
                (byte)((sendByteArray.Length & 0xFF00) >> 8),
                (byte)((sendByteArray.Length & 0x00FF)),
                0
            };

            // The frame is a zero-filled array two bytes longer than the payload, leaving room for
            // the header.
            byte[] combined = GlobalPaymentsUKServiceHost.CreateSpecialByteArray(0, sendByteArray.Length + 2);

            // Copy source arrays into combined
            lenBytes.CopyTo(combined, 0);
            sendByteArray.CopyTo(combined, 2);

            try
            {
                // MessageSent is raised only after Send returns. A SocketException is logged and
                // rethrown to the caller.
                this.m_reciever.Send(combined);
                this.RaiseMessageSent(message);
            }
            catch (SocketException se)
            {
                AddLog("SendMessage>>SocketException>>" + se.Message + se.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Closes the socket
        /// </summary>
        public void Close()
        {
            try
            {
                AddLog("Close>>");
                // Closing a listener with a pending accept completes that accept. The flag
                // therefore has to be set first, so that OnClientConnection returns instead of
                // calling EndAccept on a disposed socket.
                if (m_Server != null)
                {
                    // Prevent OnClientConnection from dealing with calls to m_Server.EndAccept
                    m_Closed = true;
                    if(this.m_reciever != null)
                    {
                       // The client is shut down in both directions before being closed. An
                       // ObjectDisposedException from an already-closed socket is caught and
                       // logged below.
                       this.m_reciever.Shutdown(SocketShutdown.Both);
                       this.m_reciever.Close();
                       this.m_reciever = null;
                    }

                    // The listing socket...
                    m_Server.Close();
                    this.m_reciever = null;                    
                    m_Server = null;
                }
            }
            catch (ObjectDisposedException ode)
            {
                AddLog("Close>>" + ode.Message + ode.StackTrace);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="asyn"></param>
        private void OnClientConnection(System.IAsyncResult asyn)
        {
            if (m_Closed)
            {
                AddLog("OnClientConnection>>Closed");
                return;
            }

            try
            {
                // The accepted socket replaces any earlier receiver reference.
                this.m_reciever = m_Server.EndAccept(asyn);
                AddLog("OnClientConnection>>" + this.GetSocketIpPort(this.m_reciever));
                this.RaiseClientConnected(this.m_reciever);
                // Receiving starts with a fresh packet, so each new client begins in the
                // header-reading state.
                this.WaitForData(m_reciever, null);
            }
            catch (Exception ex)
            {
                AddLog("OnClientConnection>>Error" + ex.Message + ex.StackTrace);
                this.RaiseHostError(ex);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="soc"></param>
        /// <param name="packet"></param>
        private void WaitForData(System.Net.Sockets.Socket soc, GlobalPaymentsUKPacket packet)
        {
            try
            {
                AddLog("WaitForData>>");

                if (_pfnWorkerCallBack == null)
                {
                    // Specify the call back function which is to be called when there is incomming data...
                    _pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                }

                // A null packet means a new receive state bound to the socket. An existing packet
                // keeps its counters and only has its buffer reset.
                if(packet == null)
                {
                    packet = new GlobalPaymentsUKPacket();
                    packet.thisSocket = soc;
                }
                else
                {
                    packet.ResetBuffer();
                }

                // Start listening to the data asynchronously: the 2 header bytes of a message first,
                // then what is left of its payload, so a read never runs into the next message.
                soc.BeginReceive(packet.dataBuffer, 0, packet.FirstBlockRecieved ? packet.MessageSizeHeader - packet.MessageLength : 2, SocketFlags.None, _pfnWorkerCallBack, packet);
                AddLog("WaitForData>>End");
            }
            catch (SocketException se)
            {
                AddLog("WaitForData>>SocketException>>" + se.Message + se.StackTrace);
                this.RaiseHostError(se);
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="asyn"></param>
        private void OnDataReceived(System.IAsyncResult asyn)
        {
            AddLog("OnDataReceived");
            // The packet passed as the async state carries the socket and all the reassembly
            // counters from one read to the next.
            GlobalPaymentsUKPacket packet = (GlobalPaymentsUKPacket)asyn.AsyncState;
            System.Net.Sockets.Socket theSock = packet.thisSocket;
            bool messageFinished = false;

            // A socket that no longer reports connected ends the receive loop without raising
            // ClientDisconnected.
            if (!theSock.Connected)
            {
                AddLog("OnDataReceived >> Disconncted");
                return;
            }
                       
            try
            {
                // Get the data from asynchronous read...
                int iRx;
                System.Net.Sockets.SocketError se;
                try
                {
                    // A SocketException here is treated as the client going away, so the loop
                    // stops and no further receive is begun.
                    iRx = theSock.EndReceive(asyn, out se);
                }
                catch (SocketException sex)
                {
                    AddLog("OnDataReceived>>SocketException>>" + sex.Message + sex.StackTrace);
                    this.RaiseClientDisconnected(theSock);
                    return;
                }

                // Zero bytes means the peer closed its side, which also ends the loop.
                if (iRx == 0)
                {
                    AddLog("OnDataReceived>>Client closed.");
                    this.RaiseClientDisconnected(theSock);
                    return;
                }

                AddLog("OnDataReceived>>iRX:" + iRx.ToString());
                AddLog("theSockId.MessageSizeHeader>>" + packet.MessageSizeHeader.ToString());
                // MessageLength counts the payload bytes only (not the 2 header bytes), so the end
                // test on later blocks compares it with the payload length from the header.
                packet.MessageLength += iRx - packet.HeaderBytesLength;
                AddLog("OnDataReceived>>MessageLength:" + packet.MessageLength.ToString());
                // If 1st block then extract Message size header
                if (!packet.FirstBlockRecieved)
                {
                    AddLog("OnDataReceived>>dataBuffer[1]>>" + packet.dataBuffer[1].ToString());
                    AddLog("OnDataReceived>>dataBuffer[0]>>" + packet.dataBuffer[0].ToString());
                    // The header is big-endian, so bytes 0x00 and 0x05 give a payload length of 5.
                    packet.MessageSizeHeader = packet.dataBuffer[1] | packet.dataBuffer[0] << 8;
                    AddLog("OnDataReceived>>theSockId.MessageSizeHeader>>" + packet.MessageSizeHeader.ToString());
                    // The first read holds the header only, so a message is complete on it only
                    // when its payload is empty.
                    if (packet.MessageSizeHeader == (iRx - 2))
                    {
                        messageFinished = true;
                        AddLog("OnDataReceived>>MessageFinished>>true");
                    }
                    AddLog("OnDataReceived>>DataSize:" + packet.MessageSizeHeader.ToString());
                }
                else if ((packet.MessageLength >= packet.MessageSizeHeader || iRx <= 0))
                {
                    //Stop loop
                    messageFinished = true;
                    AddLog("OnDataRecieved>>theSockId.MessageFinished>>");
                }

                AddLog("OnDataReceived>>theSockId.szData>>" + packet.szData);
                AddLog("OnDataReceived>>theSockId.HeaderBytesLength>>" + packet.HeaderBytesLength.ToString());

                // Remove the message length header from bytes
                int lengthToExtract = iRx - packet.HeaderBytesLength;
                if(lengthToExtract < 0)
                {
                    lengthToExtract = 0; 
                }
                AddLog("OnDataReceived>>lengthToExtract>>" + lengthToExtract.ToString());
                // Data is always decoded from the buffer's start, because every receive writes at
                // offset 0.
                packet.szData += this.GetString(packet.dataBuffer, packet.HeaderBytesLength, lengthToExtract);

                if (messageFinished)
                {
                    AddLog("OnDataRecieved>>MessageFinished>>" + packet.szData);
                    // Fire the data to the registered event handler...
                    this.OnMessageRecived(packet.szData);
                    // The counters return to the header-reading state, so the next read on the
                    // same packet expects a new two-byte length.
                    packet.szData = string.Empty;
                    packet.HeaderBytesLength = 2; //Size Header should only appear in first block
                    packet.MessageLength = 0; //Reset
                    packet.FirstBlockRecieved = false; //Reset
                    packet.MessageSizeHeader = 0;

                }
                else
                {
                    AddLog("OnDataRecieved>>WaitingForNextMessage>>" + packet.szData);
                    packet.FirstBlockRecieved = true;
                    packet.HeaderBytesLength = 0; //No more length headers.
                }

                // The loop continues on the same packet whether or not a message finished. It ends
                // only on a disconnect or an exception.
                this.WaitForData(theSock, packet);
            }
            catch (Exception ex)
            {
                AddLog("OnDataRecieved>>Exception>>" + ex.Message + ex.StackTrace);
                this.RaiseHostError(ex);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        private void RaiseMessageSent(String message)
        {
            if (this.MessageSent != null)
            {
                this.MessageSent.Invoke(message, new RawMessageEventArgs(message));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        private void OnMessageRecived(String message)
        {
            if(this.MessageRecieved != null)
            {
                this.MessageRecieved.Invoke(message, new RawMessageEventArgs(message));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="socket"></param>
        private void RaiseClientDisconnected(Socket socket)
        {
            if(this.ClientDisconnected != null)
            {
                // This event carries the socket's address family name, not the client's address
                // and port as ClientConnected does.
                this.ClientDisconnected(this, new ClientConnectionEventArgs(socket.AddressFamily.ToString()));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="socket"></param>
        private void RaiseClientConnected(Socket socket)
        {
            if (this.ClientConnected != null)
            {
                this.ClientConnected(this, new ClientConnectionEventArgs(this.GetSocketIpPort(socket)));
            }
        }

        private void RaiseHostError(Exception ex)
        {
            if(this.HostError != null)
            {
                this.HostError(this, new HostErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="socket"></param>
        public void RaiseHostListening(Socket socket)
        {
            if(this.HostListening != null)
            {
                this.HostListening(this, new HostInfoEventArgs());
            }
        }


        /// <summary>
        /// Gets the local ip address
        /// </summary>
        /// <returns></returns>
        public IPAddress GetLocalIpAddress()
        {
            // Falls back through three tiers. A non-DNS-eligible address is kept only if nothing
            // else has been found, and a DNS-eligible address not from DHCP replaces it. The first
            // DNS-eligible address from DHCP is returned immediately.
            UnicastIPAddressInformation mostSuitableIp = null;

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var network in networkInterfaces)
            {
                // Interfaces that are down, or that have no gateway, are skipped, so they never
                // supply the address.
                if (network.OperationalStatus != OperationalStatus.Up)
                    continue;

                var properties = network.GetIPProperties();

                if (properties.GatewayAddresses.Count == 0)
                    continue;

                foreach (var address in properties.UnicastAddresses)
                {
                    // Only IPv4 addresses qualify, which matches the InterNetwork listening socket
                    // created in Start.
                    if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    if (IPAddress.IsLoopback(address.Address))
                        continue;

                    if (!address.IsDnsEligible)
                    {
                        if (mostSuitableIp == null)
                            mostSuitableIp = address;
                        continue;
                    }

                    // The best IP is the IP got from DHCP server. Mono does not implement
                    // PrefixOrigin; there an address counts as not from DHCP.
                    bool fromDhcp;
                    try { fromDhcp = address.PrefixOrigin == PrefixOrigin.Dhcp; }
                    catch (NotImplementedException) { fromDhcp = false; }
                    if (!fromDhcp)
                    {
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
                            mostSuitableIp = address;
                        continue;
                    }

                    return address.Address;
                }
            }

            // The result is null when no up interface with a gateway has a non-loopback IPv4
            // address, and Start then throws.
            return mostSuitableIp != null
                ? mostSuitableIp.Address 
                : null;
        }

        /// <summary>
        /// Gets a monitorIpAddress for a soket
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        private string GetSocketIpPort(Socket socket)
        {
            System.Net.IPAddress monitorIpAddress = null;
            monitorIpAddress = System.Net.IPAddress.Parse(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address.ToString());
            return monitorIpAddress?.ToString() + ":" + ((System.Net.IPEndPoint)socket.RemoteEndPoint).Port.ToString();
        }

        /// <summary>
        /// Is a client connected
        /// </summary>
        /// <returns></returns>
        public bool IsClientConnected()
        {
            // True only while a client socket exists, Close has not run, and the socket still
            // reports connected.
            return (m_reciever != null && !m_Closed && m_reciever.Connected);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="init"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] CreateSpecialByteArray(byte init, int length)
        {
            // With init 0 the result equals a plain new byte array; any other value is written
            // into every element.
            byte[] initNeeded = new byte[length];

            for (int i = 0; i < initNeeded.Length; i++)
            {
                initNeeded[i] = init;
            }
            return initNeeded;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        private void AddLog(String message)
        {
            // Only an empty string disables logging. Any failure to open or write the file is
            // swallowed by the catch below, so logging never interrupts the socket work.
            if(_logFile == String.Empty)
            {
                return;
            }
            try
            {
                System.IO.StreamWriter f = System.IO.File.AppendText(_logFile);
                f.WriteLine(DateTime.Now.ToString() + ": " + message);
                f.Close();
                f.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// ISO-8859-1 decodes each byte to exactly one character, so byte counts and character
        /// counts of a payload match.
        /// </summary>
        private string GetString(byte[] bytes, int index, int length) =>
        System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(bytes, index, length);
    }
}
