/*
 * Handles the character select state. On entry it clears the GUI screen history, shows the
 * character select screen and fills it from the available characters, the character list, the
 * cursor and the start game's current character. Choosing a character or going back updates the
 * start game first, then returns to a previous game state.
 */
using System;
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.LanviVio;
using Calranix.Speech;
using Rasternauts.Speech;

namespace Rasternauts
{
  /// <summary>
  /// Action class for the character select state component.
  /// </summary>
  public partial class CharacterSelect : GameStateComponent
  {
    public override void Enter(int code)
    {
      base.Enter(code);
      Rasternauts.Gui.ClearHistory();
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.CharacterSelect);
      Rasternauts.Gui.CharacterSelect.RefreshCharacters(AvailableCharacters,
        Rasternauts.Characters, Rasternauts.Gui.Cursor,
        Rasternauts.StartGame.Character);
    }

    public void SelectCharacter(int character)
    {
      Rasternauts.StartGame.SetCharacter(character);
      Rasternauts.SetPreviousGameState(1);
    }

    public void RefreshCharacterProfile(int character)
    {
      // The value indexes the Characters array directly, so it must be a valid index.
      Rasternauts.Gui.CharacterSelect.RefreshSelectedCharacter(
        Rasternauts.Characters.Characters[character]);
    }

    public void GoBack()
    {
      Rasternauts.StartGame.StepBack();
      Rasternauts.SetPreviousGameState(1);
    }
  }
}
