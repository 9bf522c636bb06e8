using System.IO;
using System.Xml.Serialization;
using BepInEx;

namespace EF.Essential.Tools
{
    /// <summary>
    /// Folders under the mod loader's config folder, and reading XML files written with
    /// XmlSerializer.
    /// </summary>
    public static class XMLHelper
    {
        #region Folder
        /// <summary>
        /// The full path of a folder under the config folder, created when missing, ending with a
        /// separator. The relative path may use Windows backslashes.
        /// </summary>
        public static string CheckConfigFolder(string RelativePath)
        {
            string FullPath = Path.Combine(Paths.ConfigPath, RelativePath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(FullPath);

            if (!FullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                FullPath += Path.DirectorySeparatorChar;
            }
            return FullPath;
        }
        #endregion

        #region Read
        /// <summary>
        /// Throws when the file is missing, held by its writer, or not yet fully written.
        /// </summary>
        public static T ReadXML<T>(string FilePath)
        {
            using (FileStream Stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(Stream);
            }
        }
        #endregion
    }
}
