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
        var derringer = Host.Spawn<Derringer>("Derringer", Vector3.zero);
        derringer.Barrels[0].Chamber.SetRound(World.Round(FireArmRoundType.a45_70_Govt, FMJ), false);
        derringer.Barrels[1].Chamber.SetRound(World.Round(FireArmRoundType.a45_70_Govt, AP), false);

        SaveLevelSystemPlugin.SaveObjects("SystemDebug", "DefaultProfile", World.Level, "Special", false, true);
        World.Read(World.File("Special"));
        World.Flush();
        var patch = EF.Essential.Tools.XMLHelper.ReadXML<DefaultPatch.SaveObject_DefaultPatchExternThings>(World.File("Special_DP"));
        Assert.Equal(2, patch.Items.Count);
        Assert.Equal((true, (int)AP), (patch.Items[0].LeverAction_HasRoundInChamber2, patch.Items[0].LeverAction_Chamber2RoundClass));
        Assert.Equal(new[] { 0, 2, 0 }, patch.Items[0].LeverAction_LoadedRoundsInMag);
        Assert.Equal(new[] { 0, 2 }, patch.Items[1].Derringer_LoadedRoundsClass);

        SaveLevelSystemPlugin.ReadObjects("SystemDebug", "DefaultProfile", World.Level, "Special");

        var newRifle = World.One<LeverActionFirearm>("LeverRifle");
        Assert.NotSame(rifle, newRifle);
        Assert.Equal(AP, newRifle.Chamber2.GetRound().RoundClass);
        Assert.Equal(new[] { FMJ, AP, FMJ }, World.Rounds(newRifle.Magazine));
        Assert.Equal(new[] { FMJ, AP }, World.One<Derringer>("Derringer").Barrels.Select(b => b.Chamber.GetRound().RoundClass));
    }
}
