namespace SecondEye.Launcher;

/// <summary>
/// The setup code that the launcher's file name carries, as "&lt;name&gt;_&lt;code&gt;" or
/// "&lt;name&gt;_&lt;code&gt;_&lt;store&gt;". Code and store are letters, digits and '-'.
/// </summary>
internal sealed class SetupLink
{
    private const string Prefix = "secondeye://setup/";
    private SetupLink(string code) { Address = Prefix + code; }

    /// <summary>The link as the app gets it on its command line and the pending-setup file keeps it.</summary>
    public string Address { get; }

    public static SetupLink? FromFileName(string? path) => Part(path, 1) is { } code ? new SetupLink(code) : null;

    public static string? StoreFromFileName(string? path) => Part(path, 2);

    public static SetupLink? Parse(string? text)
    {
        var code = text is not null && text.StartsWith(Prefix, StringComparison.Ordinal) ? text.Substring(Prefix.Length) : "";

        return IsValid(code) ? new SetupLink(code) : null;
    }

    private static string? Part(string? path, int index)
    {
        var parts = path is null ? [] : Path.GetFileNameWithoutExtension(path).Split('_');

        // A name with any empty or invalid part carries neither a code nor a store.
        if (parts.Length is < 2 or > 3 || parts[0].Length == 0 || !parts.Skip(1).All(IsValid))
        {
            return null;
        }

        return index < parts.Length ? parts[index] : null;
    }

    private static bool IsValid(string part) => part.Length > 0 && part.All(c => char.IsLetterOrDigit(c) || c == '-');
}
