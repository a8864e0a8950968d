/*
 * Recomputes the deadline in days from the moon lists, pushes the resulting time to clients and
 * rewrites the ship monitors. The Harmony prefix hands off to RunDeadlineLogic, which the quota
 * display sequence in QuotaPatch also calls a few seconds after a new quota arrives. Both paths
 * return true, so the game's own update still runs afterwards.
 */
using HarmonyLib;
using LethalCompanyProtocols;
using Unity.Netcode;
using UnityEngine;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(TimeOfDay), "UpdateProfitQuotaCurrentTime")]
    public static class ForceDeadlineDisplayPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(TimeOfDay __instance)
        {
            return RunDeadlineLogic(__instance);
        }

        public static bool RunDeadlineLogic(TimeOfDay __instance)
        {
            if (NetworkManager.Singleton == null) return true;

            if (__instance == null || StartOfRound.Instance == null) return true;

            int chosenCount = Plugin.ChosenMoonNames?.Count ?? 0;
            int visitedCount = Plugin.VisitedMoonNames?.Count ?? 0;

            // One day per chosen moon not yet visited plus one, never below 1: 3 chosen and 1
            // visited give 3 days, and 3 chosen with 4 visited still give 1.
            int correctDeadline = Mathf.Max(1, (chosenCount + 1) - visitedCount);

            __instance.timeUntilDeadline = correctDeadline * __instance.totalTime;
            __instance.quotaVariables.deadlineDaysAmount = correctDeadline;

            __instance.SyncTimeClientRpc(__instance.globalTime, (int)__instance.timeUntilDeadline);

            if (StartOfRound.Instance.deadlineMonitorText != null)
            {
                StartOfRound.Instance.deadlineMonitorText.text = string.Format("DEADLINE:\n {0} Days", correctDeadline);
            }

            if (StartOfRound.Instance.profitQuotaMonitorText != null)
            {
                StartOfRound.Instance.profitQuotaMonitorText.text = string.Format("PROFIT QUOTA:\n${0}/${1}", __instance.quotaFulfilled, __instance.profitQuota);
            }

            return true;
        }
    }
}
