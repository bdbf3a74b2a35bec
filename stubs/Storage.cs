// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame does not ship.
// A folder-backed storage device: each container is a folder under the user's data folder
// (<LocalApplicationData>/<program name>/<container name>). Only the members the game calls.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private static string RootFolder
        {
            get
            {
                string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                Assembly program = Assembly.GetEntryAssembly();
                return data.Length == 0 ? data : Path.Combine(data, program == null ? "Game" : program.GetName().Name);
            }
        }

        /// <summary>
        /// True while the user's data folder can be had.
        /// </summary>
        public bool IsConnected
        {
            get { return RootFolder.Length > 0; }
        }

        /// <summary>
        /// Opens (creating it if needed) the container folder on a worker thread; callback runs when it is open.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            Task<StorageContainer> task = Task.Factory.StartNew(s => new StorageContainer(Directory.CreateDirectory(Path.Combine(RootFolder, displayName)).FullName), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        /// <summary>
        /// Waits for the open begun by BeginOpenContainer and returns its container; rethrows its failure.
        /// </summary>
        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).GetAwaiter().GetResult();
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string _Folder;

        internal StorageContainer(string folder)
        {
            _Folder = folder;
        }

        public void Dispose()
        {
        }
    }
}
