/*
 * Checks the networked state. A new quota copies the chosen moons and seeds into network
 * variables, and round start pushes the visited list. The HUD alert message reaches clients, a
 * client may not write a server variable, and jester behaviour shakes the local screen.
 */
using System.Linq;
using CompanyProtocols.Networking;
using GameMecanicOverhaul;
using LethalCompanyProtocols;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void VariablesCarryListsAndSeedsAndRoundStartPushesThem()
    {
        var s = TestGame.NewDay();
        s.Time.SetNewProfitQuota();
        // Landing times are built for exactly the chosen moons, compared in sorted order.
        Assert.Equal(Networking.Instance.ChosenMoonsVar.Value, Plugin.ChosenMoonNames);
        Assert.Equal(Networking.Instance.MoonSeedsVar.Value, Plugin.MoonSeeds);
        Assert.Equal(Plugin.ChosenMoonNames.OrderBy(n => n), LandingTimeManager.MoonLandingTimes.Keys.OrderBy(n => n));

        Plugin.VisitedMoonNames.Add(Plugin.ChosenMoonNames[0]);
        s.Round.Start();
        Assert.Equal(Plugin.VisitedMoonNames, Networking.Instance.VisitedMoonsVar.Value);

        // The payload is used as the planet name in the destination tip.
        Networking.Instance.HudAlertMsg.SendClients("85 Rend");
        Assert.Contains("TIP DESTINATION CHANGED | The Company deploys you on 85 Rend !", s.Hud.shown);
    }

    [Fact]
    public void ClientCannotWriteAServerVariable()
    {
        TestGame.NewDay(host: false);
        var before = Networking.Instance.ChosenMoonsVar.Value;
        Networking.Instance.ChosenMoonsVar.Value = new[] { "VowLevel" };
        // A client write leaves both the variable and the plugin list untouched and logs the
        // refusal.
        Assert.Same(before, Networking.Instance.ChosenMoonsVar.Value);
        Assert.Empty(Plugin.ChosenMoonNames);
        Assert.Contains("[LethalNetworkAPI] GMO_ChosenMoons: only the server may write", TestGame.Log.ToString());
    }

    [Fact]
    public void JesterPopFrightensTheLocalPlayerOnceAndMovingShakesByDistance()
    {
        var s = TestGame.NewDay();
        // Only the jester at 20 changes state; the one at 90 stays as placed.
        var jester = s.PlaceJester(new Vector3(20f, 0f, 0f));
        s.PlaceJester(new Vector3(90f, 0f, 0f));
        EngineLoop.Step();
        jester.currentBehaviourStateIndex = 2;
        EngineLoop.Step();
        EngineLoop.Step();
        // Two steps after the state switch, the local player's fear is 0.8 and a single big shake
        // is shown.
        Assert.Equal(0.8f, s.Players[0].fearLevel);
        Assert.Equal(new[] { "SHAKE Big" }, s.Hud.shown);

        jester.agent.velocity = new Vector3(10f, 0f, 0f);
        EngineLoop.Step();
        jester.transform.position = new Vector3(5f, 0f, 0f);
        EngineLoop.Run(0.4f);
        // Moving at distance 20 gives a small shake, then moving at 5 gives a big one.
        Assert.Equal(new[] { "SHAKE Big", "SHAKE Small", "SHAKE Big" }, s.Hud.shown.Take(3));
    }
}
