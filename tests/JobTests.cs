/*
 * Drives the launcher end to end: each test seeds files under a fresh data root, may publish a
 * build on the shared server fixture, then runs the form through Run or the built executable and
 * checks what it showed and left on disk. The constructor sets XDG_DATA_HOME and XDG_CONFIG_HOME,
 * which are process-wide, so the launcher's data lands in _root and its settings under _config.
 * Tests in one class run one after another, which keeps those variables from clashing. Accepted
 * and Installed write the same marker files the launcher writes, and AppArguments reads what the
 * started app recorded of its arguments.
 */
using System.Diagnostics;
using System.Globalization;

namespace SecondEye.Launcher.Tests;

/// <summary>
/// The jobs of shared/JOBS.md, each through a real LaunchForm against the update-server stand-in,
/// in fresh local app data and settings folders.
/// </summary>
public sealed class JobTests : IClassFixture<Server>
{
    private readonly Server _server;
    private readonly string _root, _config;

    public JobTests(Server server)
    {
        _server = server;
        // One server instance is shared by every test in the class, so a build published by an
        // earlier test must be withdrawn first.
        _server.Unpublish();
        var home = Server.Temp();
        _config = Path.Combine(home, "config");
        // The launcher is expected to keep its files in a SecondEye folder under XDG_DATA_HOME, so
        // _root mirrors that path.
        _root = Path.Combine(home, "data", "SecondEye");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Directory.CreateDirectory(_root);
    }

    [Fact]
    public void StartShowsCheckingAMovingBarAndTheEmbeddedChangelog()
    {
        Accepted("base-1");
        Installed("1.0.0", seen: true);
        var run = new Run();

        // The first shown text is the checking status, and the embedded changelog entry is already
        // present before any server answer.
        Assert.Equal("Checking for updates…", run.AtShown[0]);
        Assert.Equal(ProgressBarStyle.Marquee, run.BarStyle);
        Assert.Contains("0.3.9  ·  1 Aug 2026", run.AtShown);
        run.Closed();
    }

    [Fact]
    public void GenericNoticeNeedsTheTickAndDeclineInstallsNothing()
    {
        // With no risk-accepted file, no settings and no setup link, the generic notice is shown,
        // and its accept button stays disabled until the box is ticked.
        var run = new Run();

        Assert.Equal("Before you start", run.AtShown[1]);
        Assert.Equal(3, run.AtShown.Length);
        Assert.False(run.Button("I accept").Enabled);
        run.Tick();
        Assert.True(run.Button("I accept").Enabled);
        run.Click("Decline");
        run.Closed();
        // Declining must write neither the acceptance marker nor the app folder.
        Assert.False(File.Exists(Path.Combine(_root, "risk-accepted")));
        Assert.False(Directory.Exists(Path.Combine(_root, "app")));
    }

    [Fact]
    public void ASettingsFileShowsTheServerRulesAndTheirLinks()
    {
        // An empty settings.json is enough to switch the notice to the server rules, shown with
        // their two links after the status and heading.
        Directory.CreateDirectory(Path.Combine(_config, "SecondEye"));
        File.WriteAllText(Path.Combine(_config, "SecondEye", "settings.json"), "{}");
        var run = new Run();

        Assert.Equal(["Read the server rules to continue.", "Server rules", .. RiskNotice.Paragraphs, "Tibia rule 3b", "RubinOT rules"], run.AtShown);
        run.Click("Decline");
        run.Closed();
    }

    [Fact]
    public void AcceptanceIsRememberedAndAskedAgainWhenALinkNeedsTheServerRules()
    {
        Installed("1.0.0", seen: true);
        var run = new Run();
        // With no link pending, accepting the generic notice records base-1, and the second run
        // goes straight to the changelog. A saved setup link makes base-1 insufficient, so the
        // third run asks for the server rules, and accepting them records 3.
        run.Tick();
        run.Click("I accept");
        run.Closed();
        Assert.Equal("base-1", File.ReadAllText(Path.Combine(_root, "risk-accepted")));

        run = new Run();
        Assert.Equal("Changelog", run.AtShown[1]);
        run.Closed();

        File.WriteAllText(Path.Combine(_root, "pending-setup"), "secondeye://setup/abc");
        run = new Run();
        Assert.Equal("Server rules", run.AtShown[1]);
        run.Tick();
        run.Click("I accept");
        run.Closed();
        Assert.Equal("3", File.ReadAllText(Path.Combine(_root, "risk-accepted")));
    }

    [Fact]
    public void InstallUnpacksThePublishedAppBesideItsAddress()
    {
        Accepted("base-1");
        _server.Publish("1.0.0", Server.AppStandIn);
        var run = new Run();

        // Install writes the server address into api.url beside the app, records the version and
        // deletes the downloaded update.zip once it is unpacked.
        run.Until(() => run.Status == "SecondEye is ready. Read the changelog, then start.");
        Assert.Equal(_server.Api, File.ReadAllText(Path.Combine(_root, "app", "api.url")));
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(_root, "version")));
        Assert.True(File.Exists(Path.Combine(_root, "app", "SecondEye.exe")));
        Assert.False(File.Exists(Path.Combine(_root, "update.zip")));
        run.Click("Start");
        run.Closed();
    }

    [Fact]
    public void AnUnseenVersionPausesOnTheServersChangelogUntilStart()
    {
        Accepted("base-1");
        Installed("1.0.0", seen: false);
        _server.Publish("1.0.0", Server.AppStandIn);
        var run = new Run();

        // Because changelog-seen does not name 1.0.0, the launcher shows the server's notes dated
        // today and neither marks them seen nor starts the app until Start is clicked; afterwards
        // it records 1.0.0 and starts the app with no arguments.
        run.Until(() => run.Status == "SecondEye 1.0.0 is ready." && run.Button("Start").Enabled);
        var texts = run.On(run.Texts);
        Assert.Contains("1.0.0  ·  " + DateTime.Today.ToString("d MMM yyyy", CultureInfo.InvariantCulture), texts);
        Assert.Contains("•  Notes of 1.0.0.", texts);
        Assert.False(File.Exists(Path.Combine(_root, "changelog-seen")));
        Assert.False(File.Exists(Path.Combine(_root, "app", "args.txt")));
        run.Click("Start");
        run.Closed();
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(_root, "changelog-seen")));
        Assert.Equal("", AppArguments());

        // A further run must reach Closed without any click, now that 1.0.0 is recorded as seen.
        new Run().Closed();
    }

    [Fact]
    public void TheSavedSetupLinkIsHandedToTheAppOnce()
    {
        // Acceptance 3 covers a setup link, so the pending link is handed to the app as its
        // argument and its file is deleted so it is not handed over again.
        Accepted("3");
        Installed("1.0.0", seen: true);
        File.WriteAllText(Path.Combine(_root, "pending-setup"), "secondeye://setup/abc");
        new Run().Closed();

        Assert.Equal("secondeye://setup/abc", AppArguments());
        Assert.False(File.Exists(Path.Combine(_root, "pending-setup")));
    }

    [Fact]
    public void TheLaunchersFileNameNamesTheStoreAndTheSetupLink()
    {
        Accepted("3");
        Installed("1.0.0", seen: true);
        _server.Publish("1.0.0", Server.AppStandIn);
        // The file name SecondEye_abc_steam yields setup code abc and store steam; the launcher
        // also places a copy of itself in _root as SecondEye.exe.
        Launch("SecondEye_abc_steam", _server.Api);

        Assert.Equal("steam", File.ReadAllText(Path.Combine(_root, "store")));
        Assert.True(File.Exists(Path.Combine(_root, "SecondEye.exe")));
        Assert.Equal("secondeye://setup/abc", AppArguments());
    }

    [Fact]
    public void NothingPublishedAndNoAppIsAnError()
    {
        Accepted("base-1");

        Assert.Equal("No SecondEye build is published yet.", new Run().Error());
    }

    [Fact]
    public void APackageDamagedTwiceIsAnError()
    {
        Accepted("base-1");
        _server.Publish("1.0.0", Server.AppStandIn);
        // Appending bytes changes the package on the server, so every download fails its hash
        // check and no update.zip is left behind.
        File.AppendAllText(Path.Combine(_server.Release, "update", "download"), "damage");

        Assert.Equal("The download arrived damaged. Please try again.", new Run().Error());
        Assert.False(File.Exists(Path.Combine(_root, "update.zip")));
    }

    [Fact]
    public void APackageWithoutTheAppIsAnError()
    {
        Accepted("base-1");
        // Publishing a README as the package gives an archive without SecondEye.exe, which must
        // leave no app folder.
        _server.Publish("1.0.0", Path.Combine(Server.Repo, "README.md"));

        Assert.Equal("The downloaded package is missing SecondEye.exe.", new Run().Error());
        Assert.False(Directory.Exists(Path.Combine(_root, "app")));
    }

    [Fact]
    public void AnErrorWithTheAppInstalledStartsTheApp()
    {
        Accepted("base-1");
        Installed("0.9.0", seen: true);
        // A failed update falls back to the installed app, started with no arguments, and the
        // recorded version stays 0.9.0.
        _server.Publish("1.0.0", Path.Combine(Server.Repo, "README.md"));
        new Run().Closed();

        Assert.Equal("", AppArguments());
        Assert.Equal("0.9.0", File.ReadAllText(Path.Combine(_root, "version")));
    }

    [Fact]
    public void AnUnreachableServerStartsTheInstalledApp()
    {
        Accepted("base-1");
        Installed("1.0.0", seen: true);
        // Nothing listens on port 1 of the loopback address, so the update check fails and the
        // installed app starts anyway.
        Launch("SecondEye", "http://127.0.0.1:1");

        Assert.Equal("", AppArguments());
    }

    /// <summary>
    /// Writes the acceptance marker in the launcher's own form: base-1 for the generic notice, 3
    /// for the server rules.
    /// </summary>
    private void Accepted(string value) => File.WriteAllText(Path.Combine(_root, "risk-accepted"), value);

    /// <summary>
    /// Lays out an installed app, with the executable under app and its version beside it; seen
    /// also marks that version's changelog as read.
    /// </summary>
    private void Installed(string version, bool seen)
    {
        Directory.CreateDirectory(Path.Combine(_root, "app"));
        File.Copy(Server.AppStandIn, Path.Combine(_root, "app", "SecondEye.exe"));
        File.WriteAllText(Path.Combine(_root, "version"), version);

        if (seen)
        {
            File.WriteAllText(Path.Combine(_root, "changelog-seen"), version);
        }
    }

    /// <summary>What the app stand-in recorded of its arguments, once it has run.</summary>
    private string AppArguments()
    {
        var record = Path.Combine(_root, "app", "args.txt");

        // The pause gives the app time to finish writing the record after it appears, and Trim
        // drops any trailing newline.
        Server.Poll(() => File.Exists(record), () => "the app was not started");
        Thread.Sleep(100);
        return File.ReadAllText(record).Trim();
    }

    /// <summary>Runs the built launcher under Mono as a user would, from a copy under the given name.</summary>
    private static void Launch(string name, string api)
    {
        // The copy's name matters because the launcher reads the setup code and store from its own
        // file name.
        var exe = Path.Combine(Server.Temp(), name + ".exe");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "SecondEye.exe"), exe);
        // Its own display, so that its window does not move the focus on the tests' display.
        var start = new ProcessStartInfo("xvfb-run", $"-a mono \"{exe}\"") { UseShellExecute = false };
        // LAUNCHER_API points the launcher at the given server, and MONO_PATH lets Mono find the
        // assemblies beside the tests.
        start.EnvironmentVariables["LAUNCHER_API"] = api;
        start.EnvironmentVariables["MONO_PATH"] = AppContext.BaseDirectory;
        using var launcher = Process.Start(start);
        // Sixty seconds is the limit for the whole run, including any download and install.
        Assert.True(launcher.WaitForExit(60000), "the launcher did not exit");
    }
}
