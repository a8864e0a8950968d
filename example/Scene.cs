// The game's part: a small scene on the stand-ins, as the game would have it loaded when a save
// starts. The tests build the same scene.
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// Build must run first. PlaceScrap, PlaceEnemies and PlaceJester then add objects to the same
/// scene.
/// </summary>
public sealed class Scene
{
    public NetworkManager Network;
    public GameNetworkManager GameNetwork;
    public PlayerControllerB[] Players;
    public StartOfRound Round;
    public TimeOfDay Time;
    public HUDManager Hud;
    public Terminal Terminal;
    public RoundManager RoundManager;
    public SelectableLevel[] Levels;
    public List<Item> Items;
    public EnemyType Masked;

    /// <summary>
    /// Creates a GameObject holding one new component. SetParent with false keeps the local
    /// position rather than the world one.
    /// </summary>
    private static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The prefab carries a NetworkObject and a GrabbableObject whose itemProperties points back at
    /// the item, so the item and its prefab refer to each other.
    /// </summary>
    private static Item MakeItem(string name, int min, int max, bool scrap = true)
    {
        var prefab = new GameObject(name + "Prefab", typeof(NetworkObject));
        var item = new Item { name = name, itemName = name, isScrap = scrap, minValue = min, maxValue = max, spawnPrefab = prefab };
        prefab.AddComponent<GrabbableObject>().itemProperties = item;
        return item;
    }

    /// <summary>
    /// Reads Items and Masked, so Build fills both before making any level. Scrap rarity grows with
    /// position among the scrap items: Large axle 10, Cash register 30, Egg 50, with the Shotgun
    /// left out. Each level gets its own Bracken EnemyType but shares the one Masked object.
    /// </summary>
    private SelectableLevel MakeLevel(int id, string name, string planet, string risk, int minScrap, int maxScrap)
    {
        return new SelectableLevel
        {
            levelID = id, name = name, PlanetName = planet, riskLevel = risk, minScrap = minScrap, maxScrap = maxScrap,
            spawnableScrap = Items.Where(i => i.isScrap).Select((i, n) => new SpawnableItemWithRarity { spawnableItem = i, rarity = 10 + 20 * n }).ToList(),
            randomWeathers = new[] { LevelWeatherType.Rainy, LevelWeatherType.Foggy, LevelWeatherType.Stormy }.Select(w => new RandomWeatherWithVariables { weatherType = w }).ToArray(),
            Enemies = new List<SpawnableEnemyWithRarity> { new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = "Bracken" }, rarity = 20 }, new SpawnableEnemyWithRarity { enemyType = Masked, rarity = 5 } }
        };
    }

    public static Scene Build()
    {
        var s = new Scene();
        s.Network = Add<NetworkManager>("NetworkManager");
        s.Items = new List<Item> { MakeItem("Large axle", 36, 56), MakeItem("Cash register", 80, 160), MakeItem("Egg", 20, 30), MakeItem("Shotgun", 60, 90, false) };
        s.Masked = new EnemyType { enemyName = "Masked" };
        // The array index equals levelID, which ChangeLevelServerRpc relies on when it reads
        // levels[levelID]. 71 Gordion is index 3.
        s.Levels = new[]
        {
            s.MakeLevel(0, "ExperimentationLevel", "41 Experimentation", "B", 8, 11),
            s.MakeLevel(1, "AssuranceLevel", "220 Assurance", "D", 10, 13),
            s.MakeLevel(2, "VowLevel", "56 Vow", "C", 11, 14),
            s.MakeLevel(3, "CompanyBuildingLevel", "71 Gordion", "Safe", 0, 0),
            s.MakeLevel(4, "OffenseLevel", "21 Offense", "B", 12, 15),
            s.MakeLevel(5, "MarchLevel", "61 March", "B", 13, 16),
            s.MakeLevel(6, "RendLevel", "85 Rend", "A", 18, 25)
        };
        // Gordion ends with no scrap and no random weather, clearing what MakeLevel gave it.
        s.Levels[3].spawnableScrap.Clear();
        s.Levels[3].randomWeathers = new RandomWeatherWithVariables[0];

        s.GameNetwork = Add<GameNetworkManager>("GameNetworkManager");
        // Each player GameObject is named after its entry, and that name becomes the username
        // below. Client IDs equal the array indices, with Host at 0.
        s.Players = new[] { "Host", "Crewmate" }.Select((n, i) => Add<PlayerControllerB>(n)).ToArray();
        for (int i = 0; i < s.Players.Length; i++)
        {
            s.Players[i].playerClientId = (ulong)i;
            s.Players[i].playerUsername = s.Players[i].gameObject.name;
            s.Players[i].isPlayerControlled = true;
        }
        s.GameNetwork.localPlayerController = s.Players[0];

        s.Round = Add<StartOfRound>("StartOfRound");
        s.Round.levels = s.Levels;
        s.Round.allPlayerScripts = s.Players;
        s.Round.allItemsList = new AllItemsList { itemsList = s.Items };
        s.Round.deadlineMonitorText = Add<TextMeshProUGUI>("DeadlineMonitor");
        s.Round.profitQuotaMonitorText = Add<TextMeshProUGUI>("ProfitQuotaMonitor");
        s.Time = Add<TimeOfDay>("TimeOfDay");
        s.RoundManager = Add<RoundManager>("RoundManager");
        // This runs after TimeOfDay and RoundManager are added, so the current level (Gordion, ID
        // 3) reaches both of them as well. The credits argument is not used.
        s.Round.ChangeLevelServerRpc(3, 0);

        // Builds Systems/UI/Canvas, the path under which Program looks for
        // HUDContainer/CustomQuotaPanel.
        Transform ui = new GameObject("UI").transform, canvas = new GameObject("Canvas").transform;
        ui.SetParent(new GameObject("Systems").transform);
        canvas.SetParent(ui);
        s.Hud = Add<HUDManager>("HUDManager", canvas);
        s.Hud.HUDContainer = new GameObject("HUDContainer");
        s.Hud.HUDContainer.transform.SetParent(canvas, false);
        Transform hud = s.Hud.HUDContainer.transform;
        s.Hud.weightCounter = Add<TextMeshProUGUI>("WeightCounter", hud);
        s.Hud.weightCounter.font = new TMP_FontAsset { name = "3270-Regular" };
        s.Hud.clockNumber = Add<TextMeshProUGUI>("ClockNumber", hud);
        s.Hud.newProfitQuotaText = Add<TextMeshProUGUI>("NewProfitQuotaText", hud);
        s.Hud.controlTipLines = new[] { Add<TextMeshProUGUI>("ControlTip1", hud) };
        s.Hud.Clock.canvasGroup = Add<CanvasGroup>("Clock", hud);
        s.Hud.chatTextField = Add<TMP_InputField>("ChatTextField", hud);
        s.Hud.playerLevelMeter = Add<Image>("PlayerLevelMeter", hud);
        s.Hud.playerLevelBoxAnimator = Add<Animator>("PlayerLevelBox", hud);
        s.Hud.endgameStatsAnimator = Add<Animator>("EndgameStats", hud);
        s.Hud.reachedProfitQuotaAnimator = Add<Animator>("ReachedProfitQuota", hud);
        s.Hud.UIAudio = Add<AudioSource>("UIAudio", hud);
        s.Hud.newProfitQuotaSFX = new AudioClip { name = "NewProfitQuotaSFX" };
        s.Hud.meteorShowerWarningAudio = new AudioClip { name = "MeteorShowerWarning" };

        s.Terminal = Add<Terminal>("Terminal");
        s.Terminal.groupCredits = 1000;
        // Six moons in level-ID order, without Gordion. Program's route choice depends on this
        // order.
        s.Terminal.moonsCatalogueList = s.Levels.Where(l => l.levelID != 3).ToArray();
        // One route noun per level, Gordion included, named "route " plus the planet name and
        // costing 60 per level ID: Assurance 60, Gordion 180, Rend 360. Each route node has two
        // options: the first leads to a node with the same cost, and the second has no result.
        var route = new TerminalKeyword
        {
            word = "route",
            compatibleNouns = s.Levels.Select(l => new CompatibleNoun
            {
                result = new TerminalNode
                {
                    name = "route " + l.PlanetName, itemCost = 60 * l.levelID,
                    terminalOptions = new[] { new CompatibleNoun { result = new TerminalNode { itemCost = 60 * l.levelID } }, new CompatibleNoun() }
                }
            }).ToArray()
        };
        var buy = new TerminalKeyword { word = "buy", compatibleNouns = new[] { new CompatibleNoun { result = new TerminalNode { itemCost = 25 } } } };
        // buy comes before route, so route has to be found by its word, as Program does, not by
        // its position.
        s.Terminal.terminalNodes = new TerminalNodesList { allKeywords = new[] { buy, route } };

        new GameObject("Environment");
        // A bare Environment object and one object tagged OutsideAINode at (40, 0, -12), which can
        // be found by name and by tag.
        new GameObject("OutsideAINode") { tag = "OutsideAINode" }.transform.position = new Vector3(40f, 0f, -12f);
        return s;
    }

    /// <summary>Scrap on the moon as it lies at landing; one piece is already in the ship.</summary>
    public List<GrabbableObject> PlaceScrap()
    {
        var placed = new List<GrabbableObject>();
        // Values are fixed rather than drawn from each item's min and max: axle 40, cash register
        // 120, egg 25, shotgun 70 (not scrap) and a second axle of 50 already in the ship. Unlike
        // the prefabs, these objects get no NetworkObject.
        foreach (var (item, value, inShip) in new[] { (Items[0], 40, false), (Items[1], 120, false), (Items[2], 25, false), (Items[3], 70, false), (Items[0], 50, true) })
        {
            var g = Add<GrabbableObject>(item.itemName);
            g.itemProperties = item;
            g.scrapValue = value;
            g.isInShipRoom = inShip;
            placed.Add(g);
        }
        return placed;
    }

    /// <summary>Enemies on the moon: alive inside and outside, and one dead.</summary>
    public List<EnemyAI> PlaceEnemies()
    {
        var placed = new List<EnemyAI>();
        // Each enemy gets a new EnemyType, not the one in any level's Enemies list, so they match
        // level entries only by enemyName. Two hoarding bugs are placed, one of them dead, and the
        // eyeless dog is the only one outside.
        foreach (var (name, outside, dead) in new[] { ("Bracken", false, false), ("Hoarding bug", false, false), ("Eyeless dog", true, false), ("Hoarding bug", false, true) })
        {
            var e = Add<EnemyAI>(name);
            e.enemyType = new EnemyType { enemyName = name };
            e.isOutside = outside;
            e.isEnemyDead = dead;
            placed.Add(e);
        }
        return placed;
    }

    /// <summary>
    /// Adds a NavMeshAgent and stores it in agent. The position is set on the transform after that.
    /// </summary>
    public JesterAI PlaceJester(Vector3 position)
    {
        var jester = Add<JesterAI>("JesterEnemy");
        jester.enemyType = new EnemyType { enemyName = "Jester" };
        jester.agent = jester.gameObject.AddComponent<NavMeshAgent>();
        jester.transform.position = position;
        return jester;
    }
}
