/*
 * Runs a small launcher window that checks whether a notice has already been accepted and, if not,
 * asks the user to accept it. It then copies itself into the per-user data folder, adds a Start
 * Menu shortcut, checks a web endpoint for the newest app build, downloads and verifies that
 * build, swaps it into place and starts the app. The constructor lays out fixed controls and hooks
 * Shown to RunAsync, which drives the whole sequence on the UI thread. Two TaskCompletionSource
 * fields let button clicks resume that async flow: one answers the notice and one is the final
 * Start. Small files under the data root carry the installed version, the seen changelog, the
 * acceptance and a pending setup address from one run to the next.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text.Json;

namespace SecondEye.Launcher;

internal sealed class LaunchForm : Form
{
    /// <summary>
    /// Base address of the update service; the environment variable overrides the built-in default,
    /// and every request trims a trailing slash before adding its path.
    /// </summary>
    private static readonly string Api = Environment.GetEnvironmentVariable("LAUNCHER_API") ?? "https://updates.example";
    private static readonly Color Bg = Color.FromArgb(11, 13, 16), Card = Color.FromArgb(18, 21, 26),
        Line = Color.FromArgb(57, 64, 74), Ink = Color.FromArgb(236, 238, 241),
        Muted = Color.FromArgb(163, 170, 181), Sand = Color.FromArgb(205, 187, 148),
        Accent = Color.FromArgb(242, 181, 68), AccentText = Color.FromArgb(22, 18, 10);
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    private readonly Label _status = new();
    private readonly SlimBar _bar = new();
    /// <summary>
    /// True when there is no setup link, from either the file name or the pending file, and no
    /// settings file exists; it picks the short generic notice over the rules notice.
    /// </summary>
    private bool Neutral => _setup is null && !File.Exists(SettingsFile);
    private readonly Label _heading = new();
    private readonly Panel _log = new();
    private readonly CheckBox _riskCheck = new();
    private readonly Button _decline = new();
    private readonly Button _start = new();
    private readonly SetupLink? _setup;
    /// <summary>
    /// Completed by Start once the notice controls are hidden; RunAsync awaits it before marking
    /// the version as seen. RunContinuationsAsynchronously keeps the rest of RunAsync from running
    /// inline inside the click handler.
    /// </summary>
    private readonly TaskCompletionSource _go = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Set to true by Start while the checkbox is visible and ticked, or to false by Decline;
    /// TrySetResult ignores later calls, so only the first answer counts.
    /// </summary>
    private readonly TaskCompletionSource<bool> _risk = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Changelog from the latest-version response, kept so the post-install view can merge it with
    /// the embedded one; stays null when the check fails or returns no entries.
    /// </summary>
    private List<Entry>? _serverChangelog;

    public LaunchForm()
    {
        // A setup address taken from the launcher's own file name wins; otherwise one saved by an
        // earlier run in the pending-setup file is used.
        _setup = SetupLink.FromFileName(Environment.ProcessPath) ?? SetupLink.Parse(ReadPendingSetup());
        Text = "SecondEye"; FormBorderStyle = FormBorderStyle.FixedSingle; MaximizeBox = false;
        MinimizeBox = false; StartPosition = FormStartPosition.CenterScreen; ClientSize = new Size(360, 560);
        BackColor = Bg; ForeColor = Ink; Font = new Font("Segoe UI", 9);
        Icon = Environment.ProcessPath is { } self ? Icon.ExtractAssociatedIcon(self) : null;
        _status.AutoSize = false;
        _status.Bounds = new Rectangle(16, 16, 328, 36);
        _status.Text = "Checking for updates…";

        _bar.Bounds = new Rectangle(16, 60, 328, 4);
        _bar.Style = ProgressBarStyle.Marquee;
        _bar.Fill = Accent;
        _bar.BackColor = Line;

        _heading.AutoSize = false;
        _heading.Bounds = new Rectangle(16, 84, 328, 20);
        _heading.Text = "Changelog";
        _heading.ForeColor = Sand;
        _heading.Font = new Font("Segoe UI Semibold", 8.25f);

        _log.Bounds = new Rectangle(16, 108, 328, 300);
        _log.AutoScroll = true;
        _log.BackColor = Card;
        _log.Padding = new Padding(0, 0, 8, 0);

        _riskCheck.AutoSize = false;
        _riskCheck.Bounds = new Rectangle(16, 416, 328, 36);
        _riskCheck.ForeColor = Ink;
        _riskCheck.Text = "I have read the server rules.";
        _riskCheck.Visible = false;

        _riskCheck.CheckedChanged += (_, _) =>
        {
            // Start is enabled only while the checkbox is both visible and ticked.
            _start.Enabled = _riskCheck.Checked && _riskCheck.Visible;
        };

        _decline.Bounds = new Rectangle(16, 460, 158, 34);
        _decline.Text = "Decline";
        _decline.FlatStyle = FlatStyle.Flat;
        _decline.BackColor = Card;
        _decline.ForeColor = Ink;
        _decline.FlatAppearance.BorderColor = Line;
        _decline.Visible = false;

        _decline.Click += (_, _) => _risk.TrySetResult(false);

        _start.Bounds = new Rectangle(16, 512, 328, 34);
        _start.Text = "Start";
        _start.FlatStyle = FlatStyle.Flat;
        _start.BackColor = Accent;
        _start.ForeColor = AccentText;
        _start.Font = new Font(Font, FontStyle.Bold);
        _start.FlatAppearance.BorderSize = 0;
        _start.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 198, 92);
        _start.Cursor = Cursors.Hand;
        _start.Visible = false;

        _start.Click += (_, _) =>
        {
            // While the notice is showing, Start answers the prompt and does nothing until the box
            // is ticked; otherwise it releases the final wait in RunAsync.
            if (_riskCheck.Visible)
            {
                if (_riskCheck.Checked)
                {
                    _risk.TrySetResult(true);
                }
            }
            else
            {
                _go.TrySetResult();
            }
        };
        Controls.Add(_status); Controls.Add(_bar); Controls.Add(_heading); Controls.Add(_log); Controls.Add(_riskCheck); Controls.Add(_decline); Controls.Add(_start);
        // The flow starts on Shown rather than in the constructor, so the window is already
        // visible before any prompt or network call.
        Shown += async (_, _) => await RunAsync();
    }

    private async Task RunAsync()
    {
        // Hands InstallStore the data root and whatever SetupLink derives from the process file
        // name, before any prompt.
        InstallStore.Remember(Root, SetupLink.StoreFromFileName(Environment.ProcessPath));

        // The embedded changelog fills the panel at once; the notice or the server changelog may
        // replace it later.
        RenderChangelog(LoadEmbedded());

        try
        {
            if (!await EnsureRiskAcceptedAsync())
            {
                Close();
                return;
            }

            HideRiskControls();

            // The setup address is saved before the launcher copy and shortcut exist, so a run
            // started from either can still read it through ReadPendingSetup.
            RememberSetup();
            InstallLauncher();
            CreateShortcut();

            var updated = await UpdateAppAsync();

            // True means a new build was installed or the current version's changelog is not yet
            // marked seen, so the user reads it and presses Start; false launches straight away.
            if (updated)
            {
                _bar.Style = ProgressBarStyle.Continuous;
                _bar.Value = 100;

                _heading.Text = "Changelog";
                RenderChangelog(LauncherChangelog.AfterInstall(_serverChangelog, LoadEmbedded()));

                // The status is replaced only while it still holds a checking, accepting or
                // installing placeholder, so the ready text set by ShouldPause stays.
                if (string.IsNullOrWhiteSpace(_status.Text) || _status.Text.StartsWith("Checking", StringComparison.Ordinal) || _status.Text.StartsWith("Accept", StringComparison.Ordinal) || _status.Text.StartsWith("Installing", StringComparison.Ordinal))
                {
                    Status("SecondEye is ready. Read the changelog, then start.");
                }

                _start.Text = "Start";
                _start.Enabled = true;
                _start.Bounds = new(16, 512, 328, 34);
                _start.Visible = true;
                _start.Focus();

                await _go.Task;
                // After Start, the installed version goes into the seen file so the next launch of
                // that version skips this pause; an empty or missing version file writes nothing.
                var installedVersion = File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : "";

                if (installedVersion.Length > 0)
                {
                    File.WriteAllText(SeenFile, installedVersion);
                }
            }

            StartApp();
            Close();
        }
        catch (Exception ex)
        {
            _bar.Style = ProgressBarStyle.Continuous;
            _bar.Value = 0;

            // When anything fails but an app is already installed, it can still be launched once
            // acceptance holds, so an update or network error does not block a working copy.
            if (File.Exists(AppExe) && await EnsureRiskAcceptedAsync())
            {
                StartApp();
                Close();
                return;
            }

            // Declining closes the form, so the error is shown only while the window still exists.
            if (!IsDisposed)
            {
                _status.Text = ex.Message;
                MessageBox.Show(this, ex.Message, "SecondEye", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }
    }
    private async Task<bool> UpdateAppAsync()
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "SecondEye-Launcher/0.3.9");

        Latest? latest = null;
        Exception? failure = null;

        // A failure of the latest-version check is treated like "nothing published", so the
        // installed app is used if present. Without one, a connection failure is shown as it is.
        try
        {
            // Any exception other than an HTTP failure or timeout, such as malformed JSON, is
            // swallowed without recording a failure, so with no app installed it later reports
            // that no build is published.
            using var response = await http.GetAsync(Api.TrimEnd('/') + "/update/latest");

            var body = await response.Content.ReadAsStringAsync();

            latest = JsonSerializer.Deserialize<Latest>(body, Json);

            if (latest?.Changelog is { Count: > 0 })
            {
                _serverChangelog = latest.Changelog;
                RenderChangelog(latest.Changelog);
            }
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { failure = e; }
        catch { }

        var installed = File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : "";

        // Example: offline with an app installed returns ShouldPause for the local version;
        // offline with nothing installed rethrows the HTTP error; a reachable server with no
        // version throws the no-build message.
        if (latest is null || string.IsNullOrWhiteSpace(latest.Version))
        {
            if (!File.Exists(AppExe))
            {
                throw failure ?? new InvalidOperationException("No SecondEye build is published yet.");
            }

            return ShouldPause(installed);
        }

        // If the version matches, ignoring case, and the exe is present, nothing is downloaded;
        // the pause still happens once per version until it is marked seen.
        if (string.Equals(installed, latest.Version, StringComparison.OrdinalIgnoreCase) && File.Exists(AppExe))
        {
            return ShouldPause(latest.Version);
        }

        Status("Downloading SecondEye " + latest.Version + "…");

        Directory.CreateDirectory(Root);

        var zip = Path.Combine(Root, "update.zip");

        await DownloadPackageAsync(http, zip);

        // On a hash mismatch the latest info is fetched again, falling back to the earlier info
        // when that comes back null, and the package is downloaded once more. The second check
        // uses that fresh hash, and a second mismatch deletes the zip and fails.
        if (!PackageHash.Matches(zip, latest.Sha256))
        {
            var freshText = await http.GetStringAsync(Api.TrimEnd('/') + "/update/latest");

            latest = JsonSerializer.Deserialize<Latest>(freshText, Json) ?? latest;

            await DownloadPackageAsync(http, zip);

            if (!PackageHash.Matches(zip, latest.Sha256))
            {
                File.Delete(zip);

                throw new InvalidOperationException("The download arrived damaged. Please try again.");
            }
        }

        Status("Installing…");

        // Extraction goes to a separate app.new folder, so a half-extracted package never replaces
        // the working app. A leftover folder is removed first because ExtractToDirectory refuses
        // to overwrite existing files.
        var next = Path.Combine(Root, "app.new");

        if (Directory.Exists(next))
        {
            Directory.Delete(next, true);
        }

        ZipFile.ExtractToDirectory(zip, next);

        File.Delete(zip);

        if (!File.Exists(Path.Combine(next, "SecondEye.exe")))
        {
            throw new InvalidOperationException("The downloaded package is missing SecondEye.exe.");
        }

        // The installed app gets the API address it came from, written beside its exe.
        File.WriteAllText(Path.Combine(next, "api.url"), Api);

        // The current app is moved aside to app.old and the new folder is moved in, so the app
        // folder is missing only between two directory moves. Afterwards app.old is removed, and
        // failures such as a file still in use are ignored.
        var previous = AppDir + ".old";

        if (Directory.Exists(previous))
        {
            Directory.Delete(previous, true);
        }

        if (Directory.Exists(AppDir))
        {
            Directory.Move(AppDir, previous);
        }

        Directory.Move(next, AppDir);

        if (Directory.Exists(previous))
        {
            try { Directory.Delete(previous, true); } catch { }
        }

        // The version is written only after the swap, so an interrupted install leaves the old
        // version on record and the next run retries.
        File.WriteAllText(VersionFile, latest.Version);

        return true;
    }

    /// <summary>
    /// Streams the package straight to the zip path and replaces any earlier file; GetStreamAsync
    /// throws on a non-success status, so an error body is never saved as the package.
    /// </summary>
    private static async Task DownloadPackageAsync(HttpClient http, string zip)
    {
        using var remote = await http.GetStreamAsync(Api.TrimEnd('/') + "/update/download");
        using var local = File.Create(zip);

        await remote.CopyToAsync(local);
    }

    private static string? ReadPendingSetup()
    {
        // Read or access errors count as no pending setup rather than stopping the launcher.
        try { return File.Exists(PendingSetupFile) ? File.ReadAllText(PendingSetupFile).Trim() : null; } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return null; }
    }

    private void RememberSetup()
    {
        if (_setup is null)
        {
            return;
        }

        Directory.CreateDirectory(Root);
        // The pending file stays until StartApp hands the address to the app.
        File.WriteAllText(PendingSetupFile, _setup.Address);
    }

    /// <summary>
    /// Returns whether to stop on the changelog before starting. For version 2.1 with the seen file
    /// holding 2.1 it returns false; holding 2.0, it sets the ready status and returns true. An
    /// empty version always returns false.
    /// </summary>
    private bool ShouldPause(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return false;
        }

        var seen = File.Exists(SeenFile) ? File.ReadAllText(SeenFile).Trim() : "";

        if (string.Equals(seen, version, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        Status("SecondEye " + version + " is ready.");
        
        return true;
    }

    private void StartApp()
    {
        Status("Starting…");

        // Any setup address is passed as one quoted argument, and the app runs from its own
        // folder.
        Process.Start(new ProcessStartInfo
        {
            FileName = AppExe,
            Arguments = _setup is null ? "" : "\"" + _setup.Address + "\"",
            WorkingDirectory = AppDir,
            UseShellExecute = true
        });

        // The pending address is deleted once handed over, so it is not passed again on the next
        // launch.
        try { File.Delete(PendingSetupFile); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Returns at once when acceptance is on record; otherwise it switches the panel to the notice,
    /// moves Start beside Decline as the accept button, and waits on the risk task.
    /// </summary>
    private async Task<bool> EnsureRiskAcceptedAsync()
    {
        if (IsRiskAccepted())
        {
            return true;
        }

        var neutral = Neutral;

        _heading.Text = neutral ? "Before you start" : "Server rules";
        _riskCheck.Text = neutral ? "I have read this notice." : "I have read the server rules.";
        Status(neutral ? "Read this notice to continue." : "Read the server rules to continue.");

        RenderRisk(neutral);

        _bar.Style = ProgressBarStyle.Continuous;
        _bar.Value = 0;

        _riskCheck.Visible = true;
        _decline.Visible = true;
        _start.Text = "I accept";
        _start.Enabled = _riskCheck.Checked;
        _start.Bounds = new Rectangle(182, 460, 162, 34);
        _start.Visible = true;
        _start.Focus();

        if (!await _risk.Task)
        {
            Close();
            return false;
        }

        Directory.CreateDirectory(Root);
        // The file records which notice was accepted; IsRiskAccepted passes its trimmed content to
        // RiskNotice.LauncherAccepted along with whether a setup is present.
        File.WriteAllText(RiskFile, neutral ? "base-1" : "3");
        return true;
    }

    /// <summary>
    /// Restores the layout from the constructor but keeps Start hidden until the changelog step
    /// shows it again.
    /// </summary>
    private void HideRiskControls()
    {
        _riskCheck.Visible = false;
        _decline.Visible = false;
        
        _start.Visible = false;
        _start.Enabled = true;
        _start.Text = "Start";
        _start.Bounds = new Rectangle(16, 512, 328, 34);

        _heading.Text = "Changelog";
    }

    private void RenderRisk(bool neutral)
    {
        _log.SuspendLayout();
        ClearLog();
        // Labels wrap at the panel's client width less 28, never below 80 pixels, and each sits
        // below the previous one by its measured height plus 8.
        int top = 10, width = Math.Max(80, _log.ClientSize.Width - 28);

        foreach (var paragraph in neutral
                     ? new[] { "SecondEye shows live previews of windows you choose. Follow the rules of each program or server you use." }
                     : RiskNotice.Paragraphs)
        {
            var label = new Label { AutoSize = true, MaximumSize = new Size(width, 0), Location = new Point(12, top), ForeColor = Ink, Text = paragraph };
            _log.Controls.Add(label);
            top += label.Height + 8;
        }

        // The generic notice has no links, so layout resumes here.
        if (neutral)
        {
            _log.ResumeLayout();
            return;
        }

        var tibia = new LinkLabel { AutoSize = true, Location = new Point(12, top), LinkColor = Accent, ActiveLinkColor = Accent, Text = "Tibia rule 3b" };

        tibia.LinkClicked += (_, _) => OpenUrl("https://www.tibia.com/support/?subtopic=tibiarules&rule=3b");
        _log.Controls.Add(tibia);
        top += tibia.Height + 6;

        var rubin = new LinkLabel { AutoSize = true, Location = new Point(12, top), LinkColor = Accent, ActiveLinkColor = Accent, Text = "RubinOT rules" };

        rubin.LinkClicked += (_, _) => OpenUrl("https://rubinot.com.br/legal/rules");
        _log.Controls.Add(rubin);
        _log.ResumeLayout();
    }

    private static void OpenUrl(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>
    /// Any error while reading counts as not accepted, so the notice is shown again.
    /// </summary>
    private bool IsRiskAccepted()
    {
        try
        {
            return File.Exists(RiskFile) && RiskNotice.LauncherAccepted(File.ReadAllText(RiskFile).Trim(), _setup is not null);
        }
        catch { return false; }
    }

    private void Status(string text)
    {
        _status.Text = text;
    }

    /// <summary>
    /// Empties the panel and disposes the controls it held, with the fonts made for them. Labels
    /// without a font of their own share the panel's, which stays.
    /// </summary>
    private void ClearLog()
    {
        // The controls are copied to an array first, because disposing a child removes it from the
        // collection being iterated.
        foreach (var old in _log.Controls.Cast<Control>().ToArray())
        {
            var font = old.Font;

            old.Dispose();

            if (font != _log.Font)
            {
                font.Dispose();
            }
        }

        _log.Controls.Clear();
    }

    private void RenderChangelog(IReadOnlyList<Entry> entries)
    {
        _log.SuspendLayout();
        ClearLog();
        // Each entry gets a bold heading with the version and formatted date, then one bullet
        // label per note; labels stack by height plus 6 and entries are separated by 10 more.
        var top = 10; var width = Math.Max(80, _log.ClientSize.Width - 28);

        foreach (var entry in entries)
        {
            var heading = new Label
            {
                AutoSize = true, MaximumSize = new Size(width, 0), Location = new Point(12, top),
                ForeColor = Sand, Font = new Font(Font, FontStyle.Bold),
                Text = entry.Version + "  ·  " + LauncherChangelog.FormatDate(entry.Date)
            };

            _log.Controls.Add(heading); top += heading.Height + 6;

            // Null notes from JSON are treated as empty.
            foreach (var note in entry.Notes ?? [])
            {
                var line = new Label { AutoSize = true, MaximumSize = new Size(width, 0), Location = new Point(12, top), ForeColor = Ink, Text = "•  " + note };

                _log.Controls.Add(line); top += line.Height + 6;
            }
            top += 10;
        }
        _log.ResumeLayout();
    }

    private static List<Entry> LoadEmbedded()
    {
        using var stream = typeof(LaunchForm).Assembly.GetManifestResourceStream("changelog.json");
        
        // A missing resource yields an empty list, which leaves the panel empty instead of
        // failing.
        if (stream is null)
        {
            return [];
        }

        using var reader = new StreamReader(stream);

        return JsonSerializer.Deserialize<ChangelogDoc>(reader.ReadToEnd(), Json)?.Versions ?? [];
    }

    /// <summary>
    /// All launcher state lives under the per-user local data folder; the settings file that
    /// Neutral checks is in the roaming data folder instead.
    /// </summary>
    private static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SecondEye");
    private static string AppDir => Path.Combine(Root, "app");
    private static string AppExe => Path.Combine(AppDir, "SecondEye.exe");
    private static string VersionFile => Path.Combine(Root, "version");
    private static string SeenFile => Path.Combine(Root, "changelog-seen");
    private static string RiskFile => Path.Combine(Root, "risk-accepted");
    private static string PendingSetupFile => Path.Combine(Root, "pending-setup");

    private static string SettingsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SecondEye", "settings.json");

    private static bool PathsEqual(string left, string right)
    {
        return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
    }

    private static void InstallLauncher()
    {
        Directory.CreateDirectory(Root);
        var target = Path.Combine(Root, "SecondEye.exe");
        var current = Environment.ProcessPath;

        // Nothing is copied when the process path is unknown or the launcher already runs from the
        // installed location, since the running file would be its own target.
        if (string.IsNullOrWhiteSpace(current) || PathsEqual(current, target))
        {
            return;
        }

        File.Copy(current, target, true);
    }

    private static void CreateShortcut()
    {
        var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "SecondEye.lnk");
        Directory.CreateDirectory(Path.GetDirectoryName(shortcut)!);
        // Without the WScript.Shell COM class no shortcut is made and no error is raised. Mono has
        // no COM activation and throws instead of returning null.
        Type? shellType;
        try { shellType = Type.GetTypeFromProgID("WScript.Shell"); } catch (NotImplementedException) { return; }

        if (shellType is null)
        {
            return;
        }

        // The shortcut is built through late-bound COM calls and always points at the installed
        // launcher copy, not the running one.
        dynamic shell = Activator.CreateInstance(shellType)!, link = shell.CreateShortcut(shortcut);
        link.TargetPath = Path.Combine(Root, "SecondEye.exe");
        link.WorkingDirectory = Root;
        link.Description = "SecondEye";
        link.Save();
    }

    /// <summary>
    /// Thin progress bar: in marquee style a timer slides an 80-pixel block across it, and in
    /// continuous style it fills the share of the width set by Value.
    /// </summary>
    private sealed class SlimBar : Control
    {
        private int _value, _offset;
        private readonly System.Windows.Forms.Timer _tick = new() { Interval = 30 };
        private ProgressBarStyle _style = ProgressBarStyle.Marquee;
        /// <summary>
        /// Every 30 ms the offset advances 4 pixels and wraps at width plus 80, so the block, drawn
        /// at offset minus 80, enters from the left and fully leaves on the right; Max keeps a
        /// zero-width control from dividing by zero.
        /// </summary>
        public SlimBar() { DoubleBuffered = true; _tick.Tick += (_, _) => { _offset = (_offset + 4) % Math.Max(1, Width + 80); Invalidate(); }; _tick.Start(); }
        public Color Fill { get; set; }
        public ProgressBarStyle Style
        {
            get => _style;
            set
            {
                _style = value;
                // The timer runs only in marquee style, so continuous mode stops repainting on
                // ticks.
                _tick.Enabled = value == ProgressBarStyle.Marquee;
                Invalidate();
            }
        }
        /// <summary>
        /// Values outside 0 to 100 are clamped.
        /// </summary>
        public int Value { get => _value; set { _value = Math.Clamp(value, 0, 100); Invalidate(); } }
        protected override void OnPaint(PaintEventArgs e)
        {
            using var brush = new SolidBrush(Fill);

            if (_style == ProgressBarStyle.Marquee)
            {
                e.Graphics.FillRectangle(brush, _offset - 80, 0, 80, Height);
            }
            else
            {
                // Example: width 328 with value 100 fills all 328 pixels; value 50 fills 164.
                e.Graphics.FillRectangle(brush, 0, 0, Width * _value / 100, Height);
            }
        }
        protected override void Dispose(bool disposing) { if (disposing) { _tick.Dispose(); } base.Dispose(disposing); }
    }

    /// <summary>
    /// JSON shapes for the service response and the embedded changelog; property names match
    /// case-insensitively through the shared options.
    /// </summary>
    private sealed class Latest { public string? Version { get; set; } public string? Sha256 { get; set; } public List<Entry>? Changelog { get; set; } }
    private sealed class ChangelogDoc { public List<Entry> Versions { get; set; } = []; }
    private sealed class Entry { public string Version { get; set; } = ""; public string Date { get; set; } = ""; public List<string> Notes { get; set; } = []; }
}
