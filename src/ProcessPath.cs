namespace SecondEye.Launcher;

internal static class ProcessPathExtension
{
    extension(Environment)
    {
        // Polyfill's ProcessPath is the mono binary under Mono; the launcher is the entry assembly.
        public static string? ProcessPath => System.Reflection.Assembly.GetEntryAssembly()?.Location;
    }
}
