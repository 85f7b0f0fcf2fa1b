// Stands in for Microsoft.Xna.Framework.Storage (XNA's StorageDevice and StorageContainer, gone from MonoGame 3.8).
// A container is a folder of real files under the per-user data folder
// (LocalApplicationData, i.e. $XDG_DATA_HOME or ~/.local/share on Linux) / <game name> / <container name>.

using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    // An IAsyncResult that is already complete: the work is done at once, so the wait handle is signalled.
    internal sealed class CompletedResult : IAsyncResult
    {
        public CompletedResult(object state, object value, AsyncCallback callback)
        {
            AsyncState = state;
            Value = value;
            AsyncWaitHandle = new ManualResetEvent(true);
            if (callback != null)
            {
                // The callback runs here, synchronously on the calling thread, before the Begin
                // method returns.
                callback(this);
            }
        }

        public object Value { get; }
        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }

    public sealed class StorageDevice
    {
        private readonly string RootPath;

        private StorageDevice(string rootPath)
        {
            RootPath = rootPath;
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            // No selector is shown, unlike XNA, which can show a storage device selector; the
            // device is a folder under the per-user data folder named after the entry assembly, or
            // Quail2D when there is none.
            string Game = Assembly.GetEntryAssembly()?.GetName().Name ?? "Quail2D";
            string Data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
            string Root = Path.Combine(Data, Game);
            return new CompletedResult(state, new StorageDevice(Root), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string Folder = Path.Combine(RootPath, displayName);
            Directory.CreateDirectory(Folder);
            return new CompletedResult(state, new StorageContainer(Folder), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string Folder;

        internal StorageContainer(string folder)
        {
            Folder = folder;
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return new FileStream(Path.Combine(Folder, file), mode);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(Folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(Folder, file));
        }

        public Stream CreateFile(string file)
        {
            string FullPath = Path.Combine(Folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
            return File.Create(FullPath);
        }

        public void Dispose()
        {
        }
    }
}
