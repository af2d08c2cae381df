/*
 * Runs the login handshake and session setup over a JsonInterfaceController and turns incoming
 * JSON into command events. Each received string is converted by CommandController; known commands
 * are first raised as received commands or notifications and then dispatched by caption. The
 * handshake sends AuthenticationRequestA, answers AuthenticationResponseA with
 * AuthenticationRequestB carrying the authentication string, decrypted when a password is set, and
 * after success sends the adapter version request and, when a client name is set, the set-name
 * request. The set-name response triggers a get-name request whose response raises
 * CommunicationInitialized, and a device list response replaces the DeviceController's devices.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// Provides communicatoin functionalities for the UserInterfaceController
    /// </summary>
    public class CommunicationController
    {
        private DeviceController _deviceController;
        private CommandController _commandController;
        private JsonInterfaceController _jsonInterfaceController;

        /// <summary>
        /// Occurs, if a command has been received
        /// </summary>
        public event CommandReceivedTextEventHandler CommandReceived;

        /// <summary>
        /// Occurs, if a command has been sent
        /// </summary>
        public event CommandSentTextEventHandler CommandSent;

        /// <summary>
        /// Occurs, if an error occured
        /// </summary>
        public event ErrorEventHandler Error;

        /// <summary>
        /// Occurs, if a login process by the user was performed
        /// </summary>
        public event LoginCompletedEventHandler LoginCompleted;

        /// <summary>
        /// Occurs, if a notification has been received
        /// </summary>
        public event NotificationReceveidTextEventHandler NotificationReceived;

        /// <summary>
        /// Occurs, if a json command will be received but can not be processed
        /// </summary>
        public event UnknownCommandReceivedEventHandler UnknownCommandReceived;

        /// <summary>
        /// Occurs, if the communitaction is initialized
        /// </summary>
        public event CommunicationInitializedHandler CommunicationInitialized;

        /// <summary>
        /// Occurs, if version information is retrieved from the managed device
        /// </summary>
        public event VersionRetrievedEventHandler VersionRetrieved;

        /// <summary>
        /// Initialitzes a new communication controller
        /// </summary>
        public CommunicationController(DeviceController deviceController, CommandController commandController, JsonInterfaceController jsonInterfaceController)
        {
            _deviceController = deviceController;
            _commandController = commandController;
            _jsonInterfaceController = jsonInterfaceController;
            // Every framed message from the transport is routed into
            // JsonInterfaceController_DataReceived from here on.
            _jsonInterfaceController.DataReceived += new JsonInterfaceController.DataReceivedEventHandler(JsonInterfaceController_DataReceived);
        }

        /// <summary>
        /// Decrypts a base64 encoded string with a password
        /// </summary>
        /// <param name="content"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private static string DecryptString(string content, string password)
        {
            byte[] clearBytes = null;

            try
            {
                byte[] inputBytes = Convert.FromBase64String(content);

                // The password's UTF-16 bytes fill a 32-byte key, truncated if longer and
                // zero-padded if shorter; a 5-character password gives 10 bytes followed by 22
                // zeros.
                byte[] key_iv = new byte[32];
                byte[] pwd_iv = new byte[16];
                Array.Copy(Encoding.Unicode.GetBytes(password), key_iv, Math.Min(Encoding.Unicode.GetBytes(password).Length, key_iv.Length));
                // The IV is the first 16 bytes of that same key.
                Array.Copy(key_iv, pwd_iv, 16);

                using (Rijndael rijn = Rijndael.Create())
                {
                    rijn.Key = key_iv;
                    rijn.IV = pwd_iv;
                    // The 16-byte IV fits Rijndael's default 128-bit block; decryption uses the
                    // default cipher mode and expects PKCS7 padding, so a wrong password or
                    // damaged input may fail at TransformFinalBlock.
                    rijn.Padding = PaddingMode.PKCS7;
                    ICryptoTransform decryptor = rijn.CreateDecryptor();
                    clearBytes = decryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                }
            }
            catch (Exception ex)
            {
                // Any failure, bad Base64 included, is rethrown as CryptographicException with the
                // original as inner exception; the receive handler catches it and reports it
                // through Error.
                throw new CryptographicException("The authentication string could not be decrypted: " + ex.Message, ex);
            }

            // The plaintext is read back as UTF-16, the same encoding used to build the key.
            return Encoding.Unicode.GetString(clearBytes);
        }
        /// <summary>
        /// The callback functino which gets entered, if Json data is entered
        /// </summary>
        /// <param name="json"></param>
        private void JsonInterfaceController_DataReceived(string json)
        {
            // Everything below runs inside one try, so no exception reaches the transport;
            // failures are reported through Error as message plus stack trace.
            try
            {
                CommandResponse commandResponse;
                bool loginSuccessful = false;

                // Null means the caption is not in the catalogue; that case raises
                // UnknownCommandReceived with the raw text.
                CommandBase command = _commandController.CreateCommandFromJson(json);

                if (command != null)
                {
                    // The generic event fires before the caption-specific handling below, so
                    // listeners see a response before the follow-up request it triggers is sent.
                    if (!command.IsNotification)
                        OnCommandReceived(command);
                    else
                        OnNotificationReceived(command);

                    // Captions compare exactly and case-sensitively with the class names
                    // registered in CommandController.
                    if (command.Caption == typeof(AuthenticationResponseA).Name)
                    {
                        // A null LoggedIn counts as not logged in; the server's authentication
                        // string then goes back in request B, decrypted first only when a password
                        // is set.
                        if (command.LoggedIn == null || command.LoggedIn == false)
                        {
                            // A
                            var authenticationString = (command as AuthenticationResponseA).AuthenticationString;
                            if (!string.IsNullOrEmpty(_jsonInterfaceController.Password))
                                authenticationString = DecryptString(authenticationString, _jsonInterfaceController.Password);

                            Send(new AuthenticationRequestB() { AuthenticationString = authenticationString });
                        }
                        else
                        {
                            // The server already reports a login, so the B round is skipped.
                            OnLoginCompleted(true);
                            SendInitializationCommands();
                        }
                    }
                    else if (command.Caption == typeof(AuthenticationResponseB).Name)
                    {
                        // B
                        loginSuccessful = false;

                        // Success needs either the base LoggedIn or the B-specific LoggedIn to be
                        // true.
                        if (command.LoggedIn == null || command.LoggedIn == false)
                        {
                            if ((command as AuthenticationResponseB).LoggedIn != null && ((command as AuthenticationResponseB).LoggedIn == true))
                                loginSuccessful = true;
                        }
                        else
                            loginSuccessful = true;

                        // A failed B raises no LoginCompleted event and sends nothing further.
                        if (loginSuccessful)
                        {
                            OnLoginCompleted(loginSuccessful);
                            SendInitializationCommands();
                        }
                    }
                    else if (command.Caption == "DC_SetClientNameResponse")
                    {
                        // Requests the name just set; its response completes initialization, so
                        // CommunicationInitialized follows only when SendInitializationCommands
                        // had a client name to send.
                        json = "{ \"Caption\": \"DC_GetClientNameRequest\" }";
                        Send(MainController.CommandController.CreateCommandFromJson(json));
                    }
                    else if (command.Caption == "DC_GetClientNameResponse")
                    {
                        CommunicationInitialized?.Invoke(this, EventArgs.Empty);
                    }
                    else if (command.Caption == "DC_GetAdapterVersionResponse")
                    {
                        commandResponse = command as CommandResponse;

                        // The version is reported only when the response carries a "Result"
                        // parameter and a listener is attached.
                        if (commandResponse != null && commandResponse.Parameters != null && commandResponse.Parameters.ContainsKey("Result") && VersionRetrieved != null)
                            VersionRetrieved(commandResponse.Parameters["Result"].ToString());
                    }
                    else if (command.Caption == "DC_GetDevicesResponse")
                    {
                        GetDevicesResponse commandGetDevicesResponse;
                        // The same text is deserialized again as GetDevicesResponse so that
                        // Parameters yields DeviceEntity values.
                        commandGetDevicesResponse = (GetDevicesResponse)_commandController.CreateCommandFromJson(json, typeof(GetDevicesResponse));

                        List<DeviceEntity> devices = new List<DeviceEntity>();

                        foreach (DeviceEntity device in commandGetDevicesResponse.Parameters.Values)
                        {
                            devices.Add(device);
                        }
                        // The RequestId is passed through so DevicesChanged listeners can match
                        // the list to their request.
                        _deviceController.ClearAndAddDevices(devices, commandGetDevicesResponse.RequestId);
                    }
                }
                else
                {
                    if (UnknownCommandReceived != null)
                        UnknownCommandReceived(json);
                }

            }
            catch (Exception ex)
            {
                OnError(ex.Message + ex.StackTrace);
            }
        }

        private void OnCommandReceived(CommandBase command)
        {
            if (CommandReceived != null)
                CommandReceived(command);
        }

        private void OnCommandSent(CommandBase command, string deviceId)
        {
            if (CommandSent != null)
                CommandSent(command, deviceId);
        }

        private void OnError(string message)
        {
            if (Error != null)
                Error(message);
        }

        private void OnLoginCompleted(bool login)
        {
            if (LoginCompleted != null)
                LoginCompleted(login);
        }

        private void OnNotificationReceived(CommandBase command)
        {
            if (NotificationReceived != null)
                NotificationReceived(command);
        }

        /// <summary>
        /// Sends an command object to MicroMatic.
        /// </summary>
        /// <param name="command">The command object to send.</param>
        public void Send(CommandBase command)
        {
            string deviceId = "";
            // A null command throws before any event fires.
            if (command == null)
                throw new ArgumentNullException("command");

            // CommandSent fires before serialization and whatever the connection state;
            // JsonInterfaceController.Send drops the frame when not connected.
            OnCommandSent(command, deviceId);

            string jsonCommand = _commandController.CreateJsonFromCommand(command);
            _jsonInterfaceController.Send(jsonCommand);
        }

        /// <summary>
        /// Sends the initialization commands
        /// </summary>
        public void SendInitializationCommands()
        {
            // The adapter version is always requested; its response raises VersionRetrieved.
            string json = "{ \"Caption\": \"DC_GetAdapterVersionRequest\" }";
            Send(MainController.CommandController.CreateCommandFromJson(json));

            if (!string.IsNullOrEmpty(_jsonInterfaceController.ClientName))
            {
                // JsonConvert.ToString wraps the name as a quoted, escaped JSON string, so quotes
                // or backslashes in the name keep the JSON valid.
                json = "{ \"Caption\": \"DC_SetClientNameRequest\", \"Parameters\": { \"name\": " + JsonConvert.ToString(_jsonInterfaceController.ClientName) + " } }";
                Send(MainController.CommandController.CreateCommandFromJson(json));
            }
        }

        public void SendLoginRequest()
        {
            // Starts the handshake; the reply is handled in JsonInterfaceController_DataReceived.
            Send(new AuthenticationRequestA());
        }

        #region Eventhandler

        public delegate void CommandReceivedTextEventHandler(CommandBase command);

        public delegate void CommandSentTextEventHandler(CommandBase command, string deviceId);

        public delegate void ErrorEventHandler(string message);

        public delegate void LoginCompletedEventHandler(bool loginSuccessful);

        public delegate void NotificationReceveidTextEventHandler(CommandBase command);

        public delegate void UnknownCommandReceivedEventHandler(string command);

        public delegate void VersionRetrievedEventHandler(string version);

        public delegate void CommunicationInitializedHandler(object sender, EventArgs args);

        #endregion
    }
}
