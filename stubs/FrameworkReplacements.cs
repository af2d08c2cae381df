// Replacements for the two .NET 5+/6+ framework members the program uses that net48 lacks:
// Type.IsAssignableTo and System.Threading.PeriodicTimer. Same names and behaviour, for net48.
namespace System
{
    public static class TypeIsAssignableToExtension
    {
        /// <summary>
        /// True when a value of this type can be assigned to a variable of targetType.
        /// </summary>
        public static bool IsAssignableTo(this Type type, Type targetType)
        {
            return targetType != null && targetType.IsAssignableFrom(type);
        }
    }
}

namespace System.Threading
{
    /// <summary>
    /// Ticks at a fixed period; WaitForNextTickAsync waits for the next tick, and gives false once
    /// the timer is disposed.
    /// </summary>
    public sealed class PeriodicTimer : IDisposable
    {
        private readonly TimeSpan _period;
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private DateTime _next;

        public PeriodicTimer(TimeSpan period)
        {
            _period = period;
            _next = DateTime.UtcNow + period;
        }

        public async Threading.Tasks.ValueTask<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default)
        {
            using (var both = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposed.Token))
            {
                var wait = _next - DateTime.UtcNow;
                try
                {
                    if (wait > TimeSpan.Zero)
                    {
                        await Threading.Tasks.Task.Delay(wait, both.Token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException) when (_disposed.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                _next += _period;
                if (_next < DateTime.UtcNow)
                {
                    _next = DateTime.UtcNow + _period;
                }
                return !_disposed.IsCancellationRequested;
            }
        }

        public void Dispose()
        {
            _disposed.Cancel();
        }
    }
}
