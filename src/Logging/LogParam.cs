/*
 * Builds log key-value pairs so that DopInfoInt always holds an int, 0 when given a string, and
 * every other key holds a string.
 */
namespace Starter.Core.Logging;

public static class LogParam {
    public static KeyValuePair<LogPName, object> Of(LogPName key, string value) {
        return key == LogPName.DopInfoInt
            ? new KeyValuePair<LogPName, object>(key, 0)
            : new KeyValuePair<LogPName, object>(key, value);
    }

    public static KeyValuePair<LogPName, object> Of(LogPName key, int value) {
        return key == LogPName.DopInfoInt
            ? new KeyValuePair<LogPName, object>(key, value)
            : new KeyValuePair<LogPName, object>(key, value.ToString());
    }
}
