/*
 * Exercises SaveObjects, ReadObjects and IsSavedFileValid end to end. It checks where a save lands
 * and how validity is reported, and how reading rebuilds items in hands, belt slots, backpack
 * slots and gun mounts. It also checks which items a save leaves out, that a scene read leaves
 * held items alone while a player read restores the quickbelt preset, and that reading rehooks
 * BetterHands mag palming. The two booleans after the save name pick player items and scene items,
 * as the Player and Scene files show, and an optional last number limits distance.
 */
using System.Linq;
using BepInEx.Bootstrap;
using FistVR;
using UnityEngine;
using WELTERIX.BepInPlug.SaveLevelSystem;
using Xunit;
using static FistVR.FireArmRoundClass;

public class SaveLoadTests
{
    /// <summary>
    /// These match the fixed folder names World.File puts in every path, so the files World.File
    /// finds are the ones these calls write.
    /// </summary>
    const string Mod = "SystemDebug", Profile = "DefaultProfile";

    [Fact]
    public void SavingAHeldItemWritesAFileThatIsFound()
    {
        World.Begin();
        World.Hand(1).ForceSetInteractable(Host.Spawn<Handgun>("Pistol", Vector3.zero));

        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Held", true, false);

        var info = World.Read(World.File("Held"));
        // A saved name is valid and its out path equals World.File's path; a name never saved
        // gives false and an empty path.
        Assert.True(SaveLevelSystemPlugin.IsSavedFileValid(Mod, Profile, World.Level, "Held", out string path));
        Assert.Equal(World.File("Held"), path);
        Assert.Equal("Pistol", info.Items.Single().ItemID);
        Assert.False(SaveLevelSystemPlugin.IsSavedFileValid(Mod, Profile, World.Level, "Other", out path));
        Assert.Equal("", path);
    }

    [Fact]
    public void ReadingPutsEachItemBackWhereItWas()
    {
        World.Begin();
        var pistol = Host.Spawn<Handgun>("Pistol", Vector3.zero);
        var loaded = Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
        World.Fill(loaded, JHP, FMJ, AP);
        // The loaded magazine becomes a child of the pistol, so it is not a root and is restored
        // through the gun.
        loaded.Load(pistol);
        World.Hand(1).ForceSetInteractable(pistol);
        var spare = Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
        World.Fill(spare, Tracer);
        spare.SetQuickBeltSlot(World.PlayerSlot(2));
        var pack = Host.Spawn<PlayerBackPack>("Backpack", new Vector3(1, 0, 0));
        Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero).SetQuickBeltSlot(PackSlots(pack)[1]);

        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Trip", true, true);
        World.Read(World.File("Trip"));
        World.Flush();
        SaveLevelSystemPlugin.ReadObjects(Mod, Profile, World.Level, "Trip");

        // Four roots after reading: the pistol, the spare magazine on player slot 2, the backpack
        // and the magazine in the pack's second slot; the pistol's own magazine is its child and
        // is not counted.
        Assert.Equal(4, World.Roots().Count);
        var newPistol = World.One<Handgun>("Pistol");
        Assert.NotSame(pistol, newPistol);
        Assert.Same(newPistol, World.Hand(1).CurrentInteractable);
        Assert.Equal(new[] { JHP, FMJ, AP }, World.Rounds(newPistol.Magazine));
        // The magazine is parented to the new pistol and keeps its JHP, FMJ, AP order.
        Assert.Same(newPistol.transform, newPistol.Magazine.transform.parent);
        var mags = World.Roots().OfType<FVRFireArmMagazine>().ToList();
        Assert.Equal(new[] { Tracer }, World.Rounds(mags.Single(m => m.QuickbeltSlot == World.PlayerSlot(2))));
        var newPack = World.One<PlayerBackPack>("Backpack");
        Assert.Equal(new Vector3(1, 0, 0), newPack.transform.position);
        // The pack's first slot stays empty and its second holds one of the restored root
        // magazines, so slot indices survive the round trip.
        Assert.Null(PackSlots(newPack)[0].CurObject);
        Assert.Contains(PackSlots(newPack)[1].CurObject, mags);
    }

    /// <summary>
    /// Slots come in GetComponentsInChildren order, which is what indices 0 and 1 refer to in both
    /// the saved and the rebuilt pack.
    /// </summary>
    static FVRQuickBeltSlot[] PackSlots(PlayerBackPack pack) => pack.GetComponentsInChildren<FVRQuickBeltSlot>();

    [Fact]
    public void SavingWritesStateAndLeavesOutBlacklistedAndFarItems()
    {
        World.Begin();
        var pistol = Host.Spawn<Handgun>("Pistol", Vector3.zero);
        pistol.Chamber.SetRound(World.Round(FireArmRoundType.a9_19_Parabellum, JHP), false);
        pistol.FlagDic["Safety"] = "On";
        pistol.FlagList.Add("Burst");
        World.Hand(0).ForceSetInteractable(pistol);
        var rifle = Host.Spawn<LeverActionFirearm>("LeverRifle", new Vector3(2, 0, 0));
        Host.Spawn<Suppressor>("Suppressor", Vector3.zero).AttachToMount(rifle.AttachmentMounts[0], false);
        // An item with this ID is left out of every save below; the derringer at x 50 lies beyond
        // the distance of 10 passed to each save, while the rifle at x 2 lies within it.
        Host.Spawn<FVRPhysicalObject>("EF.SaveSystem.Panel", Vector3.zero);
        Host.Spawn<Derringer>("Derringer", new Vector3(50, 0, 0));

        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "All", true, true, 10f);
        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Player", true, false, 10f);
        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Scene", false, true, 10f);

        var all = World.Read(World.File("All"));
        // Pistol first and rifle second; neither the panel item nor the derringer is written.
        Assert.Equal(new[] { "Pistol", "LeverRifle" }, all.Items.Select(i => i.ItemID));
        var p = all.Items[0];
        // Hand(0) is recorded as the left hand.
        Assert.Equal(WELTERIX.SaveLevelSystem.SaveObject_HandleMode.LeftHand, p.HandleMode);
        // The chambered JHP round is stored as its integer class, under the field name as spelled
        // in the format.
        Assert.Equal(new[] { (int)JHP }, p.FireArm_LoadedRoundsInChanmers);
        Assert.Equal("On", p.Flags.Single(f => f.K == "Safety").V);
        Assert.Equal(new[] { "Burst" }, p.FireArm_Flags);
        var suppressor = all.Items[1].Attachments.Single();
        // The suppressor is nested under the rifle's record with mount index 0 and tree level 1,
        // not written as a separate item.
        Assert.Equal(("Suppressor", 0, 1), (suppressor.ItemID, suppressor.Attachment_MountAttachedTo, suppressor.TreeLevel));
        // With no magazine inserted, the rifle's magazine field is null.
        Assert.Null(all.Items[1].FireArm_Mag);
        // With the same distance limit, the player-only save keeps just the held pistol and the
        // scene-only save just the rifle.
        Assert.Equal(new[] { "Pistol" }, World.Read(World.File("Player")).Items.Select(i => i.ItemID));
        Assert.Equal(new[] { "LeverRifle" }, World.Read(World.File("Scene")).Items.Select(i => i.ItemID));
    }

    [Fact]
    public void ReadingReplacesOnlyTheSavedKindsAndRestoresTheQuickbeltPreset()
    {
        World.Begin();
        var held = Host.Spawn<Handgun>("Pistol", Vector3.zero);
        held.Chamber.SetRound(World.Round(FireArmRoundType.a9_19_Parabellum, JHP), false);
        World.Hand(1).ForceSetInteractable(held);
        var rifle = Host.Spawn<LeverActionFirearm>("LeverRifle", Vector3.zero);
        Host.Spawn<Suppressor>("Suppressor", Vector3.zero).AttachToMount(rifle.AttachmentMounts[0], false);
        var fired = Host.Spawn<FVRFireArmRound>("9mm_FMJ", Vector3.zero);
        // A spent round lies in the scene; after the scene read no loose round remains at the
        // root.
        fired.FiredRenderer.enabled = true;
        Host.Round("12g_Buckshot", FireArmRoundType.a12g_Shotgun, Buckshot);
        // The shotgun prefab is given a round type and two barrels before spawning, and only the
        // first barrel is loaded.
        var prefab = Host.Item<BreakActionWeapon>("Shotgun");
        prefab.RoundType = FireArmRoundType.a12g_Shotgun;
        prefab.Barrels = new[] { new BreakActionWeapon.BreakActionBarrel(), new BreakActionWeapon.BreakActionBarrel() };
        var shotgun = Host.Spawn<BreakActionWeapon>("Shotgun", Vector3.zero);
        shotgun.Barrels[0].Chamber.SetRound(World.Round(FireArmRoundType.a12g_Shotgun, Buckshot), false);
        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Scene", false, true);
        SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Player", true, false);
        World.Read(World.File("Scene"));
        World.Read(World.File("Player"));
        World.Flush();
        // Reading a name with no file leaves the same four objects, in the same order.
        SaveLevelSystemPlugin.ReadObjects(Mod, Profile, World.Level, "Missing");
        Assert.Equal(new FVRPhysicalObject[] { held, rifle, fired, shotgun }, World.Roots());

        SaveLevelSystemPlugin.ReadObjects(Mod, Profile, World.Level, "Scene");
        // The scene read keeps the held pistol instance but swaps the rifle and the shotgun for
        // new ones.
        Assert.Same(held, World.One<Handgun>("Pistol"));
        var newRifle = World.One<LeverActionFirearm>("LeverRifle");
        Assert.NotSame(rifle, newRifle);
        // The restored suppressor's curMount points back at the mount whose list holds it.
        Assert.Same(newRifle.AttachmentMounts[0], newRifle.AttachmentMounts[0].AttachmentsList.Single().curMount);
        Assert.Empty(World.Roots().OfType<FVRFireArmRound>());
        var newShotgun = World.One<BreakActionWeapon>("Shotgun");
        Assert.NotSame(shotgun, newShotgun);
        Assert.Equal(Buckshot, newShotgun.Barrels[0].Chamber.GetRound().RoundClass);
        // The empty second barrel stays empty after reading.
        Assert.False(newShotgun.Barrels[1].Chamber.IsFull);

        // Preset 1 is applied first, so the player read visibly puts back preset 0, whose belt has
        // four slots.
        GM.Options.QuickbeltOptions.QuickbeltPreset = 1;
        GM.CurrentPlayerBody.ConfigureQuickbelt(1);
        SaveLevelSystemPlugin.ReadObjects(Mod, Profile, World.Level, "Player");
        Assert.Equal(0, GM.Options.QuickbeltOptions.QuickbeltPreset);
        Assert.Equal(4, GM.CurrentPlayerBody.QuickbeltSlots.Count);
        var newHeld = World.One<Handgun>("Pistol");
        Assert.NotSame(held, newHeld);
        Assert.Equal(new[] { JHP }, newHeld.GetChamberRoundList());
        // Reading the player file leaves scene items, such as the new rifle, in place.
        Assert.Same(newRifle, World.One<LeverActionFirearm>("LeverRifle"));
    }

    [Fact]
    public void ReadingUnhooksMagPalmingAndHooksItAgainWithFreshHandSlots()
    {
        World.Begin();
        // One frame lets the loaded plugin start before its private MagPalm field is read by
        // reflection.
        Chainloader.LoadPlugins(typeof(BetterHands.Plugin));
        Host.RunFrames(1);
        try
        {
            var magPalm = (BetterHands.MagPalming.MagPalm)typeof(BetterHands.Plugin).GetField("_magPalm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Chainloader.PluginInfos["maiq.BetterHands"].Instance);
            // Before reading, the hand slots sit at indices 4 and 5, right after the four slots of
            // preset 0.
            Assert.Equal(new[] { 4, 5 }, magPalm.HandSlots);
            SaveLevelSystemPlugin.SaveObjects(Mod, Profile, World.Level, "Palm", true, false);
            World.Read(World.File("Palm"));
            // A different preset is set, so the read must rebuild the belt.
            GM.Options.QuickbeltOptions.QuickbeltPreset = 1;

            SaveLevelSystemPlugin.ReadObjects(Mod, Profile, World.Level, "Palm");

            Assert.True(magPalm.Hooked);
            // After reading, the hand slots move to 0 and 1 with the right hand first, and the
            // list holds six player slots: the two hands plus the four restored belt slots.
            Assert.Equal(new[] { 0, 1 }, magPalm.HandSlots);
            Assert.Equal(GM.CurrentPlayerBody.RightHand.name, magPalm.QBList[0].name);
            Assert.Equal(GM.CurrentPlayerBody.LeftHand.name, magPalm.QBList[1].name);
            Assert.All(magPalm.QBList, slot => Assert.True(slot.IsPlayer));
            Assert.Equal(6, magPalm.QBList.Count);

            // A null entry in the belt list must not stop the read from hooking mag palming again.
            GM.CurrentPlayerBody.QuickbeltSlots.Add(null);
            SaveLevelSystemPlugin.ReadObjects(Mod, Profile, World.Level, "Palm");
            Assert.True(magPalm.Hooked);
        }
        finally
        {
            // Cleanup removes the null, the plugin and every slot not parented to the torso, so
            // later tests do not inherit them.
            GM.CurrentPlayerBody.QuickbeltSlots.Remove(null);
            Object.Destroy(Chainloader.PluginInfos["maiq.BetterHands"].Instance);
            Chainloader.PluginInfos.Remove("maiq.BetterHands");
            foreach (var slot in GM.CurrentPlayerBody.QuickbeltSlots.Where(s => s.transform.parent != GM.CurrentPlayerBody.Torso).ToList())
            {
                GM.CurrentPlayerBody.QuickbeltSlots.Remove(slot);
                Object.Destroy(slot.gameObject);
            }
        }
    }

    [Fact]
    public void ConfiguringTheQuickbeltGivesThePlayerThePresetsSlots()
    {
        World.Begin();
        var mag = Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
        mag.SetQuickBeltSlot(World.PlayerSlot(3));
        GM.Options.QuickbeltOptions.QuickbeltHandedness = 1;
        // A null at the front and a magazine in slot 3 must not survive the reconfigure.
        GM.CurrentPlayerBody.QuickbeltSlots.Insert(0, null);

        SaveLevelSystemPlugin.ForBH_ConfigureQuickbelt(1);

        var slots = GM.CurrentPlayerBody.QuickbeltSlots;
        // Preset 1 with handedness 1 gives two torso slots at x 0.15 and 0.05, rounded to three
        // places. The null is gone, the magazine is released, and no slot is left under a
        // QuickbeltLayout object.
        Assert.Equal(2, slots.Count);
        Assert.All(slots, s => Assert.Same(GM.CurrentPlayerBody.Torso, s.transform.parent));
        Assert.Equal(new[] { 0.15f, 0.05f }, slots.Select(s => (float)System.Math.Round(s.transform.localPosition.x, 3)));
        Assert.Null(mag.QuickbeltSlot);
        Assert.Empty(Object.FindObjectsOfType<FVRQuickBeltSlot>().Where(s => s.transform.parent && s.transform.parent.name.StartsWith("QuickbeltLayout")));
    }
}
