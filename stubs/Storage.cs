// Stand-in for Microsoft.Xna.Framework.Storage (XNA 4.0), which MonoGame 3.8.3 lacks.
// A storage device that is always connected and keeps each container's files in a real folder on disk
// (the user's local application data folder, "ArcLancer"), so that a save written by one run is read by the next.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// No selector is shown here: the callback runs at once on the calling thread, before this
        /// method returns. XNA instead opens the Guide selector and completes later.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Finish(Task.FromResult(new StorageDevice()), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            // Every displayName shares this one folder, unlike XNA, which gives each container its
            // own.
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ArcLancer");
            return Finish(Task.FromResult(new StorageContainer(displayName, root)), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        static IAsyncResult Finish(IAsyncResult result, AsyncCallback callback)
        {
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }

    public class StorageContainer : IDisposable
    {
        public string DisplayName;
        string root;

        public StorageContainer(string displayName, string root)
        {
            DisplayName = displayName;
            this.root = root;
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(Path.Combine(root, directory));
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(root, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(root, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(root, file), mode);
        }

        public void Dispose()
        {
        }
    }
}
