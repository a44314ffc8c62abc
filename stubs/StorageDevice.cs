// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageDevice (not in MonoGame): a folder on disk.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The one storage device: a per-user data folder, whose containers are its subfolders. The
    /// selector and the containers open at once, as XNA's do on a PC.
    /// </summary>
    public sealed class StorageDevice
    {
        /// <summary>
        /// Where the containers live: the user's data folder (XDG data home on Linux). A test may
        /// point it elsewhere.
        /// </summary>
        public static string RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BELLERO");

        private StorageDevice()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// The size in bytes of the drive that holds the root folder.
        /// </summary>
        public long TotalSpace
        {
            get { return new DriveInfo(RootPath).TotalSize; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback _callback, object _state)
        {
            return _completed(new StorageDevice(), _callback, _state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult _result)
        {
            return ((Task<StorageDevice>)_result).Result;
        }

        public IAsyncResult BeginOpenContainer(string _displayName, AsyncCallback _callback, object _state)
        {
            return _completed(new StorageContainer(Directory.CreateDirectory(Path.Combine(RootPath, _displayName)).FullName), _callback, _state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult _result)
        {
            return ((Task<StorageContainer>)_result).Result;
        }

        private static IAsyncResult _completed<T>(T _value, AsyncCallback _callback, object _state)
        {
            TaskCompletionSource<T> operation = new TaskCompletionSource<T>(_state);
            operation.SetResult(_value);
            if (_callback != null)
            {
                _callback(operation.Task);
            }
            return operation.Task;
        }
    }
}
