/*
 * Tests the Save&Load wrist-menu button and the autosave behaviour around it. The button is added
 * once per level and not in the main menu, and pressing it puts the panel in the left hand. Timed
 * autosave waits several frames and writes nothing while the wrist menu is open or after a scene
 * load. Leaving a level can save, the cleanup actions can be blocked, and the debug handlers
 * switch autosave on, load the autosave and write a player-only save.
 */
using System.IO;
using System.Linq;
using FistVR;
using Sodalite;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using WELTERIX.BepInPlug.SaveLevelSystem;
using Xunit;

public class WristMenuTests
{
    [Fact]
    public void EnteringALevelAddsTheButtonOnceButNotInTheMainMenu()
    {
        World.Begin();
        // After the button is removed, loading the main menu again must not add it.
        SceneManager.LoadScene("MainMenu3");
        SaveLevelSystemPlugin.RemoveSLButton();
        SceneManager.LoadScene("MainMenu3");
        Assert.DoesNotContain(WristMenuAPI.Buttons, b => b.Text == "Save&Load");

        // Two level loads in a row still leave one button, not two.
        SceneManager.LoadScene(World.Level);
        SceneManager.LoadScene("Other");
        Assert.Single(WristMenuAPI.Buttons, b => b.Text == "Save&Load");

        SaveLevelSystemPlugin.RemoveSLButton();
        Assert.DoesNotContain(WristMenuAPI.Buttons, b => b.Text == "Save&Load");
    }

    [Fact]
    public void TheButtonSpawnsThePanelInTheLeftHandWhenItIsRegistered()
    {
        World.Begin();
        var panel = World.OpenPanel().GetComponent<FVRPhysicalObject>();
        // The panel goes to Hand(0), the left hand, and that hand is recorded as holding it.
        Assert.Same(panel, World.Hand(0).CurrentInteractable);
        Assert.Same(World.Hand(0), panel.m_hand);

        var entry = IM.OD["EF.SaveSystem.Panel"];
        // With the panel's entry removed from IM.OD, a second press spawns no new panel; the entry
        // is put back afterwards so later tests can open it.
        IM.OD.Remove(entry.ItemID);
        try
        {
            Host.Press("Save&Load");
            Assert.Single(Object.FindObjectsOfType<SavePanelScript>());
        }
        finally
        {
            IM.OD[entry.ItemID] = entry;
        }
    }

    [Fact]
    public void TimedAutosaveWritesOverFramesAfterTheDelayUnlessPausedOrReset()
    {
        World.Begin();
        // The 59 loose magazines plus two held pistols under a parent object make the 61 items
        // expected in the file, so held items are saved even when they are not roots.
        for (int i = 0; i < 59; i++) Host.Spawn<FVRFireArmMagazine>("PistolMag", new Vector3(i, 0, 0));
        var rack = new GameObject("Rack");
        for (int i = 0; i < 2; i++)
        {
            var pistol = Host.Spawn<Handgun>("Pistol", Vector3.zero);
            pistol.transform.SetParent(rack.transform);
            World.Hand(i).ForceSetInteractable(pistol);
        }
        SaveLevelSystemPlugin.SetAutoSaveProperty(false, true, false, 1f, "SystemDebug", "DefaultProfile", World.Level, "Timed", true, true, 4000f);
        // Timed autosave is switched on for the file named Timed, and GetAutoSaveStat reports it.
        Assert.True(SaveLevelSystemPlugin.GetAutoSaveStat());
        string file = World.File("Timed");

        // At a 0.25 step, five frames go by without a file and the sixth produces it, holding all
        // 61 items.
        Host.RunFrames(5, 0.25f);
        World.Flush();
        Assert.False(File.Exists(file));
        Host.RunFrames(1, 0.25f);
        Assert.Equal(61, World.Read(file).Items.Count);
        File.Delete(file);

        // While the wrist menu is open on a hand, twelve frames write nothing; after it closes,
        // four frames are enough for the file to appear.
        Host.WristMenu.ActivateOnHand(World.Hand(0));
        Host.RunFrames(12, 0.25f);
        World.Flush();
        Assert.False(File.Exists(file));
        Host.WristMenu.Deactivate();
        Host.RunFrames(4, 0.25f);
        World.Read(file);
        File.Delete(file);

        // Loading the level again switches autosave off, so nothing is written in the next twelve
        // frames.
        SceneManager.LoadScene(World.Level);
        Assert.False(SaveLevelSystemPlugin.GetAutoSaveStat());
        Host.RunFrames(12, 0.25f);
        World.Flush();
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void LeavingSavesWhenSetAndCleanupIsBlockedWhenDisabled()
    {
        World.Begin();
        string file = World.File("Quit");
        foreach (var leave in new System.Action[] { Host.WristMenu.QuitToDesktop, Host.WristMenu.ReloadScene, Host.WristMenu.ReturnToMainMenu })
        {
            SceneManager.LoadScene(World.Level);
            Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
            // The first flag makes leaving save; quitting, reloading and returning to the menu
            // each write the one magazine.
            SaveLevelSystemPlugin.SetAutoSaveProperty(true, false, false, 1f, "SystemDebug", "DefaultProfile", World.Level, "Quit", true, true, 4000f);
            leave();
            Assert.Single(World.Read(file).Items);
            File.Delete(file);
        }
        Assert.Equal("MainMenu3", SceneManager.GetActiveScene().name);
        // The fresh scene load cleared that setting, so this reload writes nothing.
        SceneManager.LoadScene(World.Level);
        Host.WristMenu.ReloadScene();
        World.Flush();
        Assert.False(File.Exists(file));

        Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero).ForceEmpty();
        Host.Spawn<Handgun>("Pistol", Vector3.zero);
        // With the third flag set, none of the three cleanups removes the empty magazine or the
        // pistol.
        SaveLevelSystemPlugin.SetAutoSaveProperty(false, false, true, 1f, "SystemDebug", "DefaultProfile", World.Level, "Quit", true, true, 4000f);
        Host.WristMenu.CleanUpScene_Empties();
        Host.WristMenu.CleanUpScene_AllMags();
        Host.WristMenu.CleanUpScene_Guns();
        Assert.Equal(2, World.Roots().Count);

        SaveLevelSystemPlugin.SetAutoSaveProperty(false, false, false, 1f, "SystemDebug", "DefaultProfile", World.Level, "Quit", true, true, 4000f);
        // With that flag cleared, the empties cleanup takes the empty magazine and the guns
        // cleanup takes the pistol.
        Host.WristMenu.CleanUpScene_Empties();
        Assert.Single(World.Roots());
        Host.WristMenu.CleanUpScene_Guns();
        Assert.Empty(World.Roots());
    }

    [Fact]
    public void DebugHandlersTurnAutosaveOnLoadTheAutosaveAndSaveThePlayer()
    {
        World.Begin();
        var args = new ButtonClickEventArgs();
        // This handler turns autosave on, and afterwards the magazine cleanup leaves the loose
        // magazine alive, which Unity's bool check reports as true.
        SaveLevelSystemPlugin.ReadObjectsButton(null, args);
        Assert.True(SaveLevelSystemPlugin.GetAutoSaveStat());
        var loose = Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
        Host.WristMenu.CleanUpScene_AllMags();
        Assert.True(loose);

        World.Hand(1).ForceSetInteractable(Host.Spawn<Handgun>("Pistol", Vector3.zero));
        // After 52 frames the autosave file exists.
        Host.RunFrames(52);
        World.Read(World.File("AutoSave"));
        World.Flush();
        Object.Destroy(loose.gameObject);
        // This handler brings the destroyed magazine back from the autosave, leaving two roots
        // with the pistol held again.
        SaveLevelSystemPlugin.SaveObjectsButton(null, args);
        Assert.Equal(2, World.Roots().Count);
        Assert.True(World.One<Handgun>("Pistol").IsHeld);

        // The player-only handler writes WristSave with just the held pistol.
        SaveLevelSystemPlugin.SaveObjectsButtonOnlyPlayer(null, args);
        Assert.Equal(new[] { "Pistol" }, World.Read(World.File("WristSave")).Items.Select(i => i.ItemID));
    }
}
