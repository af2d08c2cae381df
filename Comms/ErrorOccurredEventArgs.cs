/*
 * Error report holding a label for where it arose, a text detail and the exception, matching
 * CommunicatorBase.OnErrorOccurredAsync's arguments; only Data can change after creation.
 */
namespace Torrador.DeviceManager.Comms;

public class ErrorOccurredEventArgs : EventArgs
{
    public ErrorOccurredEventArgs(string errorType, string data, Exception error)
    {
        ErrorType = errorType;
        Data = data;
        Error = error;
    }

    public string ErrorType { get; }
    public string Data { get; set; }
    public Exception Error { get; }

    public static ErrorOccurredEventArgs Create(string errorType, string data, Exception error)
    {
        return new ErrorOccurredEventArgs(errorType, data, error);
    }
}
