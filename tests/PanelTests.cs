/*
 * Drives the save panel opened from the wrist button and checks what it shows and does. It covers
 * the level label and autosave colour, reading back the autosave and the player-only wrist save,
 * and each save slot's write, read and status display. It also checks the level list that offers
 * levels of the other game mode, and the plugin's bundle registration. Each check of a written
 * file first calls World.Read, which waits for the file, and then World.Flush, so no queued write
 * is still pending when the test destroys objects or reads them back.
 */
using System.IO;
using System.Linq;
using Atlas;
using FistVR;
using UnityEngine;
using UnityEngine.SceneManagement;
using WELTERIX.BepInPlug.GameManager;
using WELTERIX.BepInPlug.SaveLevelSystem;
using WELTERIX.SaveLevelSystem;
using Xunit;

public class PanelTests
{
    [Fact]
    public void ThePanelShowsTheLevelTogglesAutosaveAndReadsItsFiles()
    {
        World.Begin();
        // Cleared first so the next assertion shows that opening the panel sets the profile to
        // "Debug".
        EFGameManager.CurPlayerProfile = "";
        var panel = World.OpenPanel();
        Assert.Equal("Debug", EFGameManager.CurPlayerProfile);
        Assert.Equal(World.Level, panel.LevelName.text);
        // Red marks autosave as off; the first toggle below turns it green and the second turns it
        // red again, each checked two frames after the press.
        Assert.Equal(Color.red, panel.ToggleAutoSaveButtonText.color);

        var mag = Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
        panel.toggleautosave();
        Host.RunFrames(2);
        Assert.Equal(Color.green, panel.ToggleAutoSaveButtonText.color);
        // A hundred frames give autosave time to write the AutoSave file in the level folder.
        Host.RunFrames(100);
        World.Read(World.File("AutoSave"));
        World.Flush();
        Object.Destroy(mag.gameObject);
        // With the saved magazine destroyed, reading the autosave must leave exactly one magazine,
        // so the file's copy came back and nothing was doubled.
        panel.readautosave();
        Assert.Single(World.Roots().OfType<FVRFireArmMagazine>());
        panel.toggleautosave();
        Host.RunFrames(2);
        Assert.Equal(Color.red, panel.ToggleAutoSaveButtonText.color);

        World.Hand(1).ForceSetInteractable(Host.Spawn<Handgun>("Pistol", Vector3.zero));
        // No WristSave file exists yet in this fresh folder, so this first read only has to return
        // without throwing.
        panel.readoldfile();
        SaveLevelSystemPlugin.SaveObjectsButtonOnlyPlayer(null, null);
        World.Read(World.File("WristSave"));
        World.Flush();
        // The flag is added after the save, so its absence after the next read shows the held
        // pistol was replaced from the file.
        World.Hand(1).CurrentInteractable.GetComponent<Handgun>().FlagList.Add("Changed");
        panel.readoldfile();
        Assert.Empty(World.One<Handgun>("Pistol").FlagList);
    }

    [Fact]
    public void ASlotSavesReadsAndShowsItsFile()
    {
        World.Begin();
        var slots = World.OpenPanel().GetComponentsInChildren<SaveSlotScript>();
        var slot = slots[0];
        // Single fails unless exactly one slot is marked player-only.
        var player = slots.Single(s => s.IsPlayerOnly);
        // An unused slot shows a red name, a hidden read button and an empty date.
        Assert.Equal((Color.red, false, ""), (slot.SlotName.color, slot.ReadButton.activeSelf, slot.Date.text));

        var mag = Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero);
        World.Hand(1).ForceSetInteractable(Host.Spawn<Handgun>("Pistol", Vector3.zero));
        slot.SaveFunction();
        player.SaveFunction();
        // The plain slot stores only the loose magazine, and the player slot stores only the held
        // pistol, in its own PlayerSuitSavedFiles folder instead of the level folder.
        Assert.Equal(new[] { "PistolMag" }, World.Read(World.File(slot.slotname)).Items.Select(i => i.ItemID));
        Assert.Equal(new[] { "Pistol" }, World.Read(World.File(player.slotname, "PlayerSuitSavedFiles")).Items.Select(i => i.ItemID));
        World.Flush();
        slot.RefreshMyStat();
        // After RefreshMyStat a used slot turns green, shows its read button and prints the file's
        // LastWriteTime.
        Assert.Equal((Color.green, true, new FileInfo(World.File(slot.slotname)).LastWriteTime.ToString()), (slot.SlotName.color, slot.ReadButton.activeSelf, slot.Date.text));

        Object.Destroy(mag.gameObject);
        slot.ReadFunction();
        Assert.Single(World.Roots().OfType<FVRFireArmMagazine>());
        // The player slot is read after switching scene and still puts the pistol back into a
        // hand.
        SceneManager.LoadScene("Elsewhere");
        player.ReadFunction();
        Assert.True(World.One<Handgun>("Pistol").IsHeld);

        slot.SetTwoStepActive(true);
        slot.SetLowerPanelActive(false);
        Assert.Equal((true, false), (slot.TwoStep.activeSelf, slot.LowerPanel.activeSelf));
    }

    static void AddLevels()
    {
        // Once the list holds more than two entries this returns, so a later theory case does not
        // add the same three levels again.
        if (AtlasPlugin.CustomSceneInfos.Count > 2) return;
        AtlasPlugin.CustomSceneInfos.Add(new CustomSceneInfo { DisplayName = "Bunker", SceneName = "EF_Bunker", GameMode = "EF.HideOut", ThumbnailSprite = new Sprite() });
        AtlasPlugin.CustomSceneInfos.Add(new CustomSceneInfo { DisplayName = "Port", SceneName = "EF_Port", GameMode = "EF.BattleField", ThumbnailSprite = new Sprite() });
        // This entry belongs to another game mode and appears in neither case's offered list.
        AtlasPlugin.CustomSceneInfos.Add(new CustomSceneInfo { DisplayName = "Other mode", SceneName = "Other", GameMode = "Sandbox" });
    }

    [Theory]
    [InlineData(Host.HideOut, "Factory,Port", "EF_Port")]
    [InlineData(Host.BattleField, "Hideout,Bunker", "EF_Bunker")]
    public void TheLevelListOffersTheOtherKindAndLoadsTheChosenLevel(string from, string offered, string chosen)
    {
        AddLevels();
        World.Begin(from);
        Assert.Equal(from == Host.HideOut, EFGameManager.IsInHideOut);
        var loader = World.OpenPanel().GetComponentInChildren<LevelLoader>();
        // The buttons appear on the sixth frame: none exist after five, and one more frame builds
        // them.
        Host.RunFrames(5);
        Assert.Empty(loader.GetComponentsInChildren<LevelButtonScript>());
        Host.RunFrames(1);
        var buttons = loader.GetComponentsInChildren<LevelButtonScript>();
        Assert.Equal(offered, string.Join(",", buttons.Select(b => b.TargetMapName.text)));
        // Each button's icon must be the very sprite object of the scene info with the same
        // display name.
        Assert.All(buttons, b => Assert.Same(AtlasPlugin.CustomSceneInfos.Single(i => i.DisplayName == b.TargetMapName.text).ThumbnailSprite, b.TargetMapIcon.sprite));

        // With no button selected, loading leaves the starting scene active.
        loader.LoadLevel();
        Assert.Equal(from, SceneManager.GetActiveScene().name);
        buttons[1].Select();
        loader.LoadLevel();
        Assert.Equal(chosen, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ThePluginRegistersItsBundleWithOtherLoader()
    {
        World.Begin();
        var folder = Path.GetDirectoryName(typeof(EscapeFrame_SaveSystemPlugin).Assembly.Location);
        // DirectLoads must hold an entry equal, element by element, to this array, whose first
        // item is the folder the plugin's assembly was loaded from.
        Assert.Contains(new[] { folder, "Ax.EscapeFrame_SaveSystem", "", "ef.savesystem", "", "" }, OtherLoader.OtherLoader.DirectLoads);
    }
}
