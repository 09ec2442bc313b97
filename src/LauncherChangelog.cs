using System.Globalization;

namespace SecondEye.Launcher;

internal static class LauncherChangelog
{
    /// <summary>
    /// The server's changelog when it has entries, else the embedded one.
    /// </summary>
    public static IReadOnlyList<T> AfterInstall<T>(IReadOnlyList<T>? server, IReadOnlyList<T> embedded)
    {
        return server is { Count: > 0 } ? server : embedded;
    }

    /// <summary>
    /// A "yyyy-MM-dd" date as "d MMM yyyy"; any other text is shown as it is.
    /// </summary>
    public static string FormatDate(string date)
    {
        return DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
            ? day.ToString("d MMM yyyy", CultureInfo.InvariantCulture)
            : date;
    }
}
