// Stand-in for the SilverLining sky library's SilverLiningTime: a date and local time with its
// time zone (hours from UTC).
using System;

public class SilverLiningTime
{
    public int Year = 2000, Month = 1, Day = 1, Hour = 12, Minutes, Seconds;
    public double TimeZone;
    public bool DaylightSavingTime;

    public void SetDate(int year, int month, int day)
    {
        Year = year;
        Month = month;
        Day = day;
    }

    public void SetTime(int hour, int minutes, int seconds, double timeZone, bool daylightSavingTime)
    {
        Hour = hour;
        Minutes = minutes;
        Seconds = seconds;
        TimeZone = timeZone;
        DaylightSavingTime = daylightSavingTime;
    }

    /// <summary>The moment as UTC.</summary>
    public DateTime ToUniversalTime()
    {
        DateTime local = new DateTime(Year, Month, Day, 0, 0, 0, DateTimeKind.Utc).AddHours(Hour).AddMinutes(Minutes).AddSeconds(Seconds);
        return local.AddHours(-TimeZone - (DaylightSavingTime ? 1 : 0));
    }
}
