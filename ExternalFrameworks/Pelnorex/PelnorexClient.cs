using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Timers;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  public partial class PelnorexClient : IDisposable {
    /// <summary>
    /// Frame delimiters passed to the JSON interface when the connection is opened.
    /// </summary>
    private const byte StartFrame = 0x02;
    private const byte EndFrame = 0x03;

    // events
    public event EventHandler<DevicesListChangedEventArgs> DevicesListChanged;
    public event EventHandler<GenericResponseEventArgs> AddDeviceResponse;
    public event EventHandler<CardIdentificationRequestEventArgs> CardIdentificationRequest;
    public event EventHandler<ActivityHappenedEventArgs> ActivityHappened;
    public event EventHandler<ErrorOccuredEventArgs> ErrorOccurred;
    public event EventHandler<CardDetectedEventArgs> CardDetected;
    public event EventHandler<EventArgs> ClientDisconnected;
    public event EventHandler<InitializationStepEventArgs> InitializationStepOccurred;

    // private variables
    private const int InitializationStep_Delay = 2000;
    bool _isLoggedIn;
    string _ipAddress;
    int _port;
    string _password;
    string _clientName;
    string _configFile;
    object lockMe = new object();

    /// <summary>
    /// Constructor for the client wrapper class
    /// </summary>
    /// <param name="ipAddress">Remote IP Address to connect to</param>
    /// <param name="port">Remote Port to connect to</param>
    /// <param name="password">Password to authenticate the client</param>
    /// <param name="clientName">Name of this client</param>
    /// <param name="configFile">The config file (pass in null if no config should be used)</param>
    public PelnorexClient(string ipAddress, int port, string password, string clientName, string configFile) {
      _ipAddress = ipAddress;
      _port = port;
      _password = password;
      _clientName = clientName;
      _configFile = configFile;

      // Drives the staged startup: each step waits this 2000 ms interval before the next one runs.
      timePostInitializationSteps = new System.Timers.Timer();
      timePostInitializationSteps.Interval = InitializationStep_Delay;
      timePostInitializationSteps.Elapsed += TimePostInitializationSteps_Elapsed;
      timePostInitializationSteps.Enabled = false;

      // subscribe to controller events
      MainController.CommunicationController.CommandReceived += CommunicationController_CommandReceived;
      MainController.CommunicationController.CommandSent += CommunicationController_CommandSent;
      MainController.CommunicationController.LoginCompleted += CommunicationController_LoginCompleted;
      MainController.CommunicationController.CommunicationInitialized += CommunicationController_CommunicationInitialized;
      MainController.DeviceController.DevicesChanged += DeviceController_DevicesChanged;
      MainController.JsonInterfaceController.ClientError += JsonInterfaceController_ClientError;
      MainController.CommunicationController.Error += CommunicationController_Error;
      MainController.CommunicationController.NotificationReceived += CommunicationController_NotificationReceived;
      MainController.JsonInterfaceController.ClientDisconnected += JsonInterfaceController_ClientDisconnected;
    }

    #region JsonInterfaceController event subscribers
    private void JsonInterfaceController_ClientDisconnected(object sender, EventArgs e) {
      if (ClientDisconnected != null) {
        ClientDisconnected(this, new EventArgs()); // raise this event replicating EoD23+ Native serverDisconnected event
      }
    }
    #endregion

    #region CommunicationController event subscribers
    private void CommunicationController_Error(string message) {
      processClientError(message);
    }

    private void CommunicationController_NotificationReceived(CommandBase command) {
      processNotificationRecieved(command);
    }

    private void CommunicationController_CommandSent(CommandBase command, string deviceId) {
      processCommandSent(command);
    }
    #endregion

    #region JsonInterfaceController event subscribers
    private void JsonInterfaceController_ClientError(string message) {
      processClientError(message);
    }
    #endregion

    #region Client presentations
    /// <summary>
    /// This method is ued to retrieve the devices being controlled by this client
    /// </summary>
    public IEnumerable<DeviceEntity> Devices {
      get { return MainController.DeviceController.Devices; }
    }

    /// <summary>
    /// Indicates whether this client is currently connected to a remote FUNLINE client
    /// </summary>
    public bool IsConnected {
      get { return MainController.JsonInterfaceController.IsConnected; }
    }

    /// <summary>
    /// This method is used to retrieve the managed device host configuration file (if supplied at client construction)
    /// </summary>
    public string ConfigFile {
      get { return _configFile; }
    }
    #endregion

    /// <summary>
    /// This method is used to connect to the FUNLINE client.  Returns true if successfully connected.
    /// </summary>
    public bool Connect() {
      // Reset the login state and stop any startup sequence that is still running before
      // reconnecting.
      _isLoggedIn = false;
      timePostInitializationSteps.Enabled = false;
      MainController.JsonInterfaceController.Open(_ipAddress, _port, StartFrame, EndFrame, _password, _clientName);
      if (IsConnected) {
        // Login is only requested once the socket is open; the result arrives later through
        // LoginCompleted.
        MainController.CommunicationController.SendLoginRequest();
      }
      return IsConnected;
    }

    /// <summary>
    /// This method is used to close the connection to the FUNLINE client.
    /// </summary>
    public void Disconnect() {
      MainController.JsonInterfaceController.Close();
    }

    /// <summary>
    /// This method sends a request to the FUNLINE to retrieve the remote device list.
    /// </summary>
    public void SendGetDevicesRequest(Guid requestId) {
      var command = MainController.CommandController.CreateCommandFromJson("{ \"Caption\": \"DC_GetDevicesRequest\" }", null);
      command.Id = requestId;
      MainController.CommunicationController.Send(command);
    }

    /// <summary>
    /// This method is used to send a request from this wrapper to the remote FUNLINE
    /// client to add a device.  A device addition response will be sent back to describe
    /// the result of this request.
    /// </summary>
    /// <param name="requestId">Unique ID for the request originator</param>
    /// <param name="deviceId">Unique device ID</param>
    /// <param name="deviceType">Type of device</param>
    /// <param name="ipAddress">IP Address of the device to add</param>
    /// <param name="port">Port of the device to add</param>
    public void SendAddDeviceRequest(Guid requestId, string deviceId, ManagedDeviceType deviceType, string ipAddress, int port) {
      // Throws for device types that have no add command.
      var commandText = getCommandTextForDeviceAdd(deviceType);
      var command = getCommand<GenericRequest>(commandText);
      command.Id = requestId;
      command.UniqueDeviceId = deviceId;
      // The parameters from the template are replaced entirely by the three sent below.
      command.Parameters.Clear();
      command.Parameters.Add("deviceType", deviceType.ToString());
      command.Parameters.Add("remoteLocation", ipAddress);
      command.Parameters.Add("tcpPort", port);
      MainController.CommunicationController.Send(command);
    }

    /// <summary>
    /// This method is used to send a request to any of the remote devices to start their
    /// communications processes and beging processing requests and passing information
    /// back to the remote FUNLINE client.
    /// </summary>
    /// <param name="requestId">Unique ID for the requst originator</param>
    /// <param name="deviceId">Unique device ID for the device for which to send the request</param>
    public void SendStartDeviceRequest(Guid requestId, string deviceId) {
      var command = getCommand<GenericRequest>("FL_StartRequest");
      command.Id = requestId;
      command.UniqueDeviceId = deviceId;
      MainController.CommunicationController.Send(command);
    }

    /// <summary>
    /// This entity is used to send a request to any of the remote devices to
    /// stop all communications processes and prvent them from performing any actions
    /// or sending any information back to the remote FUNLINE client.
    /// </summary>
    /// <param name="requestId">Unique ID of the request originator</param>
    /// <param name="deviceId">Unique device ID for the device to control</param>
    public void SendStopDeviceRequest(Guid requestId, string deviceId) {
      var command = getCommand<GenericRequest>("FL_StopRequest");
      command.Id = requestId;
      command.UniqueDeviceId = deviceId;
      MainController.CommunicationController.Send(command);
    }

    /// <summary>
    /// This entity is used to send a request to any of the remote devices to
    /// remove the device thread and stop all communications processes and prvent them from performing any actions
    /// or sending any information back to the remote FUNLINE client.
    /// </summary>
    /// <param name="requestId">Unique ID of the request originator</param>
    /// <param name="deviceId">Unique device ID for the device to control</param>
    public void SendRemoveDeviceRequest(Guid requestId, string deviceId) {
      var command = getCommand<GenericRequest>("DC_RemoveDeviceRequest");
      command.Id = requestId;
      command.UniqueDeviceId = deviceId;
      MainController.CommunicationController.Send(command);
    }

    /// <summary>
    /// This method is used to send the response from the host application to evaluate the card colllected by Pelnorex
    /// </summary>
    /// <param name="requestId">The request Id</param>
    /// <param name="isAuthorized">Whether or not the tag is authorized</param>
    public void SendCardIdentificationResponse(Guid requestId, bool isAuthorized, string texts, bool releaseImmediately) {
      var responseTemplate = getCommand("FL_CardIdentificationResponse").Template;
      // The template holds a {RequestId} placeholder. Putting the original request's id there ties
      // this response to its request. The "D" format is hyphenated with no braces.
      responseTemplate = Regex.Replace(responseTemplate, "{RequestId}", requestId.ToString("D"));
      var response = (GenericResponse)MainController.CommandController.CreateCommandFromJson(responseTemplate, null);
      response.Parameters["IsAuthorized"] = isAuthorized ? "true" : "false";
      response.Parameters["ReleaseImmediately"] = releaseImmediately ? "true" : "false";
      if (!string.IsNullOrEmpty(texts)) {
        response.Parameters["Texts"] = texts;
      }
      MainController.CommunicationController.Send(response);
    }

    /// <summary>
    /// This method is used to add device instances to the remote FUNLINE client that are stored in the existing configuration file
    /// </summary>
    void addDevicesFromConfigFile() {
      if (string.IsNullOrEmpty(_configFile)) {
        return;
      }
      // The lock keeps this send loop from interleaving with startAllDevices.
      lock (lockMe) {
        var configDevices = ConfigurationStore.GetDevices(_configFile);
        var deviceIds = new List<string>();
        foreach (var device in configDevices) {
          // A duplicate Id in the config file is sent only once, and the first entry wins.
          if (!deviceIds.Contains(device.DeviceId)) {
            SendAddDeviceRequest(Guid.NewGuid(), device.DeviceId, device.DeviceType, device.RemoteLocation, device.Port);
            deviceIds.Add(device.DeviceId);
          }
        }
      }
    }

    /// <summary>
    /// This method is used to start all the devices that exist on the remote FUNLINE client
    /// </summary>
    void startAllDevices() {
      lock (lockMe) {
        foreach (DeviceEntity device in Devices) {
          SendStartDeviceRequest(Guid.NewGuid(), device.DeviceId);
        }
      }
    }

    /// <summary>
    /// Event handler for when this client sends a request to the remote FUNLINE client
    /// </summary>
    /// <param name="command">The command that was sent</param>
    void processCommandSent(CommandBase command) {
      var text = MainController.CommandController.CreateJsonFromCommand(command);
      raiseActivityHappened(text, false);
    }

    /// <summary>
    /// Event handler for when the device list of the remote FUNLINE client changes
    /// </summary>
    /// <param name="devices">The current list of devices</param>
    /// <param name="requestId">The original unique request ID that this response came from</param>
    void processDevicesChanged(IEnumerable<DeviceEntity> devices, Guid requestId) {
      // The reply to the first startup scan is not saved. This keeps the remote list, before the
      // saved devices are added, from overwriting the config file. Every other change is saved.
      if (requestId != _firstGetDevicesRequest && !string.IsNullOrEmpty(_configFile)) {
        ConfigurationStore.UpdateStore(devices, _configFile);
      }

      if (DevicesListChanged != null) {
        DevicesListChanged(this, new DevicesListChangedEventArgs { Devices = devices });
      }
    }

    /// <summary>
    /// Holds the id of the first device scan made during startup; it stays Empty until that scan is
    /// sent.
    /// </summary>
    Guid _firstGetDevicesRequest = Guid.Empty;

    /// <summary>
    /// Event handler for when a notification is received by the remote FUNLINE client
    /// </summary>
    /// <param name="command">The notification command that was received.</param>
    void processNotificationRecieved(CommandBase command) {
      //get the Json string that represents this notification
      var text = MainController.CommandController.CreateJsonFromCommand(command);
      // Every notification is reported as activity before it is checked for a card read.
      raiseActivityHappened(text, true);

      if (command.Caption == "CR_CardDetectedNotification") {
        if (CardDetected != null) {
          var notification = (command as GenericNotification);
          // Assumes a card notification is a GenericNotification with a CardUniqueNumber
          // parameter; anything else throws here.
          var cardNumber = Convert.ToString(notification.Parameters["CardUniqueNumber"]);
          var deviceid = notification.UniqueDeviceId;
          CardDetected(this, new CardDetectedEventArgs { CardNo = cardNumber, DeviceId = deviceid });
        }
      }
    }

    /// <summary>
    /// Event handler for when an error occurs in the communications
    /// process.
    /// </summary>
    /// <param name="message"></param>
    void processClientError(string message) {
      if (ErrorOccurred != null) {
        var text = "Error: " + message;
        ErrorOccurred(this, new ErrorOccuredEventArgs { Error = text });
      }
    }

    /// <summary>
    /// This method is used to find a command template and create a command from it.
    /// </summary>
    /// <typeparam name="TypeToBuild"></typeparam>
    /// <param name="commandId"></param>
    /// <returns></returns>
    TypeToBuild getCommand<TypeToBuild>(string commandId) where TypeToBuild : CommandBase {
      var command = getCommand(commandId);
      return (TypeToBuild)MainController.CommandController.CreateCommandFromJson(command.Template, typeof(TypeToBuild));
    }

    /// <summary>
    /// This method is used to translate a device type into the command text for adding a device to the remote FUNLINE client
    /// </summary>
    /// <param name="deviceType"></param>
    /// <returns></returns>
    string getCommandTextForDeviceAdd(ManagedDeviceType deviceType) {
      string result = "";
      switch (deviceType) {
        case ManagedDeviceType.GATAccess:
        case ManagedDeviceType.GATReturn:
          result = "DC_AddFunlineDeviceRequest";
          break;
        case ManagedDeviceType.GATWriter6000F:
          result = "DC_AddCardReaderDeviceRequest";
          break;
        default:
          throw new Exception("This device type is not supported");
      }
      return result;
    }

    /// <summary>
    /// This method is used to find a command by it's ID
    /// </summary>
    /// <param name="commandId">The unique command ID of the command to find</param>
    /// <returns></returns>
    Command getCommand(string commandId) {
      return MainController.CommandController.FindCommand(commandId, null);
    }


    /// <summary>
    /// This method is used to send a notification of participation in communications between this wrapper and the remote FUNLINE client.
    /// </summary>
    /// <param name="activity">The text associated with the message sent</param>
    /// <param name="isResponse">True if the message is a response message from the remote client</param>
    void raiseActivityHappened(string activity, bool isResponse) {
      if (ActivityHappened != null) {
        ActivityHappened(this, new ActivityHappenedEventArgs { Activity = activity, IsResponse = isResponse });
      }
    }

    /// <summary>
    /// Raises the event to notifiy when a step in the startup process has occurred
    /// </summary>
    /// <param name="message">The message</param>
    void raiseInitializationStepOccurred(string message) {
      if (InitializationStepOccurred != null) {
        InitializationStepOccurred(this, new InitializationStepEventArgs { Message = message });
      }
    }

    #region Event subscribers
    /// <summary>
    /// Saved devices are added first, and then the timer runs the scan, start and refresh steps 2 s
    /// apart.
    /// </summary>
    private void CommunicationController_CommunicationInitialized(object sender, EventArgs args) {
      //add any devices that already exist from the existing configuration
      addDevicesFromConfigFile();

      _postInitializationStepNumber = 0;
      timePostInitializationSteps.Enabled = true;
    }

    private void DeviceController_DevicesChanged(Guid requestId) {
      processDevicesChanged(MainController.DeviceController.Devices, requestId);
    }


    private void CommunicationController_LoginCompleted(bool loginSuccessful) {
      _isLoggedIn = loginSuccessful;
    }

    private void CommunicationController_CommandReceived(CommandBase command) {
      processCommandRecieved(command);
    }
    #endregion

    #region helper methods for initialization process with user feedback
    private System.Timers.Timer timePostInitializationSteps;
    int _postInitializationStepNumber;

    /// <summary>
    /// The timer is disabled on entry so a step cannot run again while it is still being handled.
    /// Each step re-enables it only when another step follows.
    /// </summary>
    private void TimePostInitializationSteps_Elapsed(object sender, ElapsedEventArgs e) {
      timePostInitializationSteps.Enabled = false;
      switch (_postInitializationStepNumber) {
        case 0:
          raiseInitializationStepOccurred("Scanning Devices on the network...");
          // This id is remembered so processDevicesChanged can skip saving the config for this
          // reply.
          _firstGetDevicesRequest = Guid.NewGuid();
          SendGetDevicesRequest(_firstGetDevicesRequest); // refresh device list
          _postInitializationStepNumber = 1;
          timePostInitializationSteps.Enabled = true;
          break;
        case 1:
          raiseInitializationStepOccurred("Activating Devices...");
          // This starts only the devices in the list as it stands now, meaning whatever the scan
          // two seconds earlier had returned by then.
          startAllDevices(); // activate all devices in list
          _postInitializationStepNumber = 2;
          timePostInitializationSteps.Enabled = true;
          break;
        case 2:
          raiseInitializationStepOccurred("Refreshing List of Devices...");
          SendGetDevicesRequest(Guid.NewGuid()); // refresh device list
          _postInitializationStepNumber = 3;
          // Step 3 has no case, so the sequence ends here until communication is initialized
          // again.
          timePostInitializationSteps.Enabled = false;
          break;
      }
    }
    #endregion


    /// <summary>
    /// Stops the startup timer and detaches from the static controllers before closing the
    /// connection, so a disposed client handles no further events.
    /// </summary>
    public void Dispose() {
      timePostInitializationSteps.Dispose();
      MainController.CommunicationController.CommandReceived -= CommunicationController_CommandReceived;
      MainController.CommunicationController.CommandSent -= CommunicationController_CommandSent;
      MainController.CommunicationController.LoginCompleted -= CommunicationController_LoginCompleted;
      MainController.CommunicationController.CommunicationInitialized -= CommunicationController_CommunicationInitialized;
      MainController.DeviceController.DevicesChanged -= DeviceController_DevicesChanged;
      MainController.JsonInterfaceController.ClientError -= JsonInterfaceController_ClientError;
      MainController.CommunicationController.Error -= CommunicationController_Error;
      MainController.CommunicationController.NotificationReceived -= CommunicationController_NotificationReceived;
      MainController.JsonInterfaceController.ClientDisconnected -= JsonInterfaceController_ClientDisconnected;
      MainController.JsonInterfaceController.Close();
    }
  }
}
