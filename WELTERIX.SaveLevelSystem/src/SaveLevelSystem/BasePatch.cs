/*
 * Base BepInEx plugin that lets another plugin take part in saving and loading. On Unity's Start
 * it subscribes six virtual handlers to static events of SaveLevelSystemPlugin and then calls
 * BlackList. Every handler is empty here, so a subclass overrides only the ones it needs.
 */
using FistVR;
using BepInEx;

namespace WELTERIX.SaveLevelSystem
{
    public class BasePatch : BaseUnityPlugin
    {
        public void Start()
        {
            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.GetOneObjectInfoEvent += new GetObjectInfoExternEvent(ExternGetOneObjectInfo);
            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.SaveAllInfosEvent += new SaveAllInfosExternEvent(ExternSaveAllInfos);

            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.Auto_GetOneObjectInfoEvent += new GetObjectInfoExternEvent(ExternAutoGetOneObjectInfo);
            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.Auto_SaveAllInfosEvent += new SaveAllInfosExternEvent(ExternAutoSaveAllInfos);

            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.SpawnOneObjectEvent += new SpawnOneObjectExternEvent(ExternSpawnOneObjectInfo);
            WELTERIX.BepInPlug.SaveLevelSystem.SaveLevelSystemPlugin.StartReadInfosEvent += new StartReadAllInfosExternEvent(ExternStartReadInfos);

            // BlackList runs after the subscriptions, so an override already has the handlers
            // attached when it runs.
            BlackList();
        }


        public virtual void BlackList() { ; }

        #region Base

        /// <summary>
        /// TreeLevel and ParentObject default to 0 and null, the values for an object at the root
        /// with no parent.
        /// </summary>
        public virtual void ExternGetOneObjectInfo(FVRPhysicalObject TargetObject, int TreeLevel = 0, FVRPhysicalObject ParentObject = null) { ; }
        public virtual void ExternSaveAllInfos(string path , string filename) { ; }
        public virtual void ExternAutoGetOneObjectInfo(FVRPhysicalObject TargetObject, int TreeLevel = 0, FVRPhysicalObject ParentObject = null) { ; }
        public virtual void ExternAutoSaveAllInfos(string path, string filename) { ; }
        public virtual void ExternStartReadInfos(string path, string filename) { ; }
        public virtual void ExternSpawnOneObjectInfo(FVRPhysicalObject TargetObject) { ; }
        #endregion
    }
}
