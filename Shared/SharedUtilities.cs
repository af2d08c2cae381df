using System.Globalization;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace Torrador.DeviceManager.Shared
{
    /// <summary>
    /// Helpers shared by every part: the log file, the program's files and small conversions.
    /// </summary>
    public static class SharedUtilities
    {
        private const string DefaultLogFileName = "DeviceManager.log";
        private const string DevicesFileName = "Devices.xml";
        private const string PelnorexConfiguredDevicesFileName = "pelnorex_devices.xml";

        /// <summary>
        /// Host name parts that mark an address as other than production.
        /// </summary>
        private static readonly string[] NonProductionNames = { "dev", "test", "qa", "uat", "staging", "demo" };

        private static readonly object _logLock = new object();

        public static string GetApplicationDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetDevicesFileName()
        {
            return Path.Combine(GetApplicationDirectory(), DevicesFileName);
        }

        public static string GetPelnorexConfiguredDevicesFileFullName()
        {
            return Path.Combine(GetApplicationDirectory(), PelnorexConfiguredDevicesFileName);
        }

        public static void AddToLogFile(string message)
        {
            AddToLogFile(null, message);
        }

        public static void AddToLogFile(Exception ex)
        {
            AddToLogFile(null, ex.Message + ", " + ex.StackTrace);
        }

        /// <summary>
        /// Appends one time-stamped line; a blank file name means the program's own log. Logging
        /// never throws.
        /// </summary>
        public static void AddToLogFile(string logFile, string message)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(logFile))
                {
                    logFile = Path.Combine(GetApplicationDirectory(), DefaultLogFileName);
                }

                lock (_logLock)
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The address of the local hub, used both to listen on and to connect to.
        /// </summary>
        public static string GetWebSocketServerUrl(int port)
        {
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// True when a part of the URL's host names a test environment, e.g. "api.uat.example.com"
        /// gives "uat".
        /// </summary>
        public static bool IsUrlNonProduction(string url, out string environmentName)
        {
            environmentName = null;

            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out var uri))
            {
                return false;
            }

            var parts = uri.Host.ToLowerInvariant().Split('.', '-');
            environmentName = NonProductionNames.FirstOrDefault(n => parts.Contains(n));

            return environmentName != null;
        }

        public static T ParseJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Returns the parse error, or an empty string when the text is well-formed XML.
        /// </summary>
        public static string ValidateXML(string xml)
        {
            try
            {
                new XmlDocument().LoadXml(xml);
                return string.Empty;
            }
            catch (XmlException ex)
            {
                return ex.Message;
            }
        }

        public static string FormatKb(long bytes)
        {
            return (bytes / 1024.0).ToString("N1", CultureInfo.CurrentCulture) + " KB";
        }

        /// <summary>
        /// "AB" gives "4142".
        /// </summary>
        public static string ConvertToHex(string asciiString)
        {
            var hex = new StringBuilder();

            foreach (var b in Encoding.ASCII.GetBytes(asciiString))
            {
                hex.Append(b.ToString("X2"));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Reads the hex text from startIndex; a length of 0 reads to the end.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex, int startIndex, int length)
        {
            if (length <= 0)
            {
                length = hex.Length - startIndex;
            }

            var bytes = new byte[length / 2];

            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(startIndex + i * 2, 2), 16);
            }

            return bytes;
        }
    }
}
