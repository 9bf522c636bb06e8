/*
 * Drives automatic saving for a VR scene by passing stored save arguments to SaveLevelSystemPlugin
 * and by intercepting wrist-menu actions through MonoMod On hooks. A caller sets the public
 * fields, then calls Update every frame with the elapsed seconds. While Autosave is on, a
 * multi-frame save runs each time the timer passes AutosaveDelay. Opening the wrist menu pauses
 * that timer and closing it lets it run again. Quit, reload and return-to-menu run a direct save
 * before the game action when AutosaveWhenQuitAndRefreshLevel is set, and the three scene cleanup
 * actions are skipped while DisableCleanUp is true.
 */
using System;

namespace WELTERIX.MMHOOK.SaveLevelSystem
{
    public class AutomaticSaveManager
    {
        public bool AutosaveWhenQuitAndRefreshLevel = false;

        public bool DisableCleanUp = false;

        public bool Autosave = false;
        /// <summary>
        /// Seconds gathered since the last timed save; it grows only while Autosave is on and
        /// saving isn't paused.
        /// </summary>
        private float AutosaveTimer = 0f;
        public float AutosaveDelay = 5f;

        //Save Args
        public string CurrentModName = "null";
        public string CurrentProfileName = "null";
        public string CurrentSceneName = "null";
        public string CurrentFileName = "null";
        public bool IsSaveLevel = false;
        public bool IsSavePlayer = false;
        /// <summary>
        /// Passed unchanged as the last argument of both save calls; Reset sets it back to 4000.
        /// </summary>
        public float SaveRange = 4000f;

        /// <summary>
        /// Set while the wrist menu is open on a hand. It stops the timer from advancing, so no
        /// timed save starts, but the time already gathered is kept.
        /// </summary>
        private bool PauseSave = false;

        /// <summary>
        /// Hooks are installed on construction, so every instance subscribes its own handlers until
        /// UnHook is called on it.
        /// </summary>
        public AutomaticSaveManager()
        {
            Hook();
        }


        public void Update(float DT)
        {
            if (Autosave && !PauseSave)
            {
                AutosaveTimer += DT;
                // Subtracting the delay instead of zeroing keeps the overshoot: with a delay of 5
                // and a timer of 5.2, a save runs and 0.2 carries over. At most one save fires per
                // call, even when DT spans several delays.
                if (AutosaveTimer > AutosaveDelay)
                {
                    ExecuteMFSave();
                    AutosaveTimer -= AutosaveDelay;
                }
            }
        }

        public void Hook()
        {
            On.FistVR.FVRWristMenu.Deactivate += FVRWristMenuOnDeactivate;
            On.FistVR.FVRWristMenu.ActivateOnHand += FVRWristMenuOnActivateOnHand;
            On.FistVR.FVRWristMenu.QuitToDesktop += FVRWristMenuOnQuitToDesktop;
            On.FistVR.FVRWristMenu.ReloadScene += FVRWristMenuOnReloadScene;
            On.FistVR.FVRWristMenu.ReturnToMainMenu += FVRWristMenuOnReturnToMainMenu;
            On.FistVR.FVRWristMenu.CleanUpScene_AllMags += FVRWristMenuOnCleanUpScene_AllMags;
            On.FistVR.FVRWristMenu.CleanUpScene_Empties += FVRWristMenuOnCleanUpScene_Empties;
            On.FistVR.FVRWristMenu.CleanUpScene_Guns += FVRWristMenuOnCleanUpScene_Guns;
        }

        /// <summary>
        /// Returns every switch to off and clears the save arguments; the delay becomes 1 second
        /// here, while a new instance starts at 5.
        /// </summary>
        public void Reset()
        {
            Autosave = false;

            AutosaveTimer = 0;
            AutosaveDelay = 1f;


            AutosaveWhenQuitAndRefreshLevel = false;
            CurrentModName = "null";
            CurrentProfileName = "null";
            CurrentSceneName = "null";
            CurrentFileName = "null";
            IsSaveLevel = false;
            IsSavePlayer = false;
            SaveRange = 4000f;

            DisableCleanUp = false;

            PauseSave = false;
        }
        public void UnHook()
        {
            // Reset runs before unsubscribing, so autosave and the cleanup block are already off
            // when the handlers are removed.
            Reset();

            On.FistVR.FVRWristMenu.Deactivate -= FVRWristMenuOnDeactivate;
            On.FistVR.FVRWristMenu.ActivateOnHand -= FVRWristMenuOnActivateOnHand;
            On.FistVR.FVRWristMenu.QuitToDesktop -= FVRWristMenuOnQuitToDesktop;
            On.FistVR.FVRWristMenu.ReloadScene -= FVRWristMenuOnReloadScene;
            On.FistVR.FVRWristMenu.ReturnToMainMenu -= FVRWristMenuOnReturnToMainMenu;
            On.FistVR.FVRWristMenu.CleanUpScene_AllMags -= FVRWristMenuOnCleanUpScene_AllMags;
            On.FistVR.FVRWristMenu.CleanUpScene_Empties -= FVRWristMenuOnCleanUpScene_Empties;
            On.FistVR.FVRWristMenu.CleanUpScene_Guns -= FVRWristMenuOnCleanUpScene_Guns;
        }

        /// <summary>
        /// Used by the quit, reload and return-to-menu handlers; unlike the timed path, it calls
        /// SaveObjects directly and logs a line to the console.
        /// </summary>
        private void ExecuteSave()
        {
            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.SaveObjects(CurrentModName , CurrentProfileName , CurrentSceneName , CurrentFileName , IsSavePlayer , IsSaveLevel , SaveRange);
            Console.WriteLine("SLS:Auto saved when quit and refresh.");
        }
        private void ExecuteMFSave()
        {
            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.SaveObjectsInMultiFrame(CurrentModName, CurrentProfileName, CurrentSceneName, CurrentFileName, IsSavePlayer, IsSaveLevel, SaveRange);
        }

        #region HOOK PART
        private void FVRWristMenuOnActivateOnHand(On.FistVR.FVRWristMenu.orig_ActivateOnHand orig, FistVR.FVRWristMenu self, FistVR.FVRViveHand hand)
        {
            // Only the flag changes; the original menu activation always runs afterward.
            PauseSave = true;

            orig.Invoke(self, hand);
        }

        private void FVRWristMenuOnDeactivate(On.FistVR.FVRWristMenu.orig_Deactivate orig, FistVR.FVRWristMenu self)
        {
            PauseSave = false;

            orig.Invoke(self);
        }

        private void FVRWristMenuOnCleanUpScene_Guns(On.FistVR.FVRWristMenu.orig_CleanUpScene_Guns orig, FistVR.FVRWristMenu self)
        {
            // When cleanup is disabled, the original is never invoked, so nothing is removed from
            // the scene and only a console message is written.
            if (!DisableCleanUp)
            {
                orig.Invoke(self);
            }
            else
            {
                Console.WriteLine("SLS:Cleanup function has been disable.");
            }
        }

        private void FVRWristMenuOnCleanUpScene_Empties(On.FistVR.FVRWristMenu.orig_CleanUpScene_Empties orig, FistVR.FVRWristMenu self)
        {
            if (!DisableCleanUp)
            {
                orig.Invoke(self);
            }
            else
            {
                Console.WriteLine("SLS:Cleanup function has been disable.");
            }
        }

        private void FVRWristMenuOnCleanUpScene_AllMags(On.FistVR.FVRWristMenu.orig_CleanUpScene_AllMags orig, FistVR.FVRWristMenu self)
        {
            if (!DisableCleanUp)
            {
                orig.Invoke(self);
            }
            else
            {
                Console.WriteLine("SLS:Cleanup function has been disable.");
            }
        }

        private void FVRWristMenuOnReturnToMainMenu(On.FistVR.FVRWristMenu.orig_ReturnToMainMenu orig, FistVR.FVRWristMenu self)
        {
            // The save is issued before orig runs, while the current scene is still loaded.
            if (AutosaveWhenQuitAndRefreshLevel)
            {
                ExecuteSave();
            }

            orig.Invoke(self);
        }

        private void FVRWristMenuOnReloadScene(On.FistVR.FVRWristMenu.orig_ReloadScene orig, FistVR.FVRWristMenu self)
        {
            if (AutosaveWhenQuitAndRefreshLevel)
            {
                ExecuteSave();
            }

            orig.Invoke(self);
        }

        private void FVRWristMenuOnQuitToDesktop(On.FistVR.FVRWristMenu.orig_QuitToDesktop orig, FistVR.FVRWristMenu self)
        {
            if (AutosaveWhenQuitAndRefreshLevel)
            {
                ExecuteSave();
            }

            orig.Invoke(self);
        }
        #endregion
    }
}
