using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Controllers
{
    /// <summary>
    /// Central controller class that initializes and manages all sub-controllers
    /// of the Pelnorex external framework. Acts as the main entry point for
    /// framework functionality.
    /// </summary>
    public static class MainController
    {
        /// <summary>
        /// Gets the command controller responsible for executing and deserializing commands.
        /// </summary>
        public static CommandController CommandController { get; private set; }

        /// <summary>
        /// Gets the communication controller responsible for WebSocket communication with Pelnorex devices.
        /// </summary>
        public static CommunicationController CommunicationController { get; private set; }

        /// <summary>
        /// Gets the device controller that manages device instances and state.
        /// </summary>
        public static DeviceController DeviceController { get; private set; }

        /// <summary>
        /// Gets the JSON interface controller for accessing Pelnorex JSON interface commands.
        /// </summary>
        public static JsonInterfaceController JsonInterfaceController { get; private set; }

        /// <summary>
        /// Static constructor that initializes all controllers in the correct dependency order.
        /// </summary>
        static MainController()
        {
            // DeviceController is created first because both the command and communication
            // controllers take it in their constructors.
            DeviceController = new DeviceController();
            JsonInterfaceController = new JsonInterfaceController();
            // CommandController needs the device controller, and the communication controller in
            // turn needs this one, so this must precede the next line.
            CommandController = new CommandController(DeviceController);
            // Last, since it depends on all three controllers above; reordering would pass null
            // references.
            CommunicationController = new CommunicationController(DeviceController, CommandController, JsonInterfaceController);
        }
    }
}
