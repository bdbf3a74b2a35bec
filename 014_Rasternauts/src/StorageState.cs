/*
 * Storage state. Saves and loads go through PrepareStorage with a main mode and a follow-on mode.
 * A flag decides whether a save includes the profile, and options-only saves clear it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
  public partial class StorageState : GameStateComponent
  {
    public override void Enter(int code)
    {
      base.Enter(code);
    }

    public override void Exit()
    {
      base.Exit();
    }

    public void Save()
    {
      PrepareStorage(StorageMode.Save, StorageMode.Exit);
      _SaveProfile = true;
    }

    public void SaveOptions()
    {
      PrepareStorage(StorageMode.Save, StorageMode.Exit);
      _SaveProfile = false;
    }

    public void Load(bool merge)
    {
      // The merge flag is stored before preparing, so that LoadProfile can pass it to game storage
      // later.
      _MergeLoad = merge;
      PrepareStorage(StorageMode.Load, StorageMode.NewProfile);
    }

    private void LoadProfile()
    {
      Rasternauts.GameStorage.LoadGameData(_MergeLoad);
      // Loading is only requested here, and the mode then moves on to post-load.
      _Mode = StorageMode.PostLoad;
    }

    private void NewProfile()
    {
      Rasternauts.Characters.Reset();
      Rasternauts.Path.Reset();
      Rasternauts.Options.Reset();
      _Mode = StorageMode.Exit;
    }

    private void GoBack()
    {
      Rasternauts.SetPreviousGameState(1);
    }
  }
}
