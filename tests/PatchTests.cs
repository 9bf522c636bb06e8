/*
 * Checks that round classes held by a lever-action rifle's second chamber and magazine, a GP25
 * launcher mounted on it, and a derringer's barrels go into a separate patch file and are restored
 * on read. The patch file is named after the save with a _DP suffix. The GP25 prefab gets its
 * component and round type before spawning, so the spawned launcher has a chamber for the
 * registered 40mm round.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using WELTERIX.BepInPlug.SaveLevelSystem;
using Xunit;
using static FistVR.FireArmRoundClass;

public class PatchTests
{
    [Fact]
    public void SpecialWeaponAmmoGoesToThePatchFileAndComesBack()
    {
        World.Begin();
        var rifle = Host.Spawn<LeverActionFirearm>("LeverRifle", Vector3.zero);
        rifle.Chamber2.SetRound(World.Round(FireArmRoundType.a45_70_Govt, AP), false);
        World.Fill(rifle.Magazine, FMJ, AP, FMJ);
        Host.Round("40mm_Grenade", FireArmRoundType.a40_46_Grenade, FMJ);
        Host.Item<FVRFireArmAttachment>("GP25").gameObject.AddComponent<GP25>().RoundType = FireArmRoundType.a40_46_Grenade;
        var launcher = Host.Spawn<FVRFireArmAttachment>("GP25", Vector3.zero);
        launcher.AttachToMount(rifle.AttachmentMounts[0], false);
        launcher.GetComponent<GP25>().Chamber.SetRound(World.Round(FireArmRoundType.a40_46_Grenade, FMJ), false);
        var derringer = Host.Spawn<Derringer>("Derringer", Vector3.zero);
        derringer.Barrels[0].Chamber.SetRound(World.Round(FireArmRoundType.a45_70_Govt, FMJ), false);
        derringer.Barrels[1].Chamber.SetRound(World.Round(FireArmRoundType.a45_70_Govt, AP), false);

        // Saves with the player flag off and the scene flag on, so the unheld rifle and derringer
        // are written.
        SaveLevelSystemPlugin.SaveObjects("SystemDebug", "DefaultProfile", World.Level, "Special", false, true);
        World.Read(World.File("Special"));
        World.Flush();
        var patch = EF.Essential.Tools.XMLHelper.ReadXML<DefaultPatch.SaveObject_DefaultPatchExternThings>(World.File("Special_DP"));
        Assert.Equal(3, patch.Items.Count);
        // Items come in the order rifle, launcher, derringer, with round classes stored as
        // integers; the magazine's FMJ, AP, FMJ is stored as 0, 2, 0.
        Assert.Equal((true, (int)AP), (patch.Items[0].LeverAction_HasRoundInChamber2, patch.Items[0].LeverAction_Chamber2RoundClass));
        Assert.Equal(new[] { 0, 2, 0 }, patch.Items[0].LeverAction_LoadedRoundsInMag);
        Assert.Equal((true, (int)FMJ), (patch.Items[1].GP25_HasRound, patch.Items[1].GP25_LoadedRoundsClass));
        Assert.Equal(new[] { 0, 2 }, patch.Items[2].Derringer_LoadedRoundsClass);

        SaveLevelSystemPlugin.ReadObjects("SystemDebug", "DefaultProfile", World.Level, "Special");

        var newRifle = World.One<LeverActionFirearm>("LeverRifle");
        // Reading spawns a new rifle rather than refilling the old one, and every chamber and
        // magazine round comes back.
        Assert.NotSame(rifle, newRifle);
        Assert.Equal(AP, newRifle.Chamber2.GetRound().RoundClass);
        Assert.Equal(new[] { FMJ, AP, FMJ }, World.Rounds(newRifle.Magazine));
        Assert.Equal(FMJ, newRifle.AttachmentMounts[0].AttachmentsList.Single().GetComponent<GP25>().Chamber.GetRound().RoundClass);
        Assert.Equal(new[] { FMJ, AP }, World.One<Derringer>("Derringer").Barrels.Select(b => b.Chamber.GetRound().RoundClass));
    }
}
