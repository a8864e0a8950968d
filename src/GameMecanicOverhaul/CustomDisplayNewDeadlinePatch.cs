/*
 * Suppresses the game's new-deadline popup by hiding the reached-quota animation, raising
 * displayingNewQuota and skipping the original. The quota sequence in QuotaPatch later clears that
 * flag.
 */
using HarmonyLib;
using UnityEngine;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(HUDManager), "DisplayNewDeadline")]
    public static class CustomDisplayNewDeadlinePatch
    {
        [HarmonyPrefix]
        public static bool Prefix(HUDManager __instance)
        {
            if (__instance.reachedProfitQuotaAnimator != null)
            {
                __instance.reachedProfitQuotaAnimator.SetBool("display", false);
            }

            __instance.displayingNewQuota = true;

            return false;
        }
    }
}
