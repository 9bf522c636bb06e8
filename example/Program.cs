// The example: the host starts the plug-ins, the player saves and loads through the wrist menu's
// save panel, turns autosave on and travels through the panel's level list.
using System;
using System.IO;
using System.Linq;
using FistVR;
using UnityEngine;
using UnityEngine.SceneManagement;
using WELTERIX.SaveLevelSystem;

public static class Program
{
    public static void Main()
    {
        // A folder per process id keeps separate runs from reading each other's saves.
        string config = Path.Combine(Path.GetTempPath(), "sls-example-" + Environment.ProcessId, "BepInEx", "config");
        Host.Start(config);
        Console.WriteLine("1. Plug-ins loaded; saves go under " + config);
        Console.WriteLine("2. In " + SceneManager.GetActiveScene().name + " the wrist buttons are: " + string.Join(", ", Sodalite.Api.WristMenuAPI.Buttons.Select(b => b.Text)));
        // The hideout is loaded directly rather than through the panel; the wrist buttons are
        // printed in both scenes for comparison.
        SceneManager.LoadScene(Host.HideOut);
        Console.WriteLine("   In " + SceneManager.GetActiveScene().name + " the wrist buttons are: " + string.Join(", ", Sodalite.Api.WristMenuAPI.Buttons.Select(b => b.Text)));
        var pistol = Host.Spawn<Handgun>("Pistol", Vector3.zero);
        // Load parents the magazine under the pistol, so the magazine travels with it and is not a
        // root item.
        Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero).Load(pistol);
        GM.CurrentMovementManager.Hands[1].ForceSetInteractable(pistol);
        // Slot 0 of the player's list is the first slot of the four-slot layout.
        Host.Spawn<FVRFireArmMagazine>("PistolMag", Vector3.zero).SetQuickBeltSlot(GM.CurrentPlayerBody.QuickbeltSlots[0]);
        var rifle = Host.Spawn<LeverActionFirearm>("LeverRifle", new Vector3(1, 0, 1));
        Host.Spawn<Suppressor>("Suppressor", Vector3.zero).AttachToMount(rifle.AttachmentMounts[0], false);
        Console.WriteLine("3. In " + SceneManager.GetActiveScene().name + ": pistol in the right hand, magazine in player slot 0, rifle with suppressor on the ground");

        Host.Press("Save&Load");
        Host.RunFrames(3);
        // Single throws unless exactly one panel exists, so pressing the button must have spawned
        // one.
        var panel = UnityEngine.Object.FindObjectsOfType<SavePanelScript>().Single();
        var slots = panel.GetComponentsInChildren<SaveSlotScript>();
        Console.WriteLine("4. Panel " + Host.Where(panel.GetComponent<FVRPhysicalObject>()) + ", level " + panel.LevelName.text + "; slots: " + string.Join(", ", slots.Select(s => s.SlotName.text + " " + s.SlotName.color)));

        // A level slot keeps the items around the player, the player-only slot what the player carries.
        var levelSlot = slots[0];
        var playerSlot = slots.Single(s => s.IsPlayerOnly);
        foreach (var slot in new[] { levelSlot, playerSlot })
        {
            slot.SaveFunction();
            // Files go to config/EF/SLS/SystemDebug/DefaultProfile, then the slot's level folder,
            // or PlayerSuitSavedFiles for the player-only slot, then slotname.xml.
            string file = Path.Combine(config, "EF", "SLS", "SystemDebug", "DefaultProfile", slot.IsPlayerOnly ? "PlayerSuitSavedFiles" : slot.LevelName, slot.slotname + ".xml");
            // Saves may reach disk later than SaveFunction returns, so the example waits for a
            // complete file before it reads the slot's labels.
            Host.WaitForFile(file);
            Host.RunFrames(3);
            Console.WriteLine((slot == levelSlot ? "5. " : "   ") + slot.SlotName.text + " is " + slot.SlotName.color + ", saved " + slot.Date.text + " to " + file);
        }

        // Destroying the pistol also removes the magazine inside it, and destroying the rifle also
        // removes its suppressor, because both are children.
        foreach (var item in new FVRPhysicalObject[] { pistol, rifle, GM.CurrentPlayerBody.QuickbeltSlots[0].CurObject }) UnityEngine.Object.Destroy(item.gameObject);
        levelSlot.ReadFunction();
        playerSlot.ReadFunction();
        Console.WriteLine("6. Read back:");
        // Only root objects are listed, so magazines and attachments show up through the item that
        // holds them; the panel is left out.
        foreach (var item in UnityEngine.Object.FindObjectsOfType<FVRPhysicalObject>().Where(o => !o.transform.parent && o.ObjectWrapper.ItemID != "EF.SaveSystem.Panel"))
        {
            // A gun's integrated tube is skipped, so the lever rifle shows no round count.
            string rounds = item is FVRFireArmMagazine m ? ", " + m.m_numRounds + " rounds" : item is FVRFireArm f && f.Magazine && !f.Magazine.IsIntegrated ? ", magazine with " + f.Magazine.m_numRounds + " rounds" : "";
            string attached = string.Concat(item.AttachmentMounts.SelectMany(mount => mount.AttachmentsList).Select(a => ", with " + a.ObjectWrapper.ItemID));
            Console.WriteLine("   " + item.ObjectWrapper.ItemID + " " + Host.Where(item) + rounds + attached);
        }

        panel.toggleautosave();
        // 105 frames of 0.1 s let 10.5 s of game time pass after autosave is toggled.
        Host.RunFrames(105);
        string autosave = Path.Combine(config, "EF", "SLS", "SystemDebug", "DefaultProfile", levelSlot.LevelName, "AutoSave.xml");
        // WaitForFile gives false if no readable autosave appears within about ten seconds.
        Console.WriteLine("7. Autosave is " + panel.ToggleAutoSaveButtonText.color + "; written: " + Host.WaitForFile(autosave) + " at " + autosave);
        var button = panel.GetComponentsInChildren<LevelButtonScript>().First();
        button.Select();
        panel.GetComponentInChildren<LevelLoader>().LoadLevel();
        Console.WriteLine("   Chose " + button.TargetMapName.text + " in the panel's level list; active level: " + SceneManager.GetActiveScene().name);
    }
}
