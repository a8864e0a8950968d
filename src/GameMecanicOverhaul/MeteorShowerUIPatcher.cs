/*
 * Replaces the meteor shower warning with a custom alert from EventHUDUtility that reuses the
 * game's warning audio, and returns false so the game's own warning is not shown.
 */
using HarmonyLib;
using LethalCompanyProtocols;


namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(HUDManager))]
    public class MeteorShowerUIPatcher
    {
        [HarmonyPatch("MeteorShowerWarningHUD")]
        [HarmonyPrefix]
        public static bool ReplaceMeteorUI(HUDManager __instance)
        {
            EventHUDUtility.DisplayWarning(
                $"EMERGENCY WEATHER ALERT",
                $"METEOR SHOWERS DETECTED.\nTAKE SHELTER IMMEDIATELY.\n\nYOUR AUTOPILOT SATELLITE ISSUED A WEATHER WARNING",
                __instance.meteorShowerWarningAudio
            );
            return false;
        }
    }
}
