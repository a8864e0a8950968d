/*
 * Builds the per-moon multiplier config entries once StartOfRound has started and its level list
 * exists.
 */
using HarmonyLib;
using LethalCompanyProtocols;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(StartOfRound), "Start")]
    public class StartOfRoundPatch
    {

        [HarmonyPostfix]
        public static void Postfix()
        {
            MoonMultiplierManager.GenerateMoonMultiplierConfigs(Plugin.Instance.Config);
        }
    }
}
