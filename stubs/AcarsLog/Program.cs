// Stand-in for the ACARS logger AcarsLog.exe, which reads the flight simulator and
// cannot be had here. Started by AcarsControl in its own folder, it writes the flight
// log logs/flight_<yyyyMMdd_HHmmss>.json from config.json. The simulator's place is
// taken by sim_feed.txt in the same folder: one sample a line,
// "Phase;AltitudeFt;GroundSpeedKts[;LandingRateFpm]" (invariant culture). Once a second
// the next sample is appended to the log; at the feed's end the log stays as it is
// until the process is stopped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using AcarsControl;

namespace AcarsLog
{
    internal static class Program
    {
        static void Main()
        {
            var dir = Directory.GetCurrentDirectory();
            var jsonOptions = new JsonSerializerOptions { WriteIndented = true };
            var config = JsonSerializer.Deserialize<AppConfig>(
                File.ReadAllText(Path.Combine(dir, "config.json"), Encoding.UTF8), jsonOptions) ?? new AppConfig();

            var log = new FlightLogSnapshot
            {
                FlightNumber = config.FlightNumberOverride,
                PilotId = config.PilotId,
                Division = config.Division,
                FromIcao = config.FromIcao,
                ToIcao = config.ToIcao,
                Url = config.Url,
                Entries = new List<FlightStatusSnapshot>()
            };

            var logsDir = Directory.CreateDirectory(Path.Combine(dir, "logs")).FullName;
            var logPath = Path.Combine(logsDir, $"flight_{DateTime.Now:yyyyMMdd_HHmmss}.json");
            var feedPath = Path.Combine(dir, "sim_feed.txt");
            var next = 0;

            void Save() => File.WriteAllText(logPath, JsonSerializer.Serialize(log, jsonOptions), Encoding.UTF8);
            Save();

            while (true)
            {
                Thread.Sleep(1000);

                var lines = File.Exists(feedPath) ? File.ReadAllLines(feedPath) : new string[0];
                if (next >= lines.Length)
                {
                    continue;
                }

                var fields = lines[next++].Split(';');
                if (fields.Length < 3)
                {
                    continue;
                }

                log.Entries.Add(new FlightStatusSnapshot
                {
                    Phase = fields[0].Trim(),
                    AltitudeFt = double.Parse(fields[1], CultureInfo.InvariantCulture),
                    GroundSpeedKts = double.Parse(fields[2], CultureInfo.InvariantCulture)
                });

                if (fields.Length > 3)
                {
                    log.LandingRateFpm = double.Parse(fields[3], CultureInfo.InvariantCulture);
                }

                Save();
            }
        }
    }
}
