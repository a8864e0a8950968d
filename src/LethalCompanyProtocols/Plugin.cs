/*
 * BepInEx entry point and shared static state for the mod. Awake binds the config entries first,
 * because every toggle is read from them. It then applies Harmony patch classes in groups chosen
 * by those toggles, and finally initialises networking. The static fields hold run state shared by
 * the patches: the quota multiplier, chosen and visited moons, seeds, round stats, enemy name
 * lists and a player registry. SaveData and LoadData persist part of that state to a text file per
 * save slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using CompanyProtocols.Networking;
using CompanyProtocols.TerminalPatches;
using GameMecanicOverhaul;
using static GameMecanicOverhaul.LandingTimeManager;
using GameNetcodeStuff;
using HarmonyLib;
using LethalReplacementCrew;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using static GameMecanicOverhaul.EventHUDUtility;

namespace LethalCompanyProtocols
{
    /// <summary>
    /// The GUID is also used as the Harmony instance id below.
    /// </summary>
    [BepInPlugin("com.calvaren.companyprotocols", "Company Protocols", "0.3.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned in Awake, but only if no instance was recorded yet.
        /// </summary>
        public static Plugin Instance = null!;
        public static ManualLogSource Log = null!;

        // --- SETTINGS ---

        // --- GMO SETTINGS ---
        public static ConfigEntry<string> ExcludedMoons = null!;
        public static ConfigEntry<string> FinalMoon = null!;
        /// <summary>
        /// Copied into CurrentRunMultiplier in Awake, and again by LoadData when no save file
        /// exists.
        /// </summary>
        public static ConfigEntry<float> BaseMultiplier = null!;
        public static ConfigEntry<float> MultiplierIncrement = null!;
        /// <summary>
        /// These toggles are read once in Awake to decide which patches are applied, so changing
        /// them later does not add or remove patches.
        /// </summary>
        public static ConfigEntry<bool> EnableGameCoreOverhaul = null!;
        public static ConfigEntry<bool> EnableMonstersRework = null!;
        public static ConfigEntry<bool> EnableEndOfRoundStats = null!;
        public static ConfigEntry<bool> EnableScrapScanner = null!;
        public static ConfigEntry<bool> EnableBetterClock = null!;

        public static ConfigEntry<bool> EnableVariableMoons = null!;
        public static ConfigEntry<bool> UseQuotaLuck = null!;
        public static ConfigEntry<int> MinMoons = null!;
        public static ConfigEntry<int> MaxMoons = null!;
        public static ConfigEntry<bool> PreventLastQuotaMoons = null!;


        // --- STATE CACHE ---
        public static float CurrentRunMultiplier = 1.0f;
        /// <summary>
        /// Both lists are written by SaveData. LoadData assigns new list objects rather than
        /// refilling these, so code should read the field instead of keeping an earlier reference.
        /// The terminal catalogue shows only moons that are in ChosenMoonNames and not in
        /// VisitedMoonNames.
        /// </summary>
        public static List<string> VisitedMoonNames = new List<string>();
        public static List<string> ChosenMoonNames = new List<string>();
        /// <summary>
        /// Saved as comma-joined integers in the second field of the save file.
        /// </summary>
        public static List<int> MoonSeeds = new List<int>();

        // {PENALITE JEU DE BASE }
        // Store le useful end of round ( utilisee dans end of round stats )
        public static int collectedScrapSurLune = 0;
        public static int totalScrapSurLune = 0;
        public static int TeamsPenalty = 0;
        public static int collectedNB = 0;
        public static int allNB = 0;

        /// <summary>
        /// Rebuilt by EnemyCalculator each time the ship leaves.
        /// </summary>
        public static List<string> IndoorEnemyNames = new List<string>();
        public static List<string> OutdoorEnemyNames = new List<string>();

        public static bool IsCustomMenuOpen = false;

        // {RESEAU UTILISEES}

        public static Dictionary<ulong, PlayerData> PlayersRegistry = new Dictionary<ulong, PlayerData>();

        /// <summary>
        /// Per-player record stored in PlayersRegistry under a ulong key. A new record starts alive
        /// with 100 health and empty strings.
        /// </summary>
        public class PlayerData
        {
            public string PlayerName = "";
            public bool IsAlive = true;
            public int Health = 100;
            public string CauseOfDeath = "";
        }

        #region SYSTEM LOADERS
        /// <summary>
        /// Not part of the save file written by SaveData.
        /// </summary>
        public static List<string> LastQuotaMoonNames = new List<string>();

        private readonly Harmony harmony = new Harmony("com.calvaren.companyprotocols");
        #endregion

        /// <summary>
        /// Config.Bind returns the stored value when an entry exists and creates it with the
        /// default when it does not. This must run before any .Value below is read. Gameplay
        /// entries go in the "Server" section and display options in "Client".
        /// </summary>
        public static void Init(ConfigFile config)
        {
            EnableGameCoreOverhaul = config.Bind("Server", "GameCoreOverhaul", false, "");
            EnableMonstersRework = config.Bind("Server", "MonstersRework", false, "");
            EnableScrapScanner = config.Bind("Server", "ScrapNumberScanner", false, "");
            UseQuotaLuck = config.Bind("Server", "QuotaLuck", false, "Use luck when calculating the profit quota.");

            // --- BINDINGS ---
            ExcludedMoons = config.Bind("Server", "Excluded Moons", "CompanyBuildingLevel,LiquidationLevel,ParadonLevel", "These moons will not be chosen.");
            FinalMoon = config.Bind("Server", "Final Moon", "CompanyBuildingLevel", "Determine which moon will be the final one ( CompanyBuildingLevel by default ).");
            BaseMultiplier = config.Bind("Server", "Base Multiplier", 1f, "Base multiplier of the first quota.");
            MultiplierIncrement = config.Bind("Server", "Multiplier Increment", 0.5f, "How much are increasing future quotas.");
            EnableVariableMoons = config.Bind("Server", "Enable Variable Moon Count", false, "If true, the number of moons chosen each quota will be random between Min and Max.");
            MinMoons = config.Bind("Server", "Min Moons", 2, "Minimum number of moons to select (Min 1).");
            MaxMoons = config.Bind("Server", "Max Moons", 4, "Maximum number of moons to select.");

            // Option pour empêcher les répétitions de Quota à Quota
            PreventLastQuotaMoons = config.Bind("Server", "Prevent Last Quota Moons", true, "If true, moons from the previous quota won't appear in the next one.");

            EnableEndOfRoundStats = config.Bind("Client", "EndOfRoundStats", false, "");
            EnableBetterClock = config.Bind("Client", "BetterClock", false, "");
        }

        private void Awake()
        {
            // Only the first plugin object becomes Instance.
            if (Instance == null)
            {
                Instance = this;
            }

            // Log is assigned before the try block, so the catch below can use it.
            Log = Logger;

            // The whole load shares one try block: an exception stops the remaining steps, patches
            // already applied stay in place, and the error is logged.
            try
            {

                Init(Config);
                // Reads BaseMultiplier, so it has to come after Init.
                CurrentRunMultiplier = BaseMultiplier.Value;

                // Applied regardless of any toggle.
                harmony.PatchAll(typeof(StartOfRoundPatch));
                // Core overhaul group, covering quota, save/load, terminal, landing time and
                // networking patches.
                if (EnableGameCoreOverhaul.Value)
                {
                    // QUOTA CORE {BASE, RESET, LANDING TIMES, UI MULTIPLIER}
                    harmony.PatchAll(typeof(QuotaPatch.SyncQuotaClientPatch));
                    harmony.PatchAll(typeof(CustomDisplayNewDeadlinePatch));
                    harmony.PatchAll(typeof(BeginHoldingInteractOnLeverPatch));
                    harmony.PatchAll(typeof(ForceResetQuotaOnFiredPatch));
                    harmony.PatchAll(typeof(ScrapTracker));
                    harmony.PatchAll(typeof(QuotaPatch));
                    harmony.PatchAll(typeof(WeatherSyncPatch));

                    // SaveLoadPatch
                    harmony.PatchAll(typeof(SaveLoadPatch));

                    // LaunchPatch
                    harmony.PatchAll(typeof(LaunchPatch));

                    // REPLACEMENT CREW
                    harmony.PatchAll(typeof(ReplacementCrewHandler));

                    // DeletePatch
                    harmony.PatchAll(typeof(DeletePatch));

                    harmony.PatchAll(typeof(TerminalDisplayPatch));

                    harmony.PatchAll(typeof(OnDisconnectedPatch));

                    harmony.PatchAll(typeof(HUDRemoverPatches));

                    harmony.PatchAll(typeof(AutoLandingPatch));

                    harmony.PatchAll(typeof(DisconnectPatch));

                    harmony.PatchAll(typeof(EventHUDUtility));

                    harmony.PatchAll(typeof(CompanyProtocols.Networking.Networking));

                    harmony.PatchAll(typeof(NetworkLifeCycle));

                    harmony.PatchAll(typeof(MeteorShowerUIPatcher));

                    harmony.PatchAll(typeof(EndRoundPatch));

                    harmony.PatchAll(typeof(TerminalPricePatch));

                    // GO TO TIME PATCHES 
                    harmony.PatchAll(typeof(LandingTimePatch));
                    harmony.PatchAll(typeof(RoundResetPatch));
                    harmony.PatchAll(typeof(ForceDeadlineDisplayPatch));
                    harmony.PatchAll(typeof(CustomBuyingRatePatch));
                }

                // Jester rework group; the Networking class is also patched by the core group.
                if (EnableMonstersRework.Value)
                {
                    harmony.PatchAll(typeof(JesterAIPatch));
                    harmony.PatchAll(typeof(CompanyProtocols.Networking.Networking));
                }

                // End-of-round statistics group, which includes the enemy snapshot taken when the
                // ship leaves.
                if (EnableEndOfRoundStats.Value)
                {

                    harmony.PatchAll(typeof(ScrapTracker));
                    harmony.PatchAll(typeof(EnemyCalculator));
                    harmony.PatchAll(typeof(HUDRemoverPatches));

                    harmony.PatchAll(typeof(GMO_UIManager));
                    harmony.PatchAll(typeof(GMO_UIElements));
                    harmony.PatchAll(typeof(GMO_Animations));
                    harmony.PatchAll(typeof(DayEndPatch));
                    harmony.PatchAll(typeof(ScrapScan));

                    // END OF ROUND STAT PAGES
                    harmony.PatchAll(typeof(EndRoundStatsPatch));

                    harmony.PatchAll(typeof(LevelUIPatch));
                }

                // Scrap scanner group; ScrapTracker is also patched by the core and stats groups.
                if (EnableScrapScanner.Value)
                {
                    harmony.PatchAll(typeof(ScrapTracker));
                    harmony.PatchAll(typeof(ScrapMessager));
                }

                if (EnableBetterClock.Value)
                {
                    harmony.PatchAll(typeof(ClockPatch));
                }

                // Runs whichever toggles are on, after all patching.
                CompanyProtocols.Networking.Networking.Init();

                Log.LogInfo("Company Protocols loaded successfully");
            }
            catch (Exception ex)
            {
                Log.LogError($"Company Protocols can't load : {ex.Message}\n{ex.StackTrace}");
            }
        }

        // C'EST LA "LOGIQUE" , on choisit comment on sauvegarde valeurs
        public static void SaveData()
        {
            try
            {
                // The file sits next to the game's save data, named after the current save file
                // plus "_gmo.txt". It holds five ';'-separated fields: multiplier; seeds; chosen
                // moons; visited moons; profit quota. For example:
                // "1.5;12,34;MoonA,MoonB;MoonA;300". Moon names must not contain ',' or ';' for
                // LoadData to split them back correctly.
                string path = Path.Combine(Application.persistentDataPath, GameNetworkManager.Instance.currentSaveFileName + "_gmo.txt");
                string content = $"{CurrentRunMultiplier};{string.Join(",", MoonSeeds)};{string.Join(",", ChosenMoonNames)};{string.Join(",", VisitedMoonNames)};{TimeOfDay.Instance.profitQuota}";
                File.WriteAllText(path, content);
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the game continues.
                Log.LogError($"[SAVE ERROR] : {ex.Message}");
            }
        }

        // On load, on fetch les valeurs de la sauvegarde
        public static void LoadData()
        {
            try
            {
                string path = Path.Combine(Application.persistentDataPath, GameNetworkManager.Instance.currentSaveFileName + "_gmo.txt");
                // No file means a fresh run, so the multiplier restarts from the config value.
                if (!File.Exists(path))
                {
                    CurrentRunMultiplier = BaseMultiplier.Value;

                    // Only the host sets a new profit quota.
                    if (NetworkManager.Singleton.IsServer)
                        GenerateInitialQuota();
                }
                else
                {
                    // Each field is read only if the file has enough fields, so a shorter file
                    // restores just its leading values.
                    string[] data = File.ReadAllText(path).Split(';');
                    // If parsing fails, TryParse still writes its out parameter, leaving
                    // CurrentRunMultiplier at 0.
                    if (data.Length >= 1) float.TryParse(data[0], out CurrentRunMultiplier);

                    if (data.Length >= 2)
                    {
                        // int.Parse throws on a non-numeric entry. That exception jumps to the
                        // catch, and the later fields are not loaded.
                        MoonSeeds = data[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                           .Select(s => int.Parse(s)).ToList();
                    }

                    if (data.Length >= 3)
                    {
                        ChosenMoonNames = data[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    if (data.Length >= 4)
                    {
                        VisitedMoonNames = data[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        // For example, 3 chosen moons and 1 visited gives 3 + 1 - 1 = 3 days. The
                        // time until deadline becomes 3 full days of totalTime.
                        int quotaDays = ChosenMoonNames.Count + 1 - VisitedMoonNames.Count;
                        TimeOfDay.Instance.timeUntilDeadline = quotaDays * TimeOfDay.Instance.totalTime;
                        TimeOfDay.Instance.quotaVariables.deadlineDaysAmount = quotaDays;

                        // Pushes the restored deadline to clients; the cast truncates it to whole
                        // units.
                        TimeOfDay.Instance.SyncTimeClientRpc(TimeOfDay.Instance.globalTime, (int)TimeOfDay.Instance.timeUntilDeadline);
                        if (StartOfRound.Instance.deadlineMonitorText != null) StartOfRound.Instance.deadlineMonitorText.text = $"DEADLINE:\n {quotaDays} Days";
                    }

                    // The quota is applied only if the fifth field parses as an integer; otherwise
                    // the game's current quota stays.
                    if (data.Length >= 5 && int.TryParse(data[4], out int savedQuota))
                    {
                        TimeOfDay.Instance.profitQuota = savedQuota;
                        if (StartOfRound.Instance.profitQuotaMonitorText != null)
                        {
                            // Shows the amount already fulfilled against the restored quota.
                            StartOfRound.Instance.profitQuotaMonitorText.text = $"PROFIT QUOTA:\n${TimeOfDay.Instance.quotaFulfilled}/{savedQuota}";
                        }

                        if (HUDManager.Instance != null)
                            HUDManager.Instance.SetQuota(savedQuota);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"[LOAD ERROR] : {ex.Message}");
            }
        }

        /// <summary>
        /// Does nothing on clients, even when a caller skips its own server check.
        /// </summary>
        public static void GenerateInitialQuota()
        {
            if (NetworkManager.Singleton.IsServer)
            {
                TimeOfDay.Instance.SetNewProfitQuota();
            }
        }

        /// <summary>
        /// Returns "None" when no moons are chosen. It returns "Unknown" when none of
        /// StartOfRound.levels match. Otherwise it returns the matching internal names, with
        /// newlines removed, joined by ", ".
        /// </summary>
        public static string GetTargetMoonsNames()
        {
            if (ChosenMoonNames == null || ChosenMoonNames.Count == 0)
            {
                return "None";
            }

            var foundMoonsNames = StartOfRound.Instance.levels
                .Where(l => l != null && ChosenMoonNames.Contains(l.name))
                .Select(l => l.name.Replace("\n", ""));

            return foundMoonsNames.Any() ? string.Join(", ", foundMoonsNames) : "Unknown";
        }
    }
}
