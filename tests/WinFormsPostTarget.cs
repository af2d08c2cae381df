using System.Reflection;

namespace Torrador.DeviceManager.Tests;

/// <summary>
/// Under Mono every WindowsFormsSynchronizationContext posts to one control (a static of WinForms)
/// made on the thread that first created a control. In the program that is its one UI thread; in
/// the test process it is whichever test's UiThread came first, and once that thread ends an await
/// on any WinForms thread never continues. So a UiThread that hosts it is left running, and when
/// the thread hosting it has ended anyway, it is given one that runs for the rest of the process.
/// </summary>
public static class WinFormsPostTarget
{
    private static readonly FieldInfo? Field =
        typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);

    private static Control? Target => Field?.GetValue(null) as Control;

    /// <summary>
    /// True when WinForms posts go to this UI thread.
    /// </summary>
    public static Task<bool> IsHostedByAsync(UiThread ui) => ui.RunAsync(() => Target is Control target && !target.InvokeRequired);

    /// <summary>
    /// Gives the post target a running thread when the one it was made on has stopped.
    /// </summary>
    public static async Task EnsureRunningAsync()
    {
        var target = Target;
        if (target == null)
        {
            return;
        }

        var ran = new TaskCompletionSource<bool>();
        try
        {
            target.BeginInvoke(new Action(() => ran.TrySetResult(true)));
        }
        catch (Exception)
        {
        }
        if (await Task.WhenAny(ran.Task, Task.Delay(1000)) != ran.Task)
        {
            Field!.SetValue(null, Keeper());
        }
    }

    private static Control Keeper()
    {
        Control? keeper = null;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            keeper = new Control();
            keeper.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true, Name = "WinForms posts" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return keeper!;
    }
}
