/*
 * Drives the crashed-ship crew event from start to finish on a landed moon. Levels are regenerated
 * at chosen hours of the day until the warning banner appears. The spawned ship's physics, its
 * scrap and its enemies are then checked as game time runs. A second fact checks that the roll
 * happens only on even hours and never after the event has run. A third feeds a client the pose
 * message so that it builds the ship itself.
 */
using System.Linq;
using GameMecanicOverhaul;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class CrewEventTests
{
    /// <summary>Landed on Vow, whose landing hour is 9.5, so rolls start from 13.5.</summary>
    private static Scene Landed(bool host = true)
    {
        var s = TestGame.NewDay(host);
        s.Round.Start();
        s.Round.ChangeLevelServerRpc(2, 0);
        s.Round.inShipPhase = false;
        LandingTimeManager.MoonLandingTimes["VowLevel"] = new MoonTimeData { Type = LandingTimeType.Late, TargetHour = 9.5f };
        return s;
    }

    private static string Banner() =>
        GameObject.Find("Systems/UI/Canvas/GMO_WarningUI/Background/TitleText")?.GetComponent<TextMeshProUGUI>().text;

    /// <summary>Each try is a new level at the given hour of the day, until the event starts.</summary>
    private static bool TryLevels(Scene s, float hour, int tries)
    {
        // Maps an hour onto the day's 6-to-24 span: 14.1 gives (14.1 - 6) / 18 = 0.45.
        s.Time.normalizedTimeOfDay = (hour - 6f) / 18f;
        // The loop stops as soon as the banner exists, so a successful try leaves the event's
        // scene in place.
        for (int i = 0; i < tries && Banner() == null; i++)
        {
            s.RoundManager.FinishGeneratingLevel();
            EngineLoop.Step();
        }
        return Banner() != null;
    }

    [Fact]
    public void CrashedShipFallsThenScrapAndMaskedSpawn()
    {
        var s = Landed();
        // Before the 13.5 start no try may start the event, even over 500 levels; at 14.1 it must
        // start within 3000.
        Assert.False(TryLevels(s, 12.1f, 500));
        Assert.True(TryLevels(s, 14.1f, 3000));
        Assert.Equal("EMERGENCY ATMOSPHERIC ALERT", Banner());

        // The falling ship is the only Rigidbody in the scene, and it starts at a fixed spot with
        // gravity on and kinematics off.
        var ship = Object.FindObjectsOfType<Rigidbody>().Single();
        Assert.Equal(new Vector3(40f, 40f, -12f), ship.transform.position);
        Assert.True(ship.useGravity && !ship.isKinematic);
        Assert.Equal(8, ship.gameObject.layer);

        EngineLoop.Run(15.1f);
        // By 15.1 seconds the ship is kinematic and one or two scrap items are spawned and synced,
        // but no enemy has spawned yet.
        Assert.True(ship.isKinematic);
        Assert.InRange(s.RoundManager.syncedScrapValues.Length, 1, 2);
        foreach (var (reference, value) in s.RoundManager.syncedScrapObjects.Zip(s.RoundManager.syncedScrapValues))
        {
            Assert.True(reference.TryGet(out NetworkObject obj) && obj.IsSpawned);
            var scrap = obj.GetComponent<GrabbableObject>();
            Assert.Equal(value, scrap.scrapValue);
            // Each synced value must match the spawned item and lie between 40% of its min and max
            // value, truncated by the int cast.
            Assert.InRange(value, (int)(scrap.itemProperties.minValue * 0.4f), (int)(scrap.itemProperties.maxValue * 0.4f));
        }
        Assert.Empty(s.RoundManager.spawnedEnemies);

        EngineLoop.Run(1f);
        // One more second spawns exactly two enemies of the Masked type.
        Assert.Equal(new[] { s.Masked, s.Masked }, s.RoundManager.spawnedEnemies.Select(e => e.enemyType));
    }

    [Fact]
    public void RollIsOncePerEvenHourAndNotAgainAfterTheEvent()
    {
        var s = Landed();
        s.RoundManager.FinishGeneratingLevel();
        // One level is checked at 14.1 and then at 15.1, with no new level generated between them.
        s.Time.normalizedTimeOfDay = (14.1f - 6f) / 18f;
        EngineLoop.Run(8f);
        s.Time.normalizedTimeOfDay = (15.1f - 6f) / 18f;
        EngineLoop.Run(8f);
        Assert.Null(Banner());

        // Once the event has run, the later even hours must not create a second ship.
        Assert.True(TryLevels(s, 14.1f, 3000));
        EngineLoop.Run(17f);
        foreach (float hour in new[] { 16.1f, 18.1f, 20.1f })
        {
            s.Time.normalizedTimeOfDay = (hour - 6f) / 18f;
            EngineLoop.Run(8f);
        }
        Assert.Single(Object.FindObjectsOfType<Rigidbody>());
    }

    [Fact]
    public void ClientBuildsItsOwnShipFromThePoseMessage()
    {
        Landed(host: false);
        // 28 bytes hold the pose: a Vector3 of three floats (12) and a Quaternion of four (16).
        var writer = new FastBufferWriter(28, Allocator.Temp);
        writer.WriteValueSafe(new Vector3(1f, 41f, 2f));
        writer.WriteValueSafe(Quaternion.Euler(0f, 90f, 0f));
        NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll("ReplacementCrew_SpawnShip", writer, NetworkDelivery.ReliableFragmentedSequenced);
        var ship = Object.FindObjectsOfType<Rigidbody>().Single();
        Assert.Equal(new Vector3(1f, 41f, 2f), ship.transform.position);
        // Euler(0, 90, 0) must come back as a yaw of 90 to three decimal places.
        Assert.Equal(90f, ship.transform.eulerAngles.y, 3);
    }
}
