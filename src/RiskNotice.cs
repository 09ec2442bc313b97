namespace SecondEye.Launcher;

internal static class RiskNotice
{
    /// <summary>
    /// The server-rules notice, shown above the two rule links.
    /// </summary>
    public static readonly string[] Paragraphs =
    [
        "The rules of the game and of each server you play on apply to everything you do while this app runs.",
        "The rules linked below restrict programs used beside the game client. Read them before you continue.",
        "You use this app at your own risk. By accepting, you confirm that you have read these rules and accept that risk."
    ];

    /// <summary>
    /// "3" (the server rules) always counts. "base-1" (the generic notice) counts only without a
    /// setup link, so a link shows the server rules once.
    /// </summary>
    public static bool LauncherAccepted(string stored, bool hasSetupLink)
    {
        return stored == "3" || (stored == "base-1" && !hasSetupLink);
    }
}
