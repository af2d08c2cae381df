/*
 * Wraps a TcpClient with a connect that is bounded in time and a receive loop that runs
 * asynchronously, and reports outcomes through events instead of exceptions. Open drops any
 * earlier connection, waits up to OpenTimeout for the new one, raises Connected and starts
 * receiving into the shared _inBuffer. Each completed receive copies its bytes out, raises
 * DataReceived and re-arms the next receive. Write sends on the caller's thread. Failures in Open,
 * Close, Write and the receive loop become Error events, and failures in Write or in receiving
 * also close the connection and raise Disconnected.
 */
using System;
using System.Net.Sockets;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.TcpIp
{
    public class TCP_Client
    {
        private TcpClient _client;
        /// <summary>
        /// Reused by every receive, which works because only one receive is pending at a time and
        /// each callback copies its bytes out before re-arming; as a result, a single DataReceived
        /// call carries at most 5000 bytes.
        /// </summary>
        private byte[] _inBuffer = new byte[5000];
        /// <summary>
        /// All three timeouts are in milliseconds and are read only inside Open, so a change made
        /// while connected takes effect at the next Open.
        /// </summary>
        private int _openTimeout = 1000;
        private int _readTimeout = 1000;
        private int _writeTimeout = 1000;

        public delegate void DataReceivedEventHandler(byte[] data);

        public delegate void ErrorEventHandler(string message);

        public event EventHandler Connected;

        public event DataReceivedEventHandler DataReceived;

        public event EventHandler Disconnected;

        public event ErrorEventHandler Error;

        public bool IsConnected
        {
            get
            {
                // TcpClient.Connected reflects the socket's state as of its last operation, so a
                // peer that went away silently still reads as connected until a send or receive
                // fails.
                return (_client != null) && _client.Connected;
            }
        }

        public int OpenTimeout
        {
            get { return _openTimeout; }
            set { _openTimeout = value; }
        }

        public int Port { get; private set; }

        public int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public string RemoteLocation { get; private set; }

        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        /// <summary>
        /// Raises no Disconnected event, unlike Disconnect. When no client exists it does nothing,
        /// which leaves RemoteLocation and Port as they were.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_client != null)
                {
                    _client.Close();
                    RemoteLocation = "";
                    Port = 0;
                    _client = null;
                }
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }
        }

        /// <summary>
        /// Raises Disconnected even when no connection was open.
        /// </summary>
        public void Disconnect()
        {
            Close();
            if (Disconnected != null)
            {
                Disconnected(this, EventArgs.Empty);
            }
        }

        private void InternalDataReceived(IAsyncResult ar)
        {
            int numBytesRead = 0;
            // The connection this receive was started on; Close or a new Open replaces _client.
            TcpClient client = (TcpClient)ar.AsyncState;
            try
            {
                // socket can be close by Disconnect() method
                if ((client.Client != null) && client.Connected)
                {
                    // When the socket is already closed, EndReceive is skipped and numBytesRead
                    // stays 0, so the loop ends quietly below.
                    numBytesRead = client.Client.EndReceive(ar);
                }

                // Zero bytes means either that the peer closed the connection gracefully or that
                // the socket was already closed; in both cases the loop stops here without
                // re-arming and without raising Disconnected.
                if (numBytesRead > 0)
                {
                    try
                    {
                        // Copies the bytes because the next receive overwrites _inBuffer; for
                        // example, a 12-byte read produces a 12-byte array.
                        byte[] allBytes = new byte[numBytesRead];
                        Array.Copy(_inBuffer, allBytes, numBytesRead);

                        if (DataReceived != null)
                        {
                            DataReceived(allBytes);
                        }
                    }
                    catch (SocketException)
                    {
                        // Disconnect sets _client to null, so after the rethrow the outer catch
                        // finds a different client and raises no Error; such an exception is
                        // reported only through Disconnected.
                        Disconnect();
                        throw;
                    }

                    // Re-armed only after the handler returns, so DataReceived calls for one
                    // connection never overlap, and only while that connection is still the open one.
                    if (client == _client)
                        client.Client.BeginReceive(_inBuffer, 0, _inBuffer.Length, SocketFlags.None, new AsyncCallback(InternalDataReceived), client);

                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by a DataReceived handler, closes the
                // connection and is reported through Error, unless the connection was closed
                // meanwhile.
                if (client == _client)
                {
                    Disconnect();
                    raiseError(ex);
                }
            }
        }

        /// <summary>
        /// Raised on Open's thread before the first BeginReceive, so handlers run before any
        /// DataReceived for the new connection.
        /// </summary>
        private void OnConnect()
        {
            if (Connected != null)
            {
                Connected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true only when the connect completes within OpenTimeout and EndConnect succeeds.
        /// For example, with OpenTimeout 1000 and a host that does not answer, WaitOne gives up
        /// after about a second, the client is discarded, and Error receives the timeout message
        /// while Open returns false.
        /// </summary>
        public bool Open(string remoteLocation, int port)
        {
            try
            {
                bool connectedInTime = false;
                // Dropping the earlier connection raises no Disconnected, and that connection's
                // pending receive callback then finds a different _client, so it neither re-arms
                // nor reports.
                Close();
                RemoteLocation = remoteLocation;
                Port = port;


                _client = new TcpClient();

                _client.SendTimeout = _writeTimeout;
                _client.ReceiveTimeout = _readTimeout;

                IAsyncResult iar = _client.BeginConnect(remoteLocation, port, null, null);

                if (!iar.AsyncWaitHandle.WaitOne(_openTimeout))
                {
                    _client.Close();
                    _client = null;
                    throw new Exception(string.Format("Operation Timed out trying to connect with the host at {0}:{1}. Please make connection details are correct and the GAT Connect Service is running.", remoteLocation, port));
                }
                else
                {
                    connectedInTime = true;
                }
                // Rethrows the connect's own failure, such as a refused connection, which the
                // catch below turns into Error and a false result.
                _client.EndConnect(iar);

                if (_client.Connected)
                {
                    OnConnect();
                    _client.Client.BeginReceive(_inBuffer, 0, _inBuffer.Length, SocketFlags.None, new AsyncCallback(InternalDataReceived), _client);
                }
                return connectedInTime;

            }
            catch (Exception ex)
            {
                raiseError(ex);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no client is open. A failed send closes the connection and raises
        /// Disconnected before Error.
        /// </summary>
        public void Write(byte[] data)
        {
            if ((_client != null) && (_client.Client != null))
            {
                try
                {
                    _client.Client.Send(data);
                }
                catch (Exception ex)
                {
                    Disconnect();
                    raiseError(ex);
                }
            }
        }

        private void raiseError(Exception ex)
        {
            if (Error != null)
            {
                // The message and the stack trace are joined without a separator.
                Error(ex.Message + ex.StackTrace);
            }
        }
    }
}
