/*
 * Records and restores extra per-object state that the base save system does not hold, for several
 * weapon kinds: revolving shotgun cylinders, derringer barrels, attachable launchers and break
 * actions, roman candles, and lever-action second chambers and magazines. During a save, each
 * object passed to the get-info overrides yields at most one entry, appended to the manual or the
 * auto collector. The save overrides then queue that collector as XML under the filename plus
 * "_DP" and reset it. On load, the read override fills ForSpawnItem, and each spawn call applies
 * the front entry and removes it, so entries are matched to objects purely by order.
 */
using BepInEx;
using EF.Essential.Tools;
using WELTERIX.BepInPlug.EFThread;
using FistVR;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

//*例示(デフォルトパッチ)

//デフォルトパッチ機能 : 実体
//  全てのシーンで動く機能を持ったプラグイン

namespace WELTERIX.BepInPlug.SaveLevelSystem
{
    //BepInExの依存関係
    [BepInDependency("Ax.EF.SaveLevelSystem.Plugin", "1.0.0")]
    [BepInProcess("h3vr.exe")]
    [BepInPlugin("Ax.EF.SaveLevelSystem.DefaultPatch", "EF.SaveLevelSystem.DefaultPatch", "1.0.0")]
    public class DefaultPatch : WELTERIX.SaveLevelSystem.BasePatch
    {
        #region Init
        /// <summary>
        /// Collector for manual saves. InternalGetOneObjectInfo fills it when IsAuto is false, and
        /// it is swapped for a fresh instance after each ExternSaveAllInfos. It stays null until
        /// Start runs.
        /// </summary>
        private SaveObject_DefaultPatchExternThings ForSaveItem = null;
        /// <summary>
        /// Same role as ForSaveItem but for the auto-save path, so auto-save entries are kept apart
        /// from manual ones and each path resets only its own list.
        /// </summary>
        private SaveObject_DefaultPatchExternThings Auto_ForSaveItem = null;
        /// <summary>
        /// Queue of entries read back from the _DP file. ExternSpawnOneObjectInfo reads index 0 and
        /// removes it. It is null until ExternStartReadInfos runs, so the read must come before any
        /// spawn call.
        /// </summary>
        private SaveObject_DefaultPatchExternThings ForSpawnItem = null;
        #endregion
        #region SaveObject
        /// <summary>
        /// One saved record per recognized object. Fields for kinds the object is not keep their
        /// defaults: false, an empty string, an empty list, or -1 for a single round class. The
        /// spawn side reads a single class only when its matching HasRound flag is true, so a -1 is
        /// not turned into a round.
        /// </summary>
        [Serializable]
        public class SaveObject_DefaultPatchExternThing : WELTERIX.SaveLevelSystem.SaveObject_BaseSaveObject
        {
            /// <summary>
            /// Round class values below are the integer value of FireArmRoundClass. They are cast
            /// back with (FireArmRoundClass) when loading.
            /// </summary>
            [XmlElement]
            public bool RevolvingShotgun_IsLoaded = false;
            /// <summary>
            /// Item ID of the cylinder prefab, used on load as the key into IM.OD to fetch the same
            /// prefab again. It stays empty when no cylinder was loaded.
            /// </summary>
            [XmlElement]
            public string RevolvingShotgun_CylinderItemID = "";
            /// <summary>
            /// Classes of full, unspent chambers, in chamber order. Empty or spent chambers are
            /// skipped, so on load the list is packed into the first chambers. Example: chambers
            /// [A, empty, B] save as [A, B] and load into chambers 0 and 1.
            /// </summary>
            [XmlArray]
            public List<int> RevolvingShotgun_LoadedRoundsClass = new List<int>();

            /// <summary>
            /// Packed the same way as the shotgun list: only full, unspent barrels are kept, and on
            /// load list index i goes into barrel i.
            /// </summary>
            [XmlArray]
            public List<int> Derringer_LoadedRoundsClass = new List<int>();

            /// <summary>
            /// Single-chamber attachments use a flag plus a class pair. The flag is set only for a
            /// full, unspent chamber, and the class matters only when the flag is true.
            /// </summary>
            [XmlElement]
            public bool GP25_HasRound = false;
            [XmlElement]
            public int GP25_LoadedRoundsClass = -1;

            /// <summary>
            /// M203 state, stored the same way as GP25.
            /// </summary>
            [XmlElement]
            public bool M203_HasRound = false;
            [XmlElement]
            public int M203_LoadedRoundsClass = -1;

            /// <summary>
            /// True when the private m_isDone field was set at save time. Reflection is used to
            /// read it on save and to write it on load.
            /// </summary>
            [XmlElement]
            public bool RomanCandle_IsBurned = false;

            /// <summary>
            /// RGM40 state, stored with the same flag-and-class pair as the other attachable
            /// launchers.
            /// </summary>
            [XmlElement]
            public bool RGM40_HasRound = false;
            [XmlElement]
            public int RGM40_LoadedRoundsClass = -1;

            [XmlElement]
            public bool SimpleLauncher_HasRound = false;
            [XmlElement]
            public int SimpleLauncher_LoadedRoundsClass = -1;

            [XmlElement]
            public bool SimpleLauncher2_HasRound = false;
            [XmlElement]
            public int SimpleLauncher2_LoadedRoundsClass = -1;

            [XmlElement]
            public bool AttachableBreak_HasRound = false;
            [XmlElement]
            public int AttachableBreak_LoadedRoundsClass = -1;

            /// <summary>
            /// Second chamber of a lever-action rifle, stored like the attachable launchers: the
            /// flag, plus the class only when the flag is set.
            /// </summary>
            [XmlElement]
            public bool LeverAction_HasRoundInChamber2 = false;
            [XmlElement]
            public int LeverAction_Chamber2RoundClass = -1;
            /// <summary>
            /// Classes of each non-null slot in the first magazine found under the rifle, in array
            /// order. On load, each non-negative value is fed back through AddRound in that same
            /// order.
            /// </summary>
            [XmlArray]
            public List<int> LeverAction_LoadedRoundsInMag = new List<int>();
        }
        /// <summary>
        /// Root object serialized to and from the _DP XML file. Its entries keep the order in which
        /// the get-info calls produced them.
        /// </summary>
        [Serializable]
        public class SaveObject_DefaultPatchExternThings
        {
            [XmlArray]
            public List<SaveObject_DefaultPatchExternThing> Items = new List<SaveObject_DefaultPatchExternThing>();

            /// <summary>
            /// Parameterless constructor, which XmlSerializer needs to create the object when
            /// reading the file back.
            /// </summary>
            public SaveObject_DefaultPatchExternThings()
            {

            }

            /// <summary>
            /// Copies the entry list into a new List, so the source collector can be replaced or
            /// added to without changing the copy. The entries themselves are the same objects, not
            /// clones.
            /// </summary>
            public SaveObject_DefaultPatchExternThings(SaveObject_DefaultPatchExternThings orig)
            {
                Items = new List<SaveObject_DefaultPatchExternThing>(orig.Items);
            }
        }

        #endregion
        /// <summary>
        /// Both save collectors are created before base.Start, so any later get-info call finds a
        /// list to add to. ForSpawnItem is left null here.
        /// </summary>
        public void Start()
        {
            ForSaveItem = new SaveObject_DefaultPatchExternThings();
            Auto_ForSaveItem = new SaveObject_DefaultPatchExternThings();
            base.Start();
        }

        #region Blacklist
        /// <summary>
        /// Registers these four names in the plugin-wide SaveLevelSystemPlugin.BlackList
        /// collection.
        /// </summary>
        public override void BlackList()
        {
            //削除したオブジェクトは含まなくして良い。
            SaveLevelSystemPlugin.BlackList.Add("EF.PostSystem.Manager");
            SaveLevelSystemPlugin.BlackList.Add("EF.BuffSystem.Manager");
            SaveLevelSystemPlugin.BlackList.Add("EF.BuffSystem.ConfigPanel");
            SaveLevelSystemPlugin.BlackList.Add("EF.SaveSystem.Panel");
        }
        #endregion
        #region Save

        /// <summary>
        /// Snapshots ForSaveItem, hands the snapshot to the EFThread writer under filename + "_DP",
        /// then starts a fresh collector so the next save begins empty. The write is only queued
        /// and may run after this method returns. Because the writer gets the copy and new entries
        /// go into the new collector, the data being written is not changed by later adds.
        /// </summary>
        public override void ExternSaveAllInfos(string path, string filename)
        {
            SaveObject_DefaultPatchExternThings data = new SaveObject_DefaultPatchExternThings(ForSaveItem);
            //Thread
            EFThreadPlugin.QueueStoreXML(path, filename + "_DP", data);
            ForSaveItem = new SaveObject_DefaultPatchExternThings();
        }
        /// <summary>
        /// Auto-save twin of ExternSaveAllInfos. It writes with the same "_DP" suffix under the
        /// path and filename the caller passes, and it resets only Auto_ForSaveItem.
        /// </summary>
        public override void ExternAutoSaveAllInfos(string path, string filename)
        {
            SaveObject_DefaultPatchExternThings data = new SaveObject_DefaultPatchExternThings(Auto_ForSaveItem);
            //Thread
            EFThreadPlugin.QueueStoreXML(path, filename + "_DP", data);
            Auto_ForSaveItem = new SaveObject_DefaultPatchExternThings();
        }

        /// <summary>
        /// Reads path + filename + "_DP.xml" into ForSpawnItem. The path must already end with a
        /// directory separator, since the parts are joined by plain string concatenation. Errors
        /// treated as the file still being written are retried at once, with no delay. After
        /// 1,000,000 such retries, or on any other error, ForSpawnItem becomes an empty collection,
        /// so later spawn calls find nothing to apply.
        /// </summary>
        public override void ExternStartReadInfos(string path, string filename)
        {
            int SharingViolationCount = 0;
            while (true)
            {
                try
                {
                    // A successful read replaces ForSpawnItem completely; any entries left from an
                    // earlier load are dropped.
                    ForSpawnItem = XMLHelper.ReadXML<SaveObject_DefaultPatchExternThings>(path + filename + "_DP" + ".xml");
                    break;
                }
                catch (Exception e)
                {
                    // The match is on the exception text, not on its type, so any exception whose
                    // ToString contains this phrase is retried.
                    if (e.ToString().Contains(@"Sharing violation on path"))
                    {
                        Console.WriteLine("SLS DefaultPatch :Target read file is saving..");
                        SharingViolationCount++;
                        // Example: a file that stays locked for the whole run loops 1,000,000
                        // times, then logs code 0005 and falls back to an empty list.
                        if (SharingViolationCount >= 1000000)
                        {
                            Console.WriteLine(@"==========SLS==========");
                            Console.WriteLine(@"SLS fatal error. code:0005");
                            Console.WriteLine(e);
                            Console.WriteLine(@"==========SLS==========");
                            ForSpawnItem = new SaveObject_DefaultPatchExternThings();
                            break;
                        }
                    }
                    else
                    {
                        // Any other failure, such as a missing file, ends the loop at once with an
                        // empty list, so loading goes on without this patch's data.
                        Console.WriteLine(@"==========SLS==========");
                        Console.WriteLine("SLS default patch read can't find file");
                        Console.WriteLine(e);
                        Console.WriteLine(@"==========SLS==========");
                        ForSpawnItem = new SaveObject_DefaultPatchExternThings();
                        break;
                    }
                    // Reached only after a sharing violation below the limit; it goes back to the
                    // top of the loop to try the read again.
                    continue;
                }
            }

        }



        /// <summary>
        /// Manual-save entry point. It shares all logic with the auto variant and only picks
        /// ForSaveItem as the destination.
        /// </summary>
        public override void ExternGetOneObjectInfo(FVRPhysicalObject TargetObject, int TreeLevel = 0, FVRPhysicalObject ParentObject = null)
        {
            InternalGetOneObjectInfo(TargetObject, TreeLevel, ParentObject, false);
        }
        public override void ExternAutoGetOneObjectInfo(FVRPhysicalObject TargetObject, int TreeLevel = 0, FVRPhysicalObject ParentObject = null)
        {
            InternalGetOneObjectInfo(TargetObject, TreeLevel, ParentObject, true);
        }
        /// <summary>
        /// Builds one entry for TargetObject and appends it only if at least one known kind matched
        /// (SaveWork). A null target, or one without an ObjectWrapper, adds nothing, so such
        /// objects get no slot in the file. An object can match several blocks, for example a type
        /// test and a component lookup, and then every matching block fills the same entry.
        /// </summary>
        private void InternalGetOneObjectInfo(FVRPhysicalObject TargetObject, int TreeLevel, FVRPhysicalObject ParentObject, bool IsAuto)
        {
            SaveObject_DefaultPatchExternThing entry = new SaveObject_DefaultPatchExternThing();
            // For a null target the blank entry is simply dropped; no collector changes.
            if (TargetObject == null)
            {
            }
            else
            {
                if (TargetObject.ObjectWrapper == null)
                {
                    return;
                }
                // Valid and TreeLevel come from the base record. The spawn side applies an entry
                // only when Valid is true.
                entry.Valid = true;

                entry.TreeLevel = TreeLevel;

                // Every matching block sets this even when the weapon is empty, so an unloaded
                // weapon of a known kind still gets an entry and keeps its place in the order.
                bool SaveWork = false;

                #region RevolvingShotgun

                if (TargetObject is RevolvingShotgun)
                {
                    RevolvingShotgun ThisItem = (RevolvingShotgun)TargetObject;
                    // When no cylinder is loaded, only SaveWork is set. IsLoaded stays false, so
                    // spawn leaves the gun as it is.
                    if (ThisItem.CylinderLoaded)
                    {
                        entry.RevolvingShotgun_IsLoaded = true;
                        // The item ID is taken from the cylinder prefab's own wrapper, so load can
                        // fetch the same prefab by ID.
                        entry.RevolvingShotgun_CylinderItemID = ThisItem.CylinderPrefab.GetComponent<FVRPhysicalObject>().ObjectWrapper.ItemID;
                        foreach (FVRFireArmChamber Chamber in ThisItem.Chambers)
                        {
                            if (Chamber != null)
                            {
                                if (Chamber.IsFull)
                                {
                                    if (!Chamber.IsSpent)
                                    {
                                        //About RoundClass [Total: 263]
                                        entry.RevolvingShotgun_LoadedRoundsClass.Add((int)Chamber.GetRound().RoundClass);
                                    }
                                }
                            }
                        }
                    }
                    SaveWork = true;
                }

                #endregion

                #region Derringer

                if (TargetObject is Derringer)
                {
                    Derringer ThisItem = (Derringer)TargetObject;
                    // When Barrels is null, the entry keeps an empty list and spawn loads nothing
                    // into the barrels.
                    if (ThisItem.Barrels != null)
                    {
                        foreach (Derringer.DBarrel dbarrel in ThisItem.Barrels)
                        {
                            if (dbarrel != null)
                            {
                                if (dbarrel.Chamber != null)
                                {
                                    // A barrel counts only when it holds a round that has not been
                                    // fired; a spent case is not saved.
                                    if ((dbarrel.Chamber.IsFull) && (!dbarrel.Chamber.IsSpent))
                                    {
                                        //About RoundClass [Total: 263]
                                        entry.Derringer_LoadedRoundsClass.Add((int)dbarrel.Chamber.GetRound().RoundClass);
                                    }
                                }
                            }
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                //ver True1.34.1
                #region Attachable

                #region GP25(AGS30)
                if (TargetObject.GetComponent<GP25>() != null)
                {
                    GP25 ThisItem = TargetObject.GetComponent<GP25>();
                    if (ThisItem.Chamber != null)
                    {
                        if (ThisItem.Chamber.IsFull)
                        {
                            if (!ThisItem.Chamber.IsSpent)
                            {
                                //About RoundClass [Total: 263]
                                entry.GP25_HasRound = true;
                                entry.GP25_LoadedRoundsClass = (int)ThisItem.Chamber.GetRound().RoundClass;
                            }
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                #region RomanCandle(Attachable - Fireworks)
                if (TargetObject is RomanCandle)
                {
                    RomanCandle ThisItem = (RomanCandle)TargetObject;
                    // Unity's object-to-bool test is also false for a destroyed component, and
                    // then RomanCandle_IsBurned keeps its default of false.
                    if (ThisItem)
                    {
                        //m_isDone(already burned?) is Private Field.
                        FieldInfo IsDoneField = ThisItem.GetType().GetField("m_isDone", BindingFlags.NonPublic | BindingFlags.Instance);
                        // The private field is read by name, and its value is copied as is, so the
                        // branches below just mirror it.
                        bool Status = (bool)IsDoneField.GetValue(ThisItem);
                        if (Status)
                        {
                            //already burned
                            entry.RomanCandle_IsBurned = true;
                        }
                        else
                        {
                            //don't burned yet
                            entry.RomanCandle_IsBurned = false;
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                #region RGM40(Attachable Object)
                if (TargetObject is RGM40)
                {
                    RGM40 ThisItem = (RGM40)TargetObject;
                    if (ThisItem)
                    {
                        if (ThisItem.Chamber != null)
                        {
                            if (ThisItem.Chamber.IsFull)
                            {
                                if (!ThisItem.Chamber.IsSpent)
                                {
                                    entry.RGM40_HasRound = true;
                                    entry.RGM40_LoadedRoundsClass = (int)ThisItem.Chamber.GetRound().RoundClass;
                                }
                            }
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                #region M203 (Attachable Object)
                // M203, GP25 and AttachableBreakActions are found as components on the target's
                // GameObject. The other kinds are found with a type test on the target itself.
                if (TargetObject.GetComponent<M203>() != null)
                {
                    M203 ThisItem = TargetObject.GetComponent<M203>();
                    if (ThisItem.Chamber.IsFull)
                    {
                        if (!ThisItem.Chamber.IsSpent)
                        {
                            //About RoundClass [Total: 263]
                            entry.M203_HasRound = true;
                            entry.M203_LoadedRoundsClass = (int)ThisItem.Chamber.GetRound().RoundClass;
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                #region  Simple Launcher (Attachable Object)
                if (TargetObject is SimpleLauncher)
                {
                    SimpleLauncher ThisItem = (SimpleLauncher)TargetObject;
                    if (ThisItem)
                    {
                        if (ThisItem.Chamber.IsFull)
                        {
                            if (!ThisItem.Chamber.IsSpent)
                            {
                                entry.SimpleLauncher_HasRound = true;
                                entry.SimpleLauncher_LoadedRoundsClass = (int)ThisItem.Chamber.GetRound().RoundClass;
                            }
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                #region  Simple Launcher 2 (Attachable Object)
                if (TargetObject is SimpleLauncher2)
                {
                    SimpleLauncher2 ThisItem = (SimpleLauncher2)TargetObject;
                    if (ThisItem)
                    {
                        if (ThisItem.Chamber.IsFull)
                        {
                            if (!ThisItem.Chamber.IsSpent)
                            {
                                entry.SimpleLauncher2_HasRound = true;
                                entry.SimpleLauncher2_LoadedRoundsClass = (int)ThisItem.Chamber.GetRound().RoundClass;
                            }
                        }
                    }
                    SaveWork = true;
                }
                #endregion
                #region Attachable Break Actions
                if (TargetObject.GetComponent<AttachableBreakActions>() != null)
                {
                    AttachableBreakActions ThisItem = TargetObject.GetComponent<AttachableBreakActions>();
                    if (ThisItem.Chamber.IsFull)
                    {
                        if (!ThisItem.Chamber.IsSpent)
                        {
                            //About RoundClass [Total: 263]
                            entry.AttachableBreak_HasRound = true;
                            entry.AttachableBreak_LoadedRoundsClass = (int)ThisItem.Chamber.GetRound().RoundClass;
                        }
                    }
                    SaveWork = true;
                }
                #endregion

                #endregion

                #region Lever- Action Firearm...

                //LaRifle_Base (include in Usas)won't work for some reasons.

                //Chambers : in weapon(1 * by default).
                //MagazineSystem : by External Mag.
                //  Both : normal FireArmMagazineStoreSystem

                if (TargetObject is LeverActionFirearm)
                {
                    LeverActionFirearm ThisItem = (LeverActionFirearm)TargetObject;
                    //ver True1.32.0
                    if (ThisItem.Chamber2 != null)
                    {
                        if (ThisItem.Chamber2.IsFull)
                        {
                            //you can't serialize fie arm round
                            if (!ThisItem.Chamber2.IsSpent)
                            {
                                entry.LeverAction_HasRoundInChamber2 = true;
                                // The class is stored as an int because the round object itself is
                                // not written to XML. Spawn turns it back into a round with
                                // AM.GetRoundSelfPrefab.
                                entry.LeverAction_Chamber2RoundClass = (int)ThisItem.Chamber2.GetRound().RoundClass;
                            }
                        }
                    }


                    // Only the first FVRFireArmMagazine found in the rifle's hierarchy is
                    // recorded. Its rounds come from LoadedRounds, and null slots are skipped.
                    if (ThisItem.GetComponentInChildren<FVRFireArmMagazine>() != null)
                    {
                        FVRFireArmMagazine NowMag = ThisItem.GetComponentInChildren<FVRFireArmMagazine>();
                        FVRLoadedRound[] rounds = NowMag.LoadedRounds;
                        foreach (FVRLoadedRound item in rounds)
                        {
                            if (item != null)
                            {
                                // LR_Class is stored as its integer value, the same encoding the
                                // chamber fields use.
                                entry.LeverAction_LoadedRoundsInMag.Add((int)item.LR_Class);
                            }
                        }
                    }
                    else
                    {
                        //no mag
                    }
                    SaveWork = true;
                }
                #endregion

                // Each entry goes to exactly one collector, chosen by IsAuto.
                if (SaveWork)
                {
                    if (IsAuto)
                    {
                        Auto_ForSaveItem.Items.Add(entry);
                    }
                    else
                    {
                        ForSaveItem.Items.Add(entry);
                    }
                }
            }
        }
        #endregion

        #region Spawn


        /// <summary>
        /// Applies the front entry of ForSpawnItem to TargetObject. The entry is picked by
        /// position, not by any ID, so it fits only when objects are spawned in the same order
        /// their entries were saved. The entry is removed once at least one known kind matched.
        /// When the queue is empty, nothing happens.
        /// </summary>
        public override void ExternSpawnOneObjectInfo(FVRPhysicalObject TargetObject)
        {
            bool BreakFlag = false;
            if (ForSpawnItem.Items.Count > 0)
            {
                SaveObject_DefaultPatchExternThing entry = ForSpawnItem.Items[0];
                if (entry.Valid)
                {
                    #region RevolvingShotgun
                    if (TargetObject is RevolvingShotgun)
                    {
                        RevolvingShotgun RevolvingShotgun = (RevolvingShotgun)TargetObject;
                        if (entry.RevolvingShotgun_IsLoaded)
                        {
                            //読み込みタスクの作成
                            AnvilCallback<GameObject> CylinderPrefabResult = FistVR.IM.OD[entry.RevolvingShotgun_CylinderItemID].GetGameObjectAsync();
                            // A temporary copy of the cylinder prefab is created and used as a
                            // Speedloader that carries the saved rounds into the gun.
                            GameObject CylinderObject = UnityEngine.Object.Instantiate<GameObject>(CylinderPrefabResult.Result);
                            Speedloader Cylinder = CylinderObject.GetComponent<Speedloader>();
                            //init chambers
                            foreach (SpeedloaderChamber item in Cylinder.Chambers)
                            {
                                // Every chamber is emptied first, so only the saved rounds remain.
                                // UpdateViz refreshes each chamber's display after the change.
                                item.Unload();
                                item.UpdateViz();
                            }
                            // Saved classes fill chambers 0 to Count-1, and any later chambers
                            // stay empty. Example: saved [A, B] on a six-chamber cylinder puts A
                            // in chamber 0 and B in chamber 1.
                            for (int i = 0; i < entry.RevolvingShotgun_LoadedRoundsClass.Count; i++)
                            {
                                Cylinder.Chambers[i].Load((FireArmRoundClass)entry.RevolvingShotgun_LoadedRoundsClass[i], false);
                                Cylinder.Chambers[i].UpdateViz();
                            }
                            // Once LoadCylinder has taken the rounds, the temporary speedloader
                            // object is destroyed so it does not stay in the scene.
                            RevolvingShotgun.LoadCylinder(Cylinder);
                            UnityEngine.Object.Destroy(Cylinder.gameObject);
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region Derringer
                    if (TargetObject is Derringer)
                    {
                        Derringer Derringer = (Derringer)TargetObject;
                        if (entry.Derringer_LoadedRoundsClass != null)
                        {
                            if (entry.Derringer_LoadedRoundsClass.Count > 0)
                            {
                                for (int i = 0; i < entry.Derringer_LoadedRoundsClass.Count; i++)
                                {
                                    // Each barrel is emptied before its round is set. Saved index
                                    // i maps to barrel i.
                                    Derringer.Barrels[i].Chamber.Unload();
                                    // The round prefab is looked up by the derringer's own
                                    // RoundType together with the saved class.
                                    FVRFireArmRound component = AM.GetRoundSelfPrefab(Derringer.RoundType, (FireArmRoundClass)entry.Derringer_LoadedRoundsClass[i]).GetGameObject().GetComponent<FVRFireArmRound>();
                                    Derringer.Barrels[i].Chamber.SetRound(component, false);
                                }
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    //ver True1.34.1
                    #region Attachable
                    #region GP25(AGS30)
                    if (TargetObject.GetComponent<GP25>() != null)
                    {
                        GP25 ThisItem = TargetObject.GetComponent<GP25>();
                        if (entry.GP25_HasRound)
                        {
                            // The attachable launchers share this pattern. When the flag is set,
                            // the round prefab for the weapon's RoundType and the saved class is
                            // looked up and placed in its chamber. When the flag is false, the
                            // chamber is left as spawned.
                            FVRFireArmRound component = AM.GetRoundSelfPrefab(ThisItem.RoundType, (FireArmRoundClass)entry.GP25_LoadedRoundsClass).GetGameObject().GetComponent<FVRFireArmRound>();
                            if (component != null)
                            {
                                ThisItem.Chamber.SetRound(component, false);
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region RomanCandle(Attachable - Fireworks)
                    if (TargetObject is RomanCandle)
                    {
                        RomanCandle ThisItem = (RomanCandle)TargetObject;

                        if (entry.RomanCandle_IsBurned)
                        {
                            //m_isDone(already burned?) is Private Field.
                            FieldInfo IsDoneField = ThisItem.GetType().GetField("m_isDone", BindingFlags.NonPublic | BindingFlags.Instance);
                            IsDoneField.SetValue(ThisItem, true);
                            // With m_isDone forced to true, the fuse object is destroyed, so a
                            // burned candle comes back without its fuse. An unburned save changes
                            // nothing.
                            UnityEngine.Object.DestroyObject(ThisItem.Fuse);
                        }
                        else
                        {
                            //initially unburned : just pass
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region RGM40(Attachable Object)
                    if (TargetObject is RGM40)
                    {
                        RGM40 ThisItem = (RGM40)TargetObject;
                        if (ThisItem != null)
                        {
                            if (entry.RGM40_HasRound)
                            {
                                FVRFireArmRound component = AM.GetRoundSelfPrefab(ThisItem.RoundType, (FireArmRoundClass)entry.RGM40_LoadedRoundsClass).GetGameObject().GetComponent<FVRFireArmRound>();
                                if (component != null)
                                {
                                    ThisItem.Chamber.SetRound(component, false);
                                }
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region M203 (Attachable Object)
                    if (TargetObject.GetComponent<M203>() != null)
                    {
                        M203 ThisItem = TargetObject.GetComponent<M203>();
                        if (ThisItem != null)
                        {
                            if (entry.M203_HasRound)
                            {
                                FVRFireArmRound component = AM.GetRoundSelfPrefab(ThisItem.RoundType, (FireArmRoundClass)entry.M203_LoadedRoundsClass).GetGameObject().GetComponent<FVRFireArmRound>();
                                if (component != null)
                                {
                                    ThisItem.Chamber.SetRound(component, false);
                                }
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region Simple Launcher (Attachable Object)
                    if (TargetObject is SimpleLauncher)
                    {
                        SimpleLauncher ThisItem = (SimpleLauncher)TargetObject;
                        if (ThisItem != null)
                        {
                            if (entry.SimpleLauncher_HasRound)
                            {
                                FVRFireArmRound component = AM.GetRoundSelfPrefab(ThisItem.RoundType, (FireArmRoundClass)entry.SimpleLauncher_LoadedRoundsClass).GetGameObject().GetComponent<FVRFireArmRound>();
                                if (component != null)
                                {
                                    ThisItem.Chamber.SetRound(component, false);
                                }
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region Simple Launcher 2 (Attachable Object)
                    if (TargetObject is SimpleLauncher2)
                    {
                        SimpleLauncher2 ThisItem = (SimpleLauncher2)TargetObject;
                        if (ThisItem != null)
                        {
                            if (entry.SimpleLauncher2_HasRound)
                            {
                                FVRFireArmRound component = AM.GetRoundSelfPrefab(ThisItem.RoundType, (FireArmRoundClass)entry.SimpleLauncher2_LoadedRoundsClass).GetGameObject().GetComponent<FVRFireArmRound>();
                                if (component != null)
                                {
                                    ThisItem.Chamber.SetRound(component, false);
                                }
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #region Attachable Break Actions
                    if (TargetObject.GetComponent<AttachableBreakActions>() != null)
                    {
                        AttachableBreakActions ThisItem = TargetObject.GetComponent<AttachableBreakActions>();
                        if (entry.AttachableBreak_HasRound)
                        {
                            FVRFireArmRound component = AM.GetRoundSelfPrefab(ThisItem.RoundType, (FireArmRoundClass)entry.AttachableBreak_LoadedRoundsClass).GetGameObject().GetComponent<FVRFireArmRound>();
                            ThisItem.Chamber.SetRound(component, false);
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    #endregion


                    #region Lever- Action Firearm...

                    //LaRifle_Base (include in Usas)won't work for some reasons.

                    //Chambers : in weapon(1 * by default).
                    //MagazineSystem : by External Mag.
                    //  Both : normal FireArmMagazineStoreSystem

                    if (TargetObject is LeverActionFirearm)
                    {
                        LeverActionFirearm LeverAction_Base = (LeverActionFirearm)TargetObject;
                        //ver True1.32.0
                        if (entry.LeverAction_HasRoundInChamber2)
                        {
                            // A saved second-chamber round is applied only if this rifle actually
                            // has a Chamber2.
                            if (LeverAction_Base.Chamber2 != null)
                            {
                                FVRFireArmRound component = AM.GetRoundSelfPrefab(LeverAction_Base.RoundType, (FireArmRoundClass)entry.LeverAction_Chamber2RoundClass).GetGameObject().GetComponent<FVRFireArmRound>();
                                if (component != null)
                                {
                                    LeverAction_Base.Chamber2.SetRound(component, false);
                                }
                            }
                        }

                        if (entry.LeverAction_LoadedRoundsInMag != null)
                        {
                            if (entry.LeverAction_LoadedRoundsInMag.Count > 0)
                            {
                                //Mag or external one(Spencer etc.)
                                FVRFireArmMagazine magazine = LeverAction_Base.GetComponentInChildren<FVRFireArmMagazine>();

                                // ForceEmpty is followed by nulling every LoadedRounds slot and a
                                // display update, so AddRound starts from an empty array.
                                magazine.ForceEmpty();//clear
                                FVRLoadedRound[] array = magazine.LoadedRounds;
                                for (int j = 0; j < array.Length; j++)
                                {
                                    array[j] = null;
                                }
                                magazine.UpdateBulletDisplay();

                                foreach (int item in entry.LeverAction_LoadedRoundsInMag)
                                {
                                    // Negative values are skipped. AddRound appends each class in
                                    // saved order, and IsInfinite is cleared after each added
                                    // round.
                                    if (item >= 0)
                                    {
                                        magazine.AddRound((FireArmRoundClass)item, false, false);
                                        magazine.IsInfinite = false;
                                    }
                                }
                                magazine.UpdateBulletDisplay();
                            }
                        }
                        BreakFlag = true;
                    }
                    #endregion
                    // Removal happens only after some kind matched; the next spawn call then sees
                    // the following entry.
                    if (BreakFlag)
                    {
                        ForSpawnItem.Items.RemoveAt(0);
                    }
                }
            }
        }
        #endregion
    }
}
