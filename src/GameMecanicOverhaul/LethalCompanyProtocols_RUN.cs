/*
 * Harmony patches that drive the run from day to day. The server starts the round as soon as the
 * ship arrives at a level. Before the custom end screen runs, the end-of-round path tallies the
 * players and computes a credit penalty, and the end-stats path records the visited moon. Deleting
 * a save slot also deletes the mod's companion file, and resetting game values on disconnect
 * clears the run state held in static Plugin fields shared with the other files.
 */
using HarmonyLib;
using LethalCompanyProtocols;
using UnityEngine;
using static LethalCompanyProtocols.Plugin;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(StartOfRound), "ArriveAtLevel")]
    public class AutoLandingPatch
    {
        /// <summary>
        /// Only the server calls the RPC, so the round begins right after arrival with no player
        /// input.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(StartOfRound __instance)
        {
            // On vérifie si on est l'hôte (le serveur)
            if (Unity.Netcode.NetworkManager.Singleton.IsServer)
            {
                // On appelle la RPC. 
                // Comme mod HOST, en appelant cette méthode sur le serveur, 
                // Netcode diffusera automatiquement l'ordre à tous les clients connectés.
                __instance.StartGameServerRpc();
            }
        }
    }

    /// <summary>
    /// A prefix on the mod's own ReplaceEndGameScreen, so this tally runs just before that screen
    /// logic and the registry and penalty are filled first.
    /// </summary>
    [HarmonyPatch(typeof(EndRoundStatsPatch), "ReplaceEndGameScreen")]
    public class DayEndPatch
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            ScrapTracker.CalculateCollectedScrap();

            // Cleared first so that no players from an earlier day remain in the registry, which
            // is keyed by playerClientId.
            PlayersRegistry.Clear();
            int deadOrAbandonedCount = 0;
            bool isAnyPlayerInShip = false;
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
            {
                // Skips slots that hold neither a controlled nor a dead player.
                if (p.isPlayerControlled || p.isPlayerDead)
                {
                    // A living player counts as alive only inside the ship room or elevator. One
                    // left outside is recorded with IsAlive false and cause Abandoned.
                    bool isAlive = !p.isPlayerDead && (p.isInHangarShipRoom || p.isInElevator);
                    if (isAlive) isAnyPlayerInShip = true;

                    string cause = "None";
                    if (p.isPlayerDead)
                    {
                        cause = p.causeOfDeath.ToString();
                    }
                    else if (!isAlive)
                    {
                        cause = "Abandoned";
                    }

                    PlayersRegistry[p.playerClientId] = new Plugin.PlayerData
                    {
                        PlayerName = p.playerUsername,
                        IsAlive = isAlive,
                        Health = p.health,
                        CauseOfDeath = cause
                    };

                    if (!isAlive)
                    {
                        if (p.isPlayerDead)
                        {
                            // A dead player whose body was brought into the ship adds no penalty;
                            // a missing body or one left outside does.
                            if (p.deadBody == null || !p.deadBody.isInShip)
                            {
                                deadOrAbandonedCount++;
                            }
                        }
                        else
                        {
                            deadOrAbandonedCount++;
                        }
                    }
                }
            }

            // With no living player aboard, the scrap totals collected on this moon are zeroed.
            if (!isAnyPlayerInShip)
            {
                Plugin.collectedScrapSurLune = 0;
                Plugin.collectedNB = 0;
            }

            Terminal terminal = Object.FindObjectOfType<Terminal>();
            // If no Terminal is found, credits are zero and so the penalty is zero.
            int groupCredits = terminal != null ? terminal.groupCredits : 0;

            int result = groupCredits;
            // Each lost player takes 20 percent of the remaining credits, rounded up, so the
            // losses compound. For example, 1000 credits with two lost gives 1000 - 200 = 800,
            // then 800 - 160 = 640, a penalty of 360.
            for (int i = 0; i < deadOrAbandonedCount; i++)
            {
                result = result - Mathf.CeilToInt(result * 0.2f);
            }
            TeamsPenalty = groupCredits - result;
        }
    }

    [HarmonyPatch(typeof(DeleteFileButton), "DeleteFile")]
    public class DeletePatch
    {
        [HarmonyPrefix]
        static void Prefix(DeleteFileButton __instance)
        {
            // The slot index maps to a vanilla save name; for example, slot 1 targets
            // LCSaveFile2_gmo.txt in persistentDataPath. The prefix returns void, so the game's
            // own deletion runs afterwards whatever happens here.
            int playerIndex = __instance.fileToDelete; // On récupère l'index du slot à supprimer

            // On détermine le nom du fichier correspondant au slot
            string saveName = playerIndex switch
            {
                0 => "LCSaveFile1",
                1 => "LCSaveFile2",
                2 => "LCSaveFile3",
                _ => "LCSaveFile1"
            };

            // On reconstruit le chemin exact que le mod utilise
            string gmoSavePath = System.IO.Path.Combine(Application.persistentDataPath, saveName + "_gmo.txt");

            try
            {
                // On s'assure de supprimer SEULEMENT le fichier du mod !
                if (System.IO.File.Exists(gmoSavePath))
                {
                    System.IO.File.Delete(gmoSavePath);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so the vanilla delete still goes ahead.
                Debug.LogError($"[GMO] Error deleting custom save files: {ex.Message}");
            }
        }
    }

    [HarmonyPatch(typeof(GameNetworkManager))]
    public class DisconnectPatch
    {
        [HarmonyPatch("ResetGameValuesToDefault"), HarmonyPostfix]
        public static void ResetVariablesOnDisconnect()
        {
            // Cette fonction s'exécute UNIQUEMENT quand la connexion est coupée
            // pour une raison quelconque (erreur du compagnon, restart...)
            Plugin.CurrentRunMultiplier = 1f;
            Plugin.collectedScrapSurLune = 0;
            Plugin.totalScrapSurLune = 0;
            Plugin.TeamsPenalty = 0;
            Plugin.collectedNB = 0;
            Plugin.allNB = 0;

            // Emptying these lists gives the next session an empty moon history until the sync
            // variables fill it again.
            Plugin.VisitedMoonNames.Clear();
            Plugin.ChosenMoonNames.Clear();
            Plugin.MoonSeeds.Clear();

            LandingTimeManager.LandingTimePatch.IsTimeAppliedForToday = false;
        }
    }

    [HarmonyPatch(typeof(HUDManager), "FillEndGameStats")]
    public class EndRoundPatch
    {
        [HarmonyPrefix]
        public static void Prefix()
        {
            // Level ID 3 is skipped, as in the end-screen patch, which treats it as the Company
            // moon. Every other level is added to the visited list and the landing times are
            // rebuilt.
            if (StartOfRound.Instance.currentLevelID != 3)
            {
                VisitedMoonNames.Add(StartOfRound.Instance.currentLevel.name);
                LandingTimeManager.GenerateLandingTimes();
            }
        }
    }
}
