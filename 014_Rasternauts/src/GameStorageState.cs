/*
 * Keeps saved records for each path and runs saving and loading of the game's profile, progress
 * and options as a state machine that moves one step per Update. PathItemSaveData holds one record
 * per path id in a shared static dictionary, and SaveAll and LoadAll write and read it as a whole.
 * StorageState's public Save, SaveOptions and Load only choose a mode through PrepareStorage. The
 * work happens in later Update calls, which step _Mode through storage selection, the save or load
 * itself, and finally Exit, which returns to the previous game state. Whether storage is in use
 * stays in _UseStorage until Reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AllaLin;
using Calranix.LanviVio;
using Calranix.Log;
using Calranix.Pad;
using RenraLor;
using Calranix.Audio;

namespace Rasternauts
{
    /// <summary>
    /// One saved record per path id; every record lives in _SaveData.
    /// </summary>
    public class PathItemSaveData
    {
        public string Id;
        public GamePathState State;
        public PathItemScore[] CharacterScores;

        public PathItemSaveData(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Returns the record for id, creating and registering an empty one on a miss, so callers
        /// always get a record to fill; GetLoadData returns null for an unknown id instead.
        /// </summary>
        public static PathItemSaveData GetSaveData(string id)
        {
            PathItemSaveData item;
            _SaveData.TryGetValue(id, out item);
            if (item == null)
            {
                item = new PathItemSaveData(id);
                _SaveData.Add(id, item);
            }
            return item;
        }

        /// <summary>
        /// Writes the layout that Load reads back: id, State as an int, the score count, then each
        /// score; the two must change together or saved files will be misread.
        /// </summary>
        private void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(this.Id);
            writer.Write((int)this.State);
            writer.Write(this.CharacterScores.Length);
            foreach (PathItemScore score in this.CharacterScores)
            {
                score.Save(writer);
            }
        }

        public static void SaveAll(System.IO.BinaryWriter writer)
        {
            // The count goes first so LoadAll knows how many records follow.
            writer.Write(_SaveData.Count);
            foreach (PathItemSaveData item in _SaveData.Values)
            {
                item.Save(writer);
            }
        }

        public static void LoadAll(System.IO.BinaryReader reader)
        {
            // Clearing first makes the loaded records replace the ones already held rather than
            // merge with them; Dictionary.Add throws if the stream holds the same id twice.
            _SaveData.Clear();
            int count = reader.ReadInt32();
            for (int n = 0; n < count; n++)
            {
                PathItemSaveData data = Load(reader);
                _SaveData.Add(data.Id, data);
            }
        }

        public static PathItemSaveData Load(System.IO.BinaryReader reader)
        {
            string id = reader.ReadString();
            PathItemSaveData data = new PathItemSaveData(id);
            data.State = (GamePathState)reader.ReadInt32();
            int charCount = reader.ReadInt32();
            data.CharacterScores = new PathItemScore[charCount];
            for (int n = 0; n < charCount; n++)
                data.CharacterScores[n] = PathItemScore.Load(reader);
            return data;
        }

        public static PathItemSaveData GetLoadData(string id)
        {
            PathItemSaveData item;
            _SaveData.TryGetValue(id, out item);
            return item;
        }

        /// <summary>
        /// Shared by every caller and keyed by path id.
        /// </summary>
        private static Dictionary<string, PathItemSaveData> _SaveData = new Dictionary<string, PathItemSaveData>();
    }

    /// <summary>
    /// Storage State of the game
    /// </summary>
    public class StorageState : GameStateComponent
    {
#region Constants

        private const string PromptTitle = "Storage Selection";
        private const string PromptSelectText = "If you do not select a storage device, you will not be able to save your progress. Do you wish to select a storage device?";
        private const string PromptRemovedText = "The storage device you selected could not be found. Do you wish to use another storage device? If not, you will not be able to save your progress.";
        private const string PromptIOErrorText = "There was an error with the storage device. Do you wish to retry? If you do not, you will not be able to save your progress.";
        private const string PromptProfileErrorText = "The profile could not be properly read. Do you wish to retry? If you do not, your profile will be reset.";
        private const string PromptYes = "Yes";
        private const string PromptNo = "No";

        private const string ProfileFilename = "Saved Characters.sav";
        private const string ProgressFilename = "Saved Progress.sav";
        private const string OptionsFilename = "Options.sav";

#endregion

#region Private Attributes

        private static Logger _Logger = new Logger("StorageState");

        /// <summary>
        /// _Mode is the step the next Update runs; _AccessMode is the access (Load or Save) to
        /// resume once storage is ready.
        /// </summary>
        private StorageMode _Mode;
        private StorageMode _AccessMode;
        private string[] _PromptCaption = { PromptYes, PromptNo };
        /// <summary>
        /// Null until storage is decided; SelectStorage sets it to true and Reset puts it back to
        /// null.
        /// </summary>
        private bool? _UseStorage = null;
        /// <summary>
        /// _SaveProfile decides whether a save writes the character profile and progress as well as
        /// the options; _MergeLoad is passed on to LoadGameData.
        /// </summary>
        private bool _SaveProfile;
        private bool _MergeLoad;
        private bool _LoadSuccess;
        private System.IO.BinaryWriter _ProfileWriter;
        private System.IO.BinaryWriter _ProgressWriter;
        private System.IO.BinaryWriter _OptionsWriter;

#endregion

#region Enumeration

        private enum PromptType
        {
            Storage,
            Profile
        }

        private enum StorageMode
        {
            Select,
            PromptSelect,
            PromptRemoved,
            PromptIOError,
            Load,
            PostLoad,
            NewProfile,
            Save,
            Pause,
            Exit
        }

#endregion

#region Constructor

        public StorageState(Game game, int update)
            : base(game, update, false)
        {
            base.Enabled = false;
            _EngineDisplay = EngineDisplay.NoChange;
        }

#endregion

#region Properties

        public bool LastLoadSuccessful
        {
            get { return _LoadSuccess; }
        }

#endregion

#region Enter/Exit

        public override void Enter(int code)
        {
            base.Enter(code);
        }

        public override void Exit()
        {
            base.Exit();
        }

#endregion

#region Storage

        /// <summary>
        /// Example: on the first Save() with an active profile, _UseStorage is null and Supported()
        /// is true, so _Mode becomes Select; the next Update calls SelectStorage, which sets
        /// _UseStorage to true and _Mode to Save.
        /// </summary>
        private void PrepareStorage(StorageMode mode, StorageMode exitPath)
        {
            _AccessMode = mode;

            if (_UseStorage.HasValue)
            {
                // Storage is already chosen: a connected device goes through Pause, which waits
                // one Update before _AccessMode; a missing device goes to PromptRemoved.
                if (_UseStorage == true && _UseStorage.HasValue)
                {
                    if (this.Rasternauts.GameStorage.IsStorageConnected())
                        _Mode = StorageMode.Pause;
                    else
                        _Mode = StorageMode.PromptRemoved;
                }
                else
                    _Mode = exitPath;
            }
            else
            {
                // Nothing is chosen yet: with an active profile go to Select, otherwise skip
                // storage and take exitPath.
                if (this.Supported())
                    _Mode = StorageMode.Select;
                else
                    _Mode = exitPath;
            }
        }

        public void Save()
        {
            this.PrepareStorage(StorageMode.Save, StorageMode.Exit);
            // Set after PrepareStorage; it is read only when Update reaches SaveProfile.
            _SaveProfile = true;
        }

        public void SaveOptions()
        {
            this.PrepareStorage(StorageMode.Save, StorageMode.Exit);
            _SaveProfile = false;
        }

        public void Load(bool merge)
        {
            _MergeLoad = merge;
            // With no storage, a merge load just leaves through Exit, while a full load resets to
            // a new profile.
            if (merge)
                this.PrepareStorage(StorageMode.Load, StorageMode.Exit);
            else
                this.PrepareStorage(StorageMode.Load, StorageMode.NewProfile);
            // Cleared so that LastLoadSuccessful stays false until PostLoad sees a finished load.
            _LoadSuccess = false;
        }

        /// <summary>
        /// Storage is offered only while a GameProfile is active.
        /// </summary>
        private bool Supported()
        {
            bool supported = false;
            supported = GameProfile.IsActive;
            return supported;
        }

        private void SelectStorage()
        {
            _Mode = _AccessMode;
            _UseStorage = true;
        }

        private void PromptMessage(string message, PromptType promptType)
        {
        }

        /// <summary>
        /// Each call runs one step, and most steps set _Mode for the next call; a first Save()
        /// takes three Updates: Select, then Save (writes the files, _Mode becomes Exit), then
        /// Exit.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Handle storage device selection
            switch (_Mode)
            {
                case StorageMode.Select:
                    this.SelectStorage();
                    break;
                case StorageMode.PromptSelect:
                    this.PromptMessage(PromptSelectText, PromptType.Storage);
                    break;
                case StorageMode.PromptRemoved:
                    this.PromptMessage(PromptRemovedText, PromptType.Storage);
                    break;
                case StorageMode.PromptIOError:
                    this.PromptMessage(PromptIOErrorText, PromptType.Storage);
                    break;

                case StorageMode.Pause:
                    _Mode = _AccessMode;
                    break;
                case StorageMode.Save:
                    // With storage in use the save is written; otherwise the state leaves without
                    // saving.
                    if (_UseStorage == true && _UseStorage.HasValue)
                        this.SaveProfile();
                    else
                        _Mode = StorageMode.Exit;
                    break;
                case StorageMode.Load:
                    // Without storage, a load falls back to fresh defaults.
                    if (_UseStorage == true && _UseStorage.HasValue)
                        this.LoadProfile();
                    else
                        this.NewProfile();
                    break;
                case StorageMode.PostLoad:
                    this.PostLoad();
                    break;
                case StorageMode.NewProfile:
                    this.NewProfile();
                    break;
                // Exit does not change _Mode, so GoBack runs on every Update the state still
                // receives in this mode.
                case StorageMode.Exit:
                    this.GoBack();
                    break;
            }

            base.Update(gameTime);
        }

        private void LoadProfile()
        {
            // LoadGameData gets the merge flag; its outcome is read from LoadState by PostLoad on
            // later Updates.
            this.Rasternauts.GameStorage.LoadGameData(_MergeLoad);
            _Mode = StorageMode.PostLoad;
        }

        private void PostLoad()
        {
            // Any LoadState not listed here leaves _Mode at PostLoad, so the check repeats on the
            // next Update.
            switch (this.Rasternauts.GameStorage.LoadState)
            {
                case GameStorage.LoadingState.Loaded:
                    {
                        _Mode = StorageMode.Exit;
                        this.Rasternauts.GameStorage.CompleteLoading();
                        _LoadSuccess = true;
                        break;
                    }
                case GameStorage.LoadingState.Cancelled:
                    {
                        _Mode = StorageMode.Exit;
                        this.Rasternauts.GameStorage.CompleteLoading();
                        _LoadSuccess = false;
                        break;
                    }
                // A NewProfile result resets to defaults and still counts as a successful load;
                // NewProfile itself sets _Mode to Exit.
                case GameStorage.LoadingState.NewProfile:
                    {
                        this.NewProfile();
                        this.Rasternauts.GameStorage.CompleteLoading();
                        _LoadSuccess = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Characters, path and options are reset together so that none keeps values from an
        /// earlier profile.
        /// </summary>
        private void NewProfile()
        {
            this.Rasternauts.Characters.Reset();
            this.Rasternauts.Path.Reset();
            this.Rasternauts.Options.Reset();
            _Mode = StorageMode.Exit;
        }

        /// <summary>
        /// Each part is written into its own MemoryStream through a BinaryWriter and then passed to
        /// SaveGameData with its file type. Options are written on every save, profile and progress
        /// only when _SaveProfile is set.
        /// </summary>
        private void SaveProfile()
        {
            try
            {
                System.IO.MemoryStream profileStream, progressStream;
                if (_SaveProfile)
                {
                    // Save character profile
                    profileStream = new System.IO.MemoryStream();
                    _ProfileWriter = new System.IO.BinaryWriter(profileStream);
                    this.Rasternauts.Characters.Save(_ProfileWriter);
                    this.Rasternauts.GameStorage.SaveGameData(profileStream, SaveData.FileType.Profile);

                    // Save game progress
                    progressStream = new System.IO.MemoryStream();
                    _ProgressWriter = new System.IO.BinaryWriter(progressStream);
                    this.Rasternauts.Path.Save(_ProgressWriter);
                    this.Rasternauts.GameStorage.SaveGameData(progressStream, SaveData.FileType.Progress);
                }

                // Save options
                System.IO.MemoryStream optionsStream = new System.IO.MemoryStream();
                _OptionsWriter = new System.IO.BinaryWriter(optionsStream);
                this.Rasternauts.Options.Save(_OptionsWriter);
                this.Rasternauts.GameStorage.SaveGameData(optionsStream, SaveData.FileType.Options);

                _Mode = StorageMode.Exit;
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught here: it is logged, the save error is shown and the
                // state still leaves through Exit; other exceptions pass on after finally has run.
                _Logger.Error(string.Format("Error when creating save data stream: {0}", ex));
                _Mode = StorageMode.Exit;
                this.Rasternauts.Gui.ShowErrorMessage(GameGui.GuiErrorMessage.SaveProfileError);
            }
            finally
            {
                // The writers are kept in fields so finally can close whichever exist; closing a
                // BinaryWriter also closes its MemoryStream.
                if (_ProfileWriter != null) _ProfileWriter.Close();
                if (_ProgressWriter != null) _ProgressWriter.Close();
                if (_OptionsWriter != null) _OptionsWriter.Close();
            }
        }

        private void GoBack()
        {
            this.Rasternauts.SetPreviousGameState();
        }

        /// <summary>
        /// Forgets the storage choice so the next access decides again; a pending Load or Save goes
        /// back to Select, which chooses storage again and then resumes that access.
        /// </summary>
        public void Reset()
        {
            _UseStorage = null;
            if (_Mode == StorageMode.Load || _Mode == StorageMode.Save)
                _Mode = StorageMode.Select;
        }

#endregion
    }
}
