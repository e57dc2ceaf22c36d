/*
 * Serializable skill unlock record whose time is split into integer fields by DateContent, since
 * JsonUtility cannot serialize System.DateTime.
 */
using UnityEngine;

[System.Serializable]
public class PlayerSkillInfo
{
    public int characterSkillId;
    public DateContent unlockDate;
}

[System.Serializable
    ]
public struct DateContent
{
    public int year;
    public int month;
    public int day;
    public int hour;
    public int minute;
    public int second;

    public DateContent(System.DateTime date)
    {
        year = date.Year;
        month = date.Month;
        day = date.Day;
        hour = date.Hour;
        minute = date.Minute;
        second = date.Second;
    }

    public System.DateTime GetDateTime()
    {
        // Rebuilds the time to the second; a default DateContent, with year, month and day at 0,
        // makes the DateTime constructor throw.
        return new System.DateTime(year, month, day, hour, minute, second);
    }

    /// <summary>
    /// Static method to get desired dateTime.
    /// </summary>
    public static System.DateTime GetDateTime(DateContent date)
    {
        return new System.DateTime(date.year, date.month, date.day, date.hour, date.minute, date.second);
    }
}
