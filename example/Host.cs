// The host's part, played through the stand-ins: the mod loader loads the plug-ins, the game gives
// the player, the quickbelt layouts, a few items, the save panel and two Atlas levels.
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Atlas;
using BepInEx;
using BepInEx.Bootstrap;
using FistVR;
using Sodalite;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WELTERIX.BepInPlug.EFThread;
using WELTERIX.BepInPlug.SaveLevelSystem;
using WELTERIX.SaveLevelSystem;

public static class Host
{
    /// <summary>
    /// Scene names of the two levels that Start registers with Atlas; Program loads HideOut by this
    /// name.
    /// </summary>
    public const string HideOut = "EF_HideOut", BattleField = "EF_Factory";
    public static FVRWristMenu WristMenu;

    /// <summary>Sets the game and the mod loader going, once; then starts in "MainMenu3".</summary>
    public static void Start(string configPath)
    {
        // The config path is set before the early return, so a second call only changes where
        // saves go. The rest runs once, because the player body exists after the first call.
        Paths.ConfigPath = configPath;
        if (GM.CurrentPlayerBody) return;

        var gm = new GameObject("GM").AddComponent<GM>();
        // Kept across scene loads, like the player object, because the example switches scenes
        // several times.
        UnityEngine.Object.DontDestroyOnLoad(gm);
        // Index 0 is the four-slot layout and index 1 the two-slot one, as chosen by
        // ConfigureQuickbelt's index.
        gm.QuickbeltConfigurations = new[] { Layout(4), Layout(2) };

        var player = new GameObject("Player");
        UnityEngine.Object.DontDestroyOnLoad(player);
        var body = player.AddComponent<FVRPlayerBody>();
        body.Head = Part(player, "Head", 1.7f);
        body.Torso = Part(player, "Torso", 1.2f);
        body.NeckTransform = Part(player, "Neck", 1.5f);
        body.LeftHand = Part(player, "LeftHand", 1.1f);
        body.RightHand = Part(player, "RightHand", 1.1f);
        GM.CurrentPlayerBody = body;
        GM.CurrentMovementManager = player.AddComponent<FVRMovementManager>();
        // Left hand at index 0 and right hand at index 1; the next line marks index 1, which Where
        // reads to name the hand.
        GM.CurrentMovementManager.Hands = new[] { body.LeftHand.gameObject.AddComponent<FVRViveHand>(), body.RightHand.gameObject.AddComponent<FVRViveHand>() };
        GM.CurrentMovementManager.Hands[1].IsThisTheRightHand = true;
        WristMenu = player.AddComponent<FVRWristMenu>();
        // Must come after Torso is set and GM's Awake has stored the instance, because
        // ConfigureQuickbelt reads both. It moves the four slots of layout 0 under the torso into
        // the player's slot list.
        body.ConfigureQuickbelt(0);

        // Content and levels are registered before the plug-ins load, so the item table holds the
        // items and the panel prefab, and the two level entries exist. The mode strings match the
        // ones that EFGameManager filters on.
        AddContent();
        AtlasPlugin.CustomSceneInfos.Add(new CustomSceneInfo { DisplayName = "Hideout", SceneName = HideOut, GameMode = "EF.HideOut", ThumbnailSprite = new Sprite() });
        AtlasPlugin.CustomSceneInfos.Add(new CustomSceneInfo { DisplayName = "Factory", SceneName = BattleField, GameMode = "EF.BattleField", ThumbnailSprite = new Sprite() });

        // The stub loader adds these as components of one kept object, dependencies first, and
        // skips any whose dependency is not loaded.
        Chainloader.LoadPlugins(typeof(EFThreadPlugin), typeof(DefaultPatch), typeof(SaveLevelSystemPlugin), typeof(EscapeFrame_SaveSystemPlugin), typeof(OtherLoader.OtherLoader));
        Engine.RunFrame(0.02f);
        SceneManager.LoadScene("MainMenu3");
    }

    #region Content
    private static Transform Part(GameObject parent, string name, float height)
    {
        var part = new GameObject(name).transform;
        part.SetParent(parent.transform);
        part.localPosition = new Vector3(0, height, 0);
        return part;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>A quickbelt layout with that many player slots.</summary>
    private static GameObject Layout(int slots)
    {
        // Slot i sits at x = 0.1·i − 0.15, so four slots lie at −0.15, −0.05, 0.05 and 0.15, and
        // two slots at −0.15 and −0.05. The tag is needed because ConfigureQuickbelt skips
        // untagged children, and IsPlayer lets a later ConfigureQuickbelt remove them.
        var layout = Engine.MakePrefab(new GameObject("QuickbeltLayout" + slots));
        for (int i = 0; i < slots; i++)
        {
            var slot = Child<FVRQuickBeltSlot>(layout, "Slot" + i);
            slot.gameObject.tag = "QuickbeltSlot";
            slot.IsPlayer = true;
            slot.PoseOverride = slot.transform;
            slot.transform.localPosition = new Vector3(0.1f * i - 0.15f, 0, 0.1f);
        }
        return layout;
    }

    /// <summary>
    /// Registers the prefab in the item table under id, overwriting any earlier entry. Spawn and
    /// the round lookup both find items through this table.
    /// </summary>
    public static T Item<T>(string id) where T : FVRPhysicalObject
    {
        var item = Engine.MakePrefab(new GameObject(id)).AddComponent<T>();
        item.ObjectWrapper = new FVRObject { ItemID = id, Prefab = item.gameObject };
        IM.OD[id] = item.ObjectWrapper;
        return item;
    }

    /// <summary>
    /// Registering the round lets AM.GetRoundSelfPrefab find it by type and class when a firearm's
    /// chambers are refilled.
    /// </summary>
    public static void Round(string id, FireArmRoundType type, FireArmRoundClass roundClass)
    {
        var round = Item<FVRFireArmRound>(id);
        round.RoundType = type;
        round.RoundClass = roundClass;
        round.FiredRenderer = Child<Renderer>(round.gameObject, "Fired");
        round.FiredRenderer.enabled = false;
    }

    /// <summary>
    /// The rounds array gets the capacity, and AddRound stops filling once it is full. For example,
    /// the pistol magazine is full at 15 of 15, while the rifle tube has room for 6 and holds 0.
    /// </summary>
    private static void Mag<T>(T mag, int capacity, FireArmRoundClass fill, int count) where T : FVRRoundHolder
    {
        mag.LoadedRounds = new FVRLoadedRound[capacity];
        for (int i = 0; i < count; i++) mag.AddRound(fill, false, false);
    }

    private static void AddContent()
    {
        // These four type and class pairs are the only rounds that chambers can be refilled with
        // in this example.
        Round("9mm_FMJ", FireArmRoundType.a9_19_Parabellum, FireArmRoundClass.FMJ);
        Round("9mm_JHP", FireArmRoundType.a9_19_Parabellum, FireArmRoundClass.JHP);
        Round("4570_FMJ", FireArmRoundType.a45_70_Govt, FireArmRoundClass.FMJ);
        Round("4570_AP", FireArmRoundType.a45_70_Govt, FireArmRoundClass.AP);

        Item<Handgun>("Pistol").RoundType = FireArmRoundType.a9_19_Parabellum;
        Mag(Item<FVRFireArmMagazine>("PistolMag"), 15, FireArmRoundClass.FMJ, 15);

        var rifle = Item<LeverActionFirearm>("LeverRifle");
        rifle.RoundType = FireArmRoundType.a45_70_Govt;
        // The tube is a child of the rifle and is flagged integrated; Program's report leaves
        // integrated magazines out.
        rifle.Magazine = Child<FVRFireArmMagazine>(rifle.gameObject, "Tube");
        rifle.Magazine.IsIntegrated = true;
        Mag(rifle.Magazine, 6, FireArmRoundClass.FMJ, 0);
        // Program attaches the suppressor to this mount at index 0.
        rifle.AttachmentMounts.Add(Child<FVRFireArmAttachmentMount>(rifle.gameObject, "MuzzleMount"));
        Item<Suppressor>("Suppressor");

        var derringer = Item<Derringer>("Derringer");
        derringer.RoundType = FireArmRoundType.a45_70_Govt;
        derringer.Barrels.Add(new Derringer.DBarrel());
        derringer.Barrels.Add(new Derringer.DBarrel());

        var backpack = Item<PlayerBackPack>("Backpack");
        // The pack's slots are children of the backpack itself, so they count as the backpack's
        // own slots rather than slots of a nested item.
        for (int i = 0; i < 2; i++) Child<FVRQuickBeltSlot>(backpack.gameObject, "PackSlot" + i);

        BuildPanel();
    }

    /// <summary>The panel prefab of the bundle "ef.savesystem", put together from the project's own scripts.</summary>
    private static void BuildPanel()
    {
        // The panel is an ordinary registered item, so it can be spawned by id. Program leaves
        // this id out of its report.
        var panel = Item<FVRPhysicalObject>("EF.SaveSystem.Panel").gameObject;
        var script = panel.AddComponent<SavePanelScript>();
        script.LevelName = Child<Text>(panel, "LevelName");
        script.ToggleAutoSaveButtonText = Child<Text>(panel, "ToggleAutoSave");
        panel.AddComponent<TempProfileFill>();
        // Two level slots and one player-only slot; slotname becomes the saved file's name, such
        // as SlotA.xml.
        foreach (var (name, playerOnly) in new[] { ("SlotA", false), ("SlotB", false), ("SlotPlayer", true) })
        {
            var slot = Child<SaveSlotScript>(panel, name);
            slot.slotname = name;
            slot.IsPlayerOnly = playerOnly;
            slot.SlotName = Child<Text>(slot.gameObject, "Name");
            slot.Date = Child<Text>(slot.gameObject, "Date");
            slot.LowerPanel = new GameObject("LowerPanel");
            slot.ReadButton = new GameObject("ReadButton");
            slot.TwoStep = new GameObject("TwoStep");
            // Parented under the slot so that they are copied and destroyed with the panel.
            foreach (var part in new[] { slot.LowerPanel, slot.ReadButton, slot.TwoStep }) part.transform.SetParent(slot.transform);
        }
        var loader = Child<LevelLoader>(panel, "LevelLoader");
        loader.UIContentObject = new GameObject("Content");
        loader.UIContentObject.transform.SetParent(loader.transform);
        // The button is a prefab of its own that the loader refers to, not a child of the panel.
        var button = Engine.MakePrefab(new GameObject("LevelButton")).AddComponent<LevelButtonScript>();
        button.TargetMapIcon = Child<Image>(button.gameObject, "Icon");
        button.TargetMapName = Child<Text>(button.gameObject, "Name");
        loader.UIButtonPrefab = button.gameObject;
    }
    #endregion

    #region Actions
    /// <summary>
    /// The dictionary indexer throws for an id that was never registered, and GetComponent gives
    /// null when the prefab lacks T.
    /// </summary>
    public static T Spawn<T>(string id, Vector3 position) where T : FVRPhysicalObject
        => UnityEngine.Object.Instantiate(IM.OD[id].GetGameObject(), position, Quaternion.identity).GetComponent<T>();

    /// <summary>
    /// With the default step, 3 frames advance 0.3 s of game time and 105 frames advance 10.5 s.
    /// </summary>
    public static void RunFrames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++) Engine.RunFrame(deltaTime);
    }

    /// <summary>
    /// First throws when no button has exactly this text, for instance in a scene where the button
    /// is not present.
    /// </summary>
    public static void Press(string wristButton) => WristMenuAPI.Buttons.First(b => b.Text == wristButton).OnClick(WristMenu, new ButtonClickEventArgs());

    /// <summary>Runs frames until the XML file can be read whole; false after ten seconds.
    /// An empty file is left alone: the writer may not hold its lock yet, and opening it then makes the write fail.</summary>
    public static bool WaitForFile(string path)
    {
        // 1000 tries, each sleeping 10 ms, give at least ten seconds of wall time. FileInfo.Length
        // throws for a missing file, and that case is caught and retried.
        for (int i = 0; i < 1000; i++)
        {
            try
            {
                if (new System.IO.FileInfo(path).Length > 0)
                {
                    // Load throws while the writer still holds the file, since it is opened with
                    // FileShare.None, or while the XML is incomplete. Either failure just leads to
                    // another try.
                    new XmlDocument().Load(path);
                    return true;
                }
            }
            catch (Exception) { }
            Engine.RunFrame(0.01f);
            Thread.Sleep(10);
        }
        return false;
    }

    /// <summary>Where a root item is: in a hand, in a player slot, in another item's slot, or on the ground.</summary>
    public static string Where(FVRPhysicalObject item)
    {
        // The hand is checked first, so a held item is reported as held even if it still names a
        // slot.
        if (item.m_hand) return item.m_hand.IsThisTheRightHand ? "in the right hand" : "in the left hand";
        // A slot outside the player's list is named by its parent object, which is the item that
        // carries it, such as the backpack.
        if (item.QuickbeltSlot) return GM.CurrentPlayerBody.QuickbeltSlots.Contains(item.QuickbeltSlot) ? "in player slot " + GM.CurrentPlayerBody.QuickbeltSlots.IndexOf(item.QuickbeltSlot) : "in a slot of " + item.QuickbeltSlot.transform.parent.name;
        return "on the ground at " + item.transform.position;
    }
    #endregion
}
