/*
 * Unit checks of the launcher's small rules: reading a setup code and store from the executable's
 * name, parsing a setup address, deciding which stored acceptance counts, comparing a package hash
 * and formatting changelog dates.
 */
namespace SecondEye.Launcher.Tests;

public class RuleTests
{
    [Fact]
    public void SetupLinkReadsCodeAndStoreFromTheFileName()
    {
        // The code follows SecondEye_, and an optional third part after a second underscore names
        // the store; without it the store is null.
        Assert.Equal("secondeye://setup/ab-12", SetupLink.FromFileName("/x/SecondEye_ab-12.exe")?.Address);
        Assert.Null(SetupLink.StoreFromFileName("/x/SecondEye_ab-12.exe"));
        Assert.Equal("secondeye://setup/ab-12", SetupLink.FromFileName("/x/SecondEye_ab-12_steam.exe")?.Address);
        Assert.Equal("steam", SetupLink.StoreFromFileName("/x/SecondEye_ab-12_steam.exe"));

        // Each path fails both readers: no code, an empty code, a space, an empty part from a
        // double underscore, a store with a symbol, a name without the SecondEye prefix, and too
        // many parts.
        foreach (var path in new[] { null, "/x/SecondEye.exe", "/x/SecondEye_.exe", "/x/SecondEye_a b.exe", "/x/SecondEye_ab__x.exe", "/x/SecondEye_ab_st!re.exe", "/x/_ab.exe", "/x/a_b_c_d.exe" })
        {
            Assert.Null(SetupLink.FromFileName(path));
            Assert.Null(SetupLink.StoreFromFileName(path));
        }
    }

    [Fact]
    public void SetupLinkParsesOnlyAnAddress()
    {
        Assert.Equal("secondeye://setup/ab-12", SetupLink.Parse("secondeye://setup/ab-12")?.Address);

        // Only the secondeye scheme with exactly one code segment parses; blank text, an empty
        // code, an extra segment, another scheme or a bare code give null.
        foreach (var text in new[] { null, "", "  ", "secondeye://setup/", "secondeye://setup/a/b", "http://setup/ab", "ab-12" })
        {
            Assert.Null(SetupLink.Parse(text));
        }
    }

    [Fact]
    public void ServerRulesAlwaysCountAndTheGenericNoticeOnlyWithoutALink()
    {
        // As asserted, 3 counts with or without a link, base-1 only without one, and empty text or
        // 2 never.
        Assert.True(RiskNotice.LauncherAccepted("3", true));
        Assert.True(RiskNotice.LauncherAccepted("3", false));
        Assert.True(RiskNotice.LauncherAccepted("base-1", false));
        Assert.False(RiskNotice.LauncherAccepted("base-1", true));
        Assert.False(RiskNotice.LauncherAccepted("", false));
        Assert.False(RiskNotice.LauncherAccepted("2", false));
    }

    [Fact]
    public void PackageHashComparesTheSha256IgnoringCase()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "abc");
        const string sha = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

        // The first assertion requires the constant to be the digest of the bytes written; case is
        // ignored, while a changed digit, null or blank never match.
        Assert.True(PackageHash.Matches(file, sha));
        Assert.True(PackageHash.Matches(file, sha.ToUpperInvariant()));
        Assert.False(PackageHash.Matches(file, sha.Replace('b', 'c')));
        Assert.False(PackageHash.Matches(file, null));
        Assert.False(PackageHash.Matches(file, " "));
        File.Delete(file);
    }

    [Fact]
    public void FormatDateShowsOnlyIsoDatesAnew()
    {
        // Only valid yyyy-MM-dd dates are rewritten as day, short month and year; other text,
        // including month 13, comes back unchanged.
        Assert.Equal("5 Mar 2026", LauncherChangelog.FormatDate("2026-03-05"));
        Assert.Equal("March 2026", LauncherChangelog.FormatDate("March 2026"));
        Assert.Equal("2026-13-05", LauncherChangelog.FormatDate("2026-13-05"));
    }
}
