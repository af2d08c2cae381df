using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Commands;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers;
using System;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex {
  public partial class PelnorexClient {
    /// <summary>
    /// Captions of the commands handled here. They must match the entries of the Commands resource.
    /// </summary>
    private const string Caption_AddFunlineDeviceResponse = "DC_AddFunlineDeviceResponse";
    private const string Caption_AddCardReaderDeviceResponse = "DC_AddCardReaderDeviceResponse";
    private const string Caption_CardIdentificationRequest = "FL_CardIdentificationRequest";

    /// <summary>
    /// Names of the parameters read from a card identification request.
    /// </summary>
    private const string Parameter_CardUniqueNumber = "CardUniqueNumber";
    private const string Parameter_LockerInUse = "LockerInUse";
    private const string Parameter_AntennaNumber = "AntennaNumber";

    /// <summary>
    /// Event handler for when a request or response (anything but a notification) is received from the remote FUNLINE client.
    /// Add-device responses raise AddDeviceResponse; a card identification request raises CardIdentificationRequest,
    /// which is answered with SendCardIdentificationResponse using the request's Id. Other commands are left to the
    /// communication controller.
    /// </summary>
    /// <param name="command">The command that was received</param>
    void processCommandRecieved(CommandBase command) {
      if (command == null) {
        return;
      }

      // As with notifications, every command received is reported as activity (the configuration
      // screen's log) before it is looked at.
      raiseActivityHappened(MainController.CommandController.CreateJsonFromCommand(command), true);

      if (command.Caption == Caption_AddFunlineDeviceResponse || command.Caption == Caption_AddCardReaderDeviceResponse) {
        var response = command as GenericResponse;
        if (response != null && AddDeviceResponse != null) {
          AddDeviceResponse(this, new GenericResponseEventArgs(response));
        }
      }
      else if (command.Caption == Caption_CardIdentificationRequest) {
        var request = command as GenericRequest;
        if (request != null && CardIdentificationRequest != null) {
          var args = new CardIdentificationRequestEventArgs {
            CardNo = getParameterText(request, Parameter_CardUniqueNumber),
            DeviceId = request.UniqueDeviceId,
            RequestId = request.Id,
            LockerInUse = getParameterFlag(request, Parameter_LockerInUse),
            AntennaNumber = getParameterText(request, Parameter_AntennaNumber)
          };
          CardIdentificationRequest(this, args);
        }
      }
    }

    /// <summary>
    /// Returns a parameter as text ("" when it is missing or null), so a number such as 2 gives "2".
    /// </summary>
    string getParameterText(CommandBase command, string name) {
      object value;
      if (command.Parameters == null || !command.Parameters.TryGetValue(name, out value) || value == null) {
        return "";
      }
      return Convert.ToString(value);
    }

    /// <summary>
    /// Returns a parameter as a flag: true for true, "true" (any case) or a non-zero number; false otherwise.
    /// </summary>
    bool getParameterFlag(CommandBase command, string name) {
      var text = getParameterText(command, name).Trim();
      bool flag;
      if (bool.TryParse(text, out flag)) {
        return flag;
      }
      long number;
      return long.TryParse(text, out number) && number != 0;
    }
  }
}
