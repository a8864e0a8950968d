/*
 * Checks the terminal's handling of the moon catalogue page and of routing costs. TextPostProcess
 * rewrites only the catalogue page: it lists each chosen moon not yet visited, with its risk,
 * scrap range and weather line. Once every chosen moon is visited, it shows a cleared message.
 * Terminal.Start makes every route free while leaving store prices as they are.
 */
using System.Linq;
using LethalCompanyProtocols;
using Xunit;

public class TerminalTests
{
    /// <summary>
    /// The text must match the game's catalogue page, since any other page is passed through
    /// unchanged.
    /// </summary>
    private const string Catalogue = "Welcome to the exomoons catalogue.\nTo route the autopilot to a moon, use the word ROUTE.";

    [Fact]
    public void CatalogueListsAssignedMoonsLeftEasiestFirst()
    {
        var s = TestGame.NewDay();
        Plugin.ChosenMoonNames.AddRange(new[] { "RendLevel", "AssuranceLevel", "VowLevel" });
        Plugin.MoonSeeds.AddRange(new[] { 1000, 2000, 3000 });
        Plugin.VisitedMoonNames.Add("VowLevel");
        // Levels[6] is the level shown as REND, so its stormy weather appears in that moon's
        // block.
        s.Levels[6].currentWeather = LevelWeatherType.Stormy;

        string[] lines = s.Terminal.TextPostProcess(Catalogue, null).Split('\n');
        // Only lines starting with "> " are moon headers. VowLevel is missing because it is
        // visited.
        var moons = lines.Where(l => l.StartsWith("> ")).ToArray();
        Assert.Equal(new[] { "> <b>220 ASSURANCE</b>", "> <b>85 REND</b>" }, moons);
        // This takes the REND header plus its next two lines, which hold the stats and the
        // weather.
        string rend = string.Join("\n", lines.SkipWhile(l => !l.Contains("85 REND")).Take(3));
        Assert.Contains("<b>RISK:</b> A    | <b>SCRAP:</b> 18-25 ($", rend);
        Assert.Matches(@"<color=#FFFF00>Stormy</color> \(<color=#[0-9A-F]{6}>\d+:\d\d [AP]M</color>\)", rend);

        Plugin.VisitedMoonNames.AddRange(new[] { "RendLevel", "AssuranceLevel" });
        Assert.Contains("ALL TARGETS CLEARED.", s.Terminal.TextPostProcess(Catalogue, null));
        Assert.Equal("Other page", s.Terminal.TextPostProcess("Other page", null));
    }

    [Fact]
    public void RoutesAreFreeAfterTerminalStart()
    {
        var s = TestGame.NewDay();
        s.Terminal.Start();
        var keywords = s.Terminal.terminalNodes.allKeywords;
        var routes = keywords.First(k => k.word == "route").compatibleNouns.Select(n => n.result);
        // A route's total price is the noun's cost plus the cost of its first confirm option, and
        // both must add up to zero.
        Assert.All(routes, r => Assert.Equal(0, r.itemCost + r.terminalOptions[0].result.itemCost));
        // The first buy noun still costs 25, which shows that only route prices were changed.
        Assert.Equal(25, keywords.First(k => k.word == "buy").compatibleNouns[0].result.itemCost);
    }
}
