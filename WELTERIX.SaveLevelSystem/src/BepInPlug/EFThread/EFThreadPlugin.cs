using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using BepInEx;

namespace WELTERIX.BepInPlug.EFThread
{
    /// <summary>
    /// Writes XML files on a background thread, one at a time in the order queued, so that a save
    /// does not stall the game.
    /// </summary>
    [BepInPlugin("Ax.EF.Thread.Plugin", "EF.Thread.Plugin", "1.0.0")]
    [BepInProcess("h3vr.exe")]
    public class EFThreadPlugin : BaseUnityPlugin
    {
        private static readonly BlockingCollection<Action> WriteQueue = new BlockingCollection<Action>();
        private static Thread Writer = null;

        /// <summary>
        /// Queues data to be written with XmlSerializer to Path + FileName + ".xml"; returns at once.
        /// </summary>
        public static void QueueStoreXML(string Path, string FileName, object Data)
        {
            lock (WriteQueue)
            {
                if (Writer == null)
                {
                    Writer = new Thread(WriteLoop) { IsBackground = true, Name = "EFThread" };
                    Writer.Start();
                }
            }

            string FilePath = Path + FileName + ".xml";
            WriteQueue.Add(() =>
            {
                using (FileStream Stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    new XmlSerializer(Data.GetType()).Serialize(Stream, Data);
                }
            });
        }

        private static void WriteLoop()
        {
            foreach (Action Write in WriteQueue.GetConsumingEnumerable())
            {
                try
                {
                    Write();
                }
                catch (Exception e)
                {
                    Console.WriteLine("EFThread : write failed.");
                    Console.WriteLine(e);
                }
            }
        }
    }
}
