/*
 * Shared test helpers that build on static state, which is why parallel test runs are turned off.
 * Begin starts the host in a new temporary config folder, resets the quickbelt options, loads the
 * level and builds the preset 0 belt. File derives save paths from that folder, Read waits for a
 * file and then parses it, and Flush waits for queued writes. The remaining helpers find root
 * objects, read or fill magazines, and open the save panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EF.Essential.Tools;
using FistVR;
using UnityEngine.SceneManagement;
using WELTERIX.BepInPlug.EFThread;
using WELTERIX.SaveLevelSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts in a fresh level with its own config folder, through the example's host.</summary>
static class World
{
    public const string Level = "TestLevel";
    /// <summary>
    /// Set by Begin; File and Flush build on it, so Begin must run first in every test.
    /// </summary>
    public static string Config;

    public static void Begin(string level = Level)
    {
        // A new GUID per call keeps files from earlier tests out of sight.
        Config = Path.Combine(Path.GetTempPath(), "sls-tests", Guid.NewGuid().ToString("N"));
        Host.Start(Config);
        GM.Options.QuickbeltOptions.QuickbeltPreset = 0;
        GM.Options.QuickbeltOptions.QuickbeltHandedness = 0;
        SceneManager.LoadScene(level);
        // Configured after the scene load, so each test starts with preset 0's slots.
        GM.CurrentPlayerBody.ConfigureQuickbelt(0);
    }

    public static FVRQuickBeltSlot PlayerSlot(int index) => GM.CurrentPlayerBody.QuickbeltSlots[index];
    public static FVRViveHand Hand(int index) => GM.CurrentMovementManager.Hands[index];

    /// <summary>
    /// For example File("Trip") joins Config, EF, SLS, SystemDebug, DefaultProfile, TestLevel and
    /// Trip.xml; player-only saves pass another folder.
    /// </summary>
    public static string File(string name, string folder = Level) => Path.Combine(Config, "EF", "SLS", "SystemDebug", "DefaultProfile", folder, name + ".xml");

    public static SaveInfomation Read(string path)
    {
        Assert.True(Host.WaitForFile(path), "not written: " + path);
        return XMLHelper.ReadXML<SaveInfomation>(path);
    }

    /// <summary>Waits until every write queued so far is done (the writer keeps the queue's order).</summary>
    public static void Flush()
    {
        string flush = Path.Combine(Config, "flush.xml");
        Directory.CreateDirectory(Config);
        // The old marker is removed so only this call's write can end the wait. The length check
        // skips a file that exists but has not been written yet, and the wait gives up after 10000
        // ms.
        System.IO.File.Delete(flush);
        EFThreadPlugin.QueueStoreXML(Config + Path.DirectorySeparatorChar, "flush", new SaveInfomation());
        Assert.True(SpinWait.SpinUntil(() => System.IO.File.Exists(flush) && new FileInfo(flush).Length > 0, 10000));
    }

    /// <summary>
    /// Only unparented objects count, so magazines inside guns and mounted attachments are left
    /// out.
    /// </summary>
    public static List<FVRPhysicalObject> Roots() => UnityEngine.Object.FindObjectsOfType<FVRPhysicalObject>().Where(o => !o.transform.parent).ToList();

    public static T One<T>(string id) where T : FVRPhysicalObject => Roots().OfType<T>().Single(o => o.ObjectWrapper.ItemID == id);

    public static FVRFireArmRound Round(FireArmRoundType type, FireArmRoundClass roundClass) => AM.GetRoundSelfPrefab(type, roundClass).GetGameObject().GetComponent<FVRFireArmRound>();

    /// <summary>
    /// Only the first m_numRounds entries are loaded, and they are read in the order Fill added
    /// them.
    /// </summary>
    public static List<FireArmRoundClass> Rounds(FVRRoundHolder mag) => mag.LoadedRounds.Take(mag.m_numRounds).Select(r => r.LR_Class).ToList();

    public static void Fill(FVRFireArmMagazine mag, params FireArmRoundClass[] rounds)
    {
        mag.ForceEmpty();
        foreach (var r in rounds) mag.AddRound(r, false, false);
    }

    public static SavePanelScript OpenPanel()
    {
        Host.Press("Save&Load");
        // Two frames after the button press the panel exists; Single fails unless exactly one
        // does.
        Host.RunFrames(2);
        return UnityEngine.Object.FindObjectsOfType<SavePanelScript>().Single();
    }
}
