// The scenes, built in code as the engine would load them: each stage's objects named by the
// fields that hold them or by the names the stage's code uses, taps wired to the stage's handlers,
// animator clips with their end calls, audio ids, and the "UI" and "OtherUI" scenes.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using EscapeSystem;
using Malee;
using StageExtension;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Objects the stages' code names as tool drop targets.</summary>
    static readonly string[] targets = { "up_2_scroll_02", "up_1_mouse_2", "up_5_hanging_scroll_01", "up_5_fire", "bg06_bird", "window", "ceiling", "leaf", "bladeflaw", "rightvase" };

    /// <summary>
    /// Next free x position. Each Tap takes one, so every tappable sits at its own point and a
    /// pointer at an object's Position hits it. Stage resets it to 0.
    /// </summary>
    static int nextx;
    /// <summary>
    /// The current stage's view parent and up-screen parent. Stage sets them, and View and Up build
    /// under them, so Stage must run before Room, CloseUp or Up.
    /// </summary>
    static Transform bg, up;

    /// <summary>
    /// Each builder runs when the engine loads that scene name, making fresh objects each time.
    /// </summary>
    public static void Register()
    {
        // Fill runs after everything is built, so serialized fields can find the objects just made
        // by name.
        Engine.RegisterScene("stage_04", () => Fill(Stage04()));
        Engine.RegisterScene("stage_05", () => Fill(Stage05()));
        Engine.RegisterScene("stage_06", () => Fill(Stage06()));
        Engine.RegisterScene("stage_07", () => Fill(Stage07()));
        Engine.RegisterScene("UI", () => Fill(UIScene()));
        // The hint and the tutorial are separate roots, so each is filled on its own, relative to
        // its own transform.
        Engine.RegisterScene("OtherUI", () =>
        {
            UIHint hint = Add<UIHint>(null, "hint_root");
            // The hint Text object starts inactive and holds the hint_close button.
            Button(Text(Obj(hint.transform, "hint", false), string.Empty).transform, "hint_close");
            UITutorial tutorial = Add<UITutorial>(null, "tutorial_root");
            Button(Obj(tutorial.transform, "tutorial", false).transform, "tutorial_close");
            Fill(hint);
            Fill(tutorial);
        });
        // These ids are registered with 1f and the two below with 0.5f; AudioController only knows
        // ids registered here.
        foreach (string id in new[] { "lock_open", "ningu", "shelf_box_open", "wind", "water", "boiling_opening", "door", "fire" }) { AudioController.Register(id, 1f); }
        AudioController.Register("slash", 0.5f);
        AudioController.Register("match", 0.5f);
    }

    static GameObject Obj(Transform parent, string name, bool active = true)
    {
        GameObject obj = new GameObject(name);
        // A null parent leaves the object at a scene root.
        if (parent != null) { obj.transform.parent = parent; }
        obj.SetActive(active);
        return obj;
    }

    static T Add<T>(Transform parent, string name, bool active = true) where T : Component, new()
    {
        return Obj(parent, name, active).AddComponent<T>();
    }

    /// <summary>
    /// A tappable object at its own x: sprite, box collider and event (an up object's under the up
    /// screen), the press wired to the handler; a drop target when the code names it.
    /// </summary>
    static BgObjEvent Tap(Transform parent, string name, UnityAction press = null, bool active = true, bool render = true, bool coll = true)
    {
        GameObject obj = Obj(parent, name, active);
        // Takes the next x and advances it: in a stage, upframe gets x 0, the next Tap x 1, and so
        // on, all at y 0.
        obj.transform.position = new Vector3(nextx++, 0f);
        // Turning off render or coll here disables the sprite or collider at build time; a
        // disabled collider keeps the object out of Host.Tappable.
        obj.AddComponent<SpriteRenderer>().enabled = render;
        obj.AddComponent<BoxCollider2D>().enabled = coll;
        // Objects anywhere under the UpScreenManager get an UpObjEvent, all others a plain
        // BgObjEvent.
        BgObjEvent ev = parent.GetComponentInParent<UpScreenManager>() != null ? obj.AddComponent<UpObjEvent>() : obj.AddComponent<BgObjEvent>();
        if (press != null) { ev.OnPress.AddListener(press); }
        // Tagging listed names "Target" lets DragDropNingu.GetTarget and Host.Targets find them,
        // since both skip "Untagged" objects.
        if (targets.Contains(name)) { obj.tag = "Target"; }
        return ev;
    }

    /// <summary>
    /// Gives the object an animator whose clips (1 s each) make their end calls.
    /// </summary>
    static BgObjEvent Clips(BgObjEvent obj, params object[] stateends)
    {
        Animator animator = obj.gameObject.AddComponent<Animator>();
        // stateends is read in pairs, a state name then its Action; ("move_down", a, "move_up", b)
        // makes two clips.
        for (int i = 0; i < stateends.Length; i += 2) { animator.AddClip((string)stateends[i], 1f, (Action)stateends[i + 1]); }
        return obj;
    }

    static Transform View(string location, string bgtag)
    {
        // The group is named by its bgtag and sits under the stage's BgObjManager, where
        // BgObjManager.Init collects it.
        BgObjGroup group = Add<BgObjGroup>(bg, bgtag);
        group.location = location;
        group.bgtag = bgtag;
        return group.transform;
    }

    /// <summary>
    /// A room's location equals its tag; close-ups share the location "アップ", which BgObjManager
    /// uses to tell them apart from rooms.
    /// </summary>
    static Transform Room(string bgtag) { return View(bgtag, bgtag); }
    static Transform CloseUp(string bgtag) { return View("アップ", bgtag); }
    static Transform Up(string upobjtag)
    {
        // An existing up object with that tag is reused, so a later Up("メモ") returns the one Stage
        // already made.
        GameObject upobj = Find(up, upobjtag);
        return (upobj != null ? upobj : Obj(up, upobjtag)).transform;
    }

    /// <summary>
    /// A lock's dials, each showing its value, a tap stepping it.
    /// </summary>
    static void Dials(Transform parent, int count, Action<int> ondial)
    {
        for (int i = 0; i < count; i++)
        {
            // The copy is needed because the lambda would otherwise capture the shared for
            // variable and every dial would call ondial(count).
            int index = i;
            // The name "dials[i]" lets Fill gather the dials into a ReorderableArray field named
            // dials; the Text shows the dial's value.
            Tap(parent, "dials[" + i + "]", () => ondial(index)).gameObject.AddComponent<Text>();
        }
    }

    /// <summary>
    /// The stage root with its managers: views, up screen with the tools' scrolls, items, input,
    /// cameras and the stage behaviour.
    /// </summary>
    static T Stage<T>(params string[] upobjtags) where T : BaseGameManager, new()
    {
        // Positions restart at 0 for each stage.
        nextx = 0;
        T stage = Add<T>(null, "stage");
        bg = Add<BgObjManager>(stage.transform, "BgObjManager").transform;
        // upframe is the first Tap, at x 0, and is named after BgObjManager's serialized upframe
        // field.
        Tap(bg, "upframe");
        up = Add<UpScreenManager>(stage.transform, "UpScreenManager").transform;
        // One up object for each tag passed in, and one for each UINingu.Index name with the
        // "(忍具)" suffix.
        foreach (string upobjtag in upobjtags.Concat(Enum.GetNames(typeof(UINingu.Index)).Select(n => n + "(忍具)"))) { Up(upobjtag); }
        Add<ItemManager>(stage.transform, "ItemManager");
        Add<InputEventTrigger>(stage.transform, "InputEventTrigger");
        // upcamera is a child of CameraController, so Fill, which searches below that component's
        // transform, finds it for the serialized upcamera field.
        Add<CameraController>(Add<CameraController>(stage.transform, "CameraController").transform, "upcamera");
        Add<StageBehavior>(stage.transform, "StageBehavior");
        return stage;
    }

    static Stage04 Stage04()
    {
        Stage04 stage = Stage<Stage04>("弓矢", "矢", "碁石1", "碁石2", "碁石3", "鍵");
        Transform hall = Room("2Fの廊下");
        Tap(hall, "syouji", stage.OnFlagSyoujiTalk);
        Tap(hall, "mouse", stage.OnMouse);
        Tap(hall, "up_1_mouse_2");
        // mouse_anima starts inactive; when its "move" clip ends, MouseAnimaFinish is called.
        Clips(Tap(hall, "mouse_anima", () => stage.OnGetStone(2), false), "move", (Action)stage.MouseAnimaFinish);
        // The vase has two clips, each ending in ArrowAnimaFinish with its own state name.
        BgObjEvent vase = Clips(Tap(hall, "leftvase_anima", stage.OnUseArrow), "move_down", (Action)(() => stage.ArrowAnimaFinish("move_down")), "move_up", (Action)(() => stage.ArrowAnimaFinish("move_up")));
        Obj(vase.transform, "leftvase_arrow");
        Tap(hall, "item.bg_stone", () => stage.OnGetStone(1));
        for (int i = 0; i < 15; i++)
        {
            int index = i;
            // The 15 stones have their sprites off; the names stones[0] to stones[14] fill a
            // 15-entry array.
            Tap(hall, "stones[" + i + "]", () => stage.OnSetStone(index), render: false);
        }
        // The key is a child of the inactive goboard_hole, so it is not tappable until the hole is
        // shown; the name item.key fills the field key of a nested item value.
        Tap(Tap(hall, "goboard_hole", active: false).transform, "item.key", stage.OnGetKey);
        Tap(hall, "door_lock", stage.OnUseKey);
        Clips(Tap(hall, "door", stage.OnDoor), "lockopen", (Action)(() => stage.DoorAnimaFinish("lockopen")), "open", (Action)(() => stage.DoorAnimaFinish("open")));
        Tap(hall, "wall", () => stage.BgUp("2F廊下の壁"));
        Transform wall = CloseUp("2F廊下の壁");
        Tap(wall, "item.bow_aroow", stage.OnGetBowArrow);
        Tap(wall, "up_2_scroll_02");
        Tap(wall, "mokuton", stage.OnGetArrow, false, false);
        // Made directly under the stage, inactive, with no collider or position, so it can never
        // appear in Tappable.
        Add<UpObjEvent>(stage.transform, "item.arrowstone", false);
        return stage;
    }

    static Stage05 Stage05()
    {
        Stage05 stage = Stage<Stage05>("箱", "掛け軸", "鍵");
        Transform hall = Room("大広間");
        Tap(hall, "item.bg03_scroll", stage.OnGetKaton);
        Tap(hall, "bg06_bird", stage.OnBird);
        Tap(hall, "fires[0]", render: false);
        Tap(hall, "fires[1]", render: false);
        Tap(hall, "up_5_fire");
        BgObjEvent scroll = Tap(hall, "item.bg06_scroll", stage.OnGetBg06_Scroll);
        Clips(Tap(hall, "light_anima"), "on", (Action)stage.LightAnimaFinish);
        // light_coll is moved to the scroll's point, one unit nearer on z, so the two colliders
        // overlap there; Tappable lists only the one that OverlapPoint returns.
        Tap(hall, "light_coll").Position = scroll.Position + new Vector3(0f, 0f, -1f);
        // up_5_hanging_scroll_01 is a child of the first hanging scroll.
        Tap(Tap(hall, "bg05_scrolls[0]", stage.OnUseBg06_Scroll, render: false).transform, "up_5_hanging_scroll_01");
        Tap(hall, "bg05_scrolls[1]", active: false);
        Tap(hall, "box_place", stage.OnBox);
        Tap(hall, "boxs[0]", active: false);
        // item.key has no collider, so it is never tappable; Fill still finds it for the stage's
        // item.key field.
        Add<BgObjEvent>(Tap(hall, "boxs[1]", active: false).transform, "item.key");
        Tap(hall, "door_lock", stage.OnUseKey);
        Clips(Tap(hall, "door_anima", stage.OnDoor), "lockopen", (Action)(() => stage.DoorOpenFinish("lockopen")), "open", (Action)(() => stage.DoorOpenFinish("open")));

        Transform corridor = Room("1Fの廊下");
        Clips(Tap(corridor, "syouji_anima", stage.OnSyouji), "move", (Action)stage.SyoujiAnimaFinish);
        St5_Door door = Add<St5_Door>(corridor, "St5_Door");
        // The door's scroll collider sits at its own x, at y -1, and uses up one x.
        Obj(door.transform, "scroll").AddComponent<BoxCollider2D>().transform.position = new Vector3(nextx++, -1f);
        // Each door's Tap still advances nextx, but its position is then set back to first + i;
        // with first 20, door 2 and targets[2] share x 22.
        int first = nextx;
        // Doors 0 and 3 run on the back rail, 1 and 2 on the front one.
        for (int i = 0; i < 4; i++)
        {
            int index = i;
            Obj(door.transform, "targets[" + i + "]").transform.position = new Vector3(first + i, 0f);
            BgObjEvent slide = Tap(door.transform, "doors[" + i + "]", () => door.OnDoorDown(index));
            // Releasing the pointer after pressing a door calls OnDoorDrelease.
            slide.OnRelease.AddListener(door.OnDoorDrelease);
            slide.Position = new Vector3(first + i, 0f, i == 1 || i == 2 ? -0.5f : 0f);
        }
        // A close-up with no objects of its own.
        CloseUp("1F廊下の個室アップ");
        Tap(CloseUp("1F廊下の個室誰もいない"), "item.box", stage.OnGetBox);
        SpriteLock boxlock = Add<SpriteLock>(CloseUp("箱ロック"), "box_lock");
        // A three-dial lock; each dial tap calls the lock's OnDial with the dial's index.
        Dials(boxlock.transform, 3, boxlock.OnDial);
        return stage;
    }

    static Stage06 Stage06()
    {
        Stage06 stage = Stage<Stage06>("灰", "メモ", "機密文書", "地図");
        Transform store = Room("倉庫");
        Tap(store, "item.scroll", stage.OnGetFuton);
        Tap(store, "ceiling", stage.OnCeil);
        Tap(store, "window");
        Clips(Tap(store, "leaf_anima"), "app", (Action)stage.LeafAnimaFinish);
        // Both sprite and collider are off, so the object is not tappable at the start.
        Tap(store, "bg_leaf", () => stage.BgUp("倉庫の枯葉"), render: false, coll: false);
        Clips(Tap(store, "fire_anima"), "fire", (Action)stage.FireAnimaFinish).gameObject.AddComponent<ParticleSystem>();
        Obj(store, "fire_particle").AddComponent<ParticleSystem>();
        Clips(Tap(store, "memo_anima"), "down", (Action)stage.MemoAnimaFinish);
        // The memos have their colliders off, so they cannot be tapped until something turns the
        // colliders on.
        Tap(store, "item.memos[0]", stage.OnGetMemo, coll: false);
        Tap(store, "item.memos[1]", stage.OnGetMemo, coll: false);
        Tap(store, "boxs[0]", stage.OnBox);
        Tap(store, "boxs[1]", active: false);
        Tap(store, "bladeflaw", stage.OnWall, render: false);
        // Both stairs start inactive.
        Tap(store, "stairs[0]", stage.OnStairs, false);
        Tap(store, "stairs[1]", stage.OnStairs, false);
        Tap(CloseUp("倉庫の枯葉"), "leaf").gameObject.AddComponent<ParticleSystem>();
        Text3DLock boxlock = Add<Text3DLock>(CloseUp("倉庫の右箱ロック"), "box_lock");
        // One letter string per dial, in the order of dials[0..2].
        boxlock.letters.AddRange(new[] { "あひ", "いな", "うた" });
        Dials(boxlock.transform, 3, boxlock.OnDial);
        // Reuses the up object that Stage made for this tag.
        Transform memo = Up("メモ");
        Tap(memo, "memos[0]", stage.OnMemo);
        Tap(memo, "memos[1]", stage.OnMemo, render: false);
        Tap(memo, "memo_ash", stage.OnMemo, render: false);
        Clips(Tap(memo, "memo_ash_anima"), "down", (Action)stage.MemoAshAnimaFinish);
        return stage;
    }

    static Stage07 Stage07()
    {
        Stage07 stage = Stage<Stage07>("パーツ1", "パーツ2", "パーツ", "メモ");
        Transform room = Room("隠し部屋");
        Tap(room, "item.scroll", stage.OnGetSuiton);
        // vase_anima is a collider-less child of rightvase, with two clips ending in
        // VaseAnimaFinish.
        Clips(Tap(Tap(room, "rightvase", stage.OnVase).transform, "vase_anima", coll: false), "water", (Action)(() => stage.VaseAnimaFinish("water")), "fire", (Action)(() => stage.VaseAnimaFinish("fire")));
        Tap(room, "item.parts[0]", () => stage.OnGetParts(0));
        Tap(room, "item.parts[1]", () => stage.OnGetParts(1));
        Tap(room, "smallbox", () => stage.BgUp("小箱"));
        Tap(room, "box_parts[0]", active: false);
        Tap(room, "box_parts[1]", active: false);
        Tap(room, "box", render: false);
        Tap(room, "boxkey", active: false);
        Tap(room, "windowlock", () => stage.BgUp("窓ロック"));
        Clips(Tap(room, "window_anima", stage.OnWindow), "lockopen", (Action)(() => stage.WindowAnimaFinish("lockopen")), "open", (Action)(() => stage.WindowAnimaFinish("open")));
        // The door has only a sprite: no collider and no event.
        Obj(room, "door").AddComponent<SpriteRenderer>();
        Transform smallbox = CloseUp("小箱");
        Tap(smallbox, "keyhole", stage.OnUseBoxKey);
        Tap(smallbox, "smallbox_parts[0]", active: false);
        Tap(smallbox, "smallbox_parts[1]", active: false);
        Text3DLock windowlock = Add<Text3DLock>(CloseUp("窓ロック"), "window_lock");
        windowlock.letters.AddRange(new[] { "あそ", "いよ", "う風" });
        Dials(windowlock.transform, 3, windowlock.OnDial);
        Tap(Up("パーツ1"), "parts_1", stage.OnPartsConect);
        Tap(Up("パーツ2"), "parts_2", stage.OnPartsConect);
        // The Animator is added directly because memo_anima has no BgObjEvent for Clips.
        Obj(Up("メモ"), "memo_anima").AddComponent<Animator>().AddClip("wet", 1f, stage.MemoWetAnimaFinish);
        return stage;
    }

    static Button Button(Transform parent, string name, bool active = true)
    {
        GameObject obj = Obj(parent, name, active);
        // The game's UIButton and Unity's Button share one object.
        obj.AddComponent<UIButton>();
        return obj.AddComponent<Button>();
    }

    static Text Text(GameObject obj, string text)
    {
        Text component = obj.AddComponent<Text>();
        component.text = text;
        return component;
    }

    static UIManager UIScene()
    {
        UIManager manager = Add<UIManager>(null, "UIManager");
        Transform toolbar = Add<UIToolBar>(manager.transform, "toolbar").transform;
        Transform topbar = Add<UITopbar>(toolbar, "Topbar").transform;
        Button(topbar, "Home");
        Button(topbar, "hint_button");
        Transform bottombar = Add<UIBottombar>(toolbar, "Bottombar").transform;
        Button(bottombar, "back");
        // These four start inactive, so Host.Buttons ignores them until the game activates them.
        foreach (string name in new[] { "UpClose", "BgUpClose", "LeftArrow", "RightArrow" }) { Button(bottombar, name, false); }
        Transform window = Add<UITextWindow>(manager.transform, "textwindow").transform;
        // The line Text starts inactive, with its next button inside it.
        Button(Text(Obj(window, "line", false), string.Empty).transform, "next");
        // The menu starts inactive under menu_root.
        Transform menu = Obj(Add<UIMenu>(manager.transform, "menu_root").transform, "menu", false).transform;
        Button(menu, "tutorial");
        Button(menu, "menu_close");
        Text(Obj(Add<UIStageClear>(manager.transform, "clear").transform, "result", false), string.Empty);
        Transform ningu = Add<UINingu>(manager.transform, "ningu").transform;
        // The slots are created in the order Enum.GetNames returns, so each slot's Index (its
        // sibling index) is its position in that list.
        foreach (string name in Enum.GetNames(typeof(UINingu.Index))) { Add<DragDropNingu>(ningu, name, false); }
        return manager;
    }

    /// <summary>
    /// Sets every serialized field of the object's components, as a scene's saved data does: a
    /// field holds the object named by its member path (door_lock, item.key, stones[11]).
    /// </summary>
    static void Fill(Component root)
    {
        // Every MonoBehaviour, inactive ones included, is filled relative to its own transform, so
        // names are only searched below that component.
        foreach (MonoBehaviour component in root.GetComponentsInChildren<MonoBehaviour>(true)) { Fill(component, component.transform, string.Empty); }
    }

    static void Fill(object target, Transform root, string prefix)
    {
        // Walks up from the declared type to just below MonoBehaviour, so private serialized
        // fields of base classes are filled too; DeclaredOnly keeps each field from being visited
        // twice.
        for (Type type = target.GetType(); type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only public or [SerializeField] fields are set, matching what Unity serializes.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) { continue; }
                Type fieldtype = field.FieldType;
                string path = prefix + field.Name;
                if (typeof(Component).IsAssignableFrom(fieldtype) || fieldtype == typeof(GameObject))
                {
                    GameObject obj = Find(root, path);
                    // A name with no matching object leaves the field as it was.
                    if (obj != null) { field.SetValue(target, fieldtype == typeof(GameObject) ? obj : (object)obj.GetComponent(fieldtype)); }
                }
                else if (fieldtype.BaseType != null && fieldtype.BaseType.IsGenericType && fieldtype.BaseType.GetGenericTypeDefinition() == typeof(ReorderableArray<>))
                {
                    IList list = (IList)Activator.CreateInstance(fieldtype);
                    GameObject obj;
                    // Collects path[0], path[1] and so on until the first missing index, so
                    // stones[0..14] gives 15 entries and a gap stops the list.
                    for (int i = 0; (obj = Find(root, path + "[" + i + "]")) != null; i++) { list.Add(obj.GetComponent(fieldtype.BaseType.GetGenericArguments()[0])); }
                    field.SetValue(target, list);
                }
                else if (fieldtype.IsNested && fieldtype.GetCustomAttribute<SerializableAttribute>() != null)
                {
                    object value = Activator.CreateInstance(fieldtype);
                    // A nested [Serializable] value is built fresh and filled with the prefix
                    // "path.", so its field key is looked up as "item.key".
                    Fill(value, root, path + ".");
                    field.SetValue(target, value);
                }
            }
        }
    }

    static GameObject Find(Transform root, string name)
    {
        // Returns the first match in depth-first order, including inactive objects and root
        // itself; if names repeat, the first one wins.
        return root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(o => o.name == name);
    }
}
