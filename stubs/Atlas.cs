// Stand-in for the Atlas mod: the custom levels it has registered, and loading one, which here
// makes that level the active scene.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Atlas
{
    public class CustomSceneInfo
    {
        public string DisplayName;
        public Sprite ThumbnailSprite;
        public string SceneName;
        /// <summary>The game mode that the level's info declares.</summary>
        public string GameMode;
    }

    public static class AtlasPlugin
    {
        public static List<CustomSceneInfo> CustomSceneInfos = new List<CustomSceneInfo>();

        public static void LoadCustomScene(CustomSceneInfo info) => SceneManager.LoadScene(info.SceneName);
    }
}
