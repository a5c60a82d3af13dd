// The console host: does the engine's part for the stages. It builds the scenes, steps frames,
// turns commands into pointer input and UI presses, and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AdExtension;
using EscapeSystem;
using GameExtention;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// One simulated frame at 30 frames per second; every step the host takes advances game time by
    /// this much, so "wait 1" runs about 30 steps.
    /// </summary>
    const float frame = 1f / 30f;

    /// <summary>
    /// Looked up again on each access, so after a scene load it finds the new stage's manager; it
    /// is null until a stage with a BaseGameManager is loaded.
    /// </summary>
    public static BaseGameManager Manager { get { return UnityEngine.Object.FindObjectOfType<BaseGameManager>(); } }

    public static int Main(string[] args)
    {
        // UTF-8 in both directions, so the Japanese room, item and view tags print correctly and
        // can be typed back.
        Console.InputEncoding = Console.OutputEncoding = Encoding.UTF8;
        int stage;
        // Exactly one argument, an integer from 4 to 7; "3", "8" or "4 5" prints the usage and
        // exits with 1.
        if (args.Length != 1 || !int.TryParse(args[0], out stage) || stage < 4 || stage > 7)
        {
            Console.WriteLine("usage: dotnet run --project play -- 4|5|6|7");
            return 1;
        }
        Start(stage);
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Each command is echoed before its result, so a transcript of piped input shows what
            // ran.
            Console.WriteLine("> " + line);
            Console.WriteLine(Run(line));
            // By now Run has already handled "quit" (Engine.Quit, "bye"); this break only stops
            // reading further lines.
            if (line.Trim() == "quit") { break; }
        }
        return 0;
    }

    /// <summary>
    /// Starts stage N as a loader would: the boot scene's ads, the fade held, the stage's scene.
    /// </summary>
    public static void Start(int stage)
    {
        // Engine and audio state are reset first, then the scene builders and audio ids are
        // registered, so the LoadScene below can find "stage_0N".
        Engine.Reset();
        AudioController.Reset();
        Scenes.Register();
        // The ads object is made outside any stage scene, so AdManager.Instance and
        // AdInterstitial.Instance, which Screen reads, exist from the start.
        GameObject ads = new GameObject("ads");
        ads.AddComponent<AdManager>();
        ads.AddComponent<AdInterstitial>();
        CameraFade.IsFadeLock = true;
        // "stage_0" + 5 gives "stage_05", one of the names Scenes.Register registers; Main's range
        // check keeps the stage to one digit.
        Engine.LoadScene("stage_0" + stage);
        // Settling here lets the first Screen show the started stage rather than "(loading)".
        Settle();
    }

    /// <summary>
    /// Steps frames until nothing waits on game time, 30 seconds at most.
    /// </summary>
    static void Settle()
    {
        // Six frames always run, even if nothing is busy; after that, stepping continues only
        // while Engine.IsBusy, capped at about 900 frames (30 s / (1/30 s)).
        for (int i = 0; i < 6; i++) { Engine.Step(frame); }
        for (float t = 0f; t < 30f && Engine.IsBusy; t += frame) { Engine.Step(frame); }
    }

    /// <summary>
    /// Runs one command line and gives the screen after it, or one line saying why it was refused.
    /// </summary>
    public static string Run(string line)
    {
        // Splits on spaces only, so a tab stays inside a word.
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : string.Empty;
        // The last word is the object or button name: "drag 2 door_lock" gives door_lock, and "tap
        // mouse" gives mouse.
        string name = words.Length > 1 ? words[words.Length - 1] : string.Empty;
        float number = 0f;
        // For swipe, word 1 is the object and word 2 the distance ("swipe doors[1] -2" parses -2);
        // for every other command the number is word 1.
        int numberat = command == "swipe" ? 2 : 1;
        string numberword = words.Length > numberat ? words[numberat] : string.Empty;
        // The invariant culture makes "0.5" parse whatever the locale; on failure number stays 0
        // and isnumber is false.
        bool isnumber = float.TryParse(numberword, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        // The dispatch key combines the command with its word count, so "tap" alone or "tap a b"
        // falls through to "unknown command".
        switch (command + "/" + words.Length)
        {
            case "tap/2":
            case "swipe/3":
                // Only objects that Tappable lists now can be named; hidden, collider-less or
                // covered objects are refused.
                BgObjEvent obj = Tappable().FirstOrDefault(o => o.name == words[1]);
                if (obj == null || (command == "swipe" && !isnumber)) { return "no tappable " + words[1] + " in view"; }
                // A tap presses and releases at the same point; a swipe releases at x + number on
                // the same y, e.g. an object at x 3 with distance 2 is released at x 5.
                Pointer(obj.Position, obj.Position + new Vector3(command == "swipe" ? number : 0f, 0f));
                break;
            case "tool/2":
            case "drag/3":
                // Tools are matched by sibling Index; the number is truncated, so "2.7" means slot
                // 2, and a word that is not a number finds no tool.
                DragDropNingu tool = Manager.Ningu.GetComponentsInChildren<DragDropNingu>().FirstOrDefault(t => isnumber && t.Index == (int)number);
                // For "tool" the target is the tool's own object, so the press and release happen
                // over the slot itself.
                GameObject target = command == "tool" ? (tool != null ? tool.gameObject : null) : Targets().FirstOrDefault(o => o.name == name);
                if (tool == null || target == null || IsLocked(Manager)) { return "no tool " + words[1] + (command == "drag" ? " or no target " + name + " in view" : " to press"); }
                tool.OnPointerDown();
                Engine.Step(frame);
                // A drag first moves over the target, because the stage decides in Tray.Move
                // whether the tool fits (IsUse), and OnPointerUp drops only when it does.
                if (command == "drag")
                {
                    tool.OnDrag(target.transform.position);
                    Engine.Step(frame);
                }
                tool.OnPointerUp(target.transform.position);
                break;
            case "item/2":
            case "press/2":
                // Item buttons come from under the item manager, press buttons from the UI and
                // OtherUI scenes; in both cases only interactable buttons count.
                Button button = Buttons(command == "item").FirstOrDefault(b => b.gameObject.name == name);
                if (button == null) { return "no " + command + " " + name + " to press"; }
                // onClick is invoked directly, with no pointer hit test.
                button.onClick.Invoke();
                break;
            case "pause/1": Engine.Pause(true); break;
            case "resume/1": Engine.Pause(false); break;
            // Returns without settling or drawing a screen.
            case "quit/1": Engine.Quit(); return "bye";
            case "wait/2":
                if (!isnumber) { return "wait takes seconds"; }
                // Steps frames until number seconds have passed; zero or a negative number steps
                // none, but Settle still runs.
                for (float t = 0f; t < number; t += frame) { Engine.Step(frame); }
                break;
            default: return "unknown command: " + line.Trim();
        }
        // Every accepted command ends here, so animations and timed events it started finish (up
        // to the 30 s cap) before the screen is read.
        Settle();
        return Screen();
    }

    /// <summary>
    /// The press and the release fall on separate frames, so the input trigger sees a down and then
    /// an up.
    /// </summary>
    static void Pointer(Vector3 press, Vector3 release)
    {
        Engine.SetMouse(press, true);
        Engine.Step(frame);
        Engine.SetMouse(release, false);
        Engine.Step(frame);
    }

    static IEnumerable<GameObject> All(string scene)
    {
        // Inactive objects and their children are left out, because GetComponentsInChildren is
        // called without includeInactive.
        return SceneManager.GetSceneByName(scene).GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
    }

    /// <summary>
    /// The objects a tap reaches now: by the lock rules, and not under another object.
    /// </summary>
    public static IEnumerable<BgObjEvent> Tappable()
    {
        BaseGameManager manager = Manager;
        if (manager == null || !manager.IsInit) { return new BgObjEvent[0]; }
        // A tappable needs an enabled collider and must pass the manager's IsTapTarget;
        // OverlapPoint at its own position must also return its own collider, so an object whose
        // point another collider claims is left out.
        return All(SceneManager.GetActiveScene().name).Select(o => o.GetComponent<BgObjEvent>())
            .Where(o => o != null && o.GetComponent<Collider2D>() != null && o.GetComponent<Collider2D>().enabled && manager.GetInputEvent.IsTapTarget(o) && Physics2D.OverlapPoint(o.Position) == o.GetComponent<Collider2D>());
    }

    static IEnumerable<GameObject> Targets()
    {
        // Only tagged objects count; Scenes tags the named drop targets "Target".
        return All(SceneManager.GetActiveScene().name).Where(o => o.tag != "Untagged" && o.GetComponent<Collider2D>().enabled && Manager.GetInputEvent.IsInView(o));
    }

    static IEnumerable<Button> Buttons(bool isitem)
    {
        IEnumerable<GameObject> objs = isitem ? Manager.GetItem.GetComponentsInChildren<Transform>().Select(t => t.gameObject) : All("UI").Concat(All("OtherUI"));
        return objs.Select(o => o.GetComponent<Button>()).Where(b => b != null && b.interactable);
    }

    /// <summary>
    /// Input is locked: by an event, the hint, the menu or the escape door.
    /// </summary>
    static bool IsLocked(BaseGameManager manager)
    {
        // Any one of the three flags locks tool input.
        return manager.Ningu.IsLock || manager.GetUpScreen.IsCollLock || manager.GetBgObj.IsCollLock;
    }

    public static string Screen()
    {
        BaseGameManager manager = Manager;
        // "(loading)" appears until the manager exists, is initialized and has its view manager.
        if (manager == null || !manager.IsInit || manager.GetBgObj == null) { return "(loading)"; }
        StringBuilder screen = new StringBuilder();
        screen.Append("room: ").Append(manager.GetBgObj.GetBgTag);
        if (manager.IsBgUp) { screen.Append(" | close-up: ").Append(manager.StageTag); }
        if (manager.GetUpScreen.IsUp) { screen.Append(" | up: ").Append(manager.GetUpScreen.GetUpObjTag); }
        screen.AppendLine();
        // Every non-empty Text in the two UI scenes, in hierarchy order; inactive windows are
        // skipped by All.
        foreach (Text text in All("UI").Concat(All("OtherUI")).Select(o => o.GetComponent<Text>()).Where(t => t != null && t.text != string.Empty))
        {
            screen.AppendLine(text.text);
        }
        screen.Append("items: ").AppendLine(string.Join(" ", manager.GetItem.GetItems.Select(i => i.tag + "(" + i.itemname + ")")));
        screen.Append("tools: ").AppendLine(string.Join(" ", manager.Ningu.GetComponentsInChildren<DragDropNingu>().Select(t => t.Index + ":" + t.name)));
        // Each tappable is shown as name@x, plus "=text" when it has a Text, such as a lock dial.
        // Scenes gives each tappable its own x, so the x tells objects apart.
        screen.Append("tap: ").AppendLine(string.Join(" ", Tappable().Select(o => o.name + "@" + o.Position.x + (o.GetComponent<Text>() != null ? "=" + o.GetComponent<Text>().text : string.Empty))));
        screen.Append("ads: ").Append(string.Join(" ", AdManager.Instance.Shown)).Append(" | interstitials: ").Append(AdInterstitial.Instance.ShowCount);
        screen.AppendLine(AudioController.IsAllPaused ? " | sound: paused" : string.Empty);
        screen.Append("buttons: ").Append(string.Join(" ", Buttons(false).Select(b => b.gameObject.name)));
        // "locked" goes on its own last line, whenever IsLocked holds.
        if (IsLocked(manager)) { screen.AppendLine().Append("locked"); }
        return screen.ToString();
    }
}
