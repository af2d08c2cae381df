using System.Collections.Generic;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities
{
    /// <summary>
    /// Contains result information data
    /// </summary>
    public class ResultInformationEntity
    {
        /// <summary>
        /// Both lists are created once and exposed without setters, so they are never null and
        /// callers add entries in place.
        /// </summary>
        private List<string> _errors = new List<string>();
        private List<string> _warnings = new List<string>();

        /// <summary>
        /// Gets if the result was cancelled
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// Gets additional error texts
        /// </summary>
        public List<string> Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// Gets or sets a result code
        /// </summary>
        public int ResultCode { get; set; }

        /// <summary>
        /// Gets or sets a result text
        /// </summary>
        public string ResultText { get; set; }

        /// <summary>
        /// Gets if the process was successful or not
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// Gets additional warnings texts
        /// </summary>
        public List<string> Warnings
        {
            get { return _warnings; }
        }

        /// <summary>
        /// Initalizes an empty instance
        /// </summary>
        public ResultInformationEntity()
            : this(false, "", 0)
        {
        }

        /// <summary>
        /// Initializes an instance
        /// </summary>
        /// <param name="successful">Is set to true, if the result was sucessful</param>
        /// <param name="resultText">The result text</param>
        public ResultInformationEntity(bool successful, string resultText)
            : this(successful, resultText, 0)
        {
        }

        /// <summary>
        /// Initializes an instance
        /// </summary>
        /// <param name="successful">Is set to true, if the result was sucessful</param>
        /// <param name="resultText">The result text</param>
        /// <param name="resultCode">The result code</param>
        public ResultInformationEntity(bool successful, string resultText, int resultCode)
        {
            // No constructor sets Cancelled, so it starts false. The parameterless form gives an
            // unsuccessful result with empty text and code 0.
            Successful = successful;
            ResultText = resultText;
            ResultCode = resultCode;
        }
    }
}
