/*
 * Creates one BepInEx config entry per moon holding a scrap multiplier from 0.1 to 10, default 1,
 * and keeps the entries in a shared dictionary keyed by moon name. It reads
 * StartOfRound.Instance.levels, so it does nothing until those levels exist; StartOfRoundPatch
 * calls it at StartOfRound.Start.
 */
using BepInEx.Configuration;
using System.Collections.Generic;

namespace GameMecanicOverhaul
{
    public class MoonMultiplierManager
    {
        public static Dictionary<string, ConfigEntry<float>> MoonMultipliers = new Dictionary<string, ConfigEntry<float>>();

        public static void GenerateMoonMultiplierConfigs(ConfigFile configFile)
        {
            // Vérifier si la liste des niveaux est disponible
            if (StartOfRound.Instance?.levels == null) return;

            foreach (var level in StartOfRound.Instance.levels)
            {
                // Vérifier null et nom vide
                if (level == null || string.IsNullOrEmpty(level.name))
                {
                    continue;
                }

                // The key is the level name with surrounding spaces trimmed and inner spaces
                // removed, so " My Moon " becomes "MyMoon". QuotaPatch builds its lookup key the
                // same way, so the two match.
                string levelName = level.name.Trim().Replace(" ", "");

                // Double-vérification pour les noms vides
                if (string.IsNullOrEmpty(levelName))
                {
                    continue;
                }

                // Éviter les doublons de configuration
                if (MoonMultipliers.ContainsKey(levelName))
                {
                    continue;
                }

                var rangeValue = new AcceptableValueRange<float>(0.1f, 10f);

                var multiplierConfig = configFile.Bind(
                    section: "MoonsConfigList", key: levelName,
                    defaultValue: 1.0f,
                    new ConfigDescription(
                        $"MoonMultiplier : {levelName}",
                        rangeValue));


                MoonMultipliers[levelName] = multiplierConfig;
            }
        }
    }
}
