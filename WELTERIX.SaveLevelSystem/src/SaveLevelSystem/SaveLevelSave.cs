/*
 * Declares delegate signatures for external hooks on reading, spawning and saving objects, plus
 * the enums a saved record uses for hand and item category.
 */
using System;
using System.Xml.Serialization;
using FistVR;
namespace WELTERIX.SaveLevelSystem
{
    /// <summary>
    /// TreeLevel defaults to 0 and ParentObject to null, so callers may pass only the object.
    /// </summary>
    public delegate void GetObjectInfoExternEvent(FVRPhysicalObject  TargetObject, int TreeLevel = 0, FVRPhysicalObject ParentObject = null);

    public delegate void SpawnOneObjectExternEvent(FVRPhysicalObject TargetObject);

    public delegate void SaveAllInfosExternEvent(string Path, string Filename);

    public delegate void StartReadAllInfosExternEvent(string Path, string Filename);

    [Serializable]
    public enum SaveObject_HandleMode
    {
        [XmlEnum]
        None = 0,
        [XmlEnum]
        LeftHand = 1,
        [XmlEnum]
        RightHand = 2
    }

    [Serializable]
    public enum SaveObject_EquipmentType
    {
        [XmlEnum]
        FireArm,
        [XmlEnum]
        FireArmMagazine,
        [XmlEnum]
        FireArmClip,
        [XmlEnum]
        SpeedLoader,
        [XmlEnum]
        FireArmAttachment,
        [XmlEnum]
        FireArmRound,
        /// <summary>
        /// Other is pinned at 99, while the members above take 0 to 5.
        /// </summary>
        [XmlEnum]
        Other = 99
    }
}
