/*
 * Options state. Each setter stores the chosen value in a field and pushes it to the part of the
 * game it affects: audio, difficulty, the control pad, the engine or the HUD. Reset applies the
 * defaults through those same setters, then writes the stored values back into the settings
 * screens. Going back returns to an earlier state and saves the options.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.LanviVio;
using Rasternauts.Engine;

namespace Rasternauts
{
  public partial class Options : GameStateComponent
  {
    public void GoBack()
    {
      // The state change is requested before saving, and SaveOptions then sets the storage game
      // state itself.
      Rasternauts.SetPreviousGameState(1);
      Rasternauts.SaveOptions();
    }

    public void ReturnFromHudPosition()
    {
      Rasternauts.Gui.HudScreen.DisplayAllItems(false);
    }

    public void ShowHudPositionScreen()
    {
      Rasternauts.Gui.HudScreen.DisplayAllItems(true);
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.HudPosition);
    }

    public void ShowResolutionScreen()
    {
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.ResolutionSettings);
    }

    public void StartClearProfile()
    {
      // Only sets a request flag; nothing is cleared here.
      _ClearProfileRequested = true;
    }

    public void ShowHelpScreen()
    {
      Rasternauts.Gui.HelpScreen.UpdateControls(_FaceButtons);
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.HelpScreen);
    }

    public void SetSFXVolume(int volume)
    {
      // The integer setting is divided by ten for audio, so 8 becomes 0.8. The raw value is kept
      // for the settings screens.
      Rasternauts.Audio.SetVolume(GameAudio.VolumeType.SFX, volume / 10f);
      _SfxVolume = volume;
    }

    public void SetMusicVolume(int volume)
    {
      Rasternauts.Audio.SetVolume(GameAudio.VolumeType.Music, volume / 10f);
      _MusicVolume = volume;
    }

    public void SetDifficulty(DifficultyLevel difficulty)
    {
      _Difficulty = difficulty;
      RoseDifficulty.Difficulty = difficulty;
    }

    public void SetLeftStickControl(RosePad.LeftStickControl control)
    {
      _LeftStick = control;
      Rasternauts.Gameplay.ControlPad.SetLeftStickControl(control);
    }

    public void SetFaceButtonSystem(RosePad.FaceButtonSystem system)
    {
      _FaceButtons = system;
      Rasternauts.Gameplay.ControlPad.SetFaceButtonSystem(system);
      // Face and shoulder button changes also make the engine update its control tilemaps; left
      // stick changes do not.
      Rasternauts.Engine.UpdateControlTilemaps();
    }

    public void SetShoulderButtonSystem(RosePad.ShoulderButtonSystem system)
    {
      _ShoulderButtons = system;
      Rasternauts.Gameplay.ControlPad.SetShoulderButtonSystem(system);
      Rasternauts.Engine.UpdateControlTilemaps();
    }

    public void SetMomentum(bool highMomentum)
    {
      _UseHighMomentum = highMomentum;
      Rasternauts.Engine.SetPlayerMomentum(highMomentum);
    }

    public void SetBackgroundDetail(int detail)
    {
      _BackgroundDetail = detail;
      Rasternauts.Engine.Engine.SetBackgroundDetail(detail);
    }

    public void SetHudPosition(int x, int y, int stretch)
    {
      Rasternauts.Gui.HudScreen.AdjustPosition(x, y, stretch);
      _HudX = x;
      _HudY = y;
      _HudStretch = stretch;
    }

    public void Reset()
    {
      SetSFXVolume(8);
      SetMusicVolume(8);
      SetDifficulty(DifficultyLevel.Normal);
      SetLeftStickControl(RosePad.LeftStickControl.Movement);
      SetFaceButtonSystem(RosePad.FaceButtonSystem.XToShoot);
      SetShoulderButtonSystem(RosePad.ShoulderButtonSystem.LeftAim);
      SetBackgroundDetail(0);
      SetSpeechSpeed(true);
      SetHudPosition(0, 0, 0);
      SetMomentum(false);
      DisplayControlsOnPlaying = true;
      // The setters above must run first, because these SetValues calls read the fields they
      // store.
      Rasternauts.Gui.GameSettings.SetValues((int)_Difficulty);
      Rasternauts.Gui.AudioSettings.SetValues(_SfxVolume, _MusicVolume);
      // The first value is always 0, and quick speech is passed as 1, otherwise 0.
      Rasternauts.Gui.VisualSettings.SetValues(0, _QuickSpeechSpeed ? 1 : 0, _BackgroundDetail);
      Rasternauts.Gui.ControllerConfig.SetValues((int)_LeftStick, (int)_FaceButtons, (int)_ShoulderButtons,
        _UseHighMomentum, true);
      Rasternauts.Gui.HudPosition.SetValues(0, 0, 0);
    }
  }
}
