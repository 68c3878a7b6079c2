// The game's jobs, played through the scenes that the start builds: clicks on the screen's buttons and the engine's frames.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // A new scene: the last test's objects go, those kept across scenes too.
    static void Clear()
    {
        // Both singletons survive LoadScene as kept objects, so they go first; the check uses the
        // engine's equality, so one already destroyed counts as null.
        foreach (var kept in new Component[] { GameManager.Instance, CountdownTimer.Instance })
            if (kept != null) UnityEngine.Object.Destroy(kept.gameObject);
        // A name other than "Game" destroys the roots not kept and builds nothing, since any
        // handler BuildIntro added answers only "Game".
        SceneManager.LoadScene("");
    }

    static GameManager NewGame(float? night = null)
    {
        Clear();
        Program.BuildGame();
        // The night length is set before any frame has run.
        if (night is float seconds) CountdownTimer.Instance.SetDuration(seconds);
        // A zero-second frame runs Start on the new scripts without moving the clock.
        Engine.Frame(0);
        return GameManager.Instance;
    }

    static string Click(string label)
    {
        // Screen refreshes Program's button list, so the number read here is the one Handle
        // clicks; Handle gives "" after a click.
        var number = Regex.Match(Program.Screen(), @"\[(\d+)\] " + Regex.Escape(label)).Groups[1].Value;
        Assert.Equal("", Program.Handle(number));
        return Program.Screen();
    }

    static ThrallObject Offered()
    {
        var screen = Program.Screen();
        // The offered thrall is the one whose intro line, "Name, age (F)" or "(M)", stands alone
        // on a screen line; Single fails the test if none or several do.
        return GameManager.LoadThrallObjects().Single(t => screen.Contains("\n" + Intro(t) + "\n"));
    }

    static string Intro(ThrallObject t) => $"{t.name}, {t.age} ({(t.isGirlie ? "F" : "M")})";

    // The first answer button of the date page: its label and answerPoint.
    static (string, int) FirstAnswer(ThrallObject t)
    {
        // The label runs from "[1] " up to the two spaces before the next number or the line's
        // end: "[1] Hi  [2] Yo\n" gives "Hi".
        var label = Regex.Match(Program.Screen(), @"\[1\] (.*?)(  \[|\n)").Groups[1].Value;
        // Single requires the label to belong to exactly one answer of that thrall.
        return (label, t.answerDialogues.SelectMany(d => d.answers).Single(a => a.characterAnswer == label).answerPoint);
    }

    static ThrallObject Match()
    {
        var t = Offered();
        Click("Yes");
        Click(FirstAnswer(t).Item1);
        return t;
    }

    [Fact]
    public void IntroTypesOutThenOpensTheGame()
    {
        Clear();
        var intro = Program.BuildIntro();
        Engine.Frame(0);
        Assert.Equal(intro.fullText.Substring(0, 1), intro.textComponent.text);
        // Each step is a little over BuildIntro's typeSpeed of 0.05 seconds, with one step per
        // character.
        for (int i = 1; i <= intro.fullText.Length; i++) Engine.Frame(0.051f);
        Assert.Equal(intro.fullText, intro.textComponent.text);
        Assert.False(intro.exitPanel.activeSelf);
        Engine.Frame(1.01f);
        Assert.True(intro.exitPanel.activeSelf);
        Engine.Frame(0.6f);
        Engine.Frame(0);
        Assert.Contains("Matches left: 14", Program.Screen());
    }

    [Fact]
    public void StartOffersOneOfTheFourteen()
    {
        NewGame();
        var thralls = GameManager.LoadThrallObjects();
        Assert.Equal("Alejandro Amy Cameron Crazie Haru Ibrahmim James Javier Karla Maddison Malaika Niran Rae Thetis",
            string.Join(" ", thralls.Select(t => t.thrallName)));
        Assert.All(thralls, t => Assert.Equal(t.name, t.thrallName));
        var offered = Offered();
        Assert.Contains($"{Intro(offered)}\n{offered.thrallBio}\nRomculRating: {offered.romculrating}\nEvery 00:30, {offered.passiveInfo}\n", Program.Screen());
    }

    [Fact]
    public void NoSkipsUntilNoneAreLeft()
    {
        NewGame();
        var first = Offered();
        Assert.Contains("Matches left: 13", Click("No"));
        Assert.NotEqual(first.name, Offered().name);
        // Fourteen thralls: the first No left 13, these twelve leave one, and the fourteenth No
        // ends the night.
        for (int i = 0; i < 12; i++) Click("No");
        Assert.Contains("I'm so proud of you", Click("No"));
    }

    [Fact]
    public void YesDatesAndAnAnswerMatches()
    {
        var gm = NewGame();
        var t = Offered();
        var screen = Click("Yes");
        var dialogue = t.answerDialogues.Single(d => screen.Contains($"{t.name} says: {d.question}"));
        // Counting every "[n]" requires the date page to show only answer buttons.
        Assert.Equal(dialogue.answers.Length, Regex.Matches(screen, @"\[\d\]").Count);
        var (label, point) = FirstAnswer(t);
        // The rating is the answer's point plus the thrall's romculrating, e.g. point 5 and rating
        // 3 read 8.
        Assert.Contains($"Your RomculRating: {point + t.romculrating}", Click(label));
        Assert.Equal(t.name, gm.GetMatched().Single().name);
        Assert.NotEqual(t.name, Offered().name);
    }

    [Fact]
    public void MatchedIconShowsItsThrall()
    {
        NewGame();
        var t = Match();
        Click("Thralls");
        Assert.Contains($"{Intro(t)}\nPassive:\nEvery 00:30, {t.passiveInfo}", Click(t.name));
    }

    [Fact]
    public void ClockRunsPassivesAndEndsTheNight()
    {
        GameManager gm;
        // New games are started until Ibrahmim comes up while at least two matches remain.
        do
        {
            gm = NewGame();
            while (Offered().name != "Ibrahmim") Click("No");
        } while (Program.Screen().Contains("Matches left: 1\n")); // matching the last would end the night
        Match();
        var rating = gm.GetSus();
        Engine.Frame(10); // 00:30 of the night
        Assert.Contains("Event log: Ibrahmim decreased ranking", Program.Screen());
        Assert.Equal(rating - 3, gm.GetSus());
        // As 10 seconds are 00:30 of 12:00, the default night lasts 240 seconds, so these 240 more
        // run past its end.
        Engine.Frame(240);
        Engine.Frame(0);
        var screen = Program.Screen();
        Assert.Contains("You got some thralls hmm??", screen);
        Assert.Contains("Time: 00:00\nMatches made: 1", screen);

        NewGame(night: 24);
        Engine.Frame(12);
        // With a 24-second night, 12 seconds are half of it, shown as half of 12:00.
        Assert.Contains("Night left: 06:00", Program.Screen());
    }

    [Fact]
    public void ExitQuits()
    {
        NewGame(night: 1);
        // The Exit button is on the ending page, so the 1-second night has to end first.
        Engine.Frame(1);
        Engine.Frame(0);
        var quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Click("Exit");
        // Removed again so that later tests' quits don't reach this closure.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 0.75)]
    public void PerksScaleOneDatesAnswer(bool malaika, float share)
    {
        var gm = NewGame();
        if (malaika) gm.malaikaPerk = true;
        else gm.thetisPerk = true;
        var t = Offered();
        Click("Yes");
        var (label, point) = FirstAnswer(t);
        Click(label);
        // Malaika's perk keeps none of the answer's point and Thetis's three quarters: with point
        // 8 and rating 3, the results are 3 and 9.
        Assert.Equal(share * point + t.romculrating, gm.GetSus());
        // Either perk is used up by this one date.
        Assert.False(gm.malaikaPerk || gm.thetisPerk);
    }

    [Fact]
    public void RatingOfHundredBringsPitchforks()
    {
        var gm = NewGame();
        var t = Offered();
        Click("Yes");
        var (label, point) = FirstAnswer(t);
        // Sets the rating so that this answer lands on exactly 100: point 5 and rating 3 start it
        // at 92.
        gm.SetSus(100 - point - t.romculrating);
        Assert.Contains("people with pitchforks", Click(label));
    }

    [Fact]
    public void PassivesWithoutChance()
    {
        var gm = NewGame();
        var thralls = GameManager.LoadThrallObjects();
        gm.GetMatched().AddRange(thralls); // 8 women, 6 men; the last is Thetis, rated 4
        foreach (var (name, change) in new[] { ("Thetis", 0), ("Ibrahmim", -4), ("Cameron", 8), ("Karla", -6), ("Amy", 20), ("Crazie", 20), ("Niran", 9) })
        {
            gm.SetSus(50);
            // Each passive is fired directly, without the clock, from a rating of 50.
            thralls.Single(t => t.thrallName == name).TriggerEvent();
            Assert.Equal(50 + change, gm.GetSus());
        }
        Assert.True(gm.thetisPerk);
        Assert.Equal("Thetis perk given\nIbrahmim decreased ranking\n", gm.eventLog.text);
    }

    [Fact]
    public void PageOutOfRangeLogsAndKeepsThePage()
    {
        var gm = NewGame();
        var before = Program.Screen();
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        // Pages run from 0 to 3, so 4 is one past the last.
        gm.DisplayPage(4);
        Console.SetError(stderr);
        // Debug.LogError writes to Console.Error, which the test has redirected into log.
        Assert.Contains("Index out of range", log.ToString());
        Assert.Equal(before, Program.Screen());
    }
}
