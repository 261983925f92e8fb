using System;

namespace ObvaVex.Targeting.Services
{
    /// <summary>Writes time zones as POSIX TZ strings (e.g. CET-1CEST,M3.5.0,M10.5.0/3), as devices take them.</summary>
    public interface IPosixZoneService
    {
        /// <summary>The POSIX TZ string of <paramref name="timeZone"/>.</summary>
        string GetPosixString(TimeZoneInfo timeZone);
    }
}
