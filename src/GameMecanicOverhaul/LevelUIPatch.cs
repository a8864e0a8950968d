/*
 * Hides the player level meter and its related animators during HUD updates, and freezes the HUD
 * while the plugin's custom menu is open.
 */
using HarmonyLib;
using LethalCompanyProtocols;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(HUDManager))]
    public class LevelUIPatch
    {

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        public static void PostfixXP(HUDManager __instance)
        {
            // The work only runs on frames where the meter is active, so once it is hidden the
            // postfix does nothing until the game shows it again.
            if (__instance.playerLevelMeter != null && __instance.playerLevelMeter.gameObject.activeSelf)
            {
                __instance.playerLevelMeter.gameObject.SetActive(false);

                if (__instance.playerLevelBoxAnimator != null)
                {
                    __instance.playerLevelBoxAnimator.gameObject.SetActive(false);
                }

                if (__instance.endgameStatsAnimator != null)
                {
                    __instance.endgameStatsAnimator.gameObject.SetActive(false);
                }
            }
        }

        [HarmonyPatch(typeof(HUDManager), "Update")]
        [HarmonyPrefix]
        private static bool PlateformeHUDLock(HUDManager __instance)
        {
            // While the menu is open, the HUD and chat box are hidden, and returning false skips
            // HUDManager.Update for that frame.
            if (Plugin.IsCustomMenuOpen)
            {
                HUDManager.Instance.HideHUD(true);
                HUDManager.Instance.chatTextField.gameObject.SetActive(false);
                return false;
            }
            return true;
        }
    }
}
