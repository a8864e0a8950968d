// Stand-in for the host game's own classes (global namespace and GameNetcodeStuff): the fields the
// plug-in reads and writes, and plain methods under the names it patches. An RPC does the one thing
// its name says; the HUD prints what it would show and keeps it in HUDManager.shown.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }
public enum ScreenShakeType { Big, Small }
public enum CauseOfDeath { Unknown, Mauling }

public class QuotaSettings
{
    public int deadlineDaysAmount = 3;
}

public class EndOfGameStats { }

public class HUDElement
{
    public CanvasGroup canvasGroup;
}

public class Item : ScriptableObject
{
    public string itemName;
    public bool isScrap;
    public GameObject spawnPrefab;
    public int minValue, maxValue;
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class RandomWeatherWithVariables
{
    public LevelWeatherType weatherType;
}

public class SelectableLevel : ScriptableObject
{
    public int levelID;
    public string PlanetName;
    public string riskLevel;
    public int minScrap, maxScrap;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
    public List<SpawnableItemWithRarity> spawnableScrap = new List<SpawnableItemWithRarity>();
    public RandomWeatherWithVariables[] randomWeathers = new RandomWeatherWithVariables[0];
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
}

public class DeadBodyInfo : MonoBehaviour
{
    public bool isInShip;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isInShipRoom, isInElevator;
    public Vector3 targetFloorPosition;

    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public bool isEnemyDead, isOutside;
    public int currentBehaviourStateIndex;
    public NavMeshAgent agent;
}

public class JesterAI : EnemyAI
{
    public void Update() { }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public SelectableLevel[] levels = new SelectableLevel[0];
    public SelectableLevel currentLevel;
    public int currentLevelID;
    public bool inShipPhase = true;
    public AllItemsList allItemsList;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public float companyBuyingRate = 0.3f;
    public TextMeshProUGUI deadlineMonitorText, profitQuotaMonitorText;

    private void Awake() => Instance = this;

    public void Start() { }
    public void LoadShipGrabbableItems() { }
    /// <summary>
    /// Here StartGame only leaves the ship phase. In the game it also starts loading the chosen
    /// moon.
    /// </summary>
    public void StartGame() => inShipPhase = false;
    public void ArriveAtLevel() { }
    public void OnShipLandedMiscEvents() { }
    /// <summary>
    /// Assigns no weather here. In the game it resets each level's currentWeather and picks new
    /// ones from the levels' randomWeathers with a seeded random.
    /// </summary>
    public void SetPlanetsWeather(int connectedPlayersOnServer = 0) { }
    public void ShipLeave() { }
    public void ShipHasLeft() { }
    public void ResetShip() { }
    /// <summary>Not a game member: counts the first-day ship animations played.</summary>
    public int firstDayAnimationsPlayed;
    private void PlayFirstDayShipAnimation(bool waitForMenuAnimation) => firstDayAnimationsPlayed++;

    /// <summary>Switches the level wherever the game holds it.</summary>
    public void ChangeLevelServerRpc(int levelID, int newGroupCreditsAmount)
    {
        // newGroupCreditsAmount is ignored here. In the game the change also sets the terminal's
        // groupCredits.
        currentLevelID = levelID;
        currentLevel = levels[levelID];
        if (TimeOfDay.Instance != null) TimeOfDay.Instance.currentLevel = currentLevel;
        if (RoundManager.Instance != null) RoundManager.Instance.currentLevel = currentLevel;
    }

    public void StartGameServerRpc() => StartGame();
    public void SyncCompanyBuyingRateClientRpc(float buyingRate) => companyBuyingRate = buyingRate;
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance;

    public SelectableLevel currentLevel;
    public QuotaSettings quotaVariables = new QuotaSettings();
    public int profitQuota, quotaFulfilled, timesFulfilledQuota, daysUntilDeadline;
    public int numberOfHours = 18;
    public float lengthOfHours = 60f, totalTime = 1080f, timeUntilDeadline, globalTime, normalizedTimeOfDay, luckValue;

    private void Awake() => Instance = this;

    public void Update() { }
    public void SetNewProfitQuota() { }
    public void UpdateProfitQuotaCurrentTime() { }
    public void SetBuyingRateForDay() { }
    public void CalculateLuckValue() { }

    public void SyncNewProfitQuotaClientRpc(int newProfitQuota, int newQuotaFulfilled, int timesFulfilledQuota)
    {
        profitQuota = newProfitQuota;
        quotaFulfilled = newQuotaFulfilled;
        this.timesFulfilledQuota = timesFulfilledQuota;
    }

    public void SyncTimeClientRpc(float time, int deadline)
    {
        globalTime = time;
        timeUntilDeadline = deadline;
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    public TextMeshProUGUI weightCounter, clockNumber, newProfitQuotaText;
    public TextMeshProUGUI[] controlTipLines = new TextMeshProUGUI[0];
    public HUDElement Clock = new HUDElement();
    public TMP_InputField chatTextField;
    public Image playerLevelMeter;
    public GameObject HUDContainer;
    public Animator playerLevelBoxAnimator, endgameStatsAnimator, reachedProfitQuotaAnimator;
    public AudioSource UIAudio;
    public AudioClip newProfitQuotaSFX, meteorShowerWarningAudio;
    public bool displayingNewQuota;
    public bool hudHidden;

    /// <summary>What the HUD showed, in order: tips, notifications, chat lines, shakes.</summary>
    public readonly List<string> shown = new List<string>();

    private void Awake() => Instance = this;

    private void Show(string line)
    {
        shown.Add(line);
        Console.WriteLine("[HUD] " + line);
    }

    public void Update() { }
    /// <summary>
    /// isWarning, useSave and prefsKey are ignored, so every call shows. In the game useSave shows
    /// a tip only once per saved key.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1") => Show($"TIP {headerText} | {bodyText}");
    public void DisplayGlobalNotification(string displayText) => Show("NOTIFICATION " + displayText);
    public void DisplayDaysLeft(int daysLeft) => Show($"DAYS LEFT {daysLeft}");
    public void DisplayNewDeadline(int overtimeBonus) => Show("NEW DEADLINE");
    public void MeteorShowerWarningHUD() => Show("METEOR WARNING");
    public void FillEndGameStats(EndOfGameStats stats, int scrapCollected = 0) => Show("GAME STATS");
    public void AddTextToChatOnServer(string chatMessage, int playerId = -1) => Show("CHAT " + chatMessage);
    public void ShakeCamera(ScreenShakeType shakeType) => Show("SHAKE " + shakeType);
    public void SetQuota(int numerator, int denominator = -1) => Show($"QUOTA {numerator}");
    public void HideHUD(bool hide) => hudHidden = hide;
    public void RemoveSpectateUI() { }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;

    public SelectableLevel currentLevel;
    public readonly List<(Vector3 position, EnemyType enemyType)> spawnedEnemies = new List<(Vector3, EnemyType)>();
    public NetworkObjectReference[] syncedScrapObjects = new NetworkObjectReference[0];
    public int[] syncedScrapValues = new int[0];

    private void Awake() => Instance = this;

    public void FinishGeneratingLevel() { }

    /// <summary>
    /// Only records position and type and returns a default reference. The game instantiates and
    /// spawns the enemy, taking it from the current level's Enemies by enemyNumber when enemyType
    /// is null.
    /// </summary>
    public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        spawnedEnemies.Add((spawnPosition, enemyType));
        return default;
    }

    public void SyncScrapValuesClientRpc(NetworkObjectReference[] spawnedScrap, int[] allScrapValue)
    {
        syncedScrapObjects = spawnedScrap;
        syncedScrapValues = allScrapValue;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public string currentSaveFileName = "LCSaveFile1";
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;

    /// <summary>
    /// Writes nothing here, while the game writes its save file. DeleteFileButton.DeleteFile
    /// likewise deletes nothing.
    /// </summary>
    public void SaveGame() { }
    public void ResetGameValuesToDefault() { }
}

public class CompatibleNoun
{
    public TerminalNode result;
}

public class TerminalNode : ScriptableObject
{
    public int itemCost;
    public CompatibleNoun[] terminalOptions;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public CompatibleNoun[] compatibleNouns = new CompatibleNoun[0];
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords = new TerminalKeyword[0];
}

public class Terminal : NetworkBehaviour
{
    public SelectableLevel[] moonsCatalogueList = new SelectableLevel[0];
    public TerminalNodesList terminalNodes;
    public int groupCredits;

    public void Start() { }
    /// <summary>
    /// Returns the text unchanged. The game's version fills in bracketed placeholders.
    /// </summary>
    public string TextPostProcess(string modifiedDisplayText, TerminalNode node) => modifiedDisplayText;
}

public class DeleteFileButton : MonoBehaviour
{
    public int fileToDelete;
    public void DeleteFile() { }
}

public class StartMatchLever : NetworkBehaviour
{
    public void BeginHoldingInteractOnLever() { }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId;
        public string playerUsername = "Player";
        public bool isPlayerControlled, isPlayerDead, isInHangarShipRoom, isInElevator;
        public bool disableLookInput, disableMoveInput, isFreeCamera;
        public int health = 100;
        public CauseOfDeath causeOfDeath;
        public DeadBodyInfo deadBody;
        public float fearLevel;

        /// <summary>
        /// onlyGoUp is ignored, so fear can be lowered. In the game onlyGoUp keeps the level from
        /// dropping.
        /// </summary>
        public void JumpToFearLevel(float targetFearLevel, bool onlyGoUp = true) => fearLevel = targetFearLevel;
    }
}
