/*
 * Connects to a Paxton Net2 server as a named operator, builds a map between numeric Torrador door
 * ids and Net2 ACU addresses, and turns Net2 access events into card-swipe notifications. Connect
 * must run first: it opens the OemClient, authenticates, loads the door map and only then
 * subscribes to access events, so every event is looked up against a filled map. MonitorGate and
 * OpenGate translate a Torrador id through that map before calling Net2, and each step writes to
 * an optional log file.
 */
using Paxton.Net2.OemClientLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrador.DeviceManager.Legacy.Integrations
{
    public delegate void PaxtonCardSwippedDelegate(int cardNumber, int gateNumber);

    /// <summary>
    /// PaxtonClient reports swipes with this; LegacyIntegrationServerImp unpacks the args into the
    /// two-int PaxtonCardSwippedDelegate for COM.
    /// </summary>
    public delegate void PaxtonCardSwippedHandler(object sender, PaxtonCardSwippedEventArgs args);

    public class PaxtonCardSwippedEventArgs
    {
        public int CardNo { get; set; }
        public int GateNo { get; set; }
        public PaxtonCardSwippedEventArgs(int cardNumber, int gateNumber)
        {
            CardNo = cardNumber;
            GateNo = gateNumber;
        }
    }

    /// <summary>
    /// Maps the numeric door ids used by Torrador to Net2 ACU addresses, and raises
    /// OnPaxtonCardSwipped for invalid-card denials at known doors.
    /// </summary>
    public class PaxtonClient
    {
        private List<PaxtonGate> _torradorGates = new List<PaxtonGate>();
        private string _logFile;
        public event PaxtonCardSwippedHandler OnPaxtonCardSwipped;

        private OemClient _net2Client;
        /// <summary>
        /// Only access events of this type are forwarded as swipes; every other event is just
        /// logged.
        /// </summary>
        private const short AccessDeniedInvalidCard = 23;

        public bool Connect(string host, int port, string userName, string password, string logFile)
        {
            _logFile = logFile;
            _net2Client = new OemClient(host, port);
            // A non-null LastErrorMessage after construction is treated as a failed connection and
            // rethrown carrying that text.
            if (_net2Client.LastErrorMessage != null)
            {
                throw new Exception(_net2Client.LastErrorMessage);
            }

            var userLogged = false;
            var users = _net2Client.GetListOfOperators();
            // A null operator list is reported the same way as a failed login.
            if (users == null)
            {
                throw new Exception("Error connecting with Paxton. Authentication Failure!");
            }

            var usersDictionary = users.UsersDictionary();
            // Operators are matched by name and only the first match is tried with the password;
            // if no name matches, userLogged stays false and Connect throws.
            foreach (var item in usersDictionary.Keys)
            {
                if (usersDictionary[item] == userName)
                {
                    userLogged = _net2Client.AuthenticateUser(item, password) != null;
                    break;
                }
            }

            if (!userLogged)
            {
                throw new Exception("Error connecting with Paxton. Authentication Failure!");
            }

            // The door map is loaded before the event handler is attached, so no event can arrive
            // while the map is still empty.
            LoadGates();
            _net2Client.Net2AccessEvent += _net2Client_Net2AccessEvent;

            return true;
        }

        private void _net2Client_Net2AccessEvent(object sender, IEventView e)
        {
            // Every event is logged in full before filtering, including the ones that are not
            // swipes.
            AddLog(string.Format("Net2Access Event Received:{0}{1}", Environment.NewLine, Serialize(e)));
            if (e.EventType == AccessDeniedInvalidCard)
            {
                // The event's Address is an ACU address, so the lookup runs from Net2 address back
                // to Torrador id; with a door named 5 at address 7001, a denial at 7001 is raised
                // as gate 5 with the event's card number.
                var gate = this.GetGateByPaxton(e.Address);
                if (gate != null)
                {
                    int cardNumber = e.CardNumber;
                    int gateNumber = gate.TorradorId;
                    if (OnPaxtonCardSwipped != null)
                    {
                        OnPaxtonCardSwipped(this, new PaxtonCardSwippedEventArgs(cardNumber, gateNumber));
                    }
                }
                else
                {
                    AddLog(string.Format("Net2Access Event - Door '{0}' with ACU not found", e.Address));
                }
            }
        }

        /// <summary>
        /// Start monitoring - New and Un-monitored Gates
        /// </summary>
        public bool MonitorGate(int gateId)
        {
            var gate = GetGate(gateId);

            if (gate == null)
            {
                AddLog(string.Format("Monitor Door Failed - Door '{0}' not found", gateId));
                return false;
            }

            AddLog(string.Format("Monitoring Door '{0}'", gateId));
            // Net2's own result is returned, so a door that is in the map can still yield false.
            return _net2Client.MonitorAcu(gate.PaxtonId);
        }

        public bool OpenGate(int gateId, int openTime)
        {
            var gate = GetGate(gateId);

            if (gate != null)
            {
                AddLog(string.Format("Opening Door '{0}'", gate.PaxtonId));
                // The open time is passed to Net2 unchanged.
                return _net2Client.OpenDoor(gate.PaxtonId, openTime);
            }
            AddLog(string.Format("Door '{0}' not found", gateId));
            return false;
        }

        private PaxtonGate GetGate(int torradorId)
        {
            // If two doors share a numeric name, the first one loaded is the one used.
            return _torradorGates.FirstOrDefault(l => l.TorradorId == torradorId);
        }

        private PaxtonGate GetGateByPaxton(int paxtonId)
        {
            // If two doors share an address, the first one loaded supplies the Torrador id.
            return _torradorGates.FirstOrDefault(l => l.PaxtonId == paxtonId);
        }

        /// <summary>
        /// A door's Net2 name must be an integer, and that integer becomes its Torrador id. For
        /// example, a door named "12" at address 1234567 maps TorradorId 12 to PaxtonId 1234567.
        /// Doors with non-numeric names are skipped. The list only grows and is never cleared.
        /// </summary>
        private void LoadGates()
        {
            foreach (var door in _net2Client.ViewDoors().DoorsList())
            {
                int torradorId;
                var paxtonName = door.Name; // Torrador Name = Id
                var paxtonId = door.Address;

                // A name such as "Gate 3" fails to parse, so that door is left out of the map: it
                // can be neither monitored nor opened, and denials there are only logged as not
                // found.
                if (int.TryParse(paxtonName, out torradorId))
                {
                    var gate = new PaxtonGate(torradorId, paxtonId);
                    _torradorGates.Add(gate);
                    AddLog(string.Format("Reading Door '{0}'", paxtonName));
                }
                else
                {
                    AddLog(string.Format("Door '{0}' is not numeric - ignored by Torrador", paxtonName));
                }
            }
        }

        public void CleanUp()
        {
            AddLog("CleanUp");
            // Only the Net2 connection is released; the gate list and log path stay, and a second
            // call does nothing more than log because the reference is already cleared.
            if (_net2Client != null)
            {
                AddLog("Cleaning up");
                _net2Client.Dispose();
                _net2Client = null;
            }
        }

        private string Serialize(IEventView eventView)
        {
            // A null event gives an empty dump, so the log line is still written.
            if (eventView == null)
            {
                return "";
            }

            // Builds a fixed-order text dump of the event fields for the log; Convert.ToString
            // turns the numeric fields into text.
            return "AcuStatus:" + Convert.ToString(eventView.AcuStatus) + Environment.NewLine +
                "Address:" + Convert.ToString(eventView.Address) + Environment.NewLine +
                "Card Number:" + Convert.ToString(eventView.CardNumber) + Environment.NewLine +
                "Details:" + eventView.Details +
                "DeviceName:" + eventView.DeviceName +
                "EventDate:" + eventView.EventDate +
                "EventDateTime:" + eventView.EventDateTime + Environment.NewLine +
                "EventDescription:" + eventView.EventDescription +
                "EventId:" + Convert.ToString(eventView.EventId) + Environment.NewLine +
                "EventSubDescription:" + eventView.EventSubDescription +
                "EventSubTyp:" + Convert.ToString(eventView.EventSubType) + Environment.NewLine +
                "EventSubTypeEnumerated:" + eventView.EventSubTypeEnumerated + Environment.NewLine +
                "EventTime:" + eventView.EventTime +
                "EventType:" + Convert.ToString(eventView.EventType) + Environment.NewLine +
                "EventTypeDescription:" + eventView.EventTypeDescription +
                "EventTypeEnumerated:" + eventView.EventTypeEnumerated + Environment.NewLine +
                "InputId:" + Convert.ToString(eventView.InputId) + Environment.NewLine +
                "IoBoardId:" + Convert.ToString(eventView.IoBoardId) + Environment.NewLine +
                "LinkedEvent:" + Convert.ToString(eventView.LinkedEvent) + Environment.NewLine +
                "OnLineInd:" + Convert.ToString(eventView.OnLineInd) + Environment.NewLine +
                "OutputId:" + Convert.ToString(eventView.OutputId) + Environment.NewLine +
                "SubAddress:" + Convert.ToString(eventView.SubAddress) + Environment.NewLine +
                "UserId:" + Convert.ToString(eventView.UserId) + Environment.NewLine +
                "Username:" + eventView.Username;
        }

        private void AddLog(string message)
        {
            // An empty path turns logging off.
            if  (_logFile == string.Empty)
            {
                return;
            }

            // The file is opened, appended to and closed for each message, and any failure is
            // swallowed, so logging cannot break a Net2 call or event delivery.
            try
            { 
                var log = File.AppendText(_logFile);
                log.WriteLine(DateTime.Now.ToString() + ": " + message);
                log.Close();
                log.Dispose();
            }
            catch
            {}
        }
    }

    /// <summary>
    /// Pairs a Torrador door id with its Net2 ACU address; in this code only LoadGates creates
    /// these.
    /// </summary>
    public class PaxtonGate
    {
        public PaxtonGate(int torradorId, int paxtonId)
        {
            this.TorradorId = torradorId;
            this.PaxtonId = paxtonId;
        }

        public int TorradorId { get; set; }
        public int PaxtonId { get; set; }
    }
}
