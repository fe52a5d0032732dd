/*
 * Shared enumerations for log severity, device state, status icons and the stages of an update
 * run. Members without explicit values are numbered from 0 in declaration order.
 */
namespace GaldaRia
{
    /// <summary>
    /// Ordered from Ignored (0) to Fatal (6), so severities compare numerically.
    /// </summary>
    public enum LogLevel
    {
        Ignored,
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public enum StateEnum
    {
        Offline,
        Refreshing,
        Updating,
        Rebooting,
        Invalid,
        Valid,
        Unauthorized
    }

    public enum StatusIcons
    {
        none,
        blocked,
        failed,
        green,
        warning,
        info,
        refresh,
        updating
    }

    public enum UpdateStep
    {
        Start,
        FixPassword,
        RemoveOldSettings,
        InstallWebsite,
        UpdateConfiguration,
        Finished
    }
}
