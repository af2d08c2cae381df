namespace Torrador.Apis.Devices.Client
{
    /// <summary>
    /// A call to the devices API that did not succeed: the HTTP status code and the body as sent.
    /// </summary>
    public class ApiException : System.Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>
    /// An API failure whose body was read as TResult.
    /// </summary>
    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; private set; }

        public ApiException(string message, int statusCode, string response, TResult result, System.Exception innerException)
            : base(message, statusCode, response, innerException)
        {
            Result = result;
        }
    }
}
