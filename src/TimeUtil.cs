using System;

/// <summary>
/// Сlass for operations with time
/// </summary>
public class TimeUtil
{
    private static readonly DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private const string LETTER_DAY = "d";
    private const string LETTER_HOUR = "h";
    private const string LETTER_MINUTE = "m";
    private const string LETTER_SECOND = "s";
    private const string SPACE = " ";

    // Convert seconds to text
    public static string SecondsLeftToHuman4(int secondsLeft)
    {
        // Example: 90061 seconds gives 1 day, 1 hour, 1 minute, 1 second, shown as "1d 1h" since
        // only the top two units appear.
        int dayLeft = (int)(secondsLeft / 86400.0f);
        int hourLeft = (int)(secondsLeft / 3600.0f) % 24;
        int minuteLeft = ((int)(secondsLeft / 60.0f)) % 60;
        int secondLeft = secondsLeft % 60;

        string returnString = string.Empty;

        //если есть счет на часы см
        //если счет на минуты с

        if (dayLeft > 0)
        {
            // Only the largest unit and the one below it are shown, and the lower one is dropped
            // when it is zero.
            returnString = dayLeft + LETTER_DAY;
            if (hourLeft > 0)
            {
                returnString += SPACE + hourLeft + LETTER_HOUR;
            }
        }
        else if (hourLeft > 0)
        {
            returnString = hourLeft + LETTER_HOUR;
            if (minuteLeft > 0)
            {
                returnString += SPACE + minuteLeft + LETTER_MINUTE;
            }
        }
        else if (minuteLeft > 0)
        {
            returnString = minuteLeft + LETTER_MINUTE;
            if (secondLeft > 0)
            {
                returnString += SPACE + secondLeft + LETTER_SECOND;
            }
        }
        else
        {
            // Below one minute only seconds are shown, so 0 gives "0s".
            returnString = secondLeft + LETTER_SECOND;
        }

        return returnString;
    }

    /// <summary>
    /// Возвращает строку текст оставшегося времени
    /// </summary>
    /// <param name="timeSpan">оставшееся время</param>
    /// <returns>Возвращает строку текст оставшегося времени</returns>
    public static string GetTimeLeftTextHorM(TimeSpan timeSpan)
    {
        // Whole hours win: 1h59m shows as "1 hour"; under one hour it falls back to minutes, so 30
        // seconds shows "0 minutes".
        var hours = (int) timeSpan.TotalHours;
        if (hours > 0) return string.Format("{0} {1}", hours, GetText(hours, Strings.Get("TIME_LEFT_HOUR1"), Strings.Get("TIME_LEFT_HOUR2"), Strings.Get("TIME_LEFT_HOURS")));


        var minutes = (int)timeSpan.TotalMinutes;
        return string.Format("{0} {1}", minutes, GetText(minutes, Strings.Get("TIME_LEFT_MINUTE1"), Strings.Get("TIME_LEFT_MINUTE2"),
                    Strings.Get("TIME_LEFT_MINUTES")));
    }

    /// <summary>
    /// Возвращает текст в зависимости от count для правильного окончания слова на русском языке
    /// </summary>
    /// <param name="value">количество</param>
    /// <param name="t1">1(один) минута</param>
    /// <param name="t2">2(два) минуты</param>
    /// <param name="t5">5(пять) минут</param>
    /// <returns>Возвращает текст в зависимости от количества</returns>
    public static string GetText(int value, string t1, string t2, string t5)
    {
        // 11 to 14 take the many-form despite ending in 1 to 4: 21 gives t1, 22 gives t2, 12 gives
        // t5, 115 gives t5.
        var rest = value % 100;
        if (rest >= 5 && rest <= 20) return t5;
        else
        {
            var i = value % 10;
            // Negative values give a negative remainder and so always fall through to t5.
            if (i == 1) return t1; else
                if (i > 1 && i < 5) return t2;
                else return t5;
        }
    }
    
    // Calculates a unix time
    public static int GetUnixTime()
    {
        // Seconds since 1970 UTC truncated to int, so fractions of a second are dropped.
        return (int)(DateTime.UtcNow - EpochStart).TotalSeconds;
    }

    public static DateTime UnixToDateTime(int unixTime)
    {
        return EpochStart.AddSeconds(unixTime);
    }

    public static int DateTimeToUnix(DateTime dateTime)
    {
        return (int) (dateTime - EpochStart).TotalSeconds;
    }

    /// <summary>
    /// Проверяет, находиться ли дата в диапазоне
    /// </summary>
    /// <param name="date">Проверяемая дата</param>
    /// <param name="start">Начало</param>
    /// <param name="finish">Окончание</param>
    /// <returns>Находится ли дата в диапазоне</returns>
    public static bool IsTimeBetweenDates(DateTime date, DateTime start, DateTime finish)
    {
        // Both ends inclusive.
        return date >= start && date <= finish;
    }
}
