/*
 * Picks the custom levels that Atlas registered by the game mode string each one declares, either
 * hideout or battlefield, tells whether the active scene is one of the hideout levels, and loads a
 * chosen level through Atlas. It also holds the current profile name. Each list call filters the
 * registered levels afresh, so a level added later shows up on the next call.
 */
using System.Collections.Generic;
using Atlas;
using UnityEngine.SceneManagement;

namespace WELTERIX.BepInPlug.GameManager
{
    /// <summary>
    /// The player's profile and the custom levels that Atlas registered, split by the game mode
    /// that each level's info declares.
    /// </summary>
    public static class EFGameManager
    {
        private const string HideOutGameMode = "EF.HideOut";
        private const string BattleFieldGameMode = "EF.BattleField";

        public static string CurPlayerProfile = "";

        #region Levels
        public static List<CustomSceneInfo> GetHideOutLevelList()
        {
            return AtlasPlugin.CustomSceneInfos.FindAll(Info => Info.GameMode == HideOutGameMode);
        }

        public static List<CustomSceneInfo> GetBattleFieldLevelList()
        {
            return AtlasPlugin.CustomSceneInfos.FindAll(Info => Info.GameMode == BattleFieldGameMode);
        }

        public static bool IsInHideOut
        {
            // Compares scene names, so this is true only when the active scene's name equals the
            // SceneName of a registered hideout level. With no hideout level registered it is
            // false.
            get { return GetHideOutLevelList().Exists(Info => Info.SceneName == SceneManager.GetActiveScene().name); }
        }
        #endregion

        #region Load
        public static void LoadHideOutMap(CustomSceneInfo Info)
        {
            AtlasPlugin.LoadCustomScene(Info);
        }

        public static void LoadBattleFieldMap(CustomSceneInfo Info)
        {
            AtlasPlugin.LoadCustomScene(Info);
        }
        #endregion
    }
}
