using UnityEngine;
using HarmonyLib;
using static LethalCompanyProtocols.Plugin;

namespace GameMecanicOverhaul
{
    // --- REMPLACEMENT DE L'ÉCRAN DE FIN DE MANCHE ---
    [HarmonyPatch(typeof(HUDManager), "FillEndGameStats")]
    public class EndRoundStatsPatch
    {
        /// <summary>
        /// Returning false skips the vanilla end-of-round stats entirely, including on level ID 3,
        /// where no results are shown.
        /// </summary>
        [HarmonyPrefix]
        public static bool ReplaceEndGameScreen(HUDManager __instance, EndOfGameStats stats)
        {
            // 1. On s'assure que notre composant de gestion d'UI est prêt
            // On le crée sur l'instance du HUDManager (pour qu'il meure avec le GameObject Canvas)
            if (GMO_UIManager.Instance == null)
            {
                // Adding it as a component on the HUD object ties the manager's lifetime to that
                // object.
                GMO_UIManager.Instance = __instance.gameObject.AddComponent<GMO_UIManager>();
                GMO_UIManager.Instance.Initialize();
            }

            // 2. Nettoyer les panels vanilla (dans le HUDManager original)
            HUDManager.Instance.RemoveSpectateUI();

            // 3. Déclencher notre logique personnalisée si on n'est pas sur la lune de la Compagnie
            if (StartOfRound.Instance.currentLevelID != 3)
            {
                // On demande à l'UI Manager de tout afficher via notre Prefab
                GMO_UIManager.Instance.ShowResults(stats);
            }

            return false; // Empêche le jeu de faire l'animation originale
        }
    }
}
