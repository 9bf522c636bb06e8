// Stand-in for the OtherLoader mod (plug-in "h3vr.otherloader"): it takes the asset bundles that
// plug-ins register. Bundles are Unity content and can't be read here, so it keeps each request;
// the host puts the items that a bundle holds into IM.OD.
using System.Collections.Generic;
using BepInEx;

namespace OtherLoader
{
    [BepInPlugin("h3vr.otherloader", "OtherLoader", "1.1.5")]
    public class OtherLoader : BaseUnityPlugin
    {
        /// <summary>Each request: folder, guid, dependancy, loadFirst, loadAny, loadLast.</summary>
        public static readonly List<string[]> DirectLoads = new List<string[]>();

        public static void RegisterDirectLoad(string folderPath, string guid, string dependancy, string loadFirst, string loadAny, string loadLast)
            => DirectLoads.Add(new[] { folderPath, guid, dependancy, loadFirst, loadAny, loadLast });
    }
}
