/*
 * Drives the real MainForm by control name, using files in the test binary folder as its inputs:
 * config.json, flight logs under logs/, and sim_feed.txt. Helpers write config and log JSON, then
 * open the form and pump messages. Clicks run while a timer closes any other form that opens and
 * returns its caption, so message boxes can be asserted without blocking. WaitFor polls for
 * changes that appear after Show. The upload test captures the POST with an HttpListener on a free
 * loopback port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace AcarsControl.Tests
{
    // All tests share the exe's folder (config.json, logs/), so they live in one class and run one at a time.
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// The form is expected to read config.json and logs/ from this folder, and btnStart is
        /// expected to find AcarsLog.exe here.
        /// </summary>
        private static readonly string Dir = AppContext.BaseDirectory;
        private static readonly string ConfigPath = Path.Combine(Dir, "config.json");
        private static readonly string LogsDir = Path.Combine(Dir, "logs");

        /// <summary>
        /// xUnit creates a new instance for each test, so this cleanup runs before every test as
        /// well as after it, removing leftovers from an aborted run.
        /// </summary>
        public MainFormTests() => Dispose();

        public void Dispose()
        {
            // File.Delete does nothing for a missing file, but Directory.Delete throws for a
            // missing folder, hence the existence check below.
            File.Delete(ConfigPath);
            File.Delete(Path.Combine(Dir, "sim_feed.txt"));
            if (Directory.Exists(LogsDir))
            {
                Directory.Delete(LogsDir, true);
            }
        }

        [Fact]
        public void Start_WritesDefaultsWithoutConfig_ShowsConfigValuesWithIt()
        {
            // With no config.json the form shows built-in defaults and writes them out, which is
            // why config.json can be read back right away.
            using (var form = Open())
            {
                Assert.Equal("WTTEST", Text(form, "txtFlightNumber"));
                var saved = JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(ConfigPath))!;
                Assert.Equal("PILOT001", saved.PilotId);
            }

            // The second form must take these values from the file written here.
            WriteConfig(new AppConfig { ServerUrl = "http://127.0.0.1:1/u", UserId = "tok", FlightNumberOverride = "VT100" });
            using (var form = Open())
            {
                Assert.Equal("http://127.0.0.1:1/u", Text(form, "txtServerUrl"));
                Assert.Equal("tok", Text(form, "txtUserId"));
                Assert.Equal("VT100", Text(form, "txtFlightNumber"));
            }
        }

        [Fact]
        public void LiveData_ShowsNewestLogAndFillsEmptyFields_DashWithoutLog()
        {
            WriteConfig(new AppConfig { FlightNumberOverride = "CFG1" });
            // The old log is backdated an hour so the two write times clearly differ. By name,
            // flight_old sorts after flight_new, so only a choice by newest write time picks LOG1.
            WriteLog("flight_old.json", "OLD1", -99, ("Taxi", 10, 5));
            File.SetLastWriteTimeUtc(Path.Combine(LogsDir, "flight_old.json"), DateTime.UtcNow.AddHours(-1));
            WriteLog("flight_new.json", "LOG1", -143.2, ("Climb", 5000, 250), ("Cruise", 35012.4, 452.25));

            using var form = Open();
            // The live panel is filled after Show, so the test polls rather than reading it at
            // once.
            WaitFor(() => Text(form, "lblLiveFlightNumberValue") == "LOG1");
            Assert.Equal("Cruise", Text(form, "lblLivePhaseValue"));
            // Values come from the last entry (Cruise), not the first. 35012.4 is shown as "35012
            // ft", 452.25 as "452.3 kt" and -143.2 as "-143 fpm".
            Assert.Equal("35012 ft", Text(form, "lblLiveAltValue"));
            Assert.Equal("452.3 kt", Text(form, "lblLiveGsValue"));
            Assert.Equal("-143 fpm", Text(form, "lblLiveLandingValue"));
            // The flight number from config (CFG1) is kept over the log's LOG1, while the empty
            // callsign, type and registration fields are filled from the log.
            Assert.Equal("CFG1", Text(form, "txtFlightNumber"));
            Assert.Equal("DLH4", Text(form, "txtCallsign"));
            Assert.Equal("A320", Text(form, "txtAircraftType"));
            Assert.Equal("D-AIZZ", Text(form, "txtAircraftReg"));

            // With no log files left, the live labels must go back to "-".
            Directory.Delete(LogsDir, true);
            WaitFor(() => Text(form, "lblLiveFlightNumberValue") == "-");
            Assert.Equal("-", Text(form, "lblLiveAltValue"));
        }

        [Fact]
        public void Upload_PostsNewestLogWithFormFieldsAndToken()
        {
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Accepts exactly one request and answers 201, so the status label can be checked for
            // the server's code and reason phrase.
            var received = Task.Run(async () =>
            {
                var ctx = await listener.GetContextAsync();
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                ctx.Response.StatusCode = 201;
                ctx.Response.Close();
                return (ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, body);
            });

            // The token holds an ampersand and a space to check query escaping: "t&k 1" must
            // arrive as t%26k%201.
            WriteConfig(new AppConfig { ServerUrl = $"http://127.0.0.1:{port}/va/fl_verification/fl_acars_upload.php", UserId = "t&k 1" });
            WriteLog("flight_1.json", "LOG1", -120, ("Landed", 400, 30));

            using var form = Open();
            // The inputs are padded and in lower case; the body must carry them trimmed, with ICAO
            // codes in upper case.
            SetText(form, "txtFlightNumber", " VT7 ");
            SetText(form, "txtDivision", "WDE");
            SetText(form, "txtFromIcao", "eddf");
            SetText(form, "txtToIcao", " eddm");
            SetText(form, "txtCallsign", "VTA7");
            SetText(form, "txtAircraftType", "B738");
            SetText(form, "txtAircraftReg", "D-ABCD");

            Assert.Equal("Upload", ClickAndCloseBox(form, "btnUpload"));
            Assert.Equal("Status: Upload beendet: 201 Created", Text(form, "lblStatus"));

            // Result blocks until the listener has received the request.
            var (method, pathAndQuery, body) = received.Result;
            Assert.Equal("POST", method);
            Assert.Equal("/va/fl_verification/fl_acars_upload.php?token=t%26k%201", pathAndQuery);
            var sent = JsonSerializer.Deserialize<FlightLogSnapshot>(body)!;
            Assert.Equal("VT7", sent.FlightNumber);
            // PilotId and landing rate come from the log file; the values typed into the form
            // replace the log's own.
            Assert.Equal("PILOT1", sent.PilotId);
            Assert.Equal(-120, sent.LandingRateFpm);
            Assert.Equal("WDE", sent.Division);
            Assert.Equal("EDDF", sent.FromIcao);
            Assert.Equal("EDDM", sent.ToIcao);
            Assert.Equal("VTA7", sent.Callsign);
            Assert.Equal("B738", sent.AircraftType);
            Assert.Equal("D-ABCD", sent.AircraftReg);
            Assert.Equal("Landed", Assert.Single(sent.Entries).Phase);
        }

        [Fact]
        public void Upload_ChecksServerUrlTokenAndLogFile()
        {
            const string server = "http://127.0.0.1:1/x/fl_verification/fl_acars_upload.php";
            WriteLog("flight_1.json", "LOG1", null, ("Taxi", 10, 5));
            // Each case opens a fresh form that lacks exactly one prerequisite: server URL, token,
            // or log files.
            Assert.Equal("Keine Server-URL", BoxAfterClick(new AppConfig { ServerUrl = "", UserId = "tok" }, "btnUpload"));
            Assert.Equal("Kein ACARS-Token", BoxAfterClick(new AppConfig { ServerUrl = server, UserId = "" }, "btnUpload"));
            Directory.Delete(LogsDir, true);
            Assert.Equal("Keine Log-Dateien", BoxAfterClick(new AppConfig { ServerUrl = server, UserId = "tok" }, "btnUpload"));
        }

        [Fact]
        public void SaveSettings_WritesTrimmedFieldsAndUpperCaseIcaos()
        {
            // No log files exist here, so the upload click ends at a message box. The assertions
            // show the settings were still written to config.json.
            WriteConfig(new AppConfig { ServerUrl = "http://127.0.0.1:1/x/fl_verification/fl_acars_upload.php", PilotId = "P9" });
            using var form = Open();
            SetText(form, "txtUserId", " tok9 ");
            SetText(form, "txtFlightNumber", " VT9 ");
            SetText(form, "txtFromIcao", " lowi ");
            SetText(form, "txtToIcao", "edds ");

            ClickAndCloseBox(form, "btnUpload");

            var saved = JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(ConfigPath))!;
            Assert.Equal("tok9", saved.UserId);
            Assert.Equal("VT9", saved.FlightNumberOverride);
            Assert.Equal("LOWI", saved.FromIcao);
            Assert.Equal("EDDS", saved.ToIcao);
            // PilotId is not edited on the form and survives the save unchanged.
            Assert.Equal("P9", saved.PilotId);
        }

        [Fact]
        public void ProfileLink_OpensPageDerivedFromServerUrl_NoticeWithoutUrls()
        {
            // Mono opens a URL by running the file at that path below the working directory.
            var page = Path.Combine(Environment.CurrentDirectory, "http://127.0.0.1:5000/va/users/index.php?page=profile");
            // The form should open the profile page derived from ServerUrl, replacing
            // fl_verification/fl_acars_upload.php with users/index.php?page=profile. A script at
            // that path touches this marker when it runs.
            var marker = Path.Combine(Dir, "profile_opened");
            File.Delete(marker);
            Directory.CreateDirectory(Path.GetDirectoryName(page)!);
            File.WriteAllText(page, $"#!/bin/sh\ntouch '{marker}'\n");
            Process.Start("chmod", $"+x \"{page}\"")!.WaitForExit();
            try
            {
                WriteConfig(new AppConfig { ServerUrl = "http://127.0.0.1:5000/va/fl_verification/fl_acars_upload.php", ProfileUrl = "" });
                using (var form = Open())
                {
                    // No message box is expected when a URL can be derived; the marker only proves
                    // that the page was opened.
                    Assert.Null(ClickAndCloseBox(form, "lnkShowToken"));
                    WaitFor(() => File.Exists(marker));
                }
            }
            finally
            {
                // The URL path created a folder tree starting at "http:" in the working directory.
                Directory.Delete(Path.Combine(Environment.CurrentDirectory, "http:"), true);
                File.Delete(marker);
            }

            // With neither a server URL nor a profile URL, the form shows a notice instead.
            Assert.Equal("Hinweis", BoxAfterClick(new AppConfig { ServerUrl = "", ProfileUrl = "" }, "lnkShowToken"));
        }

        [Fact]
        public void StartAndStop_RunAcarsLog()
        {
            WriteConfig(new AppConfig { FlightNumberOverride = "LOG42", PilotId = "P1" });
            // A single sample line, so the running logger writes one entry at 5000 ft under the
            // config's flight number.
            File.WriteAllText(Path.Combine(Dir, "sim_feed.txt"), "Climb;5000;250\n");
            using var form = Open();

            Assert.Null(ClickAndCloseBox(form, "btnStart"));
            Assert.Equal("Status: ACARS-Client gestartet.", Text(form, "lblStatus"));
            WaitFor(() => Text(form, "lblLiveFlightNumberValue") == "LOG42");
            Assert.Equal("5000 ft", Text(form, "lblLiveAltValue"));

            // A second start while the process runs must be refused, and a second stop after
            // stopping reports that nothing is running.
            ClickAndCloseBox(form, "btnStart");
            Assert.Equal("Status: ACARS-Client läuft bereits.", Text(form, "lblStatus"));

            ClickAndCloseBox(form, "btnStop");
            Assert.Equal("Status: ACARS-Client gestoppt.", Text(form, "lblStatus"));
            ClickAndCloseBox(form, "btnStop");
            Assert.Equal("Status: ACARS-Client läuft nicht.", Text(form, "lblStatus"));
        }

        [Fact]
        public void Start_WithoutAcarsLog_Warns()
        {
            var exe = Path.Combine(Dir, "AcarsLog.exe");
            // The exe is moved away so the start attempt fails. The finally block restores it for
            // later tests in this folder.
            File.Move(exe, exe + ".away");
            try
            {
                using var form = Open();
                Assert.Equal("ACARS-Client nicht gefunden", ClickAndCloseBox(form, "btnStart"));
                ClickAndCloseBox(form, "btnStop");
                Assert.Equal("Status: ACARS-Client läuft nicht.", Text(form, "lblStatus"));
            }
            finally
            {
                File.Move(exe + ".away", exe);
            }
        }

        /// <summary>
        /// Show raises Load, and DoEvents processes the queued messages so the controls are filled
        /// before the test reads them.
        /// </summary>
        private static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        private static string? BoxAfterClick(AppConfig config, string name)
        {
            WriteConfig(config);
            using var form = Open();
            return ClickAndCloseBox(form, name);
        }

        /// <summary>
        /// The search covers nested containers; an unknown name throws at [0].
        /// </summary>
        private static string Text(Form form, string name) => form.Controls.Find(name, true)[0].Text;

        private static void SetText(Form form, string name, string text) => form.Controls.Find(name, true)[0].Text = text;

        // Clicks the control; returns the caption of the message box it showed (closed here), or null.
        private static string? ClickAndCloseBox(Form form, string name)
        {
            string? caption = null;
            // The timer ticks on the UI thread, so it is serviced by the modal box's own message
            // loop while PerformClick is blocked. Every 100 ms it closes the first open form other
            // than the main one.
            using var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, __) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open != form)
                    {
                        caption = open.Text;
                        open.Close();
                        break;
                    }
                }
            };
            timer.Start();

            var control = form.Controls.Find(name, true)[0];
            if (control is LinkLabel link)
            {
                // LinkLabel has no public way to raise LinkClicked, so the protected OnLinkClicked
                // is invoked with the first link.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)!
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            }
            else
            {
                ((Button)control).PerformClick();
            }

            // Stopped before returning so a late tick cannot close a form opened by a later step.
            timer.Stop();
            return caption;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Gives up after 10 seconds. The condition is checked once more after the loop, so
            // success at the last moment still passes.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done(), "timed out");
        }

        private static void WriteConfig(AppConfig config) => File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config));

        /// <summary>
        /// Each sample is (phase, altitude ft, ground speed kt). Callsign, type and registration
        /// are fixed so tests can check them being copied into empty fields.
        /// </summary>
        private static void WriteLog(string name, string flightNumber, double? landingRate, params (string, double, double)[] samples)
        {
            var log = new FlightLogSnapshot
            {
                FlightNumber = flightNumber,
                PilotId = "PILOT1",
                LandingRateFpm = landingRate,
                Callsign = "DLH4",
                AircraftType = "A320",
                AircraftReg = "D-AIZZ",
                Entries = new System.Collections.Generic.List<FlightStatusSnapshot>()
            };
            foreach (var (phase, alt, gs) in samples)
            {
                log.Entries.Add(new FlightStatusSnapshot { Phase = phase, AltitudeFt = alt, GroundSpeedKts = gs });
            }
            Directory.CreateDirectory(LogsDir);
            File.WriteAllText(Path.Combine(LogsDir, name), JsonSerializer.Serialize(log));
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port. The probe is stopped again so
            // HttpListener can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
