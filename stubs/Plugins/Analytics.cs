// Stand-in for the AppsFlyer and AppMetrica (Yandex) analytics SDKs for Unity (global namespace).
// Nothing is sent anywhere: each call is recorded in a public static list and written to the console.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    /// <summary>Every call, in order: the method name (or event name for trackRichEvent) and its values.</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void setAppID(string appID)
    {
        Record("setAppID", "appID", appID);
    }

    public static void init(string devKey)
    {
        Record("init", "devKey", devKey);
    }

    public static void loadConversionData(string callbackObject)
    {
        Record("loadConversionData", "callbackObject", callbackObject);
    }

    public static void setCustomerUserID(string id)
    {
        Record("setCustomerUserID", "id", id);
    }

    public static void trackAppLaunch()
    {
        Record("trackAppLaunch", new Dictionary<string, string>());
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Record(eventName, new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>()));
    }

    private static void Record(string name, string key, string value)
    {
        Record(name, new Dictionary<string, string> { { key, value } });
    }

    private static void Record(string name, Dictionary<string, string> values)
    {
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, values));
        Console.WriteLine("[AppsFlyer] " + name + " " + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)));
    }
}

public interface IYandexAppMetrica
{
    void ReportEvent(string message);
    void ReportEvent(string message, Dictionary<string, object> parameters);
}

public class AppMetrica : IYandexAppMetrica
{
    private static readonly AppMetrica instance = new AppMetrica();

    /// <summary>Every reported event, in order, with a copy of its parameters (empty when none).</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();

    public static IYandexAppMetrica Instance
    {
        get { return instance; }
    }

    public void ReportEvent(string message)
    {
        ReportEvent(message, null);
    }

    public void ReportEvent(string message, Dictionary<string, object> parameters)
    {
        var copy = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
        Events.Add(new KeyValuePair<string, Dictionary<string, object>>(message, copy));
        Console.WriteLine("[AppMetrica] " + message + " " + string.Join(", ", copy.Select(v => v.Key + "=" + v.Value)));
    }
}
