using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Velderen.Monitor.Common.Queue
{
    /// <summary>
    /// A first-in first-out queue kept on disk, so its items outlive the process: one file per
    /// item in a folder named after the item types, under the folder of the appSetting
    /// "OfflineQueueFolder" (default: "OfflineQueue" beside the program). Items must be
    /// serializable.
    /// </summary>
    public class QueueManager
    {
        private const string ItemExtension = ".item";
        private static readonly object sync = new object();
        private static long sequence = 0;

        private readonly string folder;

        public QueueManager(Type[] types)
        {
            string root = ConfigurationManager.AppSettings["OfflineQueueFolder"];
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OfflineQueue");
            folder = Path.Combine(root, string.Join("+", types.Select(t => t.FullName).ToArray()));
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Adds the value at the end of the queue.
        /// </summary>
        public void Send(object value)
        {
            // Names sort in the order items were sent: UTC ticks, then a counter for items sent
            // within the same tick. The file gets its final name only once it is complete.
            string name = string.Format("{0:D19}-{1:D10}", DateTime.UtcNow.Ticks, Interlocked.Increment(ref sequence) % 10000000000L);
            string temporary = Path.Combine(folder, name + ".tmp");
            using (FileStream stream = File.Create(temporary))
            {
                new BinaryFormatter().Serialize(stream, value);
            }
            File.Move(temporary, Path.Combine(folder, name + ItemExtension));
        }

        /// <summary>
        /// Takes the oldest item off the queue; null when the queue is empty. An item that can't
        /// be read back is set aside (renamed .bad) and the next one is taken.
        /// </summary>
        public object Receive()
        {
            lock (sync)
            {
                foreach (string file in Directory.GetFiles(folder, "*" + ItemExtension).OrderBy(f => f, StringComparer.Ordinal))
                {
                    object value;
                    try
                    {
                        using (FileStream stream = File.OpenRead(file))
                        {
                            value = new BinaryFormatter().Deserialize(stream);
                        }
                    }
                    catch (SerializationException)
                    {
                        File.Move(file, Path.ChangeExtension(file, ".bad"));
                        continue;
                    }
                    File.Delete(file);
                    return new QueueItem(value);
                }
                return null;
            }
        }
    }
}
