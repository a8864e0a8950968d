using HarmonyLib;
using UnityEngine;
using System.Linq;

namespace CompanyProtocols.TerminalPatches
{
    [HarmonyPatch(typeof(Terminal), "Start")]
    public class TerminalPricePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Terminal __instance)
        {
            // Find the "ROUTE" keyword
            TerminalKeyword routeKeyword = __instance.terminalNodes.allKeywords
                .FirstOrDefault(k => k.word == "route");

            if (routeKeyword != null)
            {
                // Browse the compatible words (like "company_building", "moon_6_1", etc.)
                foreach (var noun in routeKeyword.compatibleNouns)
                {
                    if (noun.result != null)
                    {
                        // Set the price to 0 on the confirm node
                        noun.result.itemCost = 0;

                        // Also set to 0 on its options (Yes / No) if necessary
                        if (noun.result.terminalOptions != null)
                        {
                            foreach (var option in noun.result.terminalOptions)
                            {
                                if (option.result != null)
                                {
                                    option.result.itemCost = 0;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
