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
        Assert.Contains("Company Protocols loaded successfully", log);
        Assert.DoesNotContain("can't load", log);
        var startGame = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartOfRound), "StartGame"));
        Assert.Contains(startGame.Prefixes, p => p.PatchMethod.DeclaringType == typeof(LaunchPatch));
    }
}
