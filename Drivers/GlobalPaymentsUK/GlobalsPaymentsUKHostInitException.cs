namespace Torrador.DeviceManager.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// 
    /// </summary>
    public class GlobalsPaymentsUKHostInitException : Exception
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public GlobalsPaymentsUKHostInitException(String message)
            : base(message)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public GlobalsPaymentsUKHostInitException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
