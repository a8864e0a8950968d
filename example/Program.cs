// The start: loads the plug-in as the loader does, builds a small scene and plays one day by
// calling the game's methods in the order the game calls them, then prints what a player sees.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Strips every rich-text tag and trims, treating null as empty: "&lt;b&gt;Quota&lt;/b&gt; 130
    /// " prints as "Quota 130".
    /// </summary>
    private static void Print(string title, string text) =>
        Console.WriteLine($"\n===== {title} =====\n{Regex.Replace(text ?? "", "<[^>]*>", "").Trim()}");

    private static void PrintTexts(string title, GameObject root)
    {
        if (root == null) return;
        Print(title, string.Join("\n", Texts(root.transform)));
    }

    /// <summary>
    /// Walks the tree depth first, yielding a node's text before its children's. Only each node's
    /// own activeSelf is checked, so an active text under an inactive parent is still yielded.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<string> Texts(Transform t)
    {
        var text = t.GetComponent<TextMeshProUGUI>();
        if (text != null && t.gameObject.activeSelf) yield return text.text;
        foreach (Transform child in t) foreach (string s in Texts(child)) yield return s;
    }

    public static void Main()
    {
        Console.WriteLine($"Working folder: {Directory.GetCurrentDirectory()}");
        // The plug-in DLL comes from the build folder, but its .cfg goes under the working folder
        // printed above.
        Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "CompanyProtocols.dll"));
        UnityEngine.Random.InitState(42);

        var s = Scene.Build();
        // This must run before anything writes network values, because LethalNetworkAPI variables
        // and messages do nothing until the NetworkManager runs as a client.
        s.Network.StartHost();

        // A new game in slot 1: the menu deletes the slot first.
        new GameObject("DeleteFileButton").AddComponent<DeleteFileButton>().DeleteFile();

        s.Round.Start();
        s.Round.LoadShipGrabbableItems();
        EngineLoop.Run(7f);
        PrintTexts("Quota panel", GameObject.Find("Systems/UI/Canvas/HUDContainer/CustomQuotaPanel"));
        EngineLoop.Run(6f);
        Print("Quota", $"profitQuota {s.Time.profitQuota}, deadline {s.Time.quotaVariables.deadlineDaysAmount} days\n{s.Round.deadlineMonitorText.text}\n{s.Round.profitQuotaMonitorText.text}");

        s.Terminal.Start();
        // Scene sets each route cost to 60 times the level ID, so unchanged costs read "route 220
        // Assurance 60", "route 85 Rend 360" and so on.
        Print("Terminal: route costs", string.Join(", ", s.Terminal.terminalNodes.allKeywords.First(k => k.word == "route").compatibleNouns.Select(n => $"{n.result.name} {n.result.itemCost}")));
        // TextPostProcess itself returns its input unchanged, so any moon lines in page come from
        // patches on it.
        string page = s.Terminal.TextPostProcess("Welcome to the exomoons catalogue.\nTo route the autopilot to a moon, use the word ROUTE.", null);
        Print("Terminal: moons", page);

        // The crew routes to the first moon that the page does not list, and pulls the lever.
        s.Round.ChangeLevelServerRpc(s.Terminal.moonsCatalogueList.First(l => !page.Contains(l.PlanetName.ToUpper())).levelID, s.Terminal.groupCredits);
        s.Round.StartGame();
        s.Round.ArriveAtLevel();
        Print("Level", $"{s.Round.currentLevel.PlanetName}, in orbit: {s.Round.inShipPhase}");

        s.RoundManager.FinishGeneratingLevel();
        s.Time.SyncTimeClientRpc(100f, (int)s.Time.timeUntilDeadline);
        float day = s.Time.lengthOfHours * s.Time.numberOfHours;
        // Turns elapsed day time into a clock hour counted from 6. With globalTime 100 and a 60 ×
        // 18 = 1080 day, 6 + 18 × 100 / 1080 gives 7.67.
        Print("Landing", $"globalTime {s.Time.globalTime:F1} of {day:F0}: landed at hour {6f + 18f * s.Time.globalTime / day:F2}");

        s.PlaceScrap();
        s.PlaceEnemies();
        s.Round.OnShipLandedMiscEvents();
        s.Round.SetPlanetsWeather();
        EngineLoop.Run(1f);
        Print("Weather", string.Join("\n", s.Levels.Select(l => $"{l.PlanetName}: {l.currentWeather}")));

        s.Time.normalizedTimeOfDay = 0.5f;
        // HUDManager.Update is empty, so the clock text printed next is only what patches on it
        // write.
        s.Hud.Update();
        Print("Clock", s.Hud.clockNumber.text);

        // The day ends: the crew carried two pieces back, the crewmate died outside.
        foreach (var g in UnityEngine.Object.FindObjectsOfType<GrabbableObject>().Where(g => g.scrapValue >= 100 || g.itemProperties.itemName == "Egg")) g.isInShipRoom = true;
        s.Players[0].isInHangarShipRoom = true;
        s.Players[0].health = 60;
        s.Players[1].isPlayerDead = true;
        s.Players[1].causeOfDeath = CauseOfDeath.Mauling;
        s.Round.ShipLeave();
        s.Round.ShipHasLeft();
        s.Hud.FillEndGameStats(new EndOfGameStats());
        EngineLoop.Run(20f, 0.05f);
        PrintTexts("Mission report", GameObject.Find("GMO_MissionReport"));
        GameObject.Find("GMO_MissionReport/ActionBtn")?.GetComponent<Button>().onClick.Invoke();

        s.GameNetwork.SaveGame();
        // The name follows the save slot: "LCSaveFile1_gmo.txt" in persistentDataPath by default.
        // SaveGame writes nothing itself, so the file exists only if a patch writes it.
        string save = Path.Combine(Application.persistentDataPath, s.GameNetwork.currentSaveFileName + "_gmo.txt");
        Print("Save file", File.Exists(save) ? File.ReadAllText(save) : "(none written)");
    }
}
