/*
 * Polls every 50 ms for up to 200 rounds (about 10 s), awaiting delays instead of blocking, and
 * then gives up with a timeout or a failed assertion.
 */
using System.Collections.Concurrent;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Waits without blocking a thread, so events posted to the test's context still run.
/// </summary>
public static class Waiting
{
    public static async Task<T> TakeAsync<T>(this ConcurrentQueue<T> queue, Func<T, bool>? match = null)
    {
        for (var i = 0; i < 200; i++)
        {
            // Items that do not match are dequeued and dropped, so a later call will not see them.
            while (queue.TryDequeue(out var item))
            {
                if (match == null || match(item))
                {
                    return item;
                }
            }
            await Task.Delay(50);
        }
        throw new TimeoutException();
    }

    public static async Task UntilAsync(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
        // Checks once more so a condition that came true during the last delay still passes.
        Assert.True(condition());
    }
}
