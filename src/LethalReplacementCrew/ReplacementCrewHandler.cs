/*
 * Runs a server-side random event at most once per generated level. Once the clock passes the
 * landing target hour plus four, each new even in-game hour gets one 2.5 percent roll. On success
 * a coroutine picks a random outside AI node and raises an alert, then drops a physics-driven ship
 * prefab onto the node on every peer. Fifteen seconds later it scatters scrap around the node, and
 * a second after that it spawns one Masked per controlled player. Clients learn of the alert and
 * the ship through two named Netcode messages registered in StartOfRound.Start; only the server
 * spawns scrap and enemies.
 */
using GameMecanicOverhaul;
using HarmonyLib;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using GMO = GameMecanicOverhaul; // Raccourci optionnel

namespace LethalReplacementCrew
{
    [HarmonyPatch]
    public class ReplacementCrewHandler : MonoBehaviour
    {
        // --- RÉGLAGES ---
        public static float heightOffset = 40f;
        // ----------------

        private static GameObject FakeShipPrefab = null;
        /// <summary>
        /// Set when a roll succeeds and cleared when a level finishes generating, so at most one
        /// event happens per level.
        /// </summary>
        private static bool hasEventOccurredThisLevel = false;
        /// <summary>
        /// Last even hour that was rolled, so each hour gets one roll instead of one per frame; -1
        /// means no hour has been rolled yet.
        /// </summary>
        private static int lastCheckedHour = -1;

        private const string SHIP_SPAWN_MESSAGE = "ReplacementCrew_SpawnShip";
        private const string HUD_ALERT_MESSAGE = "ReplacementCrew_HUDAlert";

        // --- RESET ---
        [HarmonyPatch(typeof(RoundManager), "FinishGeneratingLevel"), HarmonyPostfix]
        static void ResetLevelStatus()
        {
            hasEventOccurredThisLevel = false;
            lastCheckedHour = -1;
        }

        // --- TIME CHECK ---
        [HarmonyPatch(typeof(TimeOfDay), "Update"), HarmonyPostfix]
        static void CheckTimeForEvent(TimeOfDay __instance)
        {
            // Only the server rolls; clients see the outcome through the named messages.
            if (!NetworkManager.Singleton.IsServer || hasEventOccurredThisLevel) return;

            if (StartOfRound.Instance.inShipPhase || StartOfRound.Instance.currentLevel == null)
            {
                // Reset while in orbit so that the next landing starts with no hour checked.
                lastCheckedHour = -1;
                return;
            }

            // Default target used when the moon has no entry in the landing time table.
            float targetTime = 7.85f;
            string levelName = StartOfRound.Instance.currentLevel.name;

            if (GameMecanicOverhaul.LandingTimeManager.MoonLandingTimes.TryGetValue(levelName, out var timeData))
            {
                targetTime = timeData.TargetHour;
            }

            // Maps the normalized day from 0..1 onto hours 6..24; for example, 0.5 gives 6 + 9 =
            // 15.0.
            float currentTimerHour = 6f + (__instance.normalizedTimeOfDay * 18f);
            int currentHourFloored = (int)currentTimerHour;

            // With the default 7.85 the threshold is 11.85. Hour 11 is odd, so the first roll
            // happens once the clock reaches 12.
            if (currentTimerHour >= targetTime + 4f)
            {
                if (currentHourFloored != lastCheckedHour && currentHourFloored % 2 == 0)
                {
                    lastCheckedHour = currentHourFloored;
                    if (Random.value < 0.025f)
                    {
                        hasEventOccurredThisLevel = true;
                        RoundManager.Instance.StartCoroutine(ExecuteEventSequence());
                    }
                }
            }
        }

        // --- SEQUENCE ---
        static IEnumerator ExecuteEventSequence()
        {
            // 1. Récup Node (Point de chute)
            GameObject[] nodes = GameObject.FindGameObjectsWithTag("OutsideAINode");
            // Without outside nodes there is nowhere to drop the ship, so the sequence ends before
            // any alert.
            if (nodes == null || nodes.Length == 0) yield break;

            Transform targetNode = nodes[Random.Range(0, nodes.Length)].transform;
            Vector3 groundPosition = targetNode.position;
            // The ship appears heightOffset units (40 by default) above the node and falls onto
            // it.
            Vector3 shipPosition = groundPosition + Vector3.up * heightOffset;

            // 2. ALERTE
            SendAlertToAllClients();

            // 3. VAISSEAU (Rotation Y seulement pour éviter qu'il penche vers le sol)
            Quaternion flatRotation = Quaternion.Euler(0, targetNode.eulerAngles.y, 0);
            // The server spawns its own copy directly, because the message handlers return early
            // on the server.
            SpawnFakeShipLocal(shipPosition, flatRotation);
            SyncShipToClients(shipPosition, flatRotation);

            // 4. CHUTE
            yield return new WaitForSeconds(5.0f);

            // 5. OBJETS & MASKS (Avec retry intensif)
            yield return new WaitForSeconds(10.0f);

            // On passe une zone de recherche plus large (8m)
            SpawnScrapScattered(groundPosition, 8.0f);

            // Scrap lands 15 seconds after the ship spawns, after the ship's physics has been
            // frozen at the 10 second mark.
            yield return new WaitForSeconds(1.0f);
            // Masked use a tighter 6 unit radius than the 8 unit scrap area.
            SpawnMaskedOnGround(groundPosition, 6.0f);
        }

        static void ShowIntrusionAlertLocal()
        {
            GMO.EventHUDUtility.DisplayWarning(
                "EMERGENCY ATMOSPHERIC ALERT",
                "UNIDENTIFIED VESSEL DETECTED\nINTRUSION IN LUNAR AIRSPACE",
                HUDManager.Instance.meteorShowerWarningAudio
            );
        }


        /// <summary>
        /// Tries up to maxAttempts random points in a disc of the given radius and snaps each to
        /// the NavMesh within 2 units. If none snap, it samples the centre within 5 units; if that
        /// also fails, it returns the raw centre, which may lie off the mesh.
        /// </summary>
        static Vector3 GetGuaranteedNavMeshPosition(Vector3 center, float radius, int maxAttempts = 30)
        {
            for (int i = 0; i < maxAttempts; i++)
            {
                Vector2 rand = Random.insideUnitCircle * radius;
                Vector3 targetPos = center + new Vector3(rand.x, 0, rand.y);

                if (NavMesh.SamplePosition(targetPos, out NavMeshHit hit, 2f, NavMesh.AllAreas))
                {
                    return hit.position;
                }
            }

            // FALLBACK : Si vraiment impossible, on prend le point le plus proche du centre du mesh
            if (NavMesh.SamplePosition(center, out NavMeshHit fallback, 5f, NavMesh.AllAreas))
            {
                return fallback.position;
            }

            return center;
        }

        // --- MODIFICATION DU SPAWN ---
        static void SpawnScrapScattered(Vector3 centerNodePos, float spawnRadius)
        {
            // Only the server instantiates and spawns the network objects.
            if (!NetworkManager.Singleton.IsServer) return;

            // Préparation pour la synchro atomique
            var validScraps = StartOfRound.Instance.allItemsList.itemsList
                .Where(item => item.isScrap && item.spawnPrefab != null)
                .ToList();

            if (validScraps.Count == 0) return;

            int playerCount = StartOfRound.Instance.allPlayerScripts.Count(p => p.isPlayerControlled);
            // Integer Random.Range excludes the upper bound, so the count runs from half the
            // controlled players (at least 1) up to all of them. For example, 4 players give 2 to
            // 4 items and 1 player gives exactly 1.
            int scrapToSpawn = Random.Range(Mathf.Max(1, playerCount / 2), playerCount + 1);

            // Listes pour la synchro groupée
            var networkObjects = new System.Collections.Generic.List<NetworkObjectReference>();
            var scrapValues = new System.Collections.Generic.List<int>();

            for (int i = 0; i < scrapToSpawn; i++)
            {
                Item chosenScrap = validScraps[Random.Range(0, validScraps.Count)];
                Vector3 finalPos = GetGuaranteedNavMeshPosition(centerNodePos, spawnRadius);

                // On surélève très légèrement le point pour les objets "grabbables"
                finalPos += Vector3.up * 0.5f;

                // Spawn de l'objet
                GameObject scrapObj = Object.Instantiate(chosenScrap.spawnPrefab, finalPos, Quaternion.identity);
                NetworkObject netObj = scrapObj.GetComponent<NetworkObject>();

                if (netObj != null)
                {
                    // With destroyWithScene false, the item is not destroyed when the scene
                    // unloads. Its value is then drawn between the item's min and max and scaled
                    // to 40 percent, truncated, so a roll of 57 becomes 22.
                    netObj.Spawn(destroyWithScene: false);

                    // Calcul de la valeur RNG
                    int realValue = (int)((Random.Range(chosenScrap.minValue, chosenScrap.maxValue)) * 0.4f);

                    GrabbableObject grabbable = scrapObj.GetComponent<GrabbableObject>();
                    if (grabbable != null)
                    {
                        // FIX HOVER : On définit la position cible de l'objet au sol (sans la surélévation)
                        // Cela permet au script interne du jeu de corriger l'altitude dans le monde entier
                        grabbable.targetFloorPosition = finalPos - Vector3.up * 0.5f;

                        // On prépare pour la synchro
                        grabbable.SetScrapValue(realValue);
                        // Only items with a GrabbableObject go into the two sync lists, which
                        // keeps the lists the same length and in matching order.
                        networkObjects.Add(netObj);
                        scrapValues.Add(realValue);
                    }
                }
            }

            if (networkObjects.Count > 0)
            {
                // One ClientRpc sends every object with its value, index for index, so clients
                // show the same scrap values as the server.
                RoundManager.Instance.SyncScrapValuesClientRpc(networkObjects.ToArray(), scrapValues.ToArray());
            }
        }

        // Spawn des Masked sur les AINodes
        static void SpawnMaskedOnGround(Vector3 centerNodePos, float spawnRadius)
        {
            if (!NetworkManager.Singleton.IsServer) return;

            // Uses the first enemy on the current level whose name contains Masked; on a level
            // without one, nothing spawns.
            SpawnableEnemyWithRarity maskedEntry = RoundManager.Instance.currentLevel.Enemies
                .FirstOrDefault(e => e.enemyType.enemyName.Contains("Masked"));

            if (maskedEntry?.enemyType == null) return;

            int playerCount = StartOfRound.Instance.allPlayerScripts.Count(p => p.isPlayerControlled);

            // Spawns one Masked per controlled player, each at its own NavMesh point near the
            // node.
            for (int i = 0; i < playerCount; i++)
            {
                // On utilise la nouvelle fonction pour garantir un spawn valide
                Vector3 finalPos = GetGuaranteedNavMeshPosition(centerNodePos, spawnRadius);
                RoundManager.Instance.SpawnEnemyGameObject(finalPos, 0f, -1, maskedEntry.enemyType);
            }
        }

        // --- VAISSEAU ---
        static GameObject SpawnFakeShipLocal(Vector3 pos, Quaternion rot)
        {
            // Each peer loads the bundle the first time it needs the prefab.
            if (FakeShipPrefab == null) LoadAssets();

            GameObject ship = Object.Instantiate(FakeShipPrefab, pos, rot);
            SetLayerRecursive(ship, 8);

            Rigidbody rb = ship.GetComponent<Rigidbody>();
            rb.mass = 5000f;
            rb.useGravity = true;
            rb.isKinematic = false;
            // Continuous collision detection keeps the heavy, fast-falling ship from passing
            // through the terrain.
            rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

            GameObject env = GameObject.Find("Environment");
            if (env != null) ship.transform.SetParent(env.transform);

            // After 10 seconds the body becomes kinematic, so the ship stays where it landed.
            RoundManager.Instance.StartCoroutine(DisablePhysicsAfterDelay(ship, rb, 10.0f));
            return ship;
        }
        static IEnumerator DisablePhysicsAfterDelay(GameObject ship, Rigidbody rb, float delay)
        {
            yield return new WaitForSeconds(delay);

            if (rb != null)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
                // SyncTransforms pushes the final transform into the physics scene right away.
                Physics.SyncTransforms();
            }
        }

        static void SpawnMaskedOnGround(Vector3 groundPos, Vector3 AINode)
        {
            SpawnableEnemyWithRarity maskedEntry = RoundManager.Instance.currentLevel.Enemies
                .FirstOrDefault(e => e.enemyType.enemyName.Contains("Masked"));

            if (maskedEntry?.enemyType == null) return;

            int playerCount = StartOfRound.Instance.allPlayerScripts.Count(p => p.isPlayerControlled);

            for (int i = 0; i < playerCount; i++)
            {
                Vector3 offset = new Vector3(Random.Range(-3f, 3f), 0, Random.Range(-3f, 3f));
                Vector3 targetPos = groundPos + offset;

                if (NavMesh.SamplePosition(targetPos, out NavMeshHit hit, 10.0f, NavMesh.AllAreas))
                    RoundManager.Instance.SpawnEnemyGameObject(hit.position, 0f, -1, maskedEntry.enemyType);
                else
                {
                    RoundManager.Instance.SpawnEnemyGameObject(AINode, 0f, -1, maskedEntry.enemyType);
                }
            }
        }

        /// <summary>
        /// Applies the layer to the object and then, depth first, to every descendant.
        /// </summary>
        static void SetLayerRecursive(GameObject obj, int newLayer)
        {
            obj.layer = newLayer;
            foreach (Transform child in obj.transform) SetLayerRecursive(child.gameObject, newLayer);
        }

        // --- RESEAU ---
        static void SendAlertToAllClients()
        {
            if (!NetworkManager.Singleton.IsServer) return;
            // The alert carries no payload, so an empty writer is sent. The server shows the alert
            // itself because the handler returns early there.
            var writer = new FastBufferWriter(0, Allocator.Temp);
            NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll(HUD_ALERT_MESSAGE, writer, NetworkDelivery.ReliableSequenced);
            ShowIntrusionAlertLocal();
        }
        static void SyncShipToClients(Vector3 pos, Quaternion rot)
        {
            // 28 bytes fits the payload exactly: a Vector3 takes 12 bytes and a Quaternion 16. The
            // receiver must read them in the same order they are written.
            var writer = new FastBufferWriter(28, Allocator.Temp);
            writer.WriteValueSafe(in pos);
            writer.WriteValueSafe(in rot);
            NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll(SHIP_SPAWN_MESSAGE, writer, NetworkDelivery.ReliableFragmentedSequenced);
        }

        public static void LoadAssets()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Loads the fakeshipevent bundle from beside the plugin assembly; if the load fails,
            // FakeShipPrefab stays null.
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(path, "fakeshipevent"));
            if (bundle != null) FakeShipPrefab = bundle.LoadAsset<GameObject>("FakeShip");
        }

        [HarmonyPatch(typeof(StartOfRound), "Start"), HarmonyPostfix]
        static void RegisterNetworkMessages()
        {
            if (NetworkManager.Singleton == null) return;
            // Registered on every peer when StartOfRound starts. The server ignores these
            // messages, and clients rebuild the ship from the position and then the rotation.
            NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler(SHIP_SPAWN_MESSAGE, (senderId, reader) =>
            {
                if (NetworkManager.Singleton.IsServer) return;
                reader.ReadValueSafe(out Vector3 p); reader.ReadValueSafe(out Quaternion r);
                SpawnFakeShipLocal(p, r);
            });
            NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler(HUD_ALERT_MESSAGE, (senderId, reader) =>
            {
                if (NetworkManager.Singleton.IsServer) return;
                ShowIntrusionAlertLocal();
            });
        }
    }
}
