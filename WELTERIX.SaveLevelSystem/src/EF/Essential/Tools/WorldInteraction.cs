using System.Collections.Generic;
using FistVR;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EF.Essential.Tools
{
    /// <summary>
    /// What the save system asks of the world: the level, the player's and an item's quickbelt
    /// slots, and removing an item.
    /// </summary>
    public class WorldInteraction
    {
        private static readonly WorldInteraction Instance = new WorldInteraction();

        public static WorldInteraction GetInstance()
        {
            return Instance;
        }

        #region Level
        public string GetCurrentLevelName()
        {
            return SceneManager.GetActiveScene().name;
        }
        #endregion

        #region Quickbelt
        /// <summary>
        /// The player's slots in the order of the player's slot list, which saved indexes point into.
        /// </summary>
        public List<FVRQuickBeltSlot> GetPlayerQBSList()
        {
            return GM.CurrentPlayerBody.QuickbeltSlots;
        }

        /// <summary>
        /// The slots that the item itself carries, in hierarchy order; slots of items nested in it
        /// are left out. Empty for null or a slotless item.
        /// </summary>
        public List<FVRQuickBeltSlot> GetDirectQBSListOfItem(FVRPhysicalObject Item)
        {
            List<FVRQuickBeltSlot> Slots = new List<FVRQuickBeltSlot>();
            if (Item == null)
            {
                return Slots;
            }

            foreach (FVRQuickBeltSlot Slot in Item.GetComponentsInChildren<FVRQuickBeltSlot>())
            {
                Transform Owner = Slot.transform;
                while (Owner.GetComponent<FVRPhysicalObject>() == null)
                {
                    Owner = Owner.parent;
                }
                if (Owner == Item.transform)
                {
                    Slots.Add(Slot);
                }
            }
            return Slots;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Lets go of the hand or slot holding the item, deletes what its own slots hold, then
        /// destroys it.
        /// </summary>
        public void DeletePhysicalObject(FVRPhysicalObject Item)
        {
            if (Item == null)
            {
                return;
            }
            if (Item.m_hand != null)
            {
                Item.m_hand.ForceSetInteractable(null);
            }
            Item.ClearQuickbeltState();

            foreach (FVRQuickBeltSlot Slot in GetDirectQBSListOfItem(Item))
            {
                DeletePhysicalObject(Slot.CurObject);
            }
            Object.Destroy(Item.gameObject);
        }
        #endregion
    }
}
