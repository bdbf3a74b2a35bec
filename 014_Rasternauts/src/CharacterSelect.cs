/*
 * Runs the character-choice screen. ResetAvailableCharacters builds the list of selectable
 * character indices, and Enter passes that list to the GUI screen along with the character already
 * chosen. SelectCharacter or GoBack then reports the outcome to StartGame before leaving the
 * state. RefreshCharacterProfile updates the profile panel for one character.
 */
namespace Rasternauts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;

    public class CharacterSelect : GameStateComponent
    {
        /// <summary>
        /// Holds indices into Rasternauts.Characters, not character objects. It stays empty until
        /// ResetAvailableCharacters runs, so Enter would show no characters before that call.
        /// </summary>
        public List<Int32> AvailableCharacters = new List<Int32>(0);

        public CharacterSelect(Game game, int update)
            : base(game, update, false)
        {
            this.Enabled = false;
            // The state is built disabled, with the engine display dimmed behind the screen.
            this._EngineDisplay = EngineDisplay.Dimmed;
        }

        public override void Enter(int code)
        {
            base.Enter(code);

            this.Rasternauts.Gui.ClearHistory();
            this.Rasternauts.Gui.SetScreen(this.Rasternauts.Gui.CharacterSelect);
            this.Rasternauts.Gui.CharacterSelect.RefreshCharacters( 
                AvailableCharacters, this.Rasternauts.Characters, 
                this.Rasternauts.Gui.Cursor, this.Rasternauts.StartGame.Character);
        }

        public void SelectCharacter(int character)
        {
            this.Rasternauts.StartGame.SetCharacter(character);
            this.Rasternauts.SetPreviousGameState(1);
        }

        public void ResetAvailableCharacters()
        {
            // The list is rebuilt from scratch on each call, with capacity for every character.
            // Character i is listed when it is unlocked or cheat mode is on, so with cheats every
            // index from 0 to Count-1 appears.
            this.AvailableCharacters = new List<int>(this.Rasternauts.Characters.Count);

            for(int i = 0; i < this.Rasternauts.Characters.Count; i++)
            {
                if (!this.Rasternauts.Characters[i].Locked || this.Rasternauts.CheatMode)
                {
                    this.AvailableCharacters.Add(i);
                }
            }
        }

        public void RefreshCharacterProfile(int character)
        {
            this.Rasternauts.Gui.CharacterSelect.RefreshSelectedCharacter(
                this.Rasternauts.Characters.Characters[character]);
        }

        public void GoBack()
        {
            // GoBack undoes StartGame's last step, whereas SelectCharacter records the choice;
            // both then make the same SetPreviousGameState(1) call.
            this.Rasternauts.StartGame.StepBack();
            this.Rasternauts.SetPreviousGameState(1);
        }
    }
}
