using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Runs code on a WinForms thread with a message loop, as the program's forms run.
/// </summary>
public sealed class UiThread : IDisposable
{
    private readonly Thread _thread;
    private Form? _host;
    private readonly ManualResetEventSlim _ready = new();

    public UiThread()
    {
        _thread = new Thread(() =>
        {
            _host = new Form { ShowInTaskbar = false };
            _host.Load += (s, e) => _ready.Set();
            _host.Opacity = 0;
            Application.Run(_host);
        });
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.IsBackground = true;
        _thread.Start();
        _ready.Wait(TimeSpan.FromSeconds(30));
    }

    public Task<T> RunAsync<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>();
        _host!.BeginInvoke(new Action(() =>
        {
            try
            {
                done.SetResult(work());
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        }));
        return done.Task;
    }

    public Task RunAsync(Action work) => RunAsync(() => { work(); return true; });

    /// <summary>A DeviceManagerProgram in browser mode made on this thread, its link to the hub started.</summary>
    public async Task<DeviceManagerProgram> StartProgramAsync(DeviceCollection devices, TorradorDeviceService service)
    {
        var program = await RunAsync(() =>
        {
            var control = new Control();
            control.CreateControl();
            return new DeviceManagerProgram(devices, control, service, false);
        });
        await await RunAsync(() => program.InitLinkAsync());
        return program;
    }

    /// <summary>
    /// The thread is left running: under Mono every WinForms thread posts through the control of the
    /// first thread that made one, so ending a thread would stop the others' awaits.
    /// </summary>
    public void Dispose()
    {
    }
}
