/*
 * Round-trips the run state through the per-slot text save file and checks how loading handles
 * complete, short and malformed saves. Each test starts a fresh day, sets the plug-in's static run
 * lists or writes the file by hand, then calls LoadShipGrabbableItems, which reads the file back
 * into those statics and the quota and monitor values. The save is five semicolon-separated
 * fields: multiplier, seeds, chosen moons, visited moons and profit quota, with commas inside the
 * lists.
 */
using System.IO;
using LethalCompanyProtocols;
using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void SaveLoadAndDeleteTheSlotFile()
    {
        // The fifth field, 480, comes from profitQuota at save time.
        var s = TestGame.NewDay();
        Plugin.CurrentRunMultiplier = 1.5f;
        Plugin.MoonSeeds.AddRange(new[] { 11, 22, 33 });
        Plugin.ChosenMoonNames.AddRange(new[] { "VowLevel", "MarchLevel", "RendLevel" });
        Plugin.VisitedMoonNames.Add("VowLevel");
        s.Time.profitQuota = 480;
        s.GameNetwork.SaveGame();
        Assert.Equal("1.5;11,22,33;VowLevel,MarchLevel,RendLevel;VowLevel;480", File.ReadAllText(TestGame.SavePath()));

        // NewDay clears persistentDataPath, so the saved text is kept in memory and rewritten
        // after the reset.
        string save = File.ReadAllText(TestGame.SavePath());
        s = TestGame.NewDay();
        File.WriteAllText(TestGame.SavePath(), save);
        // quotaFulfilled is set before loading so that it shows as the $60 part of the quota
        // monitor text.
        s.Time.quotaFulfilled = 60;
        s.Round.LoadShipGrabbableItems();
        Assert.Equal(1, s.Round.firstDayAnimationsPlayed);
        Assert.Equal(1.5f, Plugin.CurrentRunMultiplier);
        Assert.Equal(new[] { 11, 22, 33 }, Plugin.MoonSeeds);
        Assert.Equal(new[] { "VowLevel", "MarchLevel", "RendLevel" }, Plugin.ChosenMoonNames);
        Assert.Equal(new[] { "VowLevel" }, Plugin.VisitedMoonNames);
        Assert.Equal(3, s.Time.quotaVariables.deadlineDaysAmount);
        Assert.Equal(3 * s.Time.totalTime, s.Time.timeUntilDeadline);
        Assert.Equal(480, s.Time.profitQuota);
        Assert.Equal("DEADLINE:\n 3 Days", s.Round.deadlineMonitorText.text);
        Assert.Equal("PROFIT QUOTA:\n$60/480", s.Round.profitQuotaMonitorText.text);

        // A copy is written to the second slot so that the delete can be shown to touch only that
        // file.
        File.WriteAllText(TestGame.SavePath("LCSaveFile2"), save);
        // With fileToDelete set to 1, the file for LCSaveFile2 is removed and LCSaveFile1 stays.
        new GameObject("Delete").AddComponent<DeleteFileButton>().fileToDelete = 1;
        Object.FindObjectOfType<DeleteFileButton>().DeleteFile();
        Assert.False(File.Exists(TestGame.SavePath("LCSaveFile2")));
        Assert.True(File.Exists(TestGame.SavePath()));
    }

    [Fact]
    public void NoSaveFileStartsFromBaseAndRollsTheFirstQuota()
    {
        var s = TestGame.NewDay();
        // With no file present, the run multiplier starts from BaseMultiplier, three moons are
        // picked under the fixed random seed, and a new save is written.
        Plugin.BaseMultiplier.Value = 2f;
        s.Round.LoadShipGrabbableItems();
        Assert.Equal(2f, Plugin.CurrentRunMultiplier);
        Assert.Equal(3, Plugin.ChosenMoonNames.Count);
        Assert.True(File.Exists(TestGame.SavePath()));
    }

    [Fact]
    public void SaveWithoutFifthFieldKeepsTheQuota()
    {
        var s = TestGame.NewDay();
        s.Time.profitQuota = 130;
        // The save ends after the empty visited field, so there is no quota value and the
        // profitQuota set above must survive.
        File.WriteAllText(TestGame.SavePath(), "2;5,6;VowLevel,MarchLevel;");
        s.Round.LoadShipGrabbableItems();
        Assert.Equal(130, s.Time.profitQuota);
        Assert.Equal(new[] { "VowLevel", "MarchLevel" }, Plugin.ChosenMoonNames);
        Assert.Equal(3, s.Time.quotaVariables.deadlineDaysAmount);
    }

    [Fact]
    public void MalformedSeedIsLoggedAndLaterFieldsAreLeft()
    {
        var s = TestGame.NewDay();
        s.Time.profitQuota = 130;
        // The "x" seed fails to parse. The multiplier from the first field is already applied, but
        // the moon names and the 900 quota are never read.
        File.WriteAllText(TestGame.SavePath(), "2;5,x;VowLevel;;900");
        s.Round.LoadShipGrabbableItems();
        Assert.Contains("[LOAD ERROR]", TestGame.Log.ToString());
        Assert.Equal(2f, Plugin.CurrentRunMultiplier);
        Assert.Empty(Plugin.ChosenMoonNames);
        Assert.Equal(130, s.Time.profitQuota);
    }
}
