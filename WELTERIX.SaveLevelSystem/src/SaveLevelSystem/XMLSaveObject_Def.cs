/*
 * Defines the classes that XmlSerializer writes to and reads from a save file. SaveInfomation is
 * the root and holds the save options and a list of top-level objects. Each
 * SaveObject_FVRPhysicsObject can hold more objects through QuickBeltItems, Attachments and
 * FireArm_Mag, which forms a tree whose depth is stored in TreeLevel. The magazine, round,
 * attachment and firearm groups all sit on that one class and keep their defaults when they don't
 * apply.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELTERIX.SaveLevelSystem
{
    [Serializable]
    public class SaveObject_Flag
    {
        /// <summary>
        /// One text key-value pair; Flags holds a list of these for each object.
        /// </summary>
        [XmlElement]
        public string K = "";

        [XmlElement]
        public string V = "";
    }

    [Serializable]
    public class SaveObject_BaseSaveObject
    {
        [XmlElement]
        public bool Valid = false;

        [XmlElement]
        public int TreeLevel = 0;
    }

    [Serializable]
    public class SaveObject_FVRPhysicsObject : SaveObject_BaseSaveObject
    {
        #region BASE
        [XmlElement]
        public string ItemID = "null";

        [XmlElement]
        public SaveObject_HandleMode HandleMode = SaveObject_HandleMode.None;

        /// <summary>
        /// Both quick-belt indices default to -1, which is outside any list index.
        /// </summary>
        [XmlElement]
        public int AtPlayerQBSIndex = -1;

        [XmlElement]
        public int AtParentQBSIndex = -1;
        #endregion
        #region TRANSFORM
        [XmlElement]
        public UnityEngine.Vector3 Position = UnityEngine.Vector3.zero;

        [XmlElement]
        public UnityEngine.Quaternion Rotation = UnityEngine.Quaternion.identity;

        /// <summary>
        /// Defaults to the zero vector, not unit scale.
        /// </summary>
        [XmlElement]
        public UnityEngine.Vector3 LocalScale = UnityEngine.Vector3.zero;
        #endregion
        [XmlElement]
        public bool IsLockInWorld = false;

        [XmlElement]
        public SaveObject_EquipmentType ObjType = SaveObject_EquipmentType.Other;

        [XmlArray]
        public List<SaveObject_Flag> Flags = new List<SaveObject_Flag>();

        [XmlArray]
        public List<SaveObject_FVRPhysicsObject> QuickBeltItems = new List<SaveObject_FVRPhysicsObject>();

        [XmlArray]
        public List<SaveObject_FVRPhysicsObject> Attachments = new List<SaveObject_FVRPhysicsObject>();
        #region FVRFIREARMMAGAZINE
        [XmlArray]
        public List<int> Mag_LoadedRoundsClass = new List<int>();

        [XmlElement]
        public bool Mag_IsLoaded = false;
        #endregion
        #region FVRFIREARMROUND
        [XmlElement]
        public bool Round_isRoundFired = false;

        [XmlArray]
        public List<int> Round_ProxyRoundClasses = new List<int>();

        [XmlArray]
        public List<string> Round_ProxyRoundIDs = new List<string>();
        #endregion
        #region ATTACHMENT
        [XmlElement]
        public int Attachment_MountAttachedTo = -1;
        #endregion
        #region FVRFIREARM
        /// <summary>
        /// Nested record for the loaded magazine; when it is null, XmlSerializer omits the element
        /// by default.
        /// </summary>
        [XmlElement]
        public SaveObject_FVRPhysicsObject FireArm_Mag = null;

        [XmlArray]
        public List<string> FireArm_Flags = new List<string>();

        [XmlArray]
        public List<int> FireArm_LoadedRoundsInChanmers = new List<int>();
        #endregion
    }
    [Serializable]
    public class SaveInfomation
    {
        [XmlElement]
        public int PlayerQBConfig;

        [XmlElement]
        public int SaveLevelSystemVersion = 0;

        [XmlElement]
        public bool IsSavePlayerQBSObjects = false;

        [XmlElement]
        public bool IsSaveSceneObjects = false;

        /// <summary>
        /// The default is 3000, while AutomaticSaveManager passes 4000 as its save range.
        /// </summary>
        [XmlElement]
        public float Radius = 3000;


        [XmlArray]
        public List<SaveObject_FVRPhysicsObject> Items = new List<SaveObject_FVRPhysicsObject>();

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create the object when reading.
        /// </summary>
        public SaveInfomation() { }

        public SaveInfomation(SaveInfomation orig)
        {
            SaveLevelSystemVersion = orig.SaveLevelSystemVersion;
            IsSavePlayerQBSObjects = orig.IsSavePlayerQBSObjects;
            IsSaveSceneObjects = orig.IsSaveSceneObjects;
            Radius = orig.Radius;
            PlayerQBConfig = orig.PlayerQBConfig;
            // The list is new, but its entries are the same object references as in orig, so
            // editing an item changes both copies; the other fields are plain value copies.
            Items = new List<SaveObject_FVRPhysicsObject>(orig.Items);
        }

    }
}
