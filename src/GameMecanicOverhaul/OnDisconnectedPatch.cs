/*
 * Writes the plugin's saved data just before the game runs its own SaveGame.
 */
using HarmonyLib;
using LethalCompanyProtocols;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(GameNetworkManager), "SaveGame")]
    public class OnDisconnectedPatch
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            Plugin.SaveData();
        }
    }
}
