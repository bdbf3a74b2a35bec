using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Rasternauts;
using Rasternauts.Engine;
using Xunit;

// The progress through a story as the player makes it: the start screens' handlers start a level,
// the player stands at a door and uses it as the pad's interact action does, GameProgress records
// the level in GamePath and loads what comes next.
[Collection("Game")]
public class ProgressTests
{
	readonly GameFixture _Fixture;

	public ProgressTests(GameFixture fixture) { _Fixture = fixture; }

	global::Rasternauts.Rasternauts Game { get { return _Fixture.Game; } }
	RoseEngine Engine { get { return Game.Engine.Engine; } }
	GamePathProgress Progress { get { return Game.Path.Progress[0]; } }

	// Main menu -> story -> [level select] -> difficulty -> character -> [controls] -> play, each
	// step through the method its screen's handler calls.
	void Start(StartGame.GameStartMode mode, int story, params int[] levelSelect)
	{
		_Fixture.Run(() =>
		{
			if (Game.ActivePlayer == null)
				Game.SetActivePlayer(PlayerIndex.One);
			Game.SetCheatMode(levelSelect.Length > 0);
			Game.FrontEnd.StartGame(mode);
			if (mode != StartGame.GameStartMode.Continue)
				Game.StartGame.SetStory(story);
		});
		_Fixture.Frames(2);
		foreach (int item in levelSelect)
			_Fixture.Run(() => Game.LevelSelect.SelectItem(item));
		_Fixture.Frames(2);
		if (mode != StartGame.GameStartMode.Continue)
			_Fixture.Run(() =>
			{
				Game.Options.SetDifficulty(DifficultyLevel.Normal);
				Game.StartGame.DoNextStep();
			});
		_Fixture.Frames(2);
		_Fixture.Run(() => Game.CharacterSelect.SelectCharacter(0));
		_Fixture.Frames(2);
		if (Game.CurrentGameState == GameState.StartGame)
			_Fixture.Run(() => Game.StartGame.DoNextStep());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.Gameplay, 600), "no level started");
	}

	RoseDoor Door(int index)
	{
		return (RoseDoor)Engine.Level.GetArea(Engine.Area).GetObject(index);
	}

	// The player is put at the door and, once there, uses it.
	void UseDoor(int index)
	{
		_Fixture.Run(() => Engine.Player.SetPosition(Door(index).Position));
		_Fixture.Frames(2);
		_Fixture.Run(() => Door(index).Interact(Engine));
	}

	// Leaves through a door and waits for the level it leads to.
	void LeaveBy(int door, string nextLevel)
	{
		LeaveBy(door, () => Game.CurrentGameState == GameState.Gameplay);
		Assert.Equal(nextLevel, Engine.Level.Name);
	}

	void LeaveBy(int door, System.Func<bool> then)
	{
		UseDoor(door);
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState != GameState.Gameplay, 300), "the level never ended");
		Assert.True(_Fixture.FramesUntil(then, 600), "what follows the level never came");
	}

	void QuitToMenu()
	{
		_Fixture.Run(() => Game.GamePaused.QuitToMenu());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 300));
		_Fixture.Run(() => Game.SetCheatMode(false));
	}

	// Quitting saves; the files are written on a pool thread, the options last, and the profile
	// must stay chosen until then.
	void QuitToMenuAndSave()
	{
		System.DateTime quit = System.DateTime.UtcNow;
		string options = System.IO.Path.Combine(GameProfile.Path, "Options.sav");
		QuitToMenu();
		Assert.True(_Fixture.FramesUntil(() => System.IO.File.Exists(options) && System.IO.File.GetLastWriteTimeUtc(options) >= quit, 300));
		_Fixture.Frames(5);
	}

	static bool Locked(RoseDoor door)
	{
		return (bool)typeof(RoseDoor).GetField("_Locked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(door);
	}

	[Fact]
	public void ExitDoorCompletesTheLevelRecordsItAndLoadsTheNext()
	{
		Start(StartGame.GameStartMode.New, 0);
		Assert.Equal("Trial 1", Engine.Level.Name);
		_Fixture.Frames(30);
		int time = Engine.Score.Time;
		Assert.True(time > 0);

		LeaveBy(1, "Trial 2");
		List<GamePathItem> trial = Game.Path.Stories[0].Sections;
		Assert.Equal(new[] { 1 }, Progress.Progress);
		Assert.Equal(GamePathState.Complete, trial[0].State);
		Assert.Equal(GamePathState.Unlocked, trial[1].State);
		int character;
		PathItemScore score;
		trial[0].GetBestScore(out character, out score);
		Assert.Equal(0, character);
		Assert.InRange(score.Time, time, time + 1000);
		QuitToMenu();
	}

	// The hub's doors lead into its rooms (exit codes 1 and 2) and a finished room returns to the
	// hub with its door shut; the pause menu's Return to Hub leaves a room unfinished; with both
	// rooms done the hub's exit opens and ends the story, which has no credits: the story end.
	[Fact]
	public void HubRoomsReturnToTheHubAndItsExitEndsTheStory()
	{
		Start(StartGame.GameStartMode.LevelSelect, 0, 2, -1);
		Assert.Equal("Hub", Engine.Level.Name);
		Assert.True(Locked(Door(1)));
		List<GamePathItem> rooms = Game.Path.Stories[0].Sections[2].Sections;

		LeaveBy(2, "Room A");
		Assert.Equal(new[] { 2, 0 }, Progress.Progress);
		LeaveBy(1, "Hub");
		Assert.Equal(new[] { 2 }, Progress.Progress);
		Assert.Equal(GamePathState.Complete, rooms[0].State);
		Assert.True(Locked(Door(2)));

		LeaveBy(3, "Room B");
		_Fixture.Run(() => Game.GamePaused.ReturnToHub());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.Gameplay && Engine.Level.Name == "Hub", 900));
		Assert.NotEqual(GamePathState.Complete, rooms[1].State);
		Assert.True(Locked(Door(1)));

		LeaveBy(3, "Room B");
		LeaveBy(1, "Hub");
		Assert.False(Locked(Door(1)));
		LeaveBy(1, () => Game.Gui.ScreenName == Game.Gui.StoryEnd.Name);
		Assert.True(Progress.StoriesCompleted[0]);
		Assert.False(Progress.InProgress);
		Assert.False(Game.Characters[4].Locked);

		_Fixture.Run(() => Game.GameProgress.ExitStoryEnd());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 300));
		_Fixture.Run(() => Game.SetCheatMode(false));
	}

	[Fact]
	public void TheLastLevelOfAStoryWithCreditsRollsTheEndCredits()
	{
		Start(StartGame.GameStartMode.LevelSelect, 1, 1);
		Assert.Equal("Finale", Engine.Level.Name);

		LeaveBy(1, () => Game.CurrentGameState == GameState.EndCredits);
		Assert.Equal(Game.Gui.EndCredits.Name, Game.Gui.ScreenName);
		Assert.True(Progress.StoriesCompleted[1]);

		// The credits last a minute; the test leaves them as their end does.
		_Fixture.Run(() =>
		{
			Game.SetGameState(GameState.FrontEnd);
			Game.SetCheatMode(false);
		});
	}

	// A new profile plays Trial 1 and quits to the menu; playing without a profile forgets that
	// progress, and choosing the profile again loads it back: Continue starts at Trial 2.
	[Fact]
	public void ProgressSavedToTheProfileLoadsBackAndContinueStartsThere()
	{
		_Fixture.Run(() =>
		{
			if (Game.ActivePlayer == null)
				Game.SetActivePlayer(PlayerIndex.One);
			Game.ProfileSelect.CreateProfile("progress");
		});
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 300));
		Start(StartGame.GameStartMode.New, 0);
		LeaveBy(1, "Trial 2");
		QuitToMenuAndSave();

		_Fixture.Run(() => Game.ProfileSelect.SetNoProfile());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 300));
		Assert.False(Game.Path.InProgress);

		_Fixture.Run(() =>
		{
			Game.ProfileSelect.SetProfileId(GameProfile.GetProfileNames().IndexOf("progress"));
			Game.ProfileSelect.SetProfile();
		});
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd && Game.Path.InProgress, 300));
		Assert.Equal(new[] { 1 }, Progress.Progress);
		Assert.Equal(GamePathState.Complete, Game.Path.Stories[0].Sections[0].State);

		Start(StartGame.GameStartMode.Continue, 0);
		Assert.Equal("Trial 2", Engine.Level.Name);
		QuitToMenuAndSave();
		_Fixture.Run(() => Game.ProfileSelect.SetNoProfile());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 300));
	}
}
