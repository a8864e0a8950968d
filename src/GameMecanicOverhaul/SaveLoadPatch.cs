/*
 * After the ship items are loaded, replays the game's first-day ship animation on every peer. Then
 * only the server reloads the plugin's saved data.
 */
using CompanyProtocols.Networking;
using HarmonyLib;
using LethalCompanyProtocols;
using Unity.Netcode;

namespace GameMecanicOverhaul
{
    [HarmonyPatch(typeof(StartOfRound), "LoadShipGrabbableItems")]
    public class SaveLoadPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            bool isServer = NetworkManager.Singleton.IsServer;

            // When StartOfRound is present, its private first-day ship animation is invoked on it.
            if (StartOfRound.Instance != null)
            {
                var method = typeof(StartOfRound).GetMethod("PlayFirstDayShipAnimation",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // The single argument false is passed as the private method's only parameter;
                // reflection is used because the method is not public.
                method.Invoke(StartOfRound.Instance, new object[] { false });
            }


            if (isServer)
            {
                Plugin.LoadData();
            }
        }
    }
}
