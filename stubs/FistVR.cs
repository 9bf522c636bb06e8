// Stand-in for the game's code (namespace FistVR) and its MonoMod hooks (namespace On.FistVR).
// Not the game: plain classes with the members that the project calls, holding their state in
// fields, so that items can be held, put in quickbelt slots, loaded, attached and saved.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FistVR
{
    public enum FireArmRoundType { a9_19_Parabellum = 0, a45_70_Govt = 1, a40_46_Grenade = 2, a12g_Shotgun = 3 }
    public enum FireArmRoundClass { FMJ = 0, JHP = 1, AP = 2, Tracer = 3, Buckshot = 4 }

    public class ManagerSingleton<T> : MonoBehaviour where T : ManagerSingleton<T>
    {
        public static T Instance;
        private void Awake() => Instance = (T)this;
    }

    public class GM : ManagerSingleton<GM>
    {
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRMovementManager CurrentMovementManager;
        public static GameOptions Options = new GameOptions();
        /// <summary>Quickbelt layouts: prefabs whose children tagged "QuickbeltSlot" carry FVRQuickBeltSlot.</summary>
        public GameObject[] QuickbeltConfigurations;
    }

    public class GameOptions
    {
        public QuickbeltOptionsData QuickbeltOptions = new QuickbeltOptionsData();
        /// <summary>The game writes its options file here; nothing is kept outside the game.</summary>
        public void SaveToFile() { }

        public class QuickbeltOptionsData
        {
            public int QuickbeltPreset;
            public int QuickbeltHandedness;
        }
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head, Torso, NeckTransform, LeftHand, RightHand;
        public List<FVRQuickBeltSlot> QuickbeltSlots = new List<FVRQuickBeltSlot>();

        /// <summary>Replaces the player's slots with those of the given layout; other slots stay.</summary>
        public void ConfigureQuickbelt(int index)
        {
            for (int i = QuickbeltSlots.Count - 1; i >= 0; i--)
            {
                FVRQuickBeltSlot slot = QuickbeltSlots[i];
                if (slot && !slot.IsPlayer) continue;
                if (slot)
                {
                    if (slot.CurObject) slot.CurObject.ClearQuickbeltState();
                    UnityEngine.Object.Destroy(slot.gameObject);
                }
                QuickbeltSlots.RemoveAt(i);
            }
            GameObject[] configs = ManagerSingleton<GM>.Instance.QuickbeltConfigurations;
            GameObject config = UnityEngine.Object.Instantiate(configs[Mathf.Clamp(index, 0, configs.Length - 1)], Torso.position, Torso.rotation);
            foreach (Transform t in config.transform)
            {
                if (t.gameObject.tag != "QuickbeltSlot") continue;
                t.SetParent(Torso);
                QuickbeltSlots.Add(t.GetComponent<FVRQuickBeltSlot>());
            }
            UnityEngine.Object.Destroy(config);
        }
    }

    public class FVRMovementManager : MonoBehaviour
    {
        /// <summary>0 is the left hand, 1 the right.</summary>
        public FVRViveHand[] Hands;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public bool IsThisTheRightHand;
        public FVRPhysicalObject CurrentInteractable;

        /// <summary>The hand lets go of what it held and holds obj (none for null).</summary>
        public void ForceSetInteractable(FVRPhysicalObject obj)
        {
            if (CurrentInteractable && CurrentInteractable != obj)
            {
                CurrentInteractable.m_hand = null;
                CurrentInteractable.IsHeld = false;
            }
            CurrentInteractable = obj;
            if (!obj) return;
            obj.ClearQuickbeltState();
            obj.m_hand = this;
            obj.IsHeld = true;
            obj.transform.position = transform.position;
        }
    }

    public static class IM
    {
        public static Dictionary<string, FVRObject> OD = new Dictionary<string, FVRObject>();
    }

    public class FVRObject
    {
        public string ItemID;
        /// <summary>The loaded prefab (the game loads it from its asset bundle).</summary>
        public GameObject Prefab;
        public GameObject GetGameObject() => Prefab;
        /// <summary>
        /// The result is filled in before the callback is returned, whereas in the game the
        /// callback completes only when the asset load finishes.
        /// </summary>
        public AnvilCallback<GameObject> GetGameObjectAsync() => new AnvilCallback<GameObject> { Result = Prefab };
    }

    public class AnvilCallback<T>
    {
        public T Result;
    }

    public static class AM
    {
        /// <summary>The item of IM.OD whose prefab is a round of that type and class.</summary>
        public static FVRObject GetRoundSelfPrefab(FireArmRoundType type, FireArmRoundClass roundClass)
            => IM.OD.Values.FirstOrDefault(o => o.Prefab.GetComponent<FVRFireArmRound>() is FVRFireArmRound r && r.RoundType == type && r.RoundClass == roundClass);
    }

    public class FVRPhysicalObject : MonoBehaviour
    {
        public FVRObject ObjectWrapper;
        public FVRViveHand m_hand;
        public bool IsHeld;
        public FVRQuickBeltSlot QuickbeltSlot;
        public bool IsKinematicLocked;
        public List<FVRFireArmAttachmentMount> AttachmentMounts = new List<FVRFireArmAttachmentMount>();
        public Dictionary<string, string> FlagDic = new Dictionary<string, string>();

        /// <summary>Moves the item into the slot (out of any other); it stays a root object.</summary>
        public void SetQuickBeltSlot(FVRQuickBeltSlot slot)
        {
            if (QuickbeltSlot) QuickbeltSlot.CurObject = null;
            QuickbeltSlot = slot;
            if (!slot) return;
            slot.CurObject = this;
            transform.SetParent(null);
            transform.position = slot.transform.position;
        }
        public void ClearQuickbeltState() => SetQuickBeltSlot(null);
        public void SetIsKinematicLocked(bool locked) => IsKinematicLocked = locked;
        public virtual Dictionary<string, string> GetFlagDic() => new Dictionary<string, string>(FlagDic);
        public virtual void ConfigureFromFlagDic(Dictionary<string, string> flags)
        {
            foreach (var flag in flags) FlagDic[flag.Key] = flag.Value;
        }

        /// <summary>Lets go of hand and slot and parents the item under another (a gun, a mount).</summary>
        protected void MountUnder(Transform parent)
        {
            if (m_hand) m_hand.ForceSetInteractable(null);
            ClearQuickbeltState();
            transform.SetParent(parent);
            transform.localPosition = Vector3.zero;
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
        public FVRPhysicalObject CurObject;
        public bool IsPlayer;
        public Transform QuickbeltRoot;
        public Transform PoseOverride;
    }

    public class PlayerBackPack : FVRPhysicalObject
    {
        /// <summary>Adds the backpack's own slots to the player's slot list.</summary>
        public void RegisterQuickbeltSlots()
        {
            foreach (FVRQuickBeltSlot slot in GetComponentsInChildren<FVRQuickBeltSlot>())
                if (!GM.CurrentPlayerBody.QuickbeltSlots.Contains(slot)) GM.CurrentPlayerBody.QuickbeltSlots.Add(slot);
        }
    }

    [Serializable]
    public class FVRLoadedRound
    {
        public FireArmRoundClass LR_Class;
    }

    [Serializable]
    public class FVRFireArmChamber
    {
        public bool IsFull;
        public bool IsSpent;
        public FVRFireArmRound m_round;
        public FVRFireArmRound GetRound() => m_round;
        public void SetRound(FVRFireArmRound round, bool animate)
        {
            m_round = round;
            IsFull = round != null;
            IsSpent = false;
        }
        public void Unload() => SetRound(null, false);
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public FVRFireArmMagazine Magazine;
        public FireArmRoundType RoundType;
        public List<string> FlagList = new List<string>();

        public virtual List<FireArmRoundClass> GetChamberRoundList() => null;
        public virtual void SetLoadedChambers(List<FireArmRoundClass> rounds) { }
        public List<string> GetFlagList() => new List<string>(FlagList);
        public void SetFromFlagList(List<string> flags) => FlagList = new List<string>(flags);

        protected List<FireArmRoundClass> RoundsIn(IEnumerable<FVRFireArmChamber> chambers)
            => chambers.Where(c => c.IsFull && !c.IsSpent).Select(c => c.GetRound().RoundClass).ToList();
        protected void Fill(IList<FVRFireArmChamber> chambers, List<FireArmRoundClass> rounds)
        {
            for (int i = 0; i < chambers.Count && i < rounds.Count; i++)
                chambers[i].SetRound(AM.GetRoundSelfPrefab(RoundType, rounds[i]).GetGameObject().GetComponent<FVRFireArmRound>(), false);
        }
    }

    public class Handgun : FVRFireArm
    {
        public FVRFireArmChamber Chamber = new FVRFireArmChamber();
        public override List<FireArmRoundClass> GetChamberRoundList() => RoundsIn(new[] { Chamber });
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds) => Fill(new[] { Chamber }, rounds);
    }

    public class Revolver : FVRFireArm
    {
        public FVRFireArmChamber[] Chambers = new FVRFireArmChamber[0];
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds) => Fill(Chambers, rounds);
    }

    public class SingleActionRevolver : FVRFireArm
    {
        public SingleActionRevolverCylinder Cylinder;
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds) => Fill(Cylinder.Chambers, rounds);
    }

    public class SingleActionRevolverCylinder : MonoBehaviour
    {
        public FVRFireArmChamber[] Chambers = new FVRFireArmChamber[0];
    }

    public class BreakActionWeapon : FVRFireArm
    {
        public BreakActionBarrel[] Barrels = new BreakActionBarrel[0];
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds) => Fill(Barrels.Select(b => b.Chamber).ToList(), rounds);

        [Serializable]
        public class BreakActionBarrel
        {
            public FVRFireArmChamber Chamber = new FVRFireArmChamber();
        }
    }

    public class Derringer : FVRFireArm
    {
        public List<DBarrel> Barrels = new List<DBarrel>();

        [Serializable]
        public class DBarrel
        {
            public FVRFireArmChamber Chamber = new FVRFireArmChamber();
        }
    }

    public class RevolvingShotgun : FVRFireArm
    {
        public bool CylinderLoaded;
        public GameObject CylinderPrefab;
        public FVRFireArmChamber[] Chambers = new FVRFireArmChamber[0];

        /// <summary>Takes the speedloader's rounds into the chambers.</summary>
        public void LoadCylinder(Speedloader cylinder)
        {
            CylinderLoaded = true;
            foreach (FVRFireArmChamber chamber in Chambers) chamber.Unload();
            Fill(Chambers, cylinder.Chambers.Where(c => c.IsLoaded && !c.IsSpent).Select(c => c.LoadedClass).ToList());
        }
    }

    public class LeverActionFirearm : FVRFireArm
    {
        public FVRFireArmChamber Chamber2 = new FVRFireArmChamber();
    }

    public class RGM40 : FVRFireArm
    {
        public FVRFireArmChamber Chamber = new FVRFireArmChamber();
    }

    public class SimpleLauncher : FVRFireArm
    {
        public FVRFireArmChamber Chamber = new FVRFireArmChamber();
    }

    public class SimpleLauncher2 : FVRFireArm
    {
        public FVRFireArmChamber Chamber = new FVRFireArmChamber();
    }

    /// <summary>Stand-in's own base of the under-barrel launchers, components on an attachment.</summary>
    public class AttachedChamberHolder : MonoBehaviour
    {
        public FVRFireArmChamber Chamber = new FVRFireArmChamber();
        public FireArmRoundType RoundType;
    }

    public class GP25 : AttachedChamberHolder { }

    public class M203 : AttachedChamberHolder { }

    public class AttachableBreakActions : AttachedChamberHolder { }

    public class RomanCandle : FVRPhysicalObject
    {
        private bool m_isDone;
        public GameObject Fuse;
    }

    public class SosigWeapon : MonoBehaviour { }

    /// <summary>Stand-in's own base of magazine and clip: an array of round slots, filled from the front.</summary>
    public class FVRRoundHolder : FVRPhysicalObject
    {
        public FVRLoadedRound[] LoadedRounds = new FVRLoadedRound[0];
        public int m_numRounds;
        public bool IsInfinite;

        public void AddRound(FireArmRoundClass roundClass, bool makeSound, bool updateDisplay)
        {
            if (m_numRounds < LoadedRounds.Length) LoadedRounds[m_numRounds++] = new FVRLoadedRound { LR_Class = roundClass };
        }
        /// <summary>
        /// Empty in this stub; in the game it refreshes the rounds shown in the magazine, so here
        /// nothing visible changes after AddRound.
        /// </summary>
        public void UpdateBulletDisplay() { }
    }

    public class FVRFireArmMagazine : FVRRoundHolder
    {
        public bool IsIntegrated;
        public void ForceEmpty()
        {
            m_numRounds = 0;
            Array.Clear(LoadedRounds, 0, LoadedRounds.Length);
        }
        public void Load(FVRFireArm fireArm)
        {
            MountUnder(fireArm.transform);
            fireArm.Magazine = this;
        }
    }

    public class FVRFireArmClip : FVRRoundHolder
    {
        public void Load(FVRFireArm fireArm) => MountUnder(fireArm.transform);
    }

    public class Speedloader : FVRPhysicalObject
    {
        public List<SpeedloaderChamber> Chambers = new List<SpeedloaderChamber>();
    }

    [Serializable]
    public class SpeedloaderChamber
    {
        public bool IsLoaded;
        public bool IsSpent;
        public FireArmRoundClass LoadedClass;
        public void Load(FireArmRoundClass roundClass, bool isSpent)
        {
            IsLoaded = true;
            IsSpent = isSpent;
            LoadedClass = roundClass;
        }
        public void Unload() => IsLoaded = IsSpent = false;
        public void UpdateViz() { }
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public FireArmRoundType RoundType;
        public FireArmRoundClass RoundClass;
        /// <summary>Shown once the round has been fired.</summary>
        public Renderer FiredRenderer;
        public List<ProxyRound> ProxyRounds = new List<ProxyRound>();

        public void AddProxy(FireArmRoundClass roundClass, FVRObject prefabWrapper)
            => ProxyRounds.Add(new ProxyRound { Class = roundClass, ObjectWrapper = prefabWrapper });
        /// <summary>
        /// Empty in this stub, whereas the game updates the display of the proxy rounds.
        /// </summary>
        public void UpdateProxyDisplay() { }

        [Serializable]
        public class ProxyRound
        {
            public FireArmRoundClass Class;
            public FVRObject ObjectWrapper;
        }
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        public FVRFireArmAttachmentMount curMount;

        public void AttachToMount(FVRFireArmAttachmentMount mount, bool playSound)
        {
            MountUnder(mount.transform);
            curMount = mount;
            mount.AttachmentsList.Add(this);
        }
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        public List<FVRFireArmAttachment> AttachmentsList = new List<FVRFireArmAttachment>();
    }

    public class Suppressor : FVRFireArmAttachment
    {
        public void AutoMountWell() { }
    }

    /// <summary>The wrist menu; each method runs through the hooks added in On.FistVR.FVRWristMenu.</summary>
    public class FVRWristMenu : MonoBehaviour
    {
        public void Deactivate() => On.FistVR.FVRWristMenu.Run_Deactivate(self => { })(this);
        public void ActivateOnHand(FVRViveHand hand) => On.FistVR.FVRWristMenu.Run_ActivateOnHand((self, h) => { })(this, hand);
        /// <summary>
        /// The original does nothing in this stub, unlike the game, where it quits the application;
        /// only the added hooks run.
        /// </summary>
        public void QuitToDesktop() => On.FistVR.FVRWristMenu.Run_QuitToDesktop(self => { })(this);
        public void ReloadScene() => On.FistVR.FVRWristMenu.Run_ReloadScene(self => SceneManager.LoadScene(SceneManager.GetActiveScene().name))(this);
        public void ReturnToMainMenu() => On.FistVR.FVRWristMenu.Run_ReturnToMainMenu(self => SceneManager.LoadScene("MainMenu3"))(this);
        public void CleanUpScene_AllMags() => On.FistVR.FVRWristMenu.Run_CleanUpScene_AllMags(self => CleanUp(o => o is FVRFireArmMagazine))(this);
        public void CleanUpScene_Empties() => On.FistVR.FVRWristMenu.Run_CleanUpScene_Empties(self => CleanUp(o => o is FVRFireArmMagazine m && m.m_numRounds == 0))(this);
        public void CleanUpScene_Guns() => On.FistVR.FVRWristMenu.Run_CleanUpScene_Guns(self => CleanUp(o => o is FVRFireArm))(this);

        /// <summary>Destroys the loose items (not held, in no slot, not mounted) that match.</summary>
        private static void CleanUp(Func<FVRPhysicalObject, bool> matches)
        {
            foreach (FVRPhysicalObject o in UnityEngine.Object.FindObjectsOfType<FVRPhysicalObject>())
                if (matches(o) && !o.m_hand && !o.QuickbeltSlot && !o.transform.parent) UnityEngine.Object.Destroy(o.gameObject);
        }
    }
}

namespace On.FistVR
{
    using Menu = global::FistVR.FVRWristMenu;

    /// <summary>MonoMod's hooks of the wrist menu: the last hook added runs first; orig runs the rest.</summary>
    public static class FVRWristMenu
    {
        public delegate void orig_Deactivate(Menu self);
        public delegate void hook_Deactivate(orig_Deactivate orig, Menu self);
        public delegate void orig_ActivateOnHand(Menu self, global::FistVR.FVRViveHand hand);
        public delegate void hook_ActivateOnHand(orig_ActivateOnHand orig, Menu self, global::FistVR.FVRViveHand hand);
        public delegate void orig_QuitToDesktop(Menu self);
        public delegate void hook_QuitToDesktop(orig_QuitToDesktop orig, Menu self);
        public delegate void orig_ReloadScene(Menu self);
        public delegate void hook_ReloadScene(orig_ReloadScene orig, Menu self);
        public delegate void orig_ReturnToMainMenu(Menu self);
        public delegate void hook_ReturnToMainMenu(orig_ReturnToMainMenu orig, Menu self);
        public delegate void orig_CleanUpScene_AllMags(Menu self);
        public delegate void hook_CleanUpScene_AllMags(orig_CleanUpScene_AllMags orig, Menu self);
        public delegate void orig_CleanUpScene_Empties(Menu self);
        public delegate void hook_CleanUpScene_Empties(orig_CleanUpScene_Empties orig, Menu self);
        public delegate void orig_CleanUpScene_Guns(Menu self);
        public delegate void hook_CleanUpScene_Guns(orig_CleanUpScene_Guns orig, Menu self);

        public static event hook_Deactivate Deactivate;
        public static event hook_ActivateOnHand ActivateOnHand;
        public static event hook_QuitToDesktop QuitToDesktop;
        public static event hook_ReloadScene ReloadScene;
        public static event hook_ReturnToMainMenu ReturnToMainMenu;
        public static event hook_CleanUpScene_AllMags CleanUpScene_AllMags;
        public static event hook_CleanUpScene_Empties CleanUpScene_Empties;
        public static event hook_CleanUpScene_Guns CleanUpScene_Guns;

        private static T Chain<T>(Delegate hooks, T orig, Func<Delegate, T, T> wrap)
        {
            foreach (Delegate hook in hooks?.GetInvocationList() ?? new Delegate[0]) orig = wrap(hook, orig);
            return orig;
        }

        internal static orig_Deactivate Run_Deactivate(orig_Deactivate orig) => Chain(Deactivate, orig, (h, o) => s => ((hook_Deactivate)h)(o, s));
        internal static orig_ActivateOnHand Run_ActivateOnHand(orig_ActivateOnHand orig) => Chain(ActivateOnHand, orig, (h, o) => (s, hand) => ((hook_ActivateOnHand)h)(o, s, hand));
        internal static orig_QuitToDesktop Run_QuitToDesktop(orig_QuitToDesktop orig) => Chain(QuitToDesktop, orig, (h, o) => s => ((hook_QuitToDesktop)h)(o, s));
        internal static orig_ReloadScene Run_ReloadScene(orig_ReloadScene orig) => Chain(ReloadScene, orig, (h, o) => s => ((hook_ReloadScene)h)(o, s));
        internal static orig_ReturnToMainMenu Run_ReturnToMainMenu(orig_ReturnToMainMenu orig) => Chain(ReturnToMainMenu, orig, (h, o) => s => ((hook_ReturnToMainMenu)h)(o, s));
        internal static orig_CleanUpScene_AllMags Run_CleanUpScene_AllMags(orig_CleanUpScene_AllMags orig) => Chain(CleanUpScene_AllMags, orig, (h, o) => s => ((hook_CleanUpScene_AllMags)h)(o, s));
        internal static orig_CleanUpScene_Empties Run_CleanUpScene_Empties(orig_CleanUpScene_Empties orig) => Chain(CleanUpScene_Empties, orig, (h, o) => s => ((hook_CleanUpScene_Empties)h)(o, s));
        internal static orig_CleanUpScene_Guns Run_CleanUpScene_Guns(orig_CleanUpScene_Guns orig) => Chain(CleanUpScene_Guns, orig, (h, o) => s => ((hook_CleanUpScene_Guns)h)(o, s));
    }
}
