using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Xml.Serialization;

namespace SharedDataLink
{
    /// <summary>
    /// Keeps the IsoStorageData in one isolated-storage file that the app writes and its agent reads.
    /// A named mutex guards every access, so neither side ever meets the file half-written.
    /// </summary>
    public static class MutexedIsoStorageFile
    {
        private const string FileName = "SharedDataLink.xml";
        private static readonly Mutex mutex = new Mutex(false, "FinHelpSharedDataLink");
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(IsoStorageData));

        public static void Write(IsoStorageData data)
        {
            mutex.WaitOne();
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Create, store))
                {
                    serializer.Serialize(stream, data);
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Gives back what was last written, or an IsoStorageData with no list when nothing was
        /// written yet.
        /// </summary>
        public static IsoStorageData Read()
        {
            mutex.WaitOne();
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(FileName))
                    {
                        return new IsoStorageData();
                    }

                    using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
                    {
                        return (IsoStorageData)serializer.Deserialize(stream);
                    }
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
