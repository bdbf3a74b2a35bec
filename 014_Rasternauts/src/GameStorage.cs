/*
 * Runs profile saves and loads on thread-pool workers, one at a time, and turns their outcome into
 * GUI prompts on the game thread. Callers queue saves with SaveGameData and ask for a load with
 * LoadGameData. Each Update first handles error flags left by the last worker, then starts the
 * next queued save, and starts a requested load only once the save queue is empty. Workers and
 * Update share _SaveDataInProcess, _LoadState and the error flags: a non-null _SaveDataInProcess
 * or a _LoadState other than None means work is under way and holds back new workers. After a load
 * ends in Loaded or Cancelled, CompleteLoading must be called before any further save or load can
 * start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Calranix.Log;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Rasternauts
{
    public class GameStorage : GameComponent
    {
        private enum ErrorType
        {
            Save,
            Load
        }

        /// <summary>
        /// None means idle. Update sets Loading when it starts a load worker, the worker sets
        /// Loaded on success, and HandleError sets Cancelled after a failed load. Loaded and
        /// Cancelled both persist until CompleteLoading, and NewProfile is never assigned in this
        /// class.
        /// </summary>
        public enum LoadingState
        {
            None,
            Loading,
            Loaded,
            NewProfile,
            Cancelled
        }

        public LoadingState LoadState
        {
            get { return _LoadState; }
        }

        private const string SaveDisplayName    = "Rasternauts";
        private const string PromptSaveErrorTitle    = "Error Saving Data";
        private const string PromptSaveErrorText     = "There was an error with the storage device. Do you wish to retry? If you do not, you will not be able to save your progress.";    
        private const string PromptLoadErrorTitle    = "Error Loading Data";
        private const string PromptLoadErrorText     = "The profile could not be properly read. Do you wish to retry?";  

        private static Logger _Logger = new Logger("GameStorage");
        /// <summary>
        /// Pending saves in FIFO order, written one per worker, all of them before a requested load
        /// starts; the capacity of 3 only presizes the queue.
        /// </summary>
        private Queue<SaveData> _SaveData;
        private StorageDevice _StorageDevice;
        private StorageContainer _StorageContainer;
        /// <summary>
        /// The save a worker is writing. The worker clears it only on success; after a failure it
        /// stays set so that Update sees the error, and Update clears it.
        /// </summary>
        private SaveData _SaveDataInProcess;
        private IAsyncResult _SyncResult;
        /// <summary>
        /// Reset when a worker starts and set in the worker's finally block, so it is unsignaled
        /// while a worker runs.
        /// </summary>
        private ManualResetEvent _ThreadResetEvent;

        private bool    _LoadRequested;
        private LoadingState   _LoadState;
        /// <summary>
        /// Passed to the component loaders; when true, a missing profile or progress file leaves
        /// the current data in place instead of resetting it.
        /// </summary>
        private bool    _MergeLoad;
        private bool    _SaveError;
        /// <summary>
        /// Set once a save error has been shown. While it is true, further save failures are
        /// dropped without another prompt, until Update finds the save queue empty.
        /// </summary>
        private bool    _TempIgnoreSaveErrors;
        private bool    _LoadError;

        public GameStorage(Game game, int order)
            :base(game)
        {
            UpdateOrder = order;
            _SaveData = new Queue<SaveData>(3);
            _ThreadResetEvent = new ManualResetEvent(false);
        }

        public override void Update(GameTime gameTime)
        {
 	        // handle errors first
            // if any save request errors the save and load will be cancelled
            // as we are going to ask them to load their profile first.
            if(_SaveError)
            {
                // Inside the ignore window a failed save is discarded; it is not queued again.
                if(_TempIgnoreSaveErrors)
                {
                   _SaveDataInProcess = null;
                   _SaveError = false;
                }
                else
                {
                    HandleError(ErrorType.Save);
                }
            }

            if(_LoadError)
            {
                HandleError(ErrorType.Load);
            }

            // see if we can start another thread
            if(_SaveDataInProcess == null && _LoadState == LoadingState.None)
            {
                // Queued saves take priority over a load, so a load requested while saves are
                // pending starts only after all of them have run and reads what they wrote.
                if(_SaveData.Count > 0)
                {
                    _SaveDataInProcess = _SaveData.Dequeue();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadedSaveData));
                }
                else
                {
                    // The queue is drained, so the next save failure prompts the player again.
                    _TempIgnoreSaveErrors = false;
                    if(_LoadRequested)
                    {
                        _LoadRequested = false;
                        _LoadState = LoadingState.Loading;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadedLoadData));
                    }
                }
            }

            // The access indicator also stays up while the state is Loaded or Cancelled, since
            // both differ from None until CompleteLoading.
            if(_SaveDataInProcess != null || _LoadState != LoadingState.None)
            {
                ((Rasternauts)Game).Gui.ShowStorageAccess();
            }
            else
            {
                ((Rasternauts)Game).Gui.HideStorageAccess();
            }

            base.Update(gameTime);
        }

        public void SetStorage(StorageDevice device)
        {
            _StorageDevice = device;
        }

        public bool IsStorageConnected()
        {
            return true;
        }

        public StorageContainer GetStorageContainer()
        {
            // open a storage container
            try
            {
                // Blocks the calling thread until the container is open. Any failure, including a
                // null _StorageDevice, reaches the caller as an IOException.
                _SyncResult = _StorageDevice.BeginOpenContainer(SaveDisplayName, null, null);
                _SyncResult.AsyncWaitHandle.WaitOne();
                _StorageContainer = _StorageDevice.EndOpenContainer(_SyncResult);
            }
            catch (Exception)
            {
                throw new IOException("Error retrieving container from system");
            }

            return _StorageContainer;
        } 

        public void SaveGameData(MemoryStream stream, SaveData.FileType fileType)
        {
            // Only enqueues the save. The stream is read later, on a worker thread, when Update
            // dequeues this entry.
            _SaveData.Enqueue(new SaveData(stream, fileType));
        }

        public void LoadGameData(bool merge)
        {
            // Calling again before Update starts the load only replaces the merge flag, so a
            // single load runs.
            _LoadRequested = true;
            _MergeLoad = merge;
        }

        public void CompleteLoading()
        {
            // Returning to None lets Update start queued saves and any requested load again.
            _LoadState = LoadingState.None;
        }

        /// <summary>
        /// Writes the current _SaveDataInProcess entry to its file. It reports failure only through
        /// _SaveError, which Update reads on a later frame.
        /// </summary>
        public void ThreadedSaveData(Object stateInfo)
        {
            try
            {
                _ThreadResetEvent.Reset();
                BinaryWriter writer = null;

                try
                {
                    byte[] buffer = _SaveDataInProcess.Stream.GetBuffer();

                    bool openSuccess = false;
                    openSuccess = GameProfile.OpenForWriting(_SaveDataInProcess.GetFileName(), out writer);

                    if (openSuccess)
                    {
                        // Header bytes major 1 and minor 5 come before the payload.
                        // IsFileVersionValid accepts them on load because it checks only the major
                        // byte.
                        writer.Write((byte)1);
                        writer.Write((byte)5);
                        writer.Write(buffer);
                    }
                    else
                    {
                        _SaveError = true;
                    }
                }
                catch (IOException e)
                {
                    _SaveError = true;
                    _Logger.Error(string.Format("IO Error occurred when trying to save data: {0}", e));
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                    // The container from GetStorageContainer is disposed after every save attempt,
                    // whether or not the write succeeded.
                    if (_StorageContainer != null)
                    {
                        _StorageContainer.Dispose();
                    }
                }
                // On failure the entry is kept, so Update's error handling can clear it and
                // prompt.
                if (!_SaveError)
                {
                    _SaveDataInProcess = null;
                }
            }
            catch(Exception e)
            {
                _Logger.Error(string.Format("Unhandled exception in: {0}", e));
                _SaveError = true;
            }
            finally
            {
                _ThreadResetEvent.Set();
            }
        }

        /// <summary>
        /// Reads the profile, progress and options files, in that order, into the game's
        /// components. success is carried forward with &amp;&amp;, so after one version check or
        /// load fails, later files skip both the version read and the load. A missing file resets
        /// its component, except that profile and progress are left untouched during a merge;
        /// options are reset either way.
        /// </summary>
        private void ThreadedLoadData(Object stateInfo)
        {
            try
            {
                _ThreadResetEvent.Reset();
                BinaryReader charReader = null;
                BinaryReader progressReader = null;
                BinaryReader optionsReader = null;
                Rasternauts rasternauts = Game as Rasternauts;

                try
                {
                    bool success = true;
                    string charFile = SaveData.GetFilename(SaveData.FileType.Profile);
                    string progressFile = SaveData.GetFilename(SaveData.FileType.Progress);
                    string optionsFile = SaveData.GetFilename(SaveData.FileType.Options);
                    byte majorVersion = 0;
                    byte minorVersion = 0;

                    bool fileExists = GameProfile.FileExists(charFile);
                    if (fileExists)
                    {
                        GameProfile.OpenForReading(charFile, out charReader);
                        // The first file sets success outright and replaces its initial true.
                        success = IsFileVersionValid(charReader, out majorVersion, out minorVersion);
                        if (success)
                        {
                            success = rasternauts.Characters.Load(charReader, majorVersion, minorVersion,
                                                                  _MergeLoad, rasternauts.Playing);
                        }
                    }
                    else if (!_MergeLoad)
                    {
                        // With no profile file and no merge, the character data is reset to start
                        // a fresh profile.
                        rasternauts.Characters.Reset();
                    }

                    fileExists = GameProfile.FileExists(progressFile);
                    if (fileExists)
                    {
                        GameProfile.OpenForReading(progressFile, out progressReader);
                        success = success && IsFileVersionValid(progressReader, out majorVersion, out minorVersion);
                        if (success)
                        {
                            success = rasternauts.Path.Load(progressReader, majorVersion, minorVersion,
                                                            _MergeLoad, rasternauts.Playing);
                        }
                    }
                    else if (!_MergeLoad)
                    {
                        rasternauts.Path.Reset();
                    }

                    fileExists = GameProfile.FileExists(optionsFile);
                    if (fileExists)
                    {
                        GameProfile.OpenForReading(optionsFile, out optionsReader);
                        success = success && IsFileVersionValid(optionsReader, out majorVersion, out minorVersion);
                        if (success)
                        {
                            // The result of Options.Load is not tracked, so for this file only the
                            // version check can fail the load.
                            rasternauts.Options.Load(optionsReader, majorVersion, minorVersion);
                        }
                    }
                    else
                    {
                        rasternauts.Options.Reset();
                    }
                    // A missing file is not an error; only failed version checks or component
                    // loads set this flag.
                    _LoadError = !success;
                }
                catch (IOException e)
                {
                    _LoadError = true;
                    _Logger.Error(string.Format("IO Error when loading profile: {0}", e));
                }
                finally
                {
                    if (charReader != null) { charReader.Close(); }
                    if (progressReader != null) { progressReader.Close(); }
                    if (optionsReader != null) { optionsReader.Close(); }
                }
                // After a failure the state stays Loading until Update's HandleError moves it to
                // Cancelled.
                if (!_LoadError)
                {
                    _LoadState = LoadingState.Loaded;
                }
            }
            catch(Exception e)
            {
                _LoadError = true;
                _Logger.Error(string.Format("Unhandled Exception: {0}", e));
            }
            finally
            {
                _ThreadResetEvent.Set();
            }
        }

        /// <summary>
        /// Reads the two header bytes and leaves the reader just past them, so the component loader
        /// starts at the payload. A null reader from a failed open gives false with both versions
        /// 0. Header 1,5 is valid; header 2,0 is logged and gives false. The minor byte is never
        /// checked but is passed on to the loaders.
        /// </summary>
        private bool IsFileVersionValid(BinaryReader reader, out byte majorVersion, out byte minorVersion)
        {
            bool valid;
            if (reader == null)
            {
                valid = false;
                majorVersion = 0;
                minorVersion = 0;
            }
            else
            {
                majorVersion = reader.ReadByte();
                minorVersion = reader.ReadByte();

                valid = (majorVersion == 1);
                if (!valid)
                {
                    _Logger.Error(string.Format("File version {0} is not the required version {1}",
                                                majorVersion, (byte)1));
                }
            }
            return valid;
        }

        private void HandleError(ErrorType type)
        {
            // A save error drops the failed entry, starts the ignore window and prompts once. A
            // load error sets Cancelled, which blocks new work until CompleteLoading is called.
            switch(type)
            {
                case ErrorType.Save:
                    _SaveDataInProcess = null;
                    _SaveError = false;
                    _TempIgnoreSaveErrors = true;
                    ((Rasternauts)Game).Gui.ShowErrorMessage(GameGui.GuiErrorMessage.SaveProfileError);
                    break;
                case ErrorType.Load:
                    _LoadState = LoadingState.Cancelled;
                    _LoadError = false;
                    ((Rasternauts)Game).Gui.ShowErrorMessage(GameGui.GuiErrorMessage.LoadProfileError);
                    break;
                default:
                    break;
            }
        }
    }
}
