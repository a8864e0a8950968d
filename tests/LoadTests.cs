/*
 * Loads the plugin through the chainloader and checks the log and the StartGame launch prefix. A
 * second class checks the per-level moon multipliers that round start binds in the plugin config.
 */
using System.Linq;
using GameMecanicOverhaul;
using HarmonyLib;
using Xunit;

public class LoadTests
{
    [Fact]
    public void ChainloaderLoadsEveryFeature()
    {
        TestGame.Load();
        string log = TestGame.Log.ToString();
        // Success must be logged, and no feature may report that it can't load.
        Assert.Contains("Company Protocols loaded successfully", log);
        Assert.DoesNotContain("can't load", log);
        var startGame = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartOfRound), "StartGame"));
        Assert.Contains(startGame.Prefixes, p => p.PatchMethod.DeclaringType == typeof(LaunchPatch));
    }
}

public class MoonSettingsTests
{
    [Fact]
    public void RoundStartWritesOneMultiplierPerLevelThatTheQuotaReads()
    {
        var s = TestGame.NewDay();
        s.Round.Start();
        string cfg = System.IO.File.ReadAllText(LethalCompanyProtocols.Plugin.Instance.Config.ConfigFilePath);
        // Each level gets its own line in the config file with the default value 1.
        Assert.All(s.Levels, l => Assert.Contains($"\n{l.name} = 1\n", cfg));
        var entry = MoonMultiplierManager.MoonMultipliers["VowLevel"];
        // The stored entry is the same one that Bind returns for that key, so quota code reading
        // the config sees it.
        Assert.Same(entry, LethalCompanyProtocols.Plugin.Instance.Config.Bind("MoonsConfigList", "VowLevel", 1f, ""));
        entry.Value = 50f;
        // Values are clamped, so setting 50 reads back as 10.
        Assert.Equal(10f, entry.Value);
    }
}
