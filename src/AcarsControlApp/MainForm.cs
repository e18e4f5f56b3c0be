/*
 * Runs a WinForms control window that starts and stops a separate AcarsLog.exe from its own
 * folder, edits the config.json beside it, shows live values from the newest logs/flight_*.json,
 * and posts that log to a server. The constructor builds the controls, styles them, loads the
 * config into the text boxes, and starts a two-second timer. Start and upload both save the form
 * into _config and config.json first, so the file on disk and the upload URL reflect the current
 * entries. The timer and the upload both locate the log through GetNewestLogFilePath and read it
 * as a FlightLogSnapshot. The timer only fills empty boxes from the log, while the upload
 * overwrites the log's trip fields with the form's values before sending.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;

namespace AcarsControl
{
    /// <summary>
    /// The main window holds one optional child process and one config object for its whole
    /// lifetime. All its handlers run on the UI thread, apart from the process Exited callback.
    /// </summary>
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// These controls stay null until InitializeComponent creates them, so nothing may touch
        /// them before that call in the constructor.
        /// </summary>
        private Button btnStart = null!;
        private Button btnStop = null!;
        private Button btnUpload = null!;
        private Label lblStatus = null!;

        private Label lblServerUrl = null!;
        private TextBox txtServerUrl = null!;
        private Label lblUserId = null!;
        private TextBox txtUserId = null!;
        private LinkLabel lnkShowToken = null!;

        private Label lblFlightNumber = null!;
        private TextBox txtFlightNumber = null!;
        private Label lblCallsign = null!;
        private TextBox txtCallsign = null!;
        private Label lblAircraftType = null!;
        private TextBox txtAircraftType = null!;
        private Label lblAircraftReg = null!;
        private TextBox txtAircraftReg = null!;

        private Label lblDivision = null!;
        private TextBox txtDivision = null!;
        private Label lblFromIcao = null!;
        private TextBox txtFromIcao = null!;
        private Label lblToIcao = null!;
        private TextBox txtToIcao = null!;
        private Label lblUrl = null!;
        private TextBox txtUrl = null!;

        private Label lblLiveHeader = null!;
        private Label lblLiveFlightNumberLabel = null!;
        private Label lblLivePhaseLabel = null!;
        private Label lblLiveAltLabel = null!;
        private Label lblLiveGsLabel = null!;
        private Label lblLiveLandingLabel = null!;

        private Label lblLiveFlightNumberValue = null!;
        private Label lblLivePhaseValue = null!;
        private Label lblLiveAltValue = null!;
        private Label lblLiveGsValue = null!;
        private Label lblLiveLandingValue = null!;

        /// <summary>
        /// This field is null until the first successful Start click. It is reused to block a
        /// second launch and is killed in Dispose if it is still running.
        /// </summary>
        private Process? _acarsProcess;
        /// <summary>
        /// LoadConfig sets this field, including on failure, and SaveConfig recreates it if it is
        /// null, so later handlers can treat it as non-null.
        /// </summary>
        private AppConfig? _config;
        private System.Windows.Forms.Timer liveUpdateTimer = null!;

        private string _acarsExeName = "AcarsLog.exe";
        private string _configFileName = "config.json";

        /// <summary>
        /// The same options are used for reading and writing. Only indentation is changed, so
        /// property names in the JSON must match the C# names exactly (System.Text.Json is
        /// case-sensitive by default).
        /// </summary>
        private JsonSerializerOptions _jsonOptions = new()
        {
            WriteIndented = true
        };

        public MainForm()
        {
            // The order matters here. Styling and config loading write to controls that exist only
            // after InitializeComponent, and the timer starts last so its first tick sees filled
            // text boxes.
            InitializeComponent();
            ApplyCiStyles();
            LoadConfig();
            UpdateStatus("Bereit.");

            liveUpdateTimer = new System.Windows.Forms.Timer();
            // A WinForms Timer raises Tick on the UI thread, so the tick handler can set control
            // text directly; 2000 ms means the live panel lags the log by up to two seconds.
            liveUpdateTimer.Interval = 2000;
            liveUpdateTimer.Tick += LiveUpdateTimer_Tick;
            liveUpdateTimer.Start();
        }

        /// <summary>
        /// Reads config.json from the executable's folder into _config and copies its values into
        /// the text boxes. If the file is missing, it writes a default file first, so the next
        /// launch finds one.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                var controlDir = AppContext.BaseDirectory;
                var configPath = Path.Combine(controlDir, _configFileName);

                if (File.Exists(configPath))
                {
                    var json = File.ReadAllText(configPath, Encoding.UTF8);
                    // A JSON literal null deserializes to null, so it is replaced with an empty
                    // config rather than leaving _config unset.
                    _config = JsonSerializer.Deserialize<AppConfig>(json, _jsonOptions) ?? new AppConfig();
                }
                else
                {
                    _config = new AppConfig
                    {
                        FlightNumberOverride = "WTTEST",
                        PilotId = "PILOT001",
                        ServerUrl = "https://example.com/lormerex/fl_verification/fl_acars_upload.php",
                        UploadAtEnd = false,
                        Division = "WDE",
                        FromIcao = "EDDF",
                        ToIcao = "EDDM",
                        Url = "",
                        UserId = "",
                        ProfileUrl = "https://example.com/lormerex/users/index.php?page=profile"
                    };
                    // Writes the defaults back so the user has a file to edit. The server URL box
                    // is read-only, so that file is the only way to change it.
                    var json = JsonSerializer.Serialize(_config, _jsonOptions);
                    File.WriteAllText(configPath, json, Encoding.UTF8);
                }

                txtServerUrl.Text = _config.ServerUrl ?? string.Empty;
                txtUserId.Text = _config.UserId ?? string.Empty;

                txtFlightNumber.Text = _config.FlightNumberOverride ?? string.Empty;
                txtDivision.Text = _config.Division ?? string.Empty;
                txtFromIcao.Text = _config.FromIcao ?? string.Empty;
                txtToIcao.Text = _config.ToIcao ?? string.Empty;
                txtUrl.Text = _config.Url ?? string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Fehler beim Laden der config.json: {ex.Message}",
                    "Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // After a read or parse error the app continues with an all-empty config. The
                // boxes may already hold partial values from before the failure.
                _config = new AppConfig();
            }
        }

        /// <summary>
        /// Copies the editable boxes back into _config and rewrites config.json. ServerUrl, PilotId
        /// and ProfileUrl are not taken from the form, so they keep whatever was loaded.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                var controlDir = AppContext.BaseDirectory;
                var configPath = Path.Combine(controlDir, _configFileName);

                if (_config == null)
                {
                    _config = new AppConfig();
                }

                _config.UserId = txtUserId.Text.Trim();
                _config.FlightNumberOverride = txtFlightNumber.Text.Trim();
                _config.Division = txtDivision.Text.Trim();
                // Airport codes are trimmed and upper-cased, so " eddf" is stored as "EDDF"; the
                // same normalisation is applied again in the upload.
                _config.FromIcao = txtFromIcao.Text.Trim().ToUpperInvariant();
                _config.ToIcao = txtToIcao.Text.Trim().ToUpperInvariant();
                _config.Url = txtUrl.Text.Trim();

                var json = JsonSerializer.Serialize(_config, _jsonOptions);
                File.WriteAllText(configPath, json, Encoding.UTF8);

                UpdateStatus("Konfiguration gespeichert.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Fehler beim Speichern der config.json: {ex.Message}",
                    "Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Appends the token from _config as a query parameter. Because it reads _config rather
        /// than the text box, callers run SaveConfig first so a freshly typed token is included.
        /// </summary>
        private string BuildUploadUrl()
        {
            var baseUrl = _config?.ServerUrl ?? string.Empty;
            var token = _config?.UserId ?? string.Empty;

            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                // An empty string signals "no server configured" to btnUpload_Click, which then
                // stops with a warning.
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(token))
            {
                // With no token the base URL is returned unchanged. The upload handler still
                // rejects this case separately through its own token check.
                return baseUrl;
            }

            // The separator depends on whether a query string already exists: ".../up.php" becomes
            // ".../up.php?token=..." and ".../up.php?a=1" becomes ".../up.php?a=1&token=...". A
            // token of "a b" is escaped to "a%20b".
            var separator = baseUrl.Contains("?") ? "&" : "?";
            return $"{baseUrl}{separator}token={Uri.EscapeDataString(token)}";
        }

        private void btnStart_Click(object? sender, EventArgs e)
        {
            // Only one client instance is allowed. A process object whose client has already
            // exited is simply replaced below.
            if (_acarsProcess != null && !_acarsProcess.HasExited)
            {
                UpdateStatus("ACARS-Client läuft bereits.");
                return;
            }

            // Saves before launching, so config.json in the client's working directory holds the
            // current form values when the process starts.
            SaveConfig();

            try
            {
                var controlDir = AppContext.BaseDirectory;
                var acarsPath = Path.Combine(controlDir, _acarsExeName);

                // The client must sit next to this executable, because both paths are built from
                // AppContext.BaseDirectory.
                if (!File.Exists(acarsPath))
                {
                    MessageBox.Show(
                        "AcarsLog.exe wurde nicht im gleichen Ordner gefunden.\n" +
                        "Bitte AcarsControl.exe und AcarsLog.exe in denselben Ordner legen.",
                        "ACARS-Client nicht gefunden",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // UseShellExecute=false together with CreateNoWindow=true starts the client
                // without a visible console window. EnableRaisingEvents must be true, otherwise
                // the Exited handler below never fires.
                _acarsProcess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = acarsPath,
                        WorkingDirectory = controlDir,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    },
                    EnableRaisingEvents = true
                };

                _acarsProcess.Exited += (_, __) =>
                {
                    // Exited is raised on a worker thread, so the status update is posted to the
                    // UI thread with BeginInvoke. The direct call is only for the case where it
                    // already runs there.
                    if (InvokeRequired)
                    {
                        BeginInvoke(new Action(() => UpdateStatus("ACARS-Client beendet.")));
                        return;
                    }

                    UpdateStatus("ACARS-Client beendet.");
                };

                _acarsProcess.Start();
                UpdateStatus("ACARS-Client gestartet.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Fehler beim Starten von AcarsLog.exe: {ex.Message}",
                    "Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stops the client by killing it outright, not by asking it to close, so the client gets
        /// no chance to finish its own work.
        /// </summary>
        private void btnStop_Click(object? sender, EventArgs e)
        {
            try
            {
                if (_acarsProcess != null && !_acarsProcess.HasExited)
                {
                    _acarsProcess.Kill();
                    // This waits at most two seconds. The status reports "stopped" even if the
                    // wait timed out.
                    _acarsProcess.WaitForExit(2000);
                    UpdateStatus("ACARS-Client gestoppt.");
                }
                else
                {
                    UpdateStatus("ACARS-Client läuft nicht.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Fehler beim Stoppen von AcarsLog.exe: {ex.Message}",
                    "Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sends the newest flight log, patched with the form's trip fields, as a JSON POST to the
        /// server URL plus token. It saves the form first, so the URL and token come from the
        /// current entries.
        /// </summary>
        private void btnUpload_Click(object? sender, EventArgs e)
        {
            SaveConfig();

            var uploadUrl = BuildUploadUrl();

            if (string.IsNullOrWhiteSpace(uploadUrl))
            {
                MessageBox.Show(
                    "Server-URL in config.json ist leer.",
                    "Keine Server-URL",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // _config is non-null here because SaveConfig just ran. The token is checked on its
            // own because BuildUploadUrl returns the bare URL when the token is empty.
            if (string.IsNullOrWhiteSpace(_config!.UserId))
            {
                MessageBox.Show(
                    "ACARS-Token ist leer. Bitte Token im Client eintragen.",
                    "Kein ACARS-Token",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var newestLog = GetNewestLogFilePath();

                if (newestLog == null)
                {
                    MessageBox.Show(
                        "Keine flight_*.json-Datei im logs-Ordner gefunden.",
                        "Keine Log-Dateien",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                string jsonContent = File.ReadAllText(newestLog, Encoding.UTF8);

                // A log that parses to JSON null is reported below. Malformed JSON instead throws
                // and lands in the catch block at the end.
                var snapshot = JsonSerializer.Deserialize<FlightLogSnapshot>(jsonContent, _jsonOptions);

                if (snapshot == null)
                {
                    MessageBox.Show(
                        "Konnte Logdatei nicht lesen / parsen.",
                        "Upload-Fehler",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                var tripFlight = txtFlightNumber.Text.Trim();
                // An empty trip box keeps the flight number from the log. The fields below are
                // always overwritten, even with empty strings.
                if (!string.IsNullOrEmpty(tripFlight))
                {
                    snapshot.FlightNumber = tripFlight;
                }

                snapshot.Division = txtDivision.Text.Trim();
                snapshot.FromIcao = txtFromIcao.Text.Trim().ToUpperInvariant();
                snapshot.ToIcao = txtToIcao.Text.Trim().ToUpperInvariant();
                snapshot.Url = txtUrl.Text.Trim();
                snapshot.Callsign = txtCallsign.Text.Trim();
                snapshot.AircraftType = txtAircraftType.Text.Trim();
                snapshot.AircraftReg = txtAircraftReg.Text.Trim();

                // The patched snapshot is re-serialized; only the JSON sent is changed, and the
                // file on disk is not rewritten.
                jsonContent = JsonSerializer.Serialize(snapshot, _jsonOptions);

                using (var http = new HttpClient())
                {
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    // The call blocks until the response arrives. A non-success status does not
                    // throw, so 4xx and 5xx codes are shown as "Upload abgeschlossen" like a 200.
                    var resp = http.PostAsync(uploadUrl, content).Result;

                    UpdateStatus($"Upload beendet: {(int)resp.StatusCode} {resp.ReasonPhrase}");

                    MessageBox.Show(
                        $"Upload abgeschlossen:\n{(int)resp.StatusCode} {resp.ReasonPhrase}",
                        "Upload",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Fehler beim manuellen Upload: {ex.Message}",
                    "Upload-Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the profile page in the default browser. It uses ProfileUrl from the config, or
        /// otherwise a URL derived from the server URL.
        /// </summary>
        private void lnkShowToken_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string? profileUrl = _config?.ProfileUrl;

                if (string.IsNullOrWhiteSpace(profileUrl))
                {
                    if (!string.IsNullOrWhiteSpace(_config?.ServerUrl))
                    {
                        // new Uri throws on a relative or malformed ServerUrl, and that error is
                        // shown by the catch block below.
                        var uri = new Uri(_config.ServerUrl);
                        var path = uri.AbsolutePath;
                        var idx = path.IndexOf("/fl_verification/", StringComparison.OrdinalIgnoreCase);
                        // The base path is everything before "/fl_verification/". For example,
                        // "/a/fl_verification/up.php" gives idx 2 and base "/a". A path without
                        // that segment, or one starting with it (idx 0), falls back to the fixed
                        // path.
                        string basePath = idx > 0 ? path.Substring(0, idx) : "/lormerex";

                        // Scheme and host come from the server URL. A non-default port such as
                        // 8080 is kept as ":8080", and the default port for the scheme is left
                        // out.
                        profileUrl =
                            $"{uri.Scheme}://{uri.Host}" +
                            $"{(uri.IsDefaultPort ? "" : ":" + uri.Port)}" +
                            $"{basePath}/users/index.php?page=profile";
                    }
                }

                if (string.IsNullOrWhiteSpace(profileUrl))
                {
                    MessageBox.Show(
                        "Keine Profil-URL in der config vorhanden.",
                        "Hinweis",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // UseShellExecute=true lets the operating system open the URL with the registered
                // browser, which a plain process start of a URL would not do.
                var psi = new ProcessStartInfo
                {
                    FileName = profileUrl,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Konnte die Profilseite nicht öffnen: {ex.Message}",
                    "Fehler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs every two seconds: it re-reads the newest log, shows its last entry, and copies
        /// trip fields into boxes that are still blank. Text the user has typed is never
        /// overwritten.
        /// </summary>
        private void LiveUpdateTimer_Tick(object? sender, EventArgs e)
        {
            try
            {
                var newestLog = GetNewestLogFilePath();

                if (newestLog == null)
                {
                    SetLiveValues("-", "-", "-", "-", "-");
                    return;
                }

                string json = File.ReadAllText(newestLog, Encoding.UTF8);
                var snapshot = JsonSerializer.Deserialize<FlightLogSnapshot>(json, _jsonOptions);

                // A missing, null or empty entry list resets the panel, so a new log that has no
                // samples yet shows dashes.
                if (snapshot == null || snapshot.Entries == null || snapshot.Entries.Count == 0)
                {
                    SetLiveValues("-", "-", "-", "-", "-");
                    return;
                }

                // Only the last entry is shown, on the assumption that entries are appended in
                // time order.
                var last = snapshot.Entries[snapshot.Entries.Count - 1];

                string flightNumberText = string.IsNullOrWhiteSpace(snapshot.FlightNumber)
                    ? "-"
                    : snapshot.FlightNumber!;

                string phaseText = string.IsNullOrWhiteSpace(last.Phase)
                    ? "-"
                    : last.Phase!;

                // F0 rounds to whole feet, so 12345.6 shows as "12346 ft". F1 keeps one decimal,
                // so 250.04 shows as "250.0 kt". Both use the current culture's number format.
                string altText = $"{last.AltitudeFt:F0} ft";
                string gsText = $"{last.GroundSpeedKts:F1} kt";

                string landingRateText = "-";
                // The landing rate is a snapshot-level nullable value, so it stays "-" until the
                // log records one.
                if (snapshot.LandingRateFpm.HasValue)
                {
                    landingRateText = $"{snapshot.LandingRateFpm.Value:F0} fpm";
                }

                SetLiveValues(flightNumberText, phaseText, altText, gsText, landingRateText);

                // Each box is filled only while it is blank or whitespace. After the user types a
                // value, later ticks leave it alone, and SaveConfig or the upload takes the typed
                // value.
                if (!string.IsNullOrWhiteSpace(snapshot.FlightNumber) &&
                    string.IsNullOrWhiteSpace(txtFlightNumber.Text))
                {
                    txtFlightNumber.Text = snapshot.FlightNumber;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.Division) &&
                    string.IsNullOrWhiteSpace(txtDivision.Text))
                {
                    txtDivision.Text = snapshot.Division;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.FromIcao) &&
                    string.IsNullOrWhiteSpace(txtFromIcao.Text))
                {
                    txtFromIcao.Text = snapshot.FromIcao;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.ToIcao) &&
                    string.IsNullOrWhiteSpace(txtToIcao.Text))
                {
                    txtToIcao.Text = snapshot.ToIcao;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.Url) &&
                    string.IsNullOrWhiteSpace(txtUrl.Text))
                {
                    txtUrl.Text = snapshot.Url;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.Callsign) &&
                    string.IsNullOrWhiteSpace(txtCallsign.Text))
                {
                    txtCallsign.Text = snapshot.Callsign;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.AircraftType) &&
                    string.IsNullOrWhiteSpace(txtAircraftType.Text))
                {
                    txtAircraftType.Text = snapshot.AircraftType;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.AircraftReg) &&
                    string.IsNullOrWhiteSpace(txtAircraftReg.Text))
                {
                    txtAircraftReg.Text = snapshot.AircraftReg;
                }
            }
            catch (IOException)
            {
                // Datei ggf. gerade in Benutzung – wir lassen die letzten Werte stehen.
            }
            catch
            {
                // Any other failure, such as invalid JSON, clears the panel instead of showing
                // stale values.
                SetLiveValues("-", "-", "-", "-", "-");
            }
        }

        /// <summary>
        /// Writes all five live labels at once. Callers pass "-" for every field to mean "no data".
        /// </summary>
        private void SetLiveValues(string flightNumber, string phase, string alt, string gs, string landingRate)
        {
            lblLiveFlightNumberValue.Text = flightNumber;
            lblLivePhaseValue.Text = phase;
            lblLiveAltValue.Text = alt;
            lblLiveGsValue.Text = gs;
            lblLiveLandingValue.Text = landingRate;
        }

        /// <summary>
        /// Returns the full path of the most recently written flight_*.json in the logs folder
        /// beside the executable. It returns null if the folder is missing or holds no matching
        /// file.
        /// </summary>
        private string? GetNewestLogFilePath()
        {
            var logsDir = Path.Combine(AppContext.BaseDirectory, "logs");

            if (!Directory.Exists(logsDir))
            {
                return null;
            }

            var di = new DirectoryInfo(logsDir);
            FileInfo? newestFile = null;

            foreach (var fi in di.GetFiles("flight_*.json"))
            {
                // Files are compared by UTC write time, so clock-zone changes do not reorder them.
                // On equal times the first file enumerated is kept.
                if (newestFile == null || fi.LastWriteTimeUtc > newestFile.LastWriteTimeUtc)
                {
                    newestFile = fi;
                }
            }

            if (newestFile == null)
            {
                return null;
            }

            return newestFile.FullName;
        }

        /// <summary>
        /// Applies the dark colour scheme and fonts. It must run after InitializeComponent, and it
        /// also makes the server URL box read-only and skips it in tab order.
        /// </summary>
        private void ApplyCiStyles()
        {
            void StyleTextBox(TextBox tb)
            {
                tb.BackColor = Color.FromArgb(43, 38, 38);
                tb.ForeColor = Color.FromArgb(238, 238, 238);
                tb.BorderStyle = BorderStyle.FixedSingle;
            }

            void StylePrimary(Button b)
            {
                b.BackColor = Color.FromArgb(245, 166, 35);
                b.ForeColor = Color.Black;
                b.FlatStyle = FlatStyle.Flat;
                b.FlatAppearance.BorderColor = Color.Black;
                b.FlatAppearance.BorderSize = 1;
            }

            void StyleSecondary(Button b)
            {
                b.BackColor = Color.FromArgb(68, 68, 68);
                b.ForeColor = Color.FromArgb(238, 238, 238);
                b.FlatStyle = FlatStyle.Flat;
                b.FlatAppearance.BorderColor = Color.Black;
                b.FlatAppearance.BorderSize = 1;
            }

            this.BackColor = Color.FromArgb(33, 29, 29);
            this.ForeColor = Color.FromArgb(238, 238, 238);
            this.Font = new Font("Segoe UI", 9F);

            StyleTextBox(txtServerUrl);
            StyleTextBox(txtUserId);
            StyleTextBox(txtFlightNumber);
            StyleTextBox(txtCallsign);
            StyleTextBox(txtAircraftType);
            StyleTextBox(txtAircraftReg);
            StyleTextBox(txtDivision);
            StyleTextBox(txtFromIcao);
            StyleTextBox(txtToIcao);
            StyleTextBox(txtUrl);

            // The server URL is only displayed. SaveConfig never reads this box, so editing
            // config.json is the only way to change it.
            txtServerUrl.ReadOnly = true;
            txtServerUrl.TabStop = false;

            // Start is styled as the primary action, and Stop and Upload get the secondary style.
            StylePrimary(btnStart);
            StyleSecondary(btnStop);
            StyleSecondary(btnUpload);

            Color labelAccent = Color.FromArgb(255, 184, 77);
            lblServerUrl.ForeColor = labelAccent;
            lblUserId.ForeColor = labelAccent;
            lblFlightNumber.ForeColor = labelAccent;
            lblCallsign.ForeColor = labelAccent;
            lblAircraftType.ForeColor = labelAccent;
            lblAircraftReg.ForeColor = labelAccent;
            lblDivision.ForeColor = labelAccent;
            lblFromIcao.ForeColor = labelAccent;
            lblToIcao.ForeColor = labelAccent;
            lblUrl.ForeColor = labelAccent;
            lblLiveHeader.ForeColor = labelAccent;
            lblLiveFlightNumberLabel.ForeColor = labelAccent;
            lblLivePhaseLabel.ForeColor = labelAccent;
            lblLiveAltLabel.ForeColor = labelAccent;
            lblLiveGsLabel.ForeColor = labelAccent;
            lblLiveLandingLabel.ForeColor = labelAccent;
        }

        /// <summary>
        /// Every status message is shown with the "Status: " prefix in the single bottom label.
        /// </summary>
        private void UpdateStatus(string message)
        {
            lblStatus.Text = $"Status: {message}";
        }

        /// <summary>
        /// Creates, positions and names every control and attaches the Click and LinkClicked
        /// handlers, which are wired only here. SuspendLayout and ResumeLayout batch the layout
        /// work until all controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            btnStart = new Button();
            btnStop = new Button();
            btnUpload = new Button();
            lblStatus = new Label();
            lblServerUrl = new Label();
            txtServerUrl = new TextBox();
            lblUserId = new Label();
            txtUserId = new TextBox();
            lnkShowToken = new LinkLabel();
            lblFlightNumber = new Label();
            txtFlightNumber = new TextBox();
            lblCallsign = new Label();
            txtCallsign = new TextBox();
            lblAircraftType = new Label();
            txtAircraftType = new TextBox();
            lblAircraftReg = new Label();
            txtAircraftReg = new TextBox();
            lblDivision = new Label();
            txtDivision = new TextBox();
            lblFromIcao = new Label();
            txtFromIcao = new TextBox();
            lblToIcao = new Label();
            txtToIcao = new TextBox();
            lblUrl = new Label();
            txtUrl = new TextBox();
            lblLiveHeader = new Label();
            lblLiveFlightNumberLabel = new Label();
            lblLivePhaseLabel = new Label();
            lblLiveAltLabel = new Label();
            lblLiveGsLabel = new Label();
            lblLiveLandingLabel = new Label();
            lblLiveFlightNumberValue = new Label();
            lblLivePhaseValue = new Label();
            lblLiveAltValue = new Label();
            lblLiveGsValue = new Label();
            lblLiveLandingValue = new Label();
            SuspendLayout();

            // btnStart
            btnStart.Location = new Point(12, 12);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(120, 40);
            btnStart.TabIndex = 0;
            btnStart.Text = "Start Logging";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += btnStart_Click;

            // btnStop
            btnStop.Location = new Point(138, 12);
            btnStop.Name = "btnStop";
            btnStop.Size = new Size(120, 40);
            btnStop.TabIndex = 1;
            btnStop.Text = "Stop Logging";
            btnStop.UseVisualStyleBackColor = true;
            btnStop.Click += btnStop_Click;

            // btnUpload
            btnUpload.Location = new Point(264, 12);
            btnUpload.Name = "btnUpload";
            btnUpload.Size = new Size(140, 40);
            btnUpload.TabIndex = 2;
            btnUpload.Text = "Manuell hochladen";
            btnUpload.UseVisualStyleBackColor = true;
            btnUpload.Click += btnUpload_Click;

            // lblServerUrl
            lblServerUrl.AutoSize = true;
            lblServerUrl.Location = new Point(12, 70);
            lblServerUrl.Name = "lblServerUrl";
            lblServerUrl.Size = new Size(66, 15);
            lblServerUrl.TabIndex = 3;
            lblServerUrl.Text = "Server-URL:";

            // txtServerUrl
            txtServerUrl.Location = new Point(100, 67);
            txtServerUrl.Name = "txtServerUrl";
            txtServerUrl.Size = new Size(304, 23);
            txtServerUrl.TabIndex = 4;

            // lblUserId
            lblUserId.AutoSize = true;
            lblUserId.Location = new Point(12, 99);
            lblUserId.Name = "lblUserId";
            lblUserId.Size = new Size(83, 15);
            lblUserId.TabIndex = 5;
            lblUserId.Text = "ACARS Token:";

            // txtUserId
            txtUserId.Location = new Point(100, 96);
            txtUserId.Name = "txtUserId";
            txtUserId.Size = new Size(120, 23);
            txtUserId.TabIndex = 6;

            // lnkShowToken
            lnkShowToken.AutoSize = true;
            lnkShowToken.Location = new Point(230, 99);
            lnkShowToken.Name = "lnkShowToken";
            lnkShowToken.Size = new Size(132, 15);
            lnkShowToken.TabIndex = 7;
            lnkShowToken.TabStop = true;
            lnkShowToken.Text = "Token im Profil anzeigen";
            lnkShowToken.LinkClicked += lnkShowToken_LinkClicked;

            // lblFlightNumber
            lblFlightNumber.AutoSize = true;
            lblFlightNumber.Location = new Point(12, 130);
            lblFlightNumber.Name = "lblFlightNumber";
            lblFlightNumber.Size = new Size(76, 15);
            lblFlightNumber.TabIndex = 8;
            lblFlightNumber.Text = "Trip / Flight#:";

            // txtFlightNumber
            txtFlightNumber.Location = new Point(100, 127);
            txtFlightNumber.Name = "txtFlightNumber";
            txtFlightNumber.Size = new Size(120, 23);
            txtFlightNumber.TabIndex = 9;

            // lblCallsign
            lblCallsign.AutoSize = true;
            lblCallsign.Location = new Point(235, 130);
            lblCallsign.Name = "lblCallsign";
            lblCallsign.Size = new Size(57, 15);
            lblCallsign.TabIndex = 10;
            lblCallsign.Text = "Callsign:";

            // txtCallsign
            txtCallsign.Location = new Point(298, 127);
            txtCallsign.Name = "txtCallsign";
            txtCallsign.Size = new Size(106, 23);
            txtCallsign.TabIndex = 11;

            // lblAircraftType
            lblAircraftType.AutoSize = true;
            lblAircraftType.Location = new Point(12, 159);
            lblAircraftType.Name = "lblAircraftType";
            lblAircraftType.Size = new Size(29, 15);
            lblAircraftType.TabIndex = 12;
            lblAircraftType.Text = "Typ:";

            // txtAircraftType
            txtAircraftType.Location = new Point(100, 156);
            txtAircraftType.Name = "txtAircraftType";
            txtAircraftType.Size = new Size(120, 23);
            txtAircraftType.TabIndex = 13;

            // lblAircraftReg
            lblAircraftReg.AutoSize = true;
            lblAircraftReg.Location = new Point(235, 159);
            lblAircraftReg.Name = "lblAircraftReg";
            lblAircraftReg.Size = new Size(63, 15);
            lblAircraftReg.TabIndex = 14;
            lblAircraftReg.Text = "Reg (ATC):";

            // txtAircraftReg
            txtAircraftReg.Location = new Point(298, 156);
            txtAircraftReg.Name = "txtAircraftReg";
            txtAircraftReg.Size = new Size(106, 23);
            txtAircraftReg.TabIndex = 15;

            // lblDivision
            lblDivision.AutoSize = true;
            lblDivision.Location = new Point(12, 188);
            lblDivision.Name = "lblDivision";
            lblDivision.Size = new Size(54, 15);
            lblDivision.TabIndex = 16;
            lblDivision.Text = "Division:";

            // txtDivision
            txtDivision.Location = new Point(100, 185);
            txtDivision.Name = "txtDivision";
            txtDivision.Size = new Size(80, 23);
            txtDivision.TabIndex = 17;

            // lblFromIcao
            lblFromIcao.AutoSize = true;
            lblFromIcao.Location = new Point(200, 188);
            lblFromIcao.Name = "lblFromIcao";
            lblFromIcao.Size = new Size(69, 15);
            lblFromIcao.TabIndex = 18;
            lblFromIcao.Text = "From ICAO:";

            // txtFromIcao
            txtFromIcao.Location = new Point(275, 185);
            txtFromIcao.Name = "txtFromIcao";
            txtFromIcao.Size = new Size(60, 23);
            txtFromIcao.TabIndex = 19;

            // lblToIcao
            lblToIcao.AutoSize = true;
            lblToIcao.Location = new Point(12, 217);
            lblToIcao.Name = "lblToIcao";
            lblToIcao.Size = new Size(55, 15);
            lblToIcao.TabIndex = 20;
            lblToIcao.Text = "To ICAO:";

            // txtToIcao
            txtToIcao.Location = new Point(100, 214);
            txtToIcao.Name = "txtToIcao";
            txtToIcao.Size = new Size(80, 23);
            txtToIcao.TabIndex = 21;

            // lblUrl
            lblUrl.AutoSize = true;
            lblUrl.Location = new Point(200, 217);
            lblUrl.Name = "lblUrl";
            lblUrl.Size = new Size(30, 15);
            lblUrl.TabIndex = 22;
            lblUrl.Text = "URL:";

            // txtUrl
            txtUrl.Location = new Point(240, 214);
            txtUrl.Name = "txtUrl";
            txtUrl.Size = new Size(164, 23);
            txtUrl.TabIndex = 23;

            // lblLiveHeader
            lblLiveHeader.AutoSize = true;
            lblLiveHeader.Location = new Point(12, 246);
            lblLiveHeader.Name = "lblLiveHeader";
            lblLiveHeader.Size = new Size(71, 15);
            lblLiveHeader.TabIndex = 24;
            lblLiveHeader.Text = "Live-Daten:";

            // lblLiveFlightNumberLabel
            lblLiveFlightNumberLabel.AutoSize = true;
            lblLiveFlightNumberLabel.Location = new Point(30, 271);
            lblLiveFlightNumberLabel.Name = "lblLiveFlightNumberLabel";
            lblLiveFlightNumberLabel.Size = new Size(77, 15);
            lblLiveFlightNumberLabel.TabIndex = 25;
            lblLiveFlightNumberLabel.Text = "FlightNumber:";

            // lblLiveFlightNumberValue
            lblLiveFlightNumberValue.AutoSize = true;
            lblLiveFlightNumberValue.Location = new Point(120, 271);
            lblLiveFlightNumberValue.Name = "lblLiveFlightNumberValue";
            lblLiveFlightNumberValue.Size = new Size(12, 15);
            lblLiveFlightNumberValue.TabIndex = 26;
            lblLiveFlightNumberValue.Text = "-";

            // lblLivePhaseLabel
            lblLivePhaseLabel.AutoSize = true;
            lblLivePhaseLabel.Location = new Point(30, 296);
            lblLivePhaseLabel.Name = "lblLivePhaseLabel";
            lblLivePhaseLabel.Size = new Size(42, 15);
            lblLivePhaseLabel.TabIndex = 27;
            lblLivePhaseLabel.Text = "Phase:";

            // lblLivePhaseValue
            lblLivePhaseValue.AutoSize = true;
            lblLivePhaseValue.Location = new Point(120, 296);
            lblLivePhaseValue.Name = "lblLivePhaseValue";
            lblLivePhaseValue.Size = new Size(12, 15);
            lblLivePhaseValue.TabIndex = 28;
            lblLivePhaseValue.Text = "-";

            // lblLiveAltLabel
            lblLiveAltLabel.AutoSize = true;
            lblLiveAltLabel.Location = new Point(230, 271);
            lblLiveAltLabel.Name = "lblLiveAltLabel";
            lblLiveAltLabel.Size = new Size(50, 15);
            lblLiveAltLabel.TabIndex = 29;
            lblLiveAltLabel.Text = "Altitude:";

            // lblLiveAltValue
            lblLiveAltValue.AutoSize = true;
            lblLiveAltValue.Location = new Point(320, 271);
            lblLiveAltValue.Name = "lblLiveAltValue";
            lblLiveAltValue.Size = new Size(12, 15);
            lblLiveAltValue.TabIndex = 30;
            lblLiveAltValue.Text = "-";

            // lblLiveGsLabel
            lblLiveGsLabel.AutoSize = true;
            lblLiveGsLabel.Location = new Point(230, 296);
            lblLiveGsLabel.Name = "lblLiveGsLabel";
            lblLiveGsLabel.Size = new Size(79, 15);
            lblLiveGsLabel.TabIndex = 31;
            lblLiveGsLabel.Text = "Groundspeed:";

            // lblLiveGsValue
            lblLiveGsValue.AutoSize = true;
            lblLiveGsValue.Location = new Point(320, 296);
            lblLiveGsValue.Name = "lblLiveGsValue";
            lblLiveGsValue.Size = new Size(12, 15);
            lblLiveGsValue.TabIndex = 32;
            lblLiveGsValue.Text = "-";

            // lblLiveLandingLabel
            lblLiveLandingLabel.AutoSize = true;
            lblLiveLandingLabel.Location = new Point(30, 321);
            lblLiveLandingLabel.Name = "lblLiveLandingLabel";
            lblLiveLandingLabel.Size = new Size(77, 15);
            lblLiveLandingLabel.TabIndex = 33;
            lblLiveLandingLabel.Text = "Landing Rate:";

            // lblLiveLandingValue
            lblLiveLandingValue.AutoSize = true;
            lblLiveLandingValue.Location = new Point(120, 321);
            lblLiveLandingValue.Name = "lblLiveLandingValue";
            lblLiveLandingValue.Size = new Size(12, 15);
            lblLiveLandingValue.TabIndex = 34;
            lblLiveLandingValue.Text = "-";

            // lblStatus
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(12, 355);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(52, 15);
            lblStatus.TabIndex = 35;
            lblStatus.Text = "Status: -";

            // MainForm
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(430, 385);
            Controls.Add(lblStatus);
            Controls.Add(lblLiveLandingValue);
            Controls.Add(lblLiveLandingLabel);
            Controls.Add(lblLiveGsValue);
            Controls.Add(lblLiveGsLabel);
            Controls.Add(lblLiveAltValue);
            Controls.Add(lblLiveAltLabel);
            Controls.Add(lblLivePhaseValue);
            Controls.Add(lblLivePhaseLabel);
            Controls.Add(lblLiveFlightNumberValue);
            Controls.Add(lblLiveFlightNumberLabel);
            Controls.Add(lblLiveHeader);
            Controls.Add(txtUrl);
            Controls.Add(lblUrl);
            Controls.Add(txtToIcao);
            Controls.Add(lblToIcao);
            Controls.Add(txtFromIcao);
            Controls.Add(lblFromIcao);
            Controls.Add(txtDivision);
            Controls.Add(lblDivision);
            Controls.Add(txtAircraftReg);
            Controls.Add(lblAircraftReg);
            Controls.Add(txtAircraftType);
            Controls.Add(lblAircraftType);
            Controls.Add(txtCallsign);
            Controls.Add(lblCallsign);
            Controls.Add(txtFlightNumber);
            Controls.Add(lblFlightNumber);
            Controls.Add(lnkShowToken);
            Controls.Add(txtUserId);
            Controls.Add(lblUserId);
            Controls.Add(txtServerUrl);
            Controls.Add(lblServerUrl);
            Controls.Add(btnUpload);
            Controls.Add(btnStop);
            Controls.Add(btnStart);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ACARS Control";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Disposing the form also stops the live timer and kills a still-running client. Closing
        /// the window therefore ends logging as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (liveUpdateTimer != null)
                {
                    liveUpdateTimer.Stop();
                    liveUpdateTimer.Dispose();
                }

                if (_acarsProcess != null)
                {
                    // HasExited is checked first because calling Kill on a process that has
                    // already ended can throw.
                    if (!_acarsProcess.HasExited)
                    {
                        _acarsProcess.Kill();
                    }
                    _acarsProcess.Dispose();
                }
            }

            // The base class disposes the controls in the Controls collection, so they are not
            // disposed individually here.
            base.Dispose(disposing);
        }
    }
}
