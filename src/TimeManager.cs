using UnityEngine;

/// <summary>
/// The game clock, a component of Game. Init takes the server's unix time; from then on the time
/// is that server time plus the game time elapsed since (Time.time, which the frame loop moves on),
/// so the client follows the server's clock whatever the device clock says. Before Init it is the
/// device clock.
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
    private long _serverTime;
    private double _timeAtInit;
    private bool _inited;

    public void Init(long serverTime)
    {
        _serverTime = serverTime;
        _timeAtInit = Time.time;
        _inited = true;
    }

    public long GetUnixTime()
    {
        if (!_inited)
        {
            return TimeUtil.GetUnixTime();
        }
        return _serverTime + (long)(Time.time - _timeAtInit);
    }

    public int GetUnixTimeInt32()
    {
        return (int)GetUnixTime();
    }

    /// <summary>
    /// Seconds as "hh:mm:ss" (hours not wrapped at a day); negative values show as "00:00:00".
    /// </summary>
    public string getBeautifulTimeString(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }
}
