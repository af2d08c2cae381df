/*
 * Exposes the Paxton door control and the Capita payment callouts to COM hosts through one object.
 * Methods that return a string give string.Empty on success and the exception message plus stack
 * trace on failure, so nothing is thrown across the COM boundary. PaxtonConnect must run before
 * PaxtonMonitorGate or PaxtonOpenGate, and CapitaInitialize before the Capita calls; otherwise the
 * null client raises an exception that comes back as that error string. Card swipes flow from
 * PaxtonClient through a private forwarder into the COM event OnPaxtonCardSwipped.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Torrador.DeviceManager.Legacy.Contracts;

namespace Torrador.DeviceManager.Legacy.Integrations
{
    /// <summary>
    /// COM connects the OnPaxtonCardSwipped event to the source-interface method of the same name,
    /// so renaming either one breaks every event sink.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid(Guids.CLSID_LegacyIntegrationServer)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(ILegacyIntegrationServerEvents))]
    [ComDefaultInterface(typeof(ILegacyIntegrationServer))]
    public class LegacyIntegrationServerImp : ILegacyIntegrationServer
    {
        private PaxtonClient _paxtonClient;
        private Capita.CapitaClient _capitaClient;
        
        /// <summary>
        /// Its (int, int) signature matches ILegacyIntegrationServerEvents.OnPaxtonCardSwipped,
        /// which is what lets the host receive it.
        /// </summary>
        public event PaxtonCardSwippedDelegate OnPaxtonCardSwipped;

        public void PaxtonCleanUp()
        {
            if (_paxtonClient != null)
            {
                // CleanUp disposes the Net2 connection, and dropping the reference lets the next
                // PaxtonConnect start from a new client.
                _paxtonClient.CleanUp();
                _paxtonClient = null;
            }
        }

        /// <summary>
        /// Error Message - or string.Empty
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="logFile"></param>
        /// <returns></returns>
        public string PaxtonConnect(string host, int port, string userName, string password, string logFile)
        {
            try
            {
                // A client from an earlier call is released first.
                PaxtonCleanUp();
                _paxtonClient = new PaxtonClient();
                // The handler is attached before Connect, so swipes are forwarded from the moment
                // Connect subscribes to Net2 access events.
                _paxtonClient.OnPaxtonCardSwipped += _paxtonClient_OnPaxtonCardSwipped;
                _paxtonClient.Connect(host, port, userName, password, logFile);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return GetErrorString(ex);
            }
        }

        private void _paxtonClient_OnPaxtonCardSwipped(object sender, PaxtonCardSwippedEventArgs args)
        {
            // Copying the delegate first means a sink that unsubscribes between the check and the
            // call cannot cause a null invocation.
            var handler = OnPaxtonCardSwipped;
            if (handler != null)
            {
                handler(args.CardNo, args.GateNo);
            }
        }

        public string PaxtonMonitorGate(int gateId)
        {
            try
            {
                // False means either the id is not in the loaded door map or Net2 refused to
                // monitor that ACU.
                if (!_paxtonClient.MonitorGate(gateId))
                {
                    return string.Format("Failed to monitor Door {0}", gateId);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return GetErrorString(ex);
            }
        }

        public string PaxtonOpenGate(int gateId, int openTime)
        {
            try
            {
                if (!_paxtonClient.OpenGate(gateId, openTime))
                {
                    return "OpenDoor failed";
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return GetErrorString(ex);
            }
        }

        /// <summary>
        /// For Testing only - Fires CR card swipe event from Paxton
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="gateNumber"></param>
        public void PaxtonRaiseCardSwipeEvent(int cardNumber, int gateNumber)
        {
            // Goes through the same forwarder as real swipes and never touches the Paxton client,
            // so COM sinks see a normal event even without a connection.
            this._paxtonClient_OnPaxtonCardSwipped(this, new PaxtonCardSwippedEventArgs(cardNumber, gateNumber));
        }

        #region Capita Callouts
        public string CapitaInitialize(string url, int timeout)
        {
            try
            {
                // A new client replaces any earlier one, so calling this again simply switches URL
                // and timeout for later callouts.
                _capitaClient = new Capita.CapitaClient();
                _capitaClient.Initialize(url, timeout);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return GetErrorString(ex);
            }
        }

        public string CapitaStatusCheck(string request)
        {
            try
            {
                // The service response is returned unchanged, so on success the host receives the
                // raw reply text.
                return _capitaClient.StatusCheck(request);
            }
            catch (Exception ex)
            {
                return GetErrorString(ex);
            }
        }

        public string ExtendedPayment(string request)
        {
            try
            {
                return _capitaClient.ExtendedPayment(request);
            }
            catch (Exception ex)
            {
                return GetErrorString(ex);
            }

        }
        #endregion
        private string GetErrorString(Exception ex)
        {
            return ex.Message + "-" + ex.StackTrace;
        }
    }
}
