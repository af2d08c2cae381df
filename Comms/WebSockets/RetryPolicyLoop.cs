/*
 * Reconnect schedule for SignalR automatic reconnect, where the wait grows with the total time
 * spent reconnecting. It never returns null, so reconnect attempts continue until the connection
 * is restored or stopped.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;

namespace Torrador.DeviceManager.Comms.WebSockets;

public class RetryPolicyLoop : IRetryPolicy
{
    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        var elapsedTotalSeconds = retryContext.ElapsedTime.TotalSeconds;
        double backoffSeconds;
        if (elapsedTotalSeconds<10)
        {
            backoffSeconds = 1;
        }
        else if (elapsedTotalSeconds<60)
        {
            backoffSeconds = 2;
        }
        else if (elapsedTotalSeconds < 120)
        {
            backoffSeconds = 5;
        }
        else if (elapsedTotalSeconds < 300)
        {
            backoffSeconds = 10;
        }
        else
        {
            // Example: at 90 seconds elapsed the 120-second branch gives a 5 second wait; from 300
            // seconds on, every attempt waits 20 seconds.
            backoffSeconds = 20;
        }

        return TimeSpan.FromSeconds(backoffSeconds);
    }
}
