using System;
using System.Collections.Generic;
using System.IO;

using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using FistVR;
using UnityEngine.SceneManagement;
using Sodalite;
using Sodalite.Api;
using System.Reflection;

using EF.Essential.Tools;
using WELTERIX.MMHOOK.SaveLevelSystem;
using WELTERIX.SaveLevelSystem;


using WELTERIX.BepInPlug.EFThread;

namespace WELTERIX.BepInPlug.SaveLevelSystem
{
    /// <summary>
    /// The plugin object that Unity drives through Start, Update and OnDestroy; Start publishes it
    /// as Instance for the static API and OnDestroy clears it again.
    /// </summary>
    [BepInPlugin("Ax.EF.SaveLevelSystem.Plugin", "EF.SaveLevelSystem.Plugin", "1.0.0")]
    [BepInProcess("h3vr.exe")]
    public class SaveLevelSystemPlugin : BaseUnityPlugin
    {
        //The instance of plugin
        public static SaveLevelSystemPlugin Instance = null;

        /// <summary>
        /// Raised by GetObjectInfo on the manual path (IsAuto false, as used by SaveObjects) with
        /// the object, its depth in the record tree and its parent; it fires before the object's
        /// children are visited, so a handler sees a parent before its attachments, belt items and
        /// magazine.
        /// </summary>
        public static GetObjectInfoExternEvent GetOneObjectInfoEvent;
        /// <summary>
        /// Raised at the end of SaveObjects with the save folder and the file name, right after the
        /// record is queued for writing.
        /// </summary>
        public static SaveAllInfosExternEvent SaveAllInfosEvent;
        /// <summary>
        /// Counterpart of GetOneObjectInfoEvent for GetObjectInfo calls with IsAuto true, which is
        /// how the multi-frame save in Update records its objects.
        /// </summary>
        public static GetObjectInfoExternEvent Auto_GetOneObjectInfoEvent;
        /// <summary>
        /// Raised by Update once a multi-frame save has queued its file, with the same folder and
        /// file name that were given to the write.
        /// </summary>
        public static SaveAllInfosExternEvent Auto_SaveAllInfosEvent;
        /// <summary>
        /// Raised by ReadObjects after old objects are deleted and before any record is spawned,
        /// with the save folder and the file name without its .xml suffix.
        /// </summary>
        public static StartReadAllInfosExternEvent StartReadInfosEvent;
        /// <summary>
        /// Raised once for each object SpawnItemsFormSaveObject creates, after its type-specific
        /// contents are restored but before its belt items, attachments and slot or hand placement;
        /// fired rounds are deleted before this point and never raise it.
        /// </summary>
        public static SpawnOneObjectExternEvent SpawnOneObjectEvent;

        /// <summary>
        /// Created in Start and ticked every frame from Update; scene changes call Reset on it,
        /// OnDestroy unhooks it, and SetAutoSaveProperty and GetAutoSaveStat write and read its
        /// settings.
        /// </summary>
        private AutomaticSaveManager AutomaticSaveManager = null;

        //Multiframe save system (limit = 30 items/frame)
        private bool MFS_Stat = false;
        /// <summary>
        /// MFS_Stat above is true while a multi-frame save runs. This list holds the roots still to
        /// scan, taken from index 0 one per round, and is filled from the active scene plus the two
        /// ModBlank scenes when a save starts.
        /// </summary>
        private List<GameObject> MFS_CurrentRootObject = null;
        /// <summary>
        /// Player items found by the scan (IsObjectValid result 1) that still wait to be recorded;
        /// the list is only drained while MFS_SavePlayer is true.
        /// </summary>
        private List<FVRPhysicalObject> MFS_PlayerObjectList = null;
        /// <summary>
        /// Scene items found by the scan (result 0) that still wait to be recorded; the list is
        /// only drained while MFS_SaveSceneObjects is true.
        /// </summary>
        private List<FVRPhysicalObject> MFS_SceneObjectList = null;
        /// <summary>
        /// Record built by the current multi-frame save; each recorded item is appended to its
        /// Items list, and a new SaveInfomation made from it is queued when the save finishes.
        /// </summary>
        private SaveInfomation MFS_SaveInfomation = null;
        /// <summary>
        /// Folder parts and file name for the current multi-frame save, copied from the
        /// SaveObjectsInMultiFrame arguments and joined in Update into the write path.
        /// </summary>
        private string MFS_ModName = "null";
        private string MFS_ProfileName = "null";
        private string MFS_SceneName = "null";
        private string MFS_FileName = "null";
        /// <summary>
        /// Kinds of item the current multi-frame save records; the scan still sorts both kinds, but
        /// a list whose flag is false is neither drained nor waited for.
        /// </summary>
        private bool MFS_SavePlayer = false;
        private bool MFS_SaveSceneObjects = false;
        /// <summary>
        /// Distance from the head within which the scan accepts objects; SaveObjectsInMultiFrame
        /// overwrites it on each start.
        /// </summary>
        private float MFS_Radius = 3000f;

        /// <summary>
        /// Item IDs checked by IsInBlackList; an object whose ObjectWrapper.ItemID equals an entry
        /// here is never classed as a player or scene item, so it is neither saved nor deleted on
        /// load. It starts empty and is public so other code can fill it.
        /// </summary>
        public static List<string> BlackList = new List<string> { };

        #region Sodalite

        /// <summary>
        /// Wrist menu button made in Start; clicking it opens the panel through SpawnSavePanel,
        /// scene changes add it to the Sodalite wrist menu, and RemoveSLButton takes it off.
        /// </summary>
        private WristMenuButton SLButton;
        /// <summary>
        /// Builds the wrist button, publishes Instance, creates the autosave manager and subscribes
        /// to active scene changes; the button is only added to the menu by that handler, so it
        /// first appears after the next scene change.
        /// </summary>
        public void Start()
        {
            SLButton = new WristMenuButton("Save&Load",new ButtonClickEvent(SpawnSavePanel));
            
            
            Instance = this;
            AutomaticSaveManager = new AutomaticSaveManager();

            //Scene listener

            SceneManager.activeSceneChanged += SceneManagerOnactiveSceneChanged;
        }

        /// <summary>
        /// Runs on every active scene change: it adds the wrist button if it is missing and the new
        /// scene is not MainMenu3, resets the autosave manager, and drops any multi-frame save in
        /// progress so lists gathered in the old scene are never written. Once added, the button
        /// stays even in MainMenu3, because the scene name is only checked while the button is
        /// missing.
        /// </summary>
        private void SceneManagerOnactiveSceneChanged(Scene OldScene, Scene NewScene)
        {
            if (WristMenuAPI.Buttons.Contains(SLButton))
            {
                
            }
            else
            {
                if (NewScene.name!="MainMenu3")
                {
                    WristMenuAPI.Buttons.Add(SLButton);
                }
            }
               
            
            // Reset runs on every change, including a change into MainMenu3.
            AutomaticSaveManager.Reset();

            MFS_Stat = false;
        }
        #endregion

        /// <summary>
        /// Ticks the autosave manager with the frame time, then advances a running multi-frame
        /// save: the round loop scans roots and records items, the check after it returns until
        /// that work is done, and the last block queues the file and raises Auto_SaveAllInfosEvent.
        /// </summary>
        private void Update()
        {
            AutomaticSaveManager.Update(Time.deltaTime);

            //Multi Frame Save

            if (MFS_Stat == true)
            {
                // Each frame runs up to 30 rounds. Each round removes at most one root object from
                // the front and stores at most one player item and one scene item. With 300 roots,
                // scanning therefore takes 10 frames. The write below waits until the roots are
                // scanned and the queued items of each saved kind are stored.
                for (int i = 0; i < 30; i++)
                {
                    //Process going
                    if (MFS_CurrentRootObject.Count > 0)
                    {
                        // A root destroyed after the save started compares equal to null and is
                        // skipped, but it is still removed from the queue below.
                        if (MFS_CurrentRootObject[0] != null)
                        {
                            // GetComponentsInChildren returns the root's own component and those
                            // of its active descendants, so one root can yield many objects;
                            // nested objects with a parent transform only pass IsObjectValid while
                            // held in a hand.
                            var SubObjectOfCurrentRootObject = MFS_CurrentRootObject[0].GetComponentsInChildren<FVRPhysicalObject>();
                            if (SubObjectOfCurrentRootObject != null)
                            {
                                if (SubObjectOfCurrentRootObject.Length != 0)
                                {
                                    foreach (var pObject in SubObjectOfCurrentRootObject)
                                    {
                                        // The sphere is centred on this frame's head position, so
                                        // if the player moves during a save that spans several
                                        // frames, later roots are tested against a different
                                        // centre.
                                        var result = IsObjectValid(pObject, GM.CurrentPlayerBody.Head.position, MFS_Radius);
                                        if (result >= 0)
                                        {
                                            //Save as player qbs object
                                            if (result == 1)
                                            {
                                                MFS_PlayerObjectList.Add(pObject);
                                            }
                                            //Save as scene object
                                            else
                                            {
                                                MFS_SceneObjectList.Add(pObject);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Remove the head object
                        MFS_CurrentRootObject.RemoveAt(0);
                    }

                    //Save process
                    if (MFS_SavePlayer == true)
                    {
                        if (MFS_PlayerObjectList.Count > 0)
                        {
                            // An item destroyed since the scan compares equal to null and is
                            // dropped without a record; live items are recorded with IsAuto true,
                            // so Auto_GetOneObjectInfoEvent fires for them.
                            if (MFS_PlayerObjectList[0] != null)
                            {
                                MFS_SaveInfomation.Items.Add(GetObjectInfo(MFS_PlayerObjectList[0],true));
                            }

                            //Remove the head object
                            MFS_PlayerObjectList.RemoveAt(0);
                        }
                    }

                    if (MFS_SaveSceneObjects == true)
                    {
                        if (MFS_SceneObjectList.Count > 0)
                        {
                            // Scene items are recorded the same way, one per round, after the
                            // player item of that round.
                            if (MFS_SceneObjectList[0] != null)
                            {
                                MFS_SaveInfomation.Items.Add(GetObjectInfo(MFS_SceneObjectList[0], true));
                            }

                            //Remove the head object
                            MFS_SceneObjectList.RemoveAt(0);
                        }
                    }
                }

                //Finish quality detect
                if (MFS_CurrentRootObject.Count>0 || (MFS_SavePlayer && MFS_PlayerObjectList.Count > 0) || (MFS_SaveSceneObjects && MFS_SceneObjectList.Count > 0))
                {
                    // The save is not done while unscanned roots remain or a saved kind still has
                    // queued items. For example, 10 roots with 9 scene items each keep the scene
                    // list non-empty for 90 rounds, so the write comes at the end of the third
                    // call.
                    return;
                }

                //Bubble write
                String validSavePath = XMLHelper.CheckConfigFolder("EF\\SLS\\" + MFS_ModName + "\\" + MFS_ProfileName + "\\" + MFS_SceneName + "\\");

                // The queue gets a new SaveInfomation built from MFS_SaveInfomation, not the field
                // object itself; the next SaveObjectsInMultiFrame replaces the field anyway.
                SaveInfomation StoreInfo = new SaveInfomation(MFS_SaveInfomation);

                // The folder and file name are passed separately; IsSavedFileValid later looks for
                // the same folder plus FileName and .xml.
                EFThreadPlugin.QueueStoreXML(validSavePath, MFS_FileName, StoreInfo);

                //Extern event
                Auto_SaveAllInfosEvent(validSavePath, MFS_FileName);

                //Finish
                MFS_Stat = false;
            }

        }



        /// <summary>
        /// Clears Instance and unhooks the autosave manager; static members that dereference
        /// Instance throw NullReferenceException after this.
        /// </summary>
        private void OnDestroy()
        {
            Instance = null;
            AutomaticSaveManager.UnHook();
        }

        /// <summary>
        /// Removes the wrist button if it is in the menu; it reads Instance.SLButton, so it needs a
        /// live plugin, and the next scene change outside MainMenu3 adds the button again.
        /// </summary>
        public static void RemoveSLButton()
        {
            if (WristMenuAPI.Buttons.Contains(Instance.SLButton))
            {
                WristMenuAPI.Buttons.Remove(Instance.SLButton);
            }
        }

        #region Exposed Air interface

        #region Interface function

        /// <summary>
        /// Check if target save file is valid
        /// </summary>
        public static bool IsSavedFileValid(string ModName, string ProfileName, string SceneName, string FileName,out string PathIfValid)
        {
            List<string> files = new List<string>();

            // The four parts form a relative folder whose CheckConfigFolder result is used as the
            // prefix of the file path; for example Mod, Profile, Level and Save make this check
            // that folder plus "Save.xml".
            String validSavePath = XMLHelper.CheckConfigFolder("EF\\SLS\\" + ModName + "\\" + ProfileName + "\\" + SceneName + "\\");

            var result = File.Exists(validSavePath+FileName + ".xml");
            
            if (result)
            {
                // PathIfValid holds the full file path with the .xml suffix, and it is the empty
                // string whenever false is returned.
                PathIfValid = validSavePath + FileName + ".xml";
            }
            else
            {
                PathIfValid = "";
            }
            
            return result;
        }

        /// <summary>
        /// True when either the Autosave flag or the AutosaveWhenQuitAndRefreshLevel flag is set on
        /// the autosave manager.
        /// </summary>
        public static bool GetAutoSaveStat()
        {
            return Instance.AutomaticSaveManager.Autosave || Instance.AutomaticSaveManager.AutosaveWhenQuitAndRefreshLevel;
        }

        /// <summary>
        /// Cancels any running multi-frame save, then copies each argument onto the autosave
        /// manager: AutosaveEachTime sets Autosave, DisableWristCleanUp sets DisableCleanUp,
        /// SaveLevel and SavePlayer set IsSaveLevel and IsSavePlayer. Nothing is saved here.
        /// </summary>
        public static void SetAutoSaveProperty(bool AutosaveWhenQuitAndRefreshLevel, bool AutosaveEachTime, bool DisableWristCleanUp, float AutosaveDelay, String ModName, String ProfileName, String SceneName, String FileName, bool SaveLevel, bool SavePlayer, float SaveRange)
        {
            Instance.MFS_Stat = false;

            Instance.AutomaticSaveManager.Autosave = AutosaveEachTime;
            Instance.AutomaticSaveManager.AutosaveWhenQuitAndRefreshLevel = AutosaveWhenQuitAndRefreshLevel;
            Instance.AutomaticSaveManager.DisableCleanUp = DisableWristCleanUp;
            Instance.AutomaticSaveManager.AutosaveDelay = AutosaveDelay;
            Instance.AutomaticSaveManager.CurrentModName = ModName;
            Instance.AutomaticSaveManager.CurrentProfileName = ProfileName;
            Instance.AutomaticSaveManager.CurrentFileName = FileName;
            Instance.AutomaticSaveManager.CurrentSceneName = SceneName;
            Instance.AutomaticSaveManager.IsSaveLevel = SaveLevel;
            Instance.AutomaticSaveManager.IsSavePlayer = SavePlayer;
            Instance.AutomaticSaveManager.SaveRange = SaveRange;
        }

        /// <summary>
        /// Starts a save that Update finishes over later frames. A second call while one is running
        /// only logs a message and returns, while SaveObjects, ReadObjects, SetAutoSaveProperty and
        /// scene changes cancel a running save by clearing MFS_Stat.
        /// </summary>
        public static void SaveObjectsInMultiFrame(string ModName, string ProfileName, string SceneName, string FileName, bool SavePlayer, bool SaveSceneObjects, float Radius = 3000f)
        {
            if (Instance.MFS_Stat)
            {
                Console.WriteLine("SLS is already in a multi frame save task.");
                return;
            }

            Instance.MFS_Stat = true;

            //Scene detect
            Scene CurrentActiveScene = SceneManager.GetActiveScene();
            List<GameObject> GameObjectArray = new List<GameObject>();
            // Roots of the active scene come first, then those of ModBlank_Simple and
            // ModBlank_Take&Hold when those scenes are valid, so items in those scenes are scanned
            // as well.
            CurrentActiveScene.GetRootGameObjects(GameObjectArray);

            //QBS
            if (SceneManager.GetSceneByName("ModBlank_Simple").IsValid())
            {
                GameObjectArray.AddRange(SceneManager.GetSceneByName("ModBlank_Simple").GetRootGameObjects());
            }

            if (SceneManager.GetSceneByName("ModBlank_Take&Hold").IsValid())
            {
                GameObjectArray.AddRange(SceneManager.GetSceneByName("ModBlank_Take&Hold").GetRootGameObjects());
            }

            // A copy of the gathered roots becomes the work queue that Update reads from the
            // front.
            Instance.MFS_CurrentRootObject = new List<GameObject>(GameObjectArray);

            //Initialize @Save process variable
            Instance.MFS_PlayerObjectList = new List<FVRPhysicalObject>();
            Instance.MFS_SceneObjectList = new List<FVRPhysicalObject>();
            Instance.MFS_SaveInfomation = new SaveInfomation();
            Instance.MFS_SaveInfomation.IsSavePlayerQBSObjects = SavePlayer;
            Instance.MFS_SaveInfomation.IsSaveSceneObjects = SaveSceneObjects;
            Instance.MFS_SaveInfomation.Radius = Radius;
            // The current quickbelt preset is stored so that ReadObjects can switch back to it
            // when the file holds player items.
            Instance.MFS_SaveInfomation.PlayerQBConfig = GM.Options.QuickbeltOptions.QuickbeltPreset;
            Instance.MFS_SaveInfomation.Items = new List<SaveObject_FVRPhysicsObject>();

            Instance.MFS_ModName = ModName;
            Instance.MFS_ProfileName = ProfileName;
            Instance.MFS_SceneName = SceneName;
            Instance.MFS_FileName = FileName;
            // Flags and radius are also kept in MFS_ fields, because Update reads those and not
            // the record's copies.
            Instance.MFS_SavePlayer = SavePlayer;
            Instance.MFS_SaveSceneObjects = SaveSceneObjects;
            Instance.MFS_Radius = Radius;

        }

        /// <summary>
        /// Saves in one call: collects objects around the head, records the chosen kinds with the
        /// manual events, queues the file and raises SaveAllInfosEvent. It also cancels a running
        /// multi-frame save, whose partial lists are then never written.
        /// </summary>
        public static void SaveObjects(string ModName, string ProfileName, string SceneName, string FileName, bool SavePlayer, bool SaveSceneObjects, float Radius = 3000f)
        {
            Instance.MFS_Stat = false;

            String validSavePath = XMLHelper.CheckConfigFolder("EF\\SLS\\" + ModName + "\\" + ProfileName + "\\" + SceneName + "\\");
            // The folder is created if it does not exist yet, before the write is queued.
            if (!Directory.Exists(validSavePath))
            {
                Directory.CreateDirectory(validSavePath);
            }

            List< FVRPhysicalObject> InQBSObjList = null;
            List< FVRPhysicalObject> SceneObjList = null;

            // Both lists are always filled whatever the flags are, and the flags only choose which
            // list is recorded; the sorting follows the same rules as the multi-frame scan, but
            // over FindObjectsOfType instead of root hierarchies.
            GetValidObjectsInRange(GM.CurrentPlayerBody.Head.position, Radius, out InQBSObjList, out SceneObjList);

            SaveInfomation infomation = new SaveInfomation();
            infomation.IsSavePlayerQBSObjects = SavePlayer;
            infomation.IsSaveSceneObjects = SaveSceneObjects;
            infomation.Radius = Radius;
            infomation.PlayerQBConfig = GM.Options.QuickbeltOptions.QuickbeltPreset;
            infomation.Items = new List<SaveObject_FVRPhysicsObject>();

            // Player items are recorded before scene items, and loading spawns records in this
            // same order.
            if (SavePlayer)
            {
                foreach (var pObject in InQBSObjList)
                {
                    infomation.Items.Add(GetObjectInfo(pObject));
                }
            }

            if (SaveSceneObjects)
            {
                foreach (var pObject in SceneObjList)
                {
                    infomation.Items.Add(GetObjectInfo(pObject));
                }
            }

            SaveInfomation StoreInfo = new SaveInfomation(infomation);

            EFThreadPlugin.QueueStoreXML(validSavePath,FileName, StoreInfo);

            //Extern event
            SaveAllInfosEvent(validSavePath, FileName);
        }
        #endregion

        #endregion


        /// <summary>
        /// Use this function to configure quickbelt after initialize
        /// </summary>
        /// <param name="index"></param>
        public static void ForBH_ConfigureQuickbelt(int index)
        {

            //clean
            if (GM.CurrentPlayerBody.QuickbeltSlots.Count > 0)
            {
                // Walks backward so that RemoveAt does not shift slots not yet visited. Null slots
                // are dropped, and so are player slots other than the two hand slots (matched by
                // name); any item in such a slot has its quickbelt state cleared before the slot
                // object is destroyed.
                for (int i = GM.CurrentPlayerBody.QuickbeltSlots.Count - 1; i >= 0; i--)
                {
                    if (GM.CurrentPlayerBody.QuickbeltSlots[i] == null)
                    {
                        GM.CurrentPlayerBody.QuickbeltSlots.RemoveAt(i);
                    }
                    else if (GM.CurrentPlayerBody.QuickbeltSlots[i].IsPlayer && GM.CurrentPlayerBody.QuickbeltSlots[i].name != GM.CurrentPlayerBody.RightHand.name && GM.CurrentPlayerBody.QuickbeltSlots[i].name != GM.CurrentPlayerBody.LeftHand.name)
                    {
                        if (GM.CurrentPlayerBody.QuickbeltSlots[i].CurObject != null)
                            GM.CurrentPlayerBody.QuickbeltSlots[i].CurObject.ClearQuickbeltState();
                        // Destroy takes effect at the end of the frame, but the slot leaves the
                        // list at once, so the rest of this method no longer sees it.
                        UnityEngine.Object.Destroy(GM.CurrentPlayerBody.QuickbeltSlots[i].gameObject);
                        GM.CurrentPlayerBody.QuickbeltSlots.RemoveAt(i);
                    }
                }
            }

            //config
            var instantiatedGameObject = UnityEngine.Object.Instantiate<GameObject>(ManagerSingleton<GM>.Instance.QuickbeltConfigurations[Mathf.Clamp(index, 0, ManagerSingleton<GM>.Instance.QuickbeltConfigurations.Length - 1)], GM.CurrentPlayerBody.Torso.position, GM.CurrentPlayerBody.Torso.rotation);
            // The configuration index is clamped to the array, for example 7 with 4 configurations
            // gives 3 and -2 gives 0; the instance is created at the torso, parented to it and
            // given a zero local offset.
            instantiatedGameObject.transform.SetParent(GM.CurrentPlayerBody.Torso.transform);
            instantiatedGameObject.transform.localPosition = Vector3.zero;
            foreach (Transform transform in instantiatedGameObject.transform)
            {
                // Only children tagged QuickbeltSlot are taken as slots; other children stay under
                // the instance and are destroyed with it.
                if (transform.gameObject.tag == "QuickbeltSlot")
                {
                    FVRQuickBeltSlot quickbeltSlot = transform.GetComponent<FVRQuickBeltSlot>();
                    // With a handedness setting above zero the slot pose is mirrored: forward and
                    // up are reflected across the slot's right axis and the rotation is rebuilt
                    // from them.
                    if (GM.Options.QuickbeltOptions.QuickbeltHandedness > 0)
                    {
                        Vector3 forward = quickbeltSlot.PoseOverride.forward;
                        Vector3 up = quickbeltSlot.PoseOverride.up;
                        Vector3 reflectedForward = Vector3.Reflect(forward, quickbeltSlot.transform.right);
                        Vector3 reflectedUp = Vector3.Reflect(up, quickbeltSlot.transform.right);
                        quickbeltSlot.PoseOverride.rotation = Quaternion.LookRotation(reflectedForward, reflectedUp);
                    }
                    GM.CurrentPlayerBody.QuickbeltSlots.Add(quickbeltSlot);
                }
            }

            //restore
            for (int i = 0; i < GM.CurrentPlayerBody.QuickbeltSlots.Count; i++)
            {
                // Second pass over all slots: the player slots other than the hands, which after
                // the clean-up are the ones just added, are moved under the torso directly and cut
                // from their configuration root. With mirrored handedness their local x flips, for
                // example 0.2 becomes -0.2.
                if (GM.CurrentPlayerBody.QuickbeltSlots[i].IsPlayer && GM.CurrentPlayerBody.QuickbeltSlots[i].name != GM.CurrentPlayerBody.RightHand.name && GM.CurrentPlayerBody.QuickbeltSlots[i].name != GM.CurrentPlayerBody.LeftHand.name)
                {
                    GM.CurrentPlayerBody.QuickbeltSlots[i].transform.SetParent(GM.CurrentPlayerBody.Torso);
                    GM.CurrentPlayerBody.QuickbeltSlots[i].QuickbeltRoot = null;
                    if (GM.Options.QuickbeltOptions.QuickbeltHandedness > 0) GM.CurrentPlayerBody.QuickbeltSlots[i].transform.localPosition = new Vector3(-GM.CurrentPlayerBody.QuickbeltSlots[i].transform.localPosition.x, GM.CurrentPlayerBody.QuickbeltSlots[i].transform.localPosition.y, GM.CurrentPlayerBody.QuickbeltSlots[i].transform.localPosition.z);
                }
            }

            // Each PlayerBackPack in the scene registers its slots again once the new belt is in
            // place.
            foreach (PlayerBackPack Pak in UnityEngine.Object.FindObjectsOfType<PlayerBackPack>())
                Pak.RegisterQuickbeltSlots();

            // Slots moved under the torso are no longer children of the instance, so destroying
            // the instance leaves them in place.
            UnityEngine.Object.Destroy(instantiatedGameObject);
        }



        /// <summary>
        /// Loads a save in one call, in this order: pause the BetterHands palm slots, read the XML
        /// with retries, delete current objects of the saved kinds within the saved radius, switch
        /// the quickbelt preset if it differs, restore BetterHands, raise StartReadInfosEvent, then
        /// spawn each top-level record. A missing file only logs a message.
        /// </summary>
        public static void ReadObjects(string ModName, string ProfileName, string SceneName, string FileName)
        {
            BetterHands.Configs.RootConfig BH_CONFIG = null;
            BetterHands.MagPalming.MagPalm BH_MAGPALM = null;

            // SaveRootPath is the folder without the file name; it goes to StartReadInfosEvent,
            // while the read itself uses ValidPath.
            String SaveRootPath = XMLHelper.CheckConfigFolder("EF\\SLS\\" + ModName + "\\" + ProfileName + "\\" + SceneName + "\\");
            String ValidPath;

            if (IsSavedFileValid(ModName, ProfileName, SceneName, FileName, out ValidPath))
            {
                // A running multi-frame save is cancelled first, so it does not write a file after
                // this load.
                Instance.MFS_Stat = false;

                //【==SPECIAL_PROTECT==】BH detect!
                {
                    // BetterHands is found through the chainloader, and its private _config and
                    // _magPalm fields are read by reflection; any exception is logged as code
                    // 0001. If only one of the two fields was read, the restore step below is
                    // skipped, because it needs both.
                    if (Chainloader.PluginInfos.ContainsKey("maiq.BetterHands"))
                    {
                        try
                        {
                            BetterHands.Plugin BH_Plugin = Chainloader.PluginInfos["maiq.BetterHands"].Instance as BetterHands.Plugin;

                            FieldInfo Field_CONFIG = BH_Plugin.GetType().GetField("_config", BindingFlags.NonPublic | BindingFlags.Instance);
                            FieldInfo Field_MAGPALM = BH_Plugin.GetType().GetField("_magPalm", BindingFlags.NonPublic | BindingFlags.Instance);

                            if (Field_CONFIG != null)
                            {
                                BH_CONFIG = (BetterHands.Configs.RootConfig)Field_CONFIG.GetValue(BH_Plugin);
                            }

                            if (Field_MAGPALM != null)
                            {
                                BH_MAGPALM = (BetterHands.MagPalming.MagPalm)Field_MAGPALM.GetValue(BH_Plugin);
                            }

                            if (BH_CONFIG != null && BH_MAGPALM != null)
                            {
                                if (BH_CONFIG.MagPalm.Enable.Value)
                                {
                                    // With palming enabled, its hooks are removed and its two hand
                                    // slots lose IsPlayer; items reached through the slot branch
                                    // of IsObjectValid then fail its IsPlayer check, so the
                                    // deletion pass below leaves items in those slots alone.
                                    BH_MAGPALM.Unhook();

                                    BH_MAGPALM.QBList[BH_MAGPALM.HandSlots[0]].IsPlayer = false;
                                    BH_MAGPALM.QBList[BH_MAGPALM.HandSlots[1]].IsPlayer = false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("==========SLS==========");
                            Console.WriteLine("SLS BHMod patch error. code:0001");
                            Console.WriteLine(e);
                            Console.WriteLine("==========SLS==========");
                        }

                    }
                }

                //Read block -> Lock until is completely written into memory (anti writing)
                bool IsWritingFileFlag = true;
                SaveInfomation LoadInfo = null;
                int WritingFlag_LoopCounter = 0;
                // Each failed read is retried at once in the same call with no wait, up to
                // 1,000,000 failures; after that the error is logged as code 0004 and the flag
                // stays true, which skips both deletion and spawning below.
                while (IsWritingFileFlag)
                {
                    try
                    {
                        LoadInfo = XMLHelper.ReadXML<SaveInfomation>(ValidPath);
                        IsWritingFileFlag = false;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("SLS : Target read file is saving..");

                        WritingFlag_LoopCounter++;
                        if (WritingFlag_LoopCounter >= 1000000)
                        {
                            Console.WriteLine("==========SLS==========");
                            Console.WriteLine("SLS fatal error. code:0004");
                            Console.WriteLine(e);
                            Console.WriteLine("==========SLS==========");
                            break;
                        }
                    }
                }

                if (IsWritingFileFlag == false)
                {
                    //朗读区块
                    List<FVRPhysicalObject> pInQBSObjList;
                    List<FVRPhysicalObject> pSceneObjList;
                    // Deletion uses the saved radius but the current head position, so it clears
                    // what is around the player now, sorted by the same rules used when saving.
                    GetValidObjectsInRange(GM.CurrentPlayerBody.Head.position, LoadInfo.Radius, out pInQBSObjList, out pSceneObjList);

                    // Each kind is deleted only if the file holds that kind, so a player-only save
                    // leaves scene items where they are.
                    if (LoadInfo.IsSavePlayerQBSObjects)
                    {
                        foreach (var pObject in pInQBSObjList)
                        {
                            WorldInteraction.GetInstance().DeletePhysicalObject(pObject);
                        }
                    }

                    if (LoadInfo.IsSaveSceneObjects)
                    {
                        foreach (var pObject in pSceneObjList)
                        {
                            WorldInteraction.GetInstance().DeletePhysicalObject(pObject);
                        }
                    }

                    if (LoadInfo.IsSavePlayerQBSObjects)
                    {
                        // The belt is rebuilt only when the saved preset differs, and the new
                        // preset is also written to the options file; this happens before any item
                        // is spawned, so saved player slot indices refer to the rebuilt belt.
                        if (GM.Options.QuickbeltOptions.QuickbeltPreset == LoadInfo.PlayerQBConfig)
                        {

                        }
                        else
                        {
                            GM.Options.QuickbeltOptions.QuickbeltPreset = LoadInfo.PlayerQBConfig;
                            GM.CurrentPlayerBody.ConfigureQuickbelt(LoadInfo.PlayerQBConfig);
                            GM.Options.SaveToFile();
                        }
                    }
                }


                try
                {
                    // This block runs whenever the file existed, even if the read gave up, so the
                    // palm slots are always restored. Hand slots are found again by name in the
                    // body's current slot list, since the belt may have been rebuilt above; if no
                    // name matches, the old index in HandSlots is kept, and failures are logged as
                    // code 0002.
                    if (BH_CONFIG != null && BH_MAGPALM != null)
                    {
                        if (BH_CONFIG.MagPalm.Enable.Value)
                        {
                            BH_MAGPALM.QBList = GM.CurrentPlayerBody.QuickbeltSlots;

                            foreach (var item in BH_MAGPALM.QBList)
                            {
                                if (item != null && item.name == GM.CurrentPlayerBody.RightHand.name)
                                {
                                    BH_MAGPALM.HandSlots[0] = BH_MAGPALM.QBList.IndexOf(item);
                                }
                                if (item != null && item.name == GM.CurrentPlayerBody.LeftHand.name)
                                {
                                    BH_MAGPALM.HandSlots[1] = BH_MAGPALM.QBList.IndexOf(item);
                                }
                            }

                            BH_MAGPALM.QBList[BH_MAGPALM.HandSlots[0]].IsPlayer = true;
                            BH_MAGPALM.QBList[BH_MAGPALM.HandSlots[1]].IsPlayer = true;

                            BH_MAGPALM.Hook();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("==========SLS==========");
                    Console.WriteLine("SLS BHMod patch error. code:0002");
                    Console.WriteLine(e);
                    Console.WriteLine("==========SLS==========");
                }


                //Read Process
                if (IsWritingFileFlag == false)
                {
                    //External events
                    StartReadInfosEvent(SaveRootPath, FileName);

                    // Top-level records are spawned without a parent, in file order; each spawn
                    // catches and logs its own errors, so one bad record does not stop the rest.
                    for (int i = 0; i < LoadInfo.Items.Count; i++)
                    {
                        SpawnItemsFormSaveObject(LoadInfo.Items[i]);
                    }

                }

            }
            else
            {
                Console.WriteLine("SLS : Not save file found!");
            }

        }


        //UI interaction

        public static void SpawnSavePanel(object sender, ButtonClickEventArgs args)
        {
            // The panel is spawned only when its ID is registered and the prefab Result is not
            // null; otherwise a message with the active scene name is written.
            if (IM.OD.ContainsKey("EF.SaveSystem.Panel"))
            {
                var PanelPrefab = IM.OD["EF.SaveSystem.Panel"].GetGameObjectAsync();

                if (PanelPrefab.Result != null)
                {

                    GameObject CreatedPanel = UnityEngine.Object.Instantiate<GameObject>(PanelPrefab.Result);
                    CreatedPanel.transform.position = GM.CurrentPlayerBody.LeftHand.position;
                    CreatedPanel.transform.rotation = GM.CurrentPlayerBody.LeftHand.rotation;


                    FVRPhysicalObject pObject = CreatedPanel.GetComponent<FVRPhysicalObject>();
                    // The panel is placed at the left hand and forced into Hands[0], the same hand
                    // used below for records saved as LeftHand.
                    pObject.m_hand = GM.CurrentMovementManager.Hands[0];
                    GM.CurrentMovementManager.Hands[0].ForceSetInteractable(pObject);
                }
                else
                {
                    Console.Write("SaveSystem:Can't find panel object,please wait for the assets load or report a bug,current scene name : {0}", SceneManager.GetActiveScene().name);
                }
            }
            else
            {
                Console.Write("SaveSystem:Can't find panel object ID,please wait for the assets load or report a bug,current scene name : {0}", SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Sets autosave properties and reads nothing: both autosave modes on, wrist clean-up
        /// disabled, delay 5, folders SystemDebug, DefaultProfile and the current level name, file
        /// AutoSave, level and player both saved, range 4000.
        /// </summary>
        public static void ReadObjectsButton(object sender, ButtonClickEventArgs args)
        {
            SetAutoSaveProperty(true, true, true, 5f, "SystemDebug", "DefaultProfile", WorldInteraction.GetInstance().GetCurrentLevelName(), "AutoSave", true, true, 4000f);
        }
        /// <summary>
        /// Loads SystemDebug/DefaultProfile/&lt;current level&gt;/AutoSave, the same folders and
        /// file that the settings above target.
        /// </summary>
        public static void SaveObjectsButton(object sender, ButtonClickEventArgs args)
        {
            ReadObjects("SystemDebug", "DefaultProfile", WorldInteraction.GetInstance().GetCurrentLevelName(), "AutoSave");
        }

        /// <summary>
        /// Saves only player items within 3000 to WristSave, using the active Unity scene name as
        /// the folder instead of GetCurrentLevelName as the two methods above do.
        /// </summary>
        public static void SaveObjectsButtonOnlyPlayer(object sender, ButtonClickEventArgs args)
        {
            SaveObjects("SystemDebug", "DefaultProfile", SceneManager.GetActiveScene().name, "WristSave", true, false, 3000f);
        }


        #region Function

        /// <summary>
        /// Sorts one object for saving and for deletion on load: 1 for a player item, 0 for a scene
        /// item, -1 to skip. The object must be within SphereRadius of SphereOrigin (a distance
        /// exactly equal still counts), have an ObjectWrapper, not be a SosigWeapon, and pass
        /// IsInBlackList. With a parent transform it counts only when held (1). A root object
        /// counts as 1 when held or in an IsPlayer slot whose parent is named Torso, as 0 when in
        /// no slot and not held, and is skipped when in any other slot.
        /// </summary>
        private static int IsObjectValid(FVRPhysicalObject PObject, Vector3 SphereOrigin, float SphereRadius)
        {
            //Radius

            if (Vector3.Distance(PObject.gameObject.transform.position, SphereOrigin) <= SphereRadius)
            {
                //Item valid

                if (PObject.ObjectWrapper != null)
                {
                    //Area
                    if (PObject.GetComponent<SosigWeapon>() != null)
                    {
                        return -1;
                    }

                    //Player Save check
                    if (PObject.gameObject.transform.parent)
                    {
                        if (PObject.m_hand)
                        {
                            if (IsInBlackList(PObject.ObjectWrapper.ItemID))
                            {
                                return 1;
                            }
                        }

                    }
                    else
                    {
                        if (PObject.QuickbeltSlot)
                        {
                            if (PObject.QuickbeltSlot.gameObject.transform.parent)
                            {
                                if (PObject.QuickbeltSlot.gameObject.transform.parent.name == "Torso")
                                {
                                    if (PObject.QuickbeltSlot.IsPlayer)
                                    {
                                        if (IsInBlackList(PObject.ObjectWrapper.ItemID))
                                        {
                                            return 1;
                                        }
                                    }
                                }

                            }
                        }
                        else if (PObject.m_hand)
                        {
                            if (IsInBlackList(PObject.ObjectWrapper.ItemID))
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (IsInBlackList(PObject.ObjectWrapper.ItemID))
                            {
                                return 0;
                            }
                        }
                        
                    }

                }
            }

            return -1;
        }

        /// <summary>
        /// Runs IsObjectValid on each active FVRPhysicalObject that FindObjectsOfType returns and
        /// splits the hits into player (1) and scene (0) lists; both out lists are always new and
        /// empty when nothing qualifies.
        /// </summary>
        public static void GetValidObjectsInRange(Vector3 SphereOrigin, float SphereRadius, out List<FVRPhysicalObject> InQBSList, out List<FVRPhysicalObject> SceneList)
        {
            List<FVRPhysicalObject> InQBSObjList = new List<FVRPhysicalObject>();
            List<FVRPhysicalObject> SceneObjList = new List<FVRPhysicalObject>();

            //Parse each objects
            foreach (var pObject in FindObjectsOfType<FVRPhysicalObject>())
            {
                var Result = IsObjectValid(pObject, SphereOrigin, SphereRadius);

                if (Result >= 0)
                {
                    //Player item
                    if (Result == 1)
                    {
                        InQBSObjList.Add(pObject);
                    }
                    //Scene item
                    else
                    {
                        SceneObjList.Add(pObject);
                    }
                }
            }

            InQBSList = InQBSObjList;
            SceneList = SceneObjList;
        }

        /// <summary>
        /// Returns true when ID matches no entry of BlackList and false at the first match, so
        /// callers treat true as leave to save; with an empty BlackList every ID returns true.
        /// </summary>
        public static bool IsInBlackList(string ID)
        {
            foreach (string item in BlackList)
            {
                if (ID == item)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the record for one object and, recursively, for its attachments, belt items and
        /// detachable magazine, each one level deeper with this object as ParentObject; IsAuto
        /// chooses which info event fires. A null object gives a new record with nothing set and
        /// raises no event, and an object without ObjectWrapper raises the event and gives the same
        /// empty record. An exception in this object's own steps logs its item ID and gives an
        /// empty record, dropping the partial one and everything under it; a child's exception only
        /// drops that child.
        /// </summary>
        public static SaveObject_FVRPhysicsObject GetObjectInfo(FVRPhysicalObject TargetObject, bool IsAuto = false, int TreeLevel = 0, FVRPhysicalObject ParentObject = null)
        {
            SaveObject_FVRPhysicsObject SaveObj = new SaveObject_FVRPhysicsObject();

            if (TargetObject == null)
            {
                return SaveObj;
            }


            if (TargetObject.ObjectWrapper == null)
            {
                if (IsAuto)
                    Auto_GetOneObjectInfoEvent(TargetObject, TreeLevel, ParentObject);
                else
                    GetOneObjectInfoEvent(TargetObject, TreeLevel, ParentObject);

                return SaveObj;
            }

            bool IsComplete = false;
            try
            {
                //Provide info before parse
                if (IsAuto)
                    Auto_GetOneObjectInfoEvent(TargetObject, TreeLevel, ParentObject);
                else
                    GetOneObjectInfoEvent(TargetObject, TreeLevel, ParentObject);

                // The lists are made before any field is filled, so each list exists on every
                // record that reaches IsComplete, even for types that leave it empty.
                SaveObj.Flags = new List<SaveObject_Flag>();
                SaveObj.QuickBeltItems = new List<SaveObject_FVRPhysicsObject>();
                SaveObj.Attachments = new List<SaveObject_FVRPhysicsObject>();

                SaveObj.Mag_LoadedRoundsClass = new List<int>();
                SaveObj.Round_ProxyRoundClasses = new List<int>();
                SaveObj.Round_ProxyRoundIDs = new List<string>();

                SaveObj.FireArm_LoadedRoundsInChanmers = new List<int>();
                SaveObj.FireArm_Flags = new List<string>();

                //Mark the obj valid
                SaveObj.Valid = true;

                //Import base info
                SaveObj.TreeLevel = TreeLevel;
                SaveObj.ItemID = TargetObject.ObjectWrapper.ItemID;
                SaveObj.Position = TargetObject.transform.position;
                SaveObj.Rotation = TargetObject.transform.rotation;
                SaveObj.LocalScale = TargetObject.transform.localScale;
                SaveObj.IsLockInWorld = TargetObject.IsKinematicLocked;


                // The first matching type wins, so the order of these tests decides the type of
                // any class that derives from another in the list; anything else is Other and only
                // gets flags, belt items and attachments.
                if (TargetObject is FVRFireArm)
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.FireArm;
                }
                else if (TargetObject is FVRFireArmMagazine)
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.FireArmMagazine;
                }
                else if (TargetObject is FVRFireArmClip)
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.FireArmClip;
                }
                else if (TargetObject is Speedloader)
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.SpeedLoader;
                }
                else if (TargetObject is FVRFireArmRound)
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.FireArmRound;
                }
                else if (TargetObject is FVRFireArmAttachment)
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.FireArmAttachment;
                }
                else
                {
                    SaveObj.ObjType = SaveObject_EquipmentType.Other;
                }

                //Handle mode check
                {
                    // The hand is taken from m_hand alone; a held object whose hand is not the
                    // right one is stored as LeftHand.
                    if (TargetObject.m_hand)
                    {
                        if (TargetObject.m_hand.IsThisTheRightHand)
                        {
                            SaveObj.HandleMode = SaveObject_HandleMode.RightHand;
                        }
                        else
                        {
                            SaveObj.HandleMode = SaveObject_HandleMode.LeftHand;
                        }
                    }
                    else
                    {
                        SaveObj.HandleMode = SaveObject_HandleMode.None; //Nor QBS or Hand
                    }
                }


                //QBS
                if (TargetObject.QuickbeltSlot)
                {
                    // Only top-level records store an index into the player's slot list, for
                    // example 2 for an object in the third slot; it is left unset if the slot is
                    // not in that list.
                    if (TreeLevel <= 0)
                    {
                        //Player Save check
                        var PlayerQBSList = WorldInteraction.GetInstance().GetPlayerQBSList();

                        for (int i = 0; i < PlayerQBSList.Count; i++)
                        {
                            if (PlayerQBSList[i] == TargetObject.QuickbeltSlot)
                            {
                                SaveObj.AtPlayerQBSIndex = i;
                                break;
                            }
                        }
                    }
                }

                //Parent QBS check
                if (TargetObject.QuickbeltSlot)
                {
                    // Nested records store the index of their slot among the parent's own slots,
                    // found through GetDirectQBSListOfItem(ParentObject).
                    if (TreeLevel > 0)
                    {
                        var ParentQBSList = WorldInteraction.GetInstance().GetDirectQBSListOfItem(ParentObject);

                        for (int i = 0; i < ParentQBSList.Count; i++)
                        {
                            if (ParentQBSList[i] == TargetObject.QuickbeltSlot)
                            {
                                SaveObj.AtParentQBSIndex = i;
                                break;
                            }
                        }
                    }
                }

                //******************************************************************************************************
                //Set flags

                //Set Flag
                if (TargetObject.GetFlagDic() != null)
                {
                    // Each key and value of the object's flag dictionary is copied in enumeration
                    // order, and spawning rebuilds a dictionary from them.
                    if (TargetObject.GetFlagDic().Count > 0)
                    {
                        foreach (var item in TargetObject.GetFlagDic())
                        {
                            SaveObject_Flag flag = new SaveObject_Flag();
                            flag.K = item.Key;
                            flag.V = item.Value;
                            SaveObj.Flags.Add(flag);
                        }
                    }
                }

                //Set attachment
                if (TargetObject.AttachmentMounts != null)
                {

                    // Attachments are recorded mount by mount in mount order, skipping null
                    // mounts, null lists and null entries.
                    foreach (var item in TargetObject.AttachmentMounts)
                    {
                        if (item != null)
                        {
                            if (item.AttachmentsList != null)
                            {
                                foreach (var attachment in item.AttachmentsList)
                                {
                                    if (attachment != null)
                                    {

                                        SaveObj.Attachments.Add(GetObjectInfo(attachment, IsAuto, TreeLevel + 1, TargetObject));
                                    }
                                }
                            }
                        }
                    }
                }

                //Set Quickbelt item
                var DirQBSList = WorldInteraction.GetInstance().GetDirectQBSListOfItem(TargetObject);
                // One entry is added per direct slot of this object: a full record for an occupied
                // slot and a new empty record for an empty one.
                foreach (var item in DirQBSList)
                {
                    if (item.CurObject != null)
                    {
                        SaveObj.QuickBeltItems.Add(GetObjectInfo(item.CurObject, IsAuto, TreeLevel + 1, TargetObject));
                    }
                    else
                    {
                        SaveObj.QuickBeltItems.Add(new SaveObject_FVRPhysicsObject());
                    }
                }

                //Save FireArm/Mag/Mags/Clip/Clips/Speedloaders

                switch (SaveObj.ObjType)
                {
                    case SaveObject_EquipmentType.FireArm:
                        {
                            FVRFireArm FireArm = (FVRFireArm)TargetObject;

                            //Set Mag if attached
                            if (FireArm.Magazine != null)
                            {
                                // An integrated magazine is part of the weapon and is not recorded
                                // as a separate child.
                                if (!FireArm.Magazine.IsIntegrated)
                                {
                                    SaveObj.FireArm_Mag = GetObjectInfo(FireArm.Magazine, IsAuto, TreeLevel + 1, TargetObject);
                                }
                            }
                            //Set loaded round in Chanmers
                            if (FireArm.GetChamberRoundList() != null)
                            {
                                foreach (var ChamberRoundClass in FireArm.GetChamberRoundList())
                                {
                                    // The integer value of each chamber round's class is stored;
                                    // spawning casts these ints straight back to FireArmRoundClass.
                                    SaveObj.FireArm_LoadedRoundsInChanmers.Add((int)ChamberRoundClass);
                                }

                            }


                            //Due to unvalid override, do simple fix
                            //Set revolver chambers further
                            if (FireArm is Revolver)
                            {
                                // For revolvers the generic chamber list is replaced by one built
                                // from the cylinder, keeping only full, unspent chambers and
                                // dropping their positions; for example six chambers with live
                                // rounds in two, one spent and the rest empty give a list of two
                                // classes.
                                SaveObj.FireArm_LoadedRoundsInChanmers = new List<int>();

                                Revolver revolver = (Revolver)FireArm;
                                foreach (var item in revolver.Chambers)
                                {
                                    if (item != null)
                                    {
                                        if (!item.IsSpent)
                                        {
                                            if (item.IsFull)
                                            {
                                                SaveObj.FireArm_LoadedRoundsInChanmers.Add((int)item.GetRound().RoundClass);
                                            }

                                        }

                                    }
                                }
                            }
                            //Single-action revolver
                            if (FireArm is SingleActionRevolver)
                            {
                                // Single-action revolvers are handled the same way through their
                                // Cylinder; with no cylinder the list stays empty.
                                SaveObj.FireArm_LoadedRoundsInChanmers = new List<int>();

                                SingleActionRevolver Sar = (SingleActionRevolver)FireArm;
                                if (Sar.Cylinder)
                                {
                                    foreach (var item in Sar.Cylinder.Chambers)
                                    {
                                        if (item != null)
                                        {
                                            if (!item.IsSpent)
                                            {
                                                if (item.IsFull)
                                                {
                                                    SaveObj.FireArm_LoadedRoundsInChanmers.Add((int)item.GetRound().RoundClass);
                                                }

                                            }

                                        }
                                    }
                                }

                            }
                            //Break-action barrels
                            if (TargetObject is BreakActionWeapon)
                            {
                                // Break-action weapons keep one entry per barrel whose chamber is
                                // full and unspent, in barrel order.
                                SaveObj.FireArm_LoadedRoundsInChanmers = new List<int>();

                                var barrels = ((BreakActionWeapon)TargetObject).Barrels;
                                if (barrels != null)
                                {
                                    foreach (BreakActionWeapon.BreakActionBarrel barrel in barrels)
                                    {
                                        if (barrel != null)
                                        {
                                            if (barrel.Chamber != null)
                                            {
                                                if (barrel.Chamber.IsFull && !barrel.Chamber.IsSpent)
                                                {
                                                    SaveObj.FireArm_LoadedRoundsInChanmers.Add((int)barrel.Chamber.GetRound().RoundClass);
                                                }
                                            }

                                        }

                                    }
                                }

                            }



                            //Set flag
                            if (FireArm.GetFlagList() != null)
                            {
                                // The firearm's own flag list replaces the empty list made above;
                                // spawning passes it back through SetFromFlagList.
                                SaveObj.FireArm_Flags = FireArm.GetFlagList();
                            }
                            break;
                        }

                    case SaveObject_EquipmentType.FireArmMagazine:
                        {
                            //Set current all rounds pos in mag
                            FVRFireArmMagazine magazine = (FVRFireArmMagazine)TargetObject;

                            var BulletArray = magazine.LoadedRounds;

                            // Null entries of LoadedRounds are skipped, so the stored list holds
                            // only the rounds present, in array order.
                            for (int i = 0; i < BulletArray.Length; i++)
                            {
                                if (BulletArray[i] != null)
                                {
                                    // This stores the numeric round class that spawning casts
                                    // back.
                                    SaveObj.Mag_LoadedRoundsClass.Add((int)BulletArray[i].LR_Class);
                                }
                            }

                            //Check if the mag is in a scenario : attach to firearm
                            if (TreeLevel > 0)
                            {
                                // Any magazine recorded under a firearm parent is marked as
                                // loaded, and spawning then loads it into that parent.
                                if (ParentObject is FVRFireArm)
                                {
                                    SaveObj.Mag_IsLoaded = true;
                                }
                            }
                            break;
                        }

                    //Same functions as fvrfirearmclip
                    case SaveObject_EquipmentType.FireArmClip:
                        {
                            //Set current all rounds pos in mag
                            FVRFireArmClip clip = (FVRFireArmClip)TargetObject;

                            var BulletArray = clip.LoadedRounds;

                            // Clips are stored exactly like magazines: the class of each non-null
                            // round in array order.
                            for (int i = 0; i < BulletArray.Length; i++)
                            {
                                if (BulletArray[i] != null)
                                {
                                    SaveObj.Mag_LoadedRoundsClass.Add((int)BulletArray[i].LR_Class);
                                }
                            }

                            //Check if the mag is in a scenario : attach to firearm
                            if (TreeLevel > 0)
                            {
                                if (ParentObject is FVRFireArm)
                                {
                                    SaveObj.Mag_IsLoaded = true;
                                }
                            }
                            break;
                        }

                    case SaveObject_EquipmentType.SpeedLoader:
                        {
                            Speedloader Mag = (Speedloader)TargetObject;
                            // Only chambers that are loaded and unspent are stored, packed without
                            // their positions.
                            foreach (var item in Mag.Chambers)
                            {
                                if (item != null)
                                {
                                    if (item.IsLoaded && !item.IsSpent)
                                    {
                                        SaveObj.Mag_LoadedRoundsClass.Add((int)item.LoadedClass);
                                    }
                                }
                            }

                            //Check if the mag is in a scenario : attach to firearm
                            if (TreeLevel > 0)
                            {
                                if (ParentObject is FVRFireArm)
                                {
                                    SaveObj.Mag_IsLoaded = true;
                                }
                            }
                            break;
                        }

                    case SaveObject_EquipmentType.FireArmAttachment:
                        {
                            FVRFireArmAttachment Attach = (FVRFireArmAttachment)TargetObject;

                            if (Attach.curMount)
                            {
                                // The mount is stored as its index in the parent's
                                // AttachmentMounts; IndexOf gives -1 when the mount is not one of
                                // them, and spawning skips negative indices.
                                SaveObj.Attachment_MountAttachedTo = ParentObject.AttachmentMounts.IndexOf(Attach.curMount);
                            }
                            break;
                        }

                    case SaveObject_EquipmentType.FireArmRound:
                        {
                            FVRFireArmRound Round = (FVRFireArmRound)TargetObject;

                            //If round was fired
                            if (Round.FiredRenderer != null)
                            {
                                // The fired state comes from whether the fired renderer is
                                // enabled, and spawning deletes records marked as fired.
                                SaveObj.Round_isRoundFired = Round.FiredRenderer.enabled;
                            }

                            //Save Round proxy
                            if (Round.ProxyRounds != null)
                            {
                                if (Round.ProxyRounds.Count > 0)
                                {
                                    // Proxy classes and item IDs are stored as two parallel lists,
                                    // with one entry in each per non-null proxy.
                                    for (int i = 0; i < Round.ProxyRounds.Count; i++)
                                    {
                                        if (Round.ProxyRounds[i] != null)
                                        {
                                            SaveObj.Round_ProxyRoundClasses.Add((int)Round.ProxyRounds[i].Class);
                                            SaveObj.Round_ProxyRoundIDs.Add(Round.ProxyRounds[i].ObjectWrapper.ItemID);
                                        }
                                    }
                                }
                            }


                            break;
                        }
                }
                IsComplete = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("==========SLS==========");
                // TargetObject.ObjectWrapper is non-null here, because an object without one
                // returned before the try.
                Console.WriteLine("SLS SAVE error in object : " + TargetObject.ObjectWrapper.ItemID);
                Console.WriteLine("Please contact me with logs,thanks!");
                Console.WriteLine(e);
                Console.WriteLine("==========SLS==========");

                IsComplete = false;
            }

            //Return
            if (IsComplete)
            {
                return SaveObj;
            }
            else
            {
                // A failure returns a new empty record rather than the partly filled one.
                return new SaveObject_FVRPhysicsObject();
            }
        }

        /// <summary>
        /// Spawns one record and its children in this order: flags, the contents that depend on the
        /// type, the external event, belt items, attachments, then placement into a slot or hand.
        /// Children receive the new object as Parent. An exception skips the rest of this object,
        /// but the parts already spawned stay in the scene.
        /// </summary>
        public static void SpawnItemsFormSaveObject(SaveObject_FVRPhysicsObject Info, FVRPhysicalObject Parent = null)
        {
            // Records with Valid false are skipped before anything is instantiated.
            if (Info.Valid == false)
            {
                return;
            }
            //For everything spawn(Include Non-inner items) 
            try
            {
                // The prefab is looked up by item ID; an unknown ID throws and lands in the catch
                // below, so this record and its children are not spawned.
                var PrefabResult = IM.OD[Info.ItemID].GetGameObjectAsync();
                GameObject SpawnedPrefab = UnityEngine.Object.Instantiate<GameObject>(PrefabResult.Result);
                SpawnedPrefab.transform.position = Info.Position;
                SpawnedPrefab.transform.rotation = Info.Rotation;
                FVRPhysicalObject pObject = SpawnedPrefab.GetComponent<FVRPhysicalObject>();

                // Both the setter method and the field are given the saved lock state.
                pObject.SetIsKinematicLocked(Info.IsLockInWorld);
                pObject.IsKinematicLocked = Info.IsLockInWorld;

                //Conff
                if (Info.Flags != null)
                {
                    if (Info.Flags.Count > 0)
                    {
                        Dictionary<string, string> FlagDic = new Dictionary<string, string>();

                        foreach (var item in Info.Flags)
                        {
                            // Dictionary.Add throws on a repeated key, which would end this
                            // record's spawn in the catch below.
                            FlagDic.Add(item.K, item.V);
                        }

                        pObject.ConfigureFromFlagDic(FlagDic);
                    }
                }

                //Child processing
                switch (Info.ObjType)
                {
                    case SaveObject_EquipmentType.FireArm:
                        {
                            //Weapon field set
                            if (Info.FireArm_Flags != null)
                            {
                                ((FVRFireArm)pObject).SetFromFlagList(Info.FireArm_Flags);
                            }
                            //Chamber set
                            if (Info.FireArm_LoadedRoundsInChanmers != null)
                            {
                                // Stored ints are cast back to FireArmRoundClass in the order they
                                // were saved; an empty list leaves the chambers as the prefab
                                // spawned them.
                                if (Info.FireArm_LoadedRoundsInChanmers.Count > 0)
                                {
                                    List<FireArmRoundClass> RoundClassList = new List<FireArmRoundClass>();

                                    foreach (var Round in Info.FireArm_LoadedRoundsInChanmers)
                                    {
                                        RoundClassList.Add((FireArmRoundClass)Round);
                                    }

                                    ((FVRFireArm)pObject).SetLoadedChambers(RoundClassList);
                                }
                            }


                            //Mag
                            if (Info.FireArm_Mag != null)
                            {
                                // The magazine is spawned with this firearm as Parent, so its
                                // Mag_IsLoaded step can load it into the weapon.
                                SpawnItemsFormSaveObject(Info.FireArm_Mag, pObject);
                            }

                            break;
                        }

                    //Mag handle
                    //The parent here indicate the attach firearm
                    case SaveObject_EquipmentType.FireArmMagazine:
                        {
                            FVRFireArmMagazine magazine = (FVRFireArmMagazine)pObject;

                            // The magazine is emptied and its array cleared before the saved
                            // rounds are added, so prefab contents never mix with saved ones.
                            magazine.ForceEmpty();
                            var BulletArray = magazine.LoadedRounds;
                            for (int i = 0; i < BulletArray.Length; i++)
                                BulletArray[i] = null;
                            magazine.UpdateBulletDisplay();

                            foreach (var item in Info.Mag_LoadedRoundsClass)
                            {
                                // Negative classes are skipped, and IsInfinite is turned off only
                                // once at least one round is added.
                                if (item >= 0)
                                {
                                    magazine.AddRound((FireArmRoundClass)item, false, false);
                                    magazine.IsInfinite = false;
                                }
                            }

                            magazine.UpdateBulletDisplay();

                            if (Info.Mag_IsLoaded)
                            {
                                // Load casts Parent to FVRFireArm, so a loaded magazine must have
                                // been spawned under a firearm.
                                magazine.Load((FVRFireArm)Parent);
                            }

                            break;
                        }

                    case SaveObject_EquipmentType.FireArmClip:
                        {
                            FVRFireArmClip clip = (FVRFireArmClip)pObject;

                            // Clips are emptied by zeroing m_numRounds and clearing the array,
                            // then refilled the same way as magazines.
                            clip.m_numRounds = 0;
                            var BulletArray = clip.LoadedRounds;
                            for (int i = 0; i < BulletArray.Length; i++)
                                BulletArray[i] = null;
                            clip.UpdateBulletDisplay();

                            foreach (var item in Info.Mag_LoadedRoundsClass)
                            {
                                if (item >= 0)
                                {
                                    clip.AddRound((FireArmRoundClass)item, false, false);
                                    clip.IsInfinite = false;
                                }
                            }

                            clip.UpdateBulletDisplay();

                            if (Info.Mag_IsLoaded)
                            {
                                clip.Load((FVRFireArm)Parent);
                            }

                            break;
                        }


                    case SaveObject_EquipmentType.SpeedLoader:
                        {
                            Speedloader Mag = (Speedloader)pObject;
                            //make empty
                            foreach (var item in Mag.Chambers)
                            {
                                // Every chamber is unloaded and redrawn before any saved round
                                // goes in.
                                item.Unload();
                                item.UpdateViz();
                            }

                            //add round

                            for (int i = 0; i < Info.Mag_LoadedRoundsClass.Count; i++)
                            {
                                // Saved rounds fill chambers from index 0, since their positions
                                // were not stored; for example rounds saved from chambers 2 and 5
                                // return in chambers 0 and 1, and more saved rounds than chambers
                                // throws into the catch below.
                                Mag.Chambers[i].Load((FireArmRoundClass)Info.Mag_LoadedRoundsClass[i],false);
                                Mag.Chambers[i].UpdateViz();
                            }
                            break;
                        }


                    //Parent will be null
                    case SaveObject_EquipmentType.FireArmAttachment:
                        {
                            FVRFireArmAttachment Attach = (FVRFireArmAttachment)pObject;

                            //Set attachment
                            if (Info.Attachment_MountAttachedTo >= 0)
                            {
                                // The attachment goes onto the parent's mount at the saved index,
                                // and a Suppressor then runs AutoMountWell.
                                Attach.AttachToMount(Parent.AttachmentMounts[Info.Attachment_MountAttachedTo], false);

                                //auto self well set
                                Suppressor sp = Attach as Suppressor;
                                if (sp != null)
                                    sp.AutoMountWell();
                            }

                            break;
                        }

                    case SaveObject_EquipmentType.FireArmRound:
                        {
                            //Destroy since we want to spawn bullet in load process
                            //Create proxy if info.round_is proxied
                            if (Info.Round_isRoundFired == true)
                            {
                                // A fired round is deleted right away and the method returns, so
                                // no event, children or placement follow for it.
                                WorldInteraction.GetInstance().DeletePhysicalObject(pObject);
                                return;
                            }


                            //Check proxy object;

                            if (Info.Round_ProxyRoundClasses != null)
                            {
                                if (Info.Round_ProxyRoundClasses.Count > 0)
                                {
                                    for (int i = 0; i < Info.Round_ProxyRoundClasses.Count; i++)
                                    {
                                        // Each proxy prefab is spawned by its saved ID just above
                                        // the neck, its ObjectWrapper is passed to AddProxy with
                                        // the saved class, and the spawned object is deleted, so
                                        // only its wrapper is kept. The ID list is read at the
                                        // class list's index, so both lists need the same length.
                                        var ProxyPrefabResult = IM.OD[Info.Round_ProxyRoundIDs[i]].GetGameObjectAsync();

                                        if (ProxyPrefabResult.Result != null)
                                        {
                                            GameObject SpawnedProxy = UnityEngine.Object.Instantiate<GameObject>(ProxyPrefabResult.Result);
                                            SpawnedProxy.transform.position = GM.CurrentPlayerBody.NeckTransform.position + new Vector3(0, 0.05f, 0);
                                            SpawnedProxy.transform.rotation = Quaternion.identity;

                                            ((FVRFireArmRound)pObject).AddProxy((FireArmRoundClass)Info.Round_ProxyRoundClasses[i], SpawnedProxy.GetComponent<FVRFireArmRound>().ObjectWrapper);

                                            WorldInteraction.GetInstance().DeletePhysicalObject(SpawnedProxy.GetComponent<FVRPhysicalObject>());
                                        }
                                        else
                                        {
                                            // A missing proxy prefab is logged and the loop
                                            // continues with the next proxy.
                                            Console.Write("Unvalid round proxy object ID");
                                        }
                                    }

                                    ((FVRFireArmRound)pObject).UpdateProxyDisplay();
                                }
                            }


                            break;
                        }
                }


                //External spawn event
                SpawnOneObjectEvent(pObject);

                //Set quickbelt
                if (Info.QuickBeltItems != null)
                {
                    // Belt items are spawned with this object as Parent, so their AtParentQBSIndex
                    // refers to this object's own slots.
                    if (Info.QuickBeltItems.Count > 0)
                    {
                        foreach (var item in Info.QuickBeltItems)
                        {
                            SpawnItemsFormSaveObject(item, pObject);
                        }
                    }
                }

                //Set attachment

                //Parent will track the attachment position(target attach)
                //Notice that attachment can attach on firearm attachment

                if (Info.Attachments != null)
                {
                    // Attachments get this object as Parent, so their mount index refers to its
                    // AttachmentMounts; an attachment can carry attachments of its own.
                    foreach (var item in Info.Attachments)
                    {
                        SpawnItemsFormSaveObject(item, pObject);
                    }
                }

                //Spawn method
                //1. Attach to player
                //2. Attach to scene
                //3. Attach to inner

                //If save player -> player object or qbs object
                if (Info.AtPlayerQBSIndex >= 0)
                {
                    // An index past the end of the current player slot list, for example 5 with
                    // only 4 slots, puts the object at the neck instead of in a slot.
                    var PlayerQBS = WorldInteraction.GetInstance().GetPlayerQBSList();

                    //Side check
                    if (Info.AtPlayerQBSIndex >= PlayerQBS.Count)
                    {
                        SpawnedPrefab.transform.position = GM.CurrentPlayerBody.NeckTransform.position;
                    }
                    else
                    {
                        //Place to torso
                        pObject.transform.position = GM.CurrentPlayerBody.Torso.position;
                        pObject.SetQuickBeltSlot(PlayerQBS[Info.AtPlayerQBSIndex]);
                    }
                }

                //If inner item
                if (Info.AtParentQBSIndex >= 0)
                {
                    // An out-of-range parent slot index leaves the object where it spawned.
                    var ParentQBS = WorldInteraction.GetInstance().GetDirectQBSListOfItem(Parent);

                    if (Info.AtParentQBSIndex < ParentQBS.Count)
                    {
                        pObject.SetQuickBeltSlot(ParentQBS[Info.AtParentQBSIndex]);

                    }
                }

                //Player handle check
                switch (Info.HandleMode)
                {
                    // LeftHand records go to Hands[0] and RightHand records to Hands[1], with
                    // m_hand and IsHeld also set directly.
                    case SaveObject_HandleMode.LeftHand:
                        {
                            pObject.m_hand = GM.CurrentMovementManager.Hands[0];
                            GM.CurrentMovementManager.Hands[0].ForceSetInteractable(pObject);
                            pObject.IsHeld = true;
                            break;
                        }
                    case SaveObject_HandleMode.RightHand:
                        {
                            pObject.m_hand = GM.CurrentMovementManager.Hands[1];
                            GM.CurrentMovementManager.Hands[1].ForceSetInteractable(pObject);
                            pObject.IsHeld = true;
                            break;
                        }
                }

            }
            catch (Exception e)
            {
                // Objects spawned before the exception stay in the scene; the message names the
                // record's item ID.
                Console.WriteLine("==========SLS==========");
                Console.WriteLine("SLS SPAWN error in object : " + Info.ItemID);
                Console.WriteLine("Please contact me with logs,thanks!");
                Console.WriteLine(e);
                Console.WriteLine("==========SLS==========");
            }
        }


        #endregion





    }
}
