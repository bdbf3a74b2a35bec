/*
 * Runs the sequence of screens shown before play starts. SetStartMode fills a list of steps for
 * the chosen mode and rewinds to the first one. Enter and DoCurrentStep then show whatever the
 * current index points at, and the screens call back into DoNextStep, DoPreviousStep, SetStory or
 * SetCharacter to move on. Stepping back before the first step returns to the front end, and
 * running past the last listed step starts the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Rasternauts.Engine;

namespace Rasternauts
{
	/// <summary>
	/// Code defintion for the starting of a new game in Rasternauts
	/// </summary>
	public class StartGame : GameStateComponent
	{
		public enum GameStartMode
		{
			New,
			Continue,
			LevelSelect
		}

		public enum GameStartStep
		{
			StorySelect,
			LevelSelect,
			DifficultySelect,
			CharacterSelect,
			Controls,
			PlayGame
		}

		private int                 _Story;
		private bool                _Playing;
		private GameStartMode       _StartMode;
		private int                 _Character;
		private bool                _AutomaticCharacter;
		List<GameStartStep>         _Steps;
		/// <summary>
		/// Index into _Steps; -1 means leave for the front end, and _Steps.Count or more is treated
		/// as PlayGame.
		/// </summary>
		int                         _CurrentStep;
		/// <summary>
		/// Only compared with _CurrentStep, to tell whether the last move was forward or back.
		/// </summary>
		int                         _PreviousStep;

		public int Story { get { return _Story; } }
		public int Character { get { return _Character; } }
		public bool Playing { get { return _Playing; } set { _Playing = value; } }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game"></param>
		public StartGame(Game game, int update)
			: base(game, update, false)
		{
			Enabled = false;
			_EngineDisplay = EngineDisplay.NoChange;
			_Steps = new List<GameStartStep>();
		}

		/// <summary>
		/// Handle entering the level select through the startgame system
		/// </summary>
		/// <param name="code"></param>
		public override void Enter(int code)
		{
			_Playing = false;
			DoCurrentStep();
			base.Enter(code);
		}

		public void StepForward()
		{
			_PreviousStep = _CurrentStep;
			_CurrentStep++;
		}

		public void StepBack()
		{
			_PreviousStep = _CurrentStep;
			_CurrentStep--;
			// When the story fixed the character, CharacterSelect was skipped on the way forward,
			// so it is skipped on the way back by recursing one more step. For example, in
			// Continue mode, stepping back from Controls at index 1 passes CharacterSelect at 0
			// and lands on -1, which returns to the front end.
			if (_CurrentStep >= 0 && _CurrentStep < _Steps.Count && _Steps[_CurrentStep] == GameStartStep.CharacterSelect && _AutomaticCharacter)
			{
				StepBack();
			}
		}

		public void DoCurrentStep()
		{
			GameStartStep step;
			if (_CurrentStep < 0)
			{
				ReturnToFrontEnd();
				return;
			}
			
			step = (_CurrentStep < _Steps.Count) ? _Steps[_CurrentStep] : GameStartStep.PlayGame;
			// 0 when moving forward or re-running the same step, 1 after stepping back; it is
			// passed to SetGameState as the state-change code.
			int direction = (_PreviousStep <= _CurrentStep) ? 0 : 1;
			switch(step)
			{
				case GameStartStep.StorySelect:
					Rasternauts.Gui.SetScreen(Rasternauts.Gui.StorySelect);
					Rasternauts.Gui.StorySelect.RefreshStories(Rasternauts.Gui.Cursor, Rasternauts.Path.Stories, _Story, Rasternauts.XboxManagement.IsTrialMode);
					break;

				case GameStartStep.LevelSelect:
					Rasternauts.SetGameState(GameState.LevelSelect, direction, false);
					break;

				case GameStartStep.DifficultySelect:
					Rasternauts.Gui.SetScreen(Rasternauts.Gui.DifficultySelect);
					Rasternauts.Gui.DifficultySelect.RefreshDifficulty(Rasternauts.Gui.Cursor, (int)RoseDifficulty.Difficulty);
					Rasternauts.Gui.DifficultySelect.SetStartGamePathway(true);
					break;

				case GameStartStep.CharacterSelect:
					EnterCharacterSelect(direction);
					break;

				case GameStartStep.Controls:
					Rasternauts.Gui.ControlSettings.SetStartGamePathway(true);
					Rasternauts.Gui.SetScreen(Rasternauts.Gui.ControlSettings);
					break;

				case GameStartStep.PlayGame:
					PlayGame();
					break;
			}
		}

		public void DoNextStep()
		{
			StepForward();
			DoCurrentStep();
		}

		public void DoPreviousStep()
		{
			StepBack();
			DoCurrentStep();
		}

		/// <summary>
		/// Set the game start mode
		/// </summary>
		/// <param name="mode"></param>
		public void SetStartMode(GameStartMode mode)
		{
			_StartMode = mode;
			_Story = Rasternauts.Path.CurrentStory;
			_Character = Rasternauts.Characters.CurrentPlayerCharacter;
			// Continue adds no steps before CharacterSelect. For example, New with controls shown
			// gives StorySelect, DifficultySelect, CharacterSelect, Controls, PlayGame, while
			// Continue without controls gives only CharacterSelect, PlayGame.
			_Steps.Clear();
			switch(mode)
			{
				case GameStartMode.New:
					_Steps.Add(GameStartStep.StorySelect);
					_Steps.Add(GameStartStep.DifficultySelect);
					break;
				case GameStartMode.LevelSelect:
					_Steps.Add(GameStartStep.StorySelect);
					_Steps.Add(GameStartStep.LevelSelect);
					_Steps.Add(GameStartStep.DifficultySelect);
					break;
			}
			_Steps.Add(GameStartStep.CharacterSelect);
			if (Rasternauts.Options.DisplayControlsOnPlaying)
			{
				_Steps.Add(GameStartStep.Controls);
			}
			_Steps.Add(GameStartStep.PlayGame);

			_CurrentStep = 0;
			_PreviousStep = 0;
		}

		public void SetStory(int story)
		{
			_Story = story;
			DoNextStep();
		}

		private void EnterCharacterSelect(int stateChangeCode)
		{
			// If the story names a character index inside the character list, that character is
			// chosen, the step is marked automatic and skipped at once. Any other value, such as
			// -1, opens the character select state.
			int character = Rasternauts.Path.Stories[_Story].Character;
			if (character >= 0 && character < Rasternauts.Characters.Count)
			{
				_Character = character;
				_AutomaticCharacter = true;
				DoNextStep();
			}
			else
			{
				Rasternauts.CharacterSelect.ResetAvailableCharacters();
				Rasternauts.SetGameState(GameState.CharacterSelect, stateChangeCode, false);
				_AutomaticCharacter = false;
			}
		}

		public void SetCharacter(int character)
		{
			_Character = character;
			// Only advances the index; the step it now points at runs the next time DoCurrentStep
			// is called.
			StepForward();
		}

		private void PlayGame()
		{
			Rasternauts.Path.SetupGame(0, _Character);
			// Continue keeps the saved progress, New resets progress for the story, and
			// LevelSelect sets progress to the chosen level and clears tokens.
			switch (_StartMode)
			{
				case GameStartMode.New:
					Rasternauts.Path.ResetProgress(_Story);
					break;

				case GameStartMode.LevelSelect:
					Rasternauts.Path.SetProgress(_Story, Rasternauts.LevelSelect.Level);
					Rasternauts.Path.ResetTokens();
					break;
			}
			Rasternauts.Characters.CurrentPlayerCharacter = _Character;
			Rasternauts.Gameplay.SetPlayerTokens(Rasternauts.Path.Progress[0].Tokens);
			Rasternauts.SetGameState(GameState.GameProgress, 0, false);
			if (Rasternauts.Gui.JoypadInput)
			{
				Rasternauts.Options.SetControlMethod(RosePad.ControlMethod.Joypad);
			}
			_Playing = true;
			// Cleared once play starts, so the next SetStartMode leaves out the Controls step
			// until the option is set again.
			Rasternauts.Options.DisplayControlsOnPlaying = false;
		}

		private void ReturnToFrontEnd()
		{
			Rasternauts.SetGameState(GameState.FrontEnd, 0, false);
			int menuOption;
			// Puts the main menu cursor on index 0 for Continue, 2 for LevelSelect, and 1 for
			// anything else, New included.
			switch (_StartMode)
			{
				case GameStartMode.Continue: menuOption = 0; break;
				case GameStartMode.LevelSelect: menuOption = 2; break;
				default: menuOption = 1; break;
			}
			Rasternauts.Gui.Cursor.SetGadget(Rasternauts.Gui.MainMenuScreen.Menu, menuOption);
		}
	}
}
