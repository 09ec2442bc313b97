using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecondEye.Launcher.Tests;

/// <summary>
/// The update-server stand-in for the whole run: python3's http.server over a release folder that
/// stubs/publish.py fills. The launcher reads LAUNCHER_API once, so it is set before any form.
/// </summary>
public sealed class Server : IDisposable
{
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public static readonly string AppStandIn = Path.Combine(Repo, "stubs/app", AppContext.BaseDirectory.Substring(Repo.Length + 7), "SecondEye.exe");
    public readonly string Release = Temp();
    public readonly string Api;
    private readonly Process _python;

    public Server()
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Each answer comes after 0.1 s, as over a network. An answer that came at once could let the
        // launcher finish its run inside the Shown event, before a test has seen the form open.
        _python = Process.Start(new ProcessStartInfo("python3", "-c \"import http.server as h, time, sys; C = h.SimpleHTTPRequestHandler; get = C.do_GET; C.do_GET = lambda s: (time.sleep(0.1), get(s)); h.test(C, port=int(sys.argv[1]), bind='127.0.0.1')\" " + port) { WorkingDirectory = Release });
        Api = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("LAUNCHER_API", Api);

        Poll(() => Answers(port), () => "the update server did not start", 10);
    }

    /// <summary>Waits the given seconds for the condition, else fails with the message.</summary>
    public static void Poll(Func<bool> condition, Func<string> failure, int seconds = 30)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            if (waited > seconds * 1000) Assert.Fail(failure());
            Thread.Sleep(50);
        }
    }

    public static string Temp() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"))).FullName;

    public void Publish(string version, params string[] files)
    {
        using var publish = Process.Start("python3", $"\"{Path.Combine(Repo, "stubs/publish.py")}\" \"{Release}\" {version} \"Notes of {version}.\" \"{string.Join("\" \"", files)}\"");
        publish.WaitForExit();
        Assert.Equal(0, publish.ExitCode);
    }

    public void Unpublish()
    {
        if (Directory.Exists(Path.Combine(Release, "update")))
        {
            Directory.Delete(Path.Combine(Release, "update"), true);
        }
    }

    public void Dispose() => _python.Kill();

    private static bool Answers(int port)
    {
        try { using var client = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; }
    }
}

/// <summary>
/// One run of a real LaunchForm, as Program runs it, with Application.Run on an STA thread. All runs
/// share one thread: Mono's WindowsFormsSynchronizationContext posts every continuation to the
/// thread that first made a control. AtShown holds the status, the heading and the panel's texts
/// as they stand once the form is shown.
/// </summary>
public sealed class Run
{
    private static readonly BlockingCollection<Action> Queue = [];
    private readonly ManualResetEventSlim _closed = new();
    private static Run? _last;
    private LaunchForm _form = null!;
    public string[] AtShown = [];
    public object? BarStyle;

    static Run()
    {
        var thread = new Thread(() =>
        {
            // Under Mono the first control made before GDI+ is started can hang while its window opens.
            new System.Drawing.Font("Segoe UI", 9).Dispose();
            foreach (var run in Queue.GetConsumingEnumerable()) run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public Run()
    {
        // A run that a failed test left open would hold the thread.
        if (_last is { _closed.IsSet: false }) _last.On(() => { Application.Exit(); return true; });
        _last = this;
        using var shown = new ManualResetEventSlim();
        Queue.Add(() =>
        {
            _form = new LaunchForm();
            _form.Shown += (_, _) =>
            {
                AtShown = Texts();
                BarStyle = _form.Controls[1].GetType().GetProperty("Style")!.GetValue(_form.Controls[1]);
                shown.Set();
            };
            Application.Run(_form);
            _closed.Set();
        });
        Assert.True(shown.Wait(30000), "the launcher window did not open");
    }

    public string Status => On(() => _form.Controls[0].Text);

    public string[] Texts() => [_form.Controls[0].Text, _form.Controls[2].Text, .. _form.Controls[3].Controls.Cast<Control>().Select(c => c.Text)];

    public T On<T>(Func<T> action) => (T)_form.Invoke(action);

    public void Until(Func<bool> condition) => Server.Poll(() =>
    {
        try { return On(condition); } catch (Exception e) when (e is ObjectDisposedException or InvalidOperationException) { return false; }
    }, () => "timed out; the status reads: " + _form.Controls[0].Text);

    public Button Button(string text) => On(() => _form.Controls.OfType<Button>().Single(b => b.Visible && b.Text == text));

    public void Click(string text) => On(() => { Button(text).PerformClick(); return true; });

    public void Tick() => On(() => _form.Controls.OfType<CheckBox>().Single().Checked = true);

    /// <summary>Waits for the error box, returns the status line and closes the box.</summary>
    public string Error()
    {
        Until(() => Application.OpenForms.Count > 1);
        var status = Status;
        On(() => { Application.OpenForms.Cast<Form>().Single(f => f != _form).Close(); return true; });
        Closed();
        return status;
    }

    public void Closed()
    {
        if (!_closed.Wait(30000)) Assert.Fail("the launcher did not close; the status reads: " + _form.Controls[0].Text);
    }
}
