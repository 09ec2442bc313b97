using System.Security.Cryptography;

namespace SecondEye.Launcher;

internal static class PackageHash
{
    /// <summary>
    /// Compares the file's SHA-256 in hex with the expected hash, ignoring case. A missing
    /// expected hash never matches.
    /// </summary>
    public static bool Matches(string path, string? expected)
    {
        if (string.IsNullOrWhiteSpace(expected))
        {
            return false;
        }

        using var sha = SHA256.Create();
        using var file = File.OpenRead(path);

        return string.Equals(BitConverter.ToString(sha.ComputeHash(file)).Replace("-", ""), expected, StringComparison.OrdinalIgnoreCase);
    }
}
