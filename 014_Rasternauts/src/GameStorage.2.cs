using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Calranix.Action;

namespace Rasternauts
{
#if WINDOWS
  /// <summary>
  /// The game storage - this class carries out all game storage and load operations.
  /// </summary>
  public partial class GameStorage : GameComponent
  {
    /// <summary>
    /// Set or get the current loading state.
    /// </summary>
    public LoadingState LoadState { get { return _LoadState; } }

    /// <summary>
    /// Set the storage device from the state manager.
    /// </summary>
    /// <param name="device">The storage device.</param>
    public void SetStorage(StorageDevice device)
    {
      _StorageDevice = device;
    }

    /// <summary>
    /// Determine whether the storage device is valid and still attached.
    /// </summary>
    /// <returns></returns>
    public bool IsStorageConnected()
    {
      return _StorageDevice != null && _StorageDevice.IsConnected;
    }

    /// <summary>
    /// Instruct the game storage to load saved game data.
    /// </summary>
    /// <param name="merge">True if the load is a merge - don't overwrite some settings.</param>
    public void LoadGameData(bool merge)
    {
      _LoadRequested = true;
      _MergeLoad = merge;
    }

    /// <summary>
    /// Called from the storage device state to complete the loading process.
    /// </summary>
    public void CompleteLoading()
    {
      _LoadState = LoadingState.None;
    }
   
    #region //Helper Functions
    /// <summary>
    /// Determine whether the file version provided is a valid version. This game only uses one file
    /// version ever (v1.0).
    /// </summary>
    /// <param name="reader">The game reader object.</param>
    /// <param name="majorVersion">out</param>
    /// <param name="minorVersion">out</param>
    /// <returns>true if the file version number checks out ok.</returns>
    private bool IsFileVersionValid(BinaryReader reader, out byte majorVersion, out byte minorVersion)
    {
      majorVersion = reader.ReadByte();
      minorVersion = reader.ReadByte();
      return majorVersion == 1;
    }
  #endregion  //Helper Functions
  }
#endif
}
