// Stand-in for the BetterHands mod (plug-in "maiq.BetterHands"): mag palming keeps a quickbelt
// slot in each hand, in the player's slot list, named as the hand; Hook and Unhook turn it on and off.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using FistVR;
using UnityEngine;

namespace BetterHands
{
    [BepInPlugin("maiq.BetterHands", "BetterHands", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private Configs.RootConfig _config = new Configs.RootConfig();
        private MagPalming.MagPalm _magPalm;

        private void Start()
        {
            _magPalm = new MagPalming.MagPalm { QBList = GM.CurrentPlayerBody.QuickbeltSlots };
            Transform[] hands = { GM.CurrentPlayerBody.RightHand, GM.CurrentPlayerBody.LeftHand };
            for (int i = 0; i < 2; i++)
            {
                var slot = new GameObject(hands[i].name).AddComponent<FVRQuickBeltSlot>();
                slot.transform.SetParent(hands[i]);
                slot.IsPlayer = true;
                _magPalm.QBList.Add(slot);
                _magPalm.HandSlots[i] = _magPalm.QBList.Count - 1;
            }
            if (_config.MagPalm.Enable.Value) _magPalm.Hook();
        }
    }
}

namespace BetterHands.Configs
{
    public class RootConfig
    {
        public MagPalmConfig MagPalm = new MagPalmConfig();
    }

    public class MagPalmConfig
    {
        public ConfigEntry<bool> Enable = new ConfigEntry<bool> { Value = true };
    }
}

namespace BetterHands.MagPalming
{
    public class MagPalm
    {
        public List<FVRQuickBeltSlot> QBList;
        /// <summary>Indexes in QBList of the right-hand and the left-hand slot.</summary>
        public int[] HandSlots = new int[2];
        public bool Hooked { get; private set; }

        public void Hook() => Hooked = true;
        public void Unhook() => Hooked = false;
    }
}
