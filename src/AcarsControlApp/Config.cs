/*
 * Plain mutable data holders with no logic of their own: a settings object, and a flight log
 * snapshot that nests a list of per-status readings.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace AcarsControl;

public class AppConfig
{
    public string FlightNumberOverride { get; set; }
    public string PilotId { get; set; }
    public string ServerUrl { get; set; }
    public bool UploadAtEnd { get; set; }
    public string Division { get; set; }
    public string FromIcao { get; set; }
    public string ToIcao { get; set; }
    public string Url { get; set; }
    public string UserId { get; set; }
    public string ProfileUrl { get; set; }
}

public class FlightLogSnapshot
{
    public string FlightNumber { get; set; }
    public string PilotId { get; set; }
    /// <summary>
    /// Nullable, so a snapshot can carry no landing rate at all rather than a zero.
    /// </summary>
    public double? LandingRateFpm { get; set; }
    public string Division { get; set; }
    public string FromIcao { get; set; }
    public string ToIcao { get; set; }
    public string AircraftType { get; set; }
    public string AircraftReg { get; set; }
    public string Url { get; set; }
    public string Callsign { get; set; }
    /// <summary>
    /// Not initialized here, so it stays null until a caller assigns a list.
    /// </summary>
    public List<FlightStatusSnapshot> Entries { get; set; }
}

public class FlightStatusSnapshot
{
    public string Phase { get; set; }
    public double AltitudeFt { get; set; }
    public double GroundSpeedKts { get; set; }
}
