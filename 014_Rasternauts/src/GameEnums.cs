/*
 * Game-level enums for character ids, game-path flags and states, and the top-level game and level
 * states.
 */
using System;

namespace Rasternauts
	{
	#region Characters
	/// <summary>
	/// Character ids, in the order of the character data and of CharacterSelectScreen's photos.
	/// </summary>
	public enum Characters
		{
		Rose = 0,
		Joe = 1,
		Clyde = 2,
		Erica = 3,
		/// <summary>
		/// StoryEndScreen.UnlockCharacter tests the raw numbers 4 and 6 for Frank and Miko, so
		/// these values must stay fixed.
		/// </summary>
		Frank = 4,
		Arnor = 5,
		Miko = 6
		}
	#endregion

	#region GamePathFlags
	/// <summary>
	/// Combinable bit flags, e.g. Playable | ReturnToHub is 3.
	/// </summary>
	[Flags]
	public enum GamePathFlags
		{
		None = 0,
		Playable = 1,
		ReturnToHub = 2,
		ResetTokens = 4,
		UpdateNauts = 8,
		SkipLevel = 16,
		NoTitle = 32,
		NoTrial = 64
		}
	#endregion

	#region GamePathState
	public enum GamePathState
		{
		Hidden = 0,
		Locked = 1,
		Unlocked = 2,
		Complete = 3
		}
	#endregion

	#region GameState
	public enum GameState
		{
		None = 0,
		SplashScreen = 1,
		FrontEnd = 2,
		GameProgress = 3,
		Gameplay = 4,
		GamePaused = 5,
		LevelSelect = 6,
		Options = 7,
		CharacterSelect = 8,
		Storage = 9,
		EndCredits = 10,
		StartGame = 11,
		ProfileSelect = 12
		}
	#endregion

	#region LevelState
	public enum LevelState
		{
		None = 0,
		Ready = 1,
		Playing = 2,
		Paused = 3,
		Complete = 4,
		Quit = 5,
		ReturnToHub = 6
		}
	#endregion
	}
