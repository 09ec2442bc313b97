namespace SecondEye.Launcher;

internal static class InstallStore
{
    /// <summary>
    /// Records the store the launcher came from. An install keeps the first store recorded.
    /// </summary>
    public static void Remember(string root, string? store)
    {
        var file = Path.Combine(root, "store");

        if (store is null || File.Exists(file))
        {
            return;
        }

        Directory.CreateDirectory(root);
        File.WriteAllText(file, store);
    }
}
