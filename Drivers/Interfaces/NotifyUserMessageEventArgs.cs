namespace Torrador.DeviceManager.Drivers.Interfaces
{
    using System;

    /// <summary>
    /// NotifyUserMessageEventArgs class containing notification message parameters
    /// </summary>
    public class NotifyUserMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a NotifyUserMessageEventArgs class
        /// </summary>
        /// <param name="sMessage">string value specifying message</param>
        public NotifyUserMessageEventArgs(string sMessage)
        {
            // This overload leaves Title null.
            Message = sMessage;
        }

        /// <summary>
        /// Creates a NotifyUserMessageEventArgs class
        /// </summary>
        /// <param name="stitle">string value specifying the message title</param>
        /// <param name="sMessage">string value specifying message</param>
        public NotifyUserMessageEventArgs(string stitle, string sMessage)
        {
            // Title is set alongside the message for callers that show a captioned notification.
            Title = stitle;
            Message = sMessage;
        }

        /// <summary>
        /// Message title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Message body
        /// </summary>
        public string Message { get; set; }
    }
}
