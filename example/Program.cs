// The start: does the Unity engine's part for the scripts in src/. It builds the Intro and Game scenes
// in code as the scene files would hold them, runs the frames in real time and takes typed numbers as clicks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the game's scripts in a console by building the Intro scene and, when the scene manager
/// announces "Game", the Game scene, as object trees wired by reflection. It then drives the
/// engine's frames with real elapsed time. A background thread queues typed lines. Between frames,
/// the main loop prints newly typed intro text, prints the screen when the set of active pages
/// changes, and turns a typed number into a click. Screen numbers the buttons it prints and stores
/// them, so Handle's numbers refer to the last Screen call; the tests drive the game through these
/// same methods.
/// </summary>
public static class Program
{
    /// <summary>
    /// Parentless objects of the Game scene; Screen and Pages read only these, so the intro's
    /// objects, made with new GameObject, never reach the screen.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// The buttons of the last Screen call, in the order they were numbered there.
    /// </summary>
    static List<Button> buttons = new List<Button>();
    /// <summary>
    /// Night length in seconds from the first argument; null leaves CountdownTimer.SetDuration
    /// uncalled.
    /// </summary>
    static float? night;

    public static int Main(string[] args)
    {
        // The invariant culture makes "90.5" mean ninety and a half seconds under any locale; a
        // malformed argument throws FormatException before any scene exists.
        if (args.Length > 0) night = float.Parse(args[0], CultureInfo.InvariantCulture);
        var quit = false;
        // Application.Quit only raises this event, so this flag is what ends the loop.
        Application.quitting += () => quit = true;
        var intro = BuildIntro();
        var lines = new BlockingCollection<string>();
        // ReadLine blocks, so reading runs on a background thread that doesn't keep the process
        // alive; CompleteAdding at end of input lets the loop stop once every queued line is
        // taken.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        int typed = 0;
        var shown = "";
        var changed = false;
        while (!quit && !lines.IsCompleted)
        {
            // Restarting the clock right after reading makes the next frame's seconds include this
            // iteration's printing and waiting.
            Engine.Frame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            var text = intro.textComponent.text ?? "";
            // Only characters added since the last frame are written, so the intro appears letter
            // by letter.
            if (text.Length > typed) Console.Write(text.Substring(typed));
            typed = text.Length;
            // A page that changed by itself is shown once a frame has run on it, its objects started;
            // typed lines wait until then, so that their numbers are those of the screen shown.
            if (changed) Console.Write(Screen());
            // E.g. "GameManager,Timer,Screen,Offer,EventSystem" right after BuildGame; a string
            // different from the last one means a page switch.
            var now = Pages();
            (changed, shown) = (now != shown, now);
            // Waiting one step instead of taking a line lets a frame run on the new page before it
            // is printed.
            if (changed) Thread.Sleep(33);
            else if (lines.TryTake(out var line, 33))
            {
                Console.Write(Handle(line) + Screen());
                // Recording the pages after the click stops the next iteration from printing this
                // screen again as a change.
                shown = Pages();
            }
        }
        return 0;
    }

    static string Pages() => string.Join(",", roots.Where(r => r.activeSelf).Select(r => r.name));

    // The texts of the always-shown part and of the active page, then their active buttons numbered.
    public static string Screen()
    {
        // Empty during the intro, so nothing but its typed text is printed then.
        if (roots.Count == 0) return "";
        var active = roots.Where(r => r.activeSelf).ToList();
        // Inactive pages and their inactive children are skipped, so only visible buttons get
        // numbers.
        buttons = active.SelectMany(r => r.GetComponentsInChildren<Button>()).ToList();
        // A text whose parent is a button is that button's label and goes in the numbered row
        // instead; a named text gets its name as prefix, e.g. "Matches left: 14".
        var texts = active.SelectMany(r => r.GetComponentsInChildren<TextMeshProUGUI>())
            .Where(t => !string.IsNullOrEmpty(t.text) && t.transform.parent?.GetComponent<Button>() == null)
            .Select(t => (t.gameObject.name == "" ? "" : t.gameObject.name + ": ") + t.text);
        // Icons copied from the prefab have no text child, so they are labelled with their
        // ThrallManager's thrall name.
        var labels = buttons.Select((b, i) => $"[{i + 1}] {b.GetComponentInChildren<TextMeshProUGUI>()?.text ?? b.GetComponent<ThrallManager>().thrall.name}");
        // Labels are separated by two spaces; the tests' patterns use that to find where a label
        // ends.
        return "----\n" + string.Join("\n", texts) + "\n" + string.Join("  ", labels) + "\n";
    }

    // A typed line: a number clicks that button; an empty line only reprints the screen.
    public static string Handle(string line)
    {
        // Whitespace gives no message, so Main just reprints the screen.
        if (line.Trim() == "") return "";
        // 1-based: "1" clicks buttons[0]; 0, numbers past the count and non-numbers get the hint
        // below.
        if (int.TryParse(line, out var n) && n >= 1 && n <= buttons.Count)
        {
            buttons[n - 1].onClick.Invoke();
            return "";
        }
        return buttons.Count == 0 ? "Nothing to click yet.\n" : $"Type a number from 1 to {buttons.Count}.\n";
    }

    public static IntroTypewriter BuildIntro()
    {
        roots.Clear();
        // Loading any other scene name, as the tests' LoadScene("") does, builds nothing.
        SceneManager.sceneLoaded += scene =>
        {
            if (scene != "Game") return;
            BuildGame();
            if (night is float seconds) CountdownTimer.Instance.SetDuration(seconds);
        };
        var intro = new GameObject("Intro").AddComponent<IntroTypewriter>();
        intro.textComponent = intro.gameObject.AddComponent<TextMeshProUGUI>();
        intro.fullText = "Night falls. Alucmor, lonely for centuries, opens his dating app...\n";
        intro.typeSpeed = 0.05f;
        intro.nextSceneName = "Game";
        intro.typeSFX = intro.gameObject.AddComponent<AudioSource>();
        intro.exitPanel = new GameObject("ExitPanel");
        intro.exitPanel.SetActive(false);
        return intro;
    }

    public static void BuildGame()
    {
        // LoadScene has already destroyed the previous roots that weren't kept; this drops them
        // from the list.
        roots.Clear();
        var gm = Make("GameManager").AddComponent<GameManager>();
        Set(gm, "audioSources", new[] { gm.gameObject.AddComponent<AudioSource>(), gm.gameObject.AddComponent<AudioSource>(), gm.gameObject.AddComponent<AudioSource>() });

        var timer = Text(Make("Timer"), "Night left", "12:00");
        timer.gameObject.AddComponent<CountdownTimer>().passivesAudio = timer.gameObject.AddComponent<AudioSource>();
        var screen = Make("Screen");
        Set(gm, "playerSuspicionText", Text(screen, "", "Your RomculRating: 0"));
        Set(gm, "playerSuspicionSlider", screen.AddComponent<Slider>());
        Set(gm, "matchesLeftDisplay", Text(screen, "Matches left", "14"));
        gm.eventLog = Text(screen, "Event log", "");

        // The index here is the page number DisplayPage takes: 0 Offer, 1 Thralls, 2 Date, 3
        // Ending.
        var pages = new[] { Make("Offer"), Make("Thralls"), Make("Date"), Make("Ending") };
        Set(gm, "canvases", pages);
        Set(gm, "portrait", pages[0].AddComponent<Image>());
        foreach (var field in new[] { "introDisplay", "bioDisplay", "rankDisplay", "passiveDisplay" }) Set(gm, field, Text(pages[0]));
        Button(pages[0], "Yes", gm.ClickYes);
        Button(pages[0], "No", gm.ClickNo);
        Button(pages[0], "Thralls", () => gm.DisplayPage(1));

        Set(gm, "charGrid", Make("Grid", pages[1]).transform);
        Set(gm, "thrallPortrait", pages[1].AddComponent<Image>());
        Set(gm, "thrallNameDisplay", Text(pages[1]));
        Set(gm, "thrallPassiveDisplay", Text(pages[1]));
        Button(pages[1], "Back", () => gm.DisplayPage(0));

        Set(gm, "datingThrallPortrait", pages[2].AddComponent<Image>());
        Set(gm, "datingNameDisplay", Text(pages[2]));
        Set(gm, "datingQuestionDisplay", Text(pages[2]));
        Set(gm, "answerButtons", Enumerable.Range(0, 4).Select(_ => Button(pages[2], "", null)).ToArray());

        Set(gm, "resultDisplay", Text(pages[3]));
        Set(gm, "timeDisplay", Text(pages[3], "Time"));
        Set(gm, "matchesDoneDisplay", Text(pages[3], "Matches made"));
        Button(pages[3], "Exit", gm.ExitGame);
        // Only Offer starts visible.
        for (int i = 1; i < pages.Length; i++) pages[i].SetActive(false);

        Make("EventSystem").AddComponent<EventSystem>();
        var prefabs = Make("Prefabs");
        // An inactive root keeps the icon template off the screen and out of the engine's frames,
        // and its ThrallManager is not woken when added.
        prefabs.SetActive(false);
        var icon = Make("Icon", prefabs);
        icon.AddComponent<Image>();
        // The listener targets the template's ThrallManager; Instantiate repoints it, so clicking
        // a copy calls ShowThrallDetails on that copy.
        icon.AddComponent<Button>().onClick.AddListener(icon.AddComponent<ThrallManager>().ShowThrallDetails);
        Set(gm, "iconPrefab", icon);
    }

    // Sets a field by its name, as Unity's serializer does.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Make(string name, GameObject parent = null)
    {
        var g = new GameObject(name);
        // Only parentless objects become roots, the pages Screen and Pages inspect.
        if (parent == null) roots.Add(g);
        else g.transform.SetParent(parent.transform);
        return g;
    }

    static TextMeshProUGUI Text(GameObject parent, string label = "", string text = "")
    {
        // The label becomes the object's name, which Screen prints as the text's prefix.
        var t = Make(label, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Button Button(GameObject parent, string label, UnityAction click)
    {
        var b = Make(label, parent).AddComponent<Button>();
        // The label text is the button's child, so Screen numbers it as a button, not among the
        // texts.
        Text(b.gameObject, "", label);
        if (click != null) b.onClick.AddListener(click);
        return b;
    }
}
