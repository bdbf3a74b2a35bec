using System;
using System.Collections.Generic;
using System.Reflection;
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Rasternauts;
using Rasternauts.Engine;
using RenraLor;
using Xunit;

// Play as a user plays, through the handlers the screens call: the main menu's New Game, the story,
// difficulty and character, the first-play controls screen's Play Game, then the level with the
// keyboard controls (arrows move and climb, Z jumps, X fires). Keys are held in MonoGame's
// keyboard state, which the game's pads read each frame; the fixture steps the game's loop itself,
// so SDL's own key events never arrive.
[Collection("Game")]
public class PlayTests
{
	static readonly List<Keys> HeldKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

	readonly GameFixture _Fixture;
	global::Rasternauts.Rasternauts Game => _Fixture.Game;
	RoseEngine Engine => Game.Engine.Engine;

	public PlayTests(GameFixture fixture) { _Fixture = fixture; }

	// Press start, Play Without Profile: the main menu.
	internal void ToMainMenu()
	{
		_Fixture.Run(() =>
		{
			if (Game.ActivePlayer == null)
				Game.SetActivePlayer(PlayerIndex.One);
			Game.ProfileSelect.SetNoProfile();
		});
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 100));
	}

	// Then Difficulty (Normal), Character (Rose), the controls screen while it is shown, and play.
	void ChooseAndPlay()
	{
		_Fixture.Run(() => { Game.Options.SetDifficulty(DifficultyLevel.Normal); Game.StartGame.DoNextStep(); });
		_Fixture.Frames(2);
		_Fixture.Run(() => Game.CharacterSelect.SelectCharacter(0));
		_Fixture.Frames(2);
		_Fixture.Run(() =>
		{
			if (Game.Gui.ScreenName == Game.Gui.ControlSettings.Name)
				Game.StartGame.DoNextStep();
		});
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.Gameplay, 600), "the level never started");
		_Fixture.Run(() => Game.Options.SetControlMethod(RosePad.ControlMethod.Keyboard));
		_Fixture.Frames(2);
	}

	// New Game, story Trial: its first level, Trial 1.
	void NewGame()
	{
		ToMainMenu();
		_Fixture.Run(() => Game.FrontEnd.StartGame(StartGame.GameStartMode.New));
		_Fixture.Frames(2);
		_Fixture.Run(() => Game.StartGame.SetStory(0));
		_Fixture.Frames(2);
		_Fixture.Run(() => Assert.Equal(Game.Gui.DifficultySelect.Name, Game.Gui.ScreenName));
		ChooseAndPlay();
	}

	// Level Select (cheat mode lists every level), the story, then the level select screen's items.
	internal void PlayFromLevelSelect(int story, IEnumerable<int> ids)
	{
		_Fixture.Run(() =>
		{
			Game.SetCheatMode(true);
			Game.FrontEnd.StartGame(StartGame.GameStartMode.LevelSelect);
		});
		_Fixture.Frames(2);
		_Fixture.Run(() => Game.StartGame.SetStory(story));
		_Fixture.Frames(2);
		foreach (int id in ids)
		{
			_Fixture.Run(() => Game.LevelSelect.SelectItem(id));
			_Fixture.Frames(2);
		}
		ChooseAndPlay();
	}

	// Pause with Escape, then the pause menu's Quit to Menu.
	void QuitToMenu()
	{
		Pause();
		_Fixture.Run(() => Game.GamePaused.QuitToMenu());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 300), "quit never reached the menu");
	}

	// Escape pauses play.
	void Pause()
	{
		Assert.True(Tap(() => Game.CurrentGameState == GameState.GamePaused, Keys.Escape), "Escape did not pause");
	}

	// Presses the key (for some frames) and lets go, again until the condition holds: a press
	// made as a level has only just started (the Finale after the Vector Boss) can go unseen.
	bool Tap(Func<bool> condition, Keys key, int frames = 1)
	{
		for (int i = 0; i < 5; i++)
		{
			if (HoldUntil(condition, frames, key) || _Fixture.FramesUntil(condition, 2))
				return true;
		}
		return false;
	}

	void Hold(int frames, params Keys[] keys)
	{
		HoldUntil(() => false, frames, keys);
	}

	internal bool HoldUntil(Func<bool> condition, int maxFrames, params Keys[] keys)
	{
		_Fixture.Run(() => HeldKeys.AddRange(keys));
		try { return _Fixture.FramesUntil(condition, maxFrames); }
		finally { _Fixture.Run(() => { foreach (Keys key in keys) HeldKeys.Remove(key); }); }
	}

	// The first NPC of the level's first area that is a T.
	T FirstNPC<T>() where T : RoseCharacter
	{
		RoseArea area = Engine.Level.GetArea(0);
		for (int i = 0; i < area.NPCs; i++)
			if (area.GetNPC(i) is T npc)
				return npc;
		return null;
	}

	// The first level loads from its file and the player stands on its floor at the spawn point.
	[Fact]
	public void NewGameLoadsTheFirstLevelWithThePlayerOnItsFloor()
	{
		NewGame();
		_Fixture.Frames(20);
		_Fixture.Run(() =>
		{
			Assert.Equal("Trial 1", Engine.Level.Name);
			Assert.NotEqual(0, Engine.Level.GetArea(0).Tokens);
			Assert.Equal(new Vector2(4, 17), Engine.Player.Position);
			Assert.Equal(PlatformMode.Floor, ((AdvancedPlatformObject)Engine.Player.Physical).PlatformMode);
		});
		QuitToMenu();
	}

	// The player walks, jumps and climbs with the arrows and Z (Trial 2: a climbing mesh at x 12-13).
	[Fact]
	public void ThePlayerMovesJumpsAndClimbs()
	{
		ToMainMenu();
		PlayFromLevelSelect(0, new[] { 1 });
		AdvancedPlatformObject body = null;
		_Fixture.Run(() => body = (AdvancedPlatformObject)Engine.Player.Physical);

		Assert.True(HoldUntil(() => Engine.Player.Position.X > 12.2f, 200, Keys.Right), "the player did not walk right");
		Assert.True(HoldUntil(() => body.PlatformMode == PlatformMode.Climbing && Engine.Player.Position.Y < 15, 200, Keys.Up), "the player did not climb the mesh");
		Assert.True(HoldUntil(() => body.PlatformMode == PlatformMode.Floor, 200, Keys.Down));
		float floor = 0;
		_Fixture.Run(() => floor = Engine.Player.Position.Y);
		Assert.True(Tap(() => Engine.Player.Position.Y < floor - 2, Keys.Z, 30), "the player did not jump");
		_Fixture.Run(() => Game.SetCheatMode(false));
		QuitToMenu();
	}

	// Holding fire shoots the Homer that flies at the player; it loses its hit points and dies
	// before it reaches the player.
	[Fact]
	public void FiringAtAnEnemyKillsIt()
	{
		NewGame();
		RoseCharacter homer = null;
		_Fixture.Run(() =>
		{
			homer = Engine.Level.GetArea(0).GetNPC(0);
			Assert.IsType<RoseGeometry>(homer);
			Assert.False(homer.Health.IsDead);
		});
		Assert.True(HoldUntil(() => homer.Health.IsDead, 600, Keys.X), "the Homer was never killed");
		_Fixture.Run(() => Assert.NotEqual(RoseEngineState.PlayerDead, Engine.State));
		Assert.True(_Fixture.FramesUntil(() => Engine.ObjectManager.NPCs == 0, 60), "the dead Homer stayed");
		QuitToMenu();
	}

	// Running into the first token adds one to the player's count, which the HUD shows.
	[Fact]
	public void CollectingATokenAddsToTheScore()
	{
		NewGame();
		_Fixture.Run(() => Assert.Equal(0, Engine.Player.Tokens));
		Assert.True(HoldUntil(() => Engine.Player.Tokens > 0, 200, Keys.Right), "no token was collected");
		_Fixture.Run(() => Assert.Equal(1, Engine.Player.Tokens));
		QuitToMenu();
	}

	// A hit with neither shield nor tokens kills the player; after the fade the level's last
	// checkpoint (here the start) is loaded again and play goes on from its spawn point.
	[Fact]
	public void DyingReloadsTheLastCheckpoint()
	{
		NewGame();
		Hold(30, Keys.Right);
		_Fixture.Run(() =>
		{
			Assert.True(Engine.Player.Position.X > 5);
			Engine.Player.Hit(new HitPoints(1), Angle.Left, Engine);
		});
		Assert.True(_Fixture.FramesUntil(() => Engine.State == RoseEngineState.PlayerDead, 5));
		Assert.True(_Fixture.FramesUntil(() => Engine.State != RoseEngineState.PlayerDead, 400), "the checkpoint was never reloaded");
		_Fixture.Frames(2);
		_Fixture.Run(() =>
		{
			Assert.Equal(GameState.Gameplay, Game.CurrentGameState);
			Assert.Equal(new Vector2(4, 17), Engine.Player.Position);
			Assert.False(Engine.Player.Health.IsDead);
		});
		QuitToMenu();
	}

	// Escape pauses (the level stands still), Escape again resumes, and Quit to Menu ends play.
	[Fact]
	public void ThePauseMenuResumesOrQuitsToTheMenu()
	{
		NewGame();
		Pause();
		int time = 0;
		_Fixture.Run(() =>
		{
			Assert.Equal(GameState.GamePaused, Game.CurrentGameState);
			Assert.Equal(Game.Gui.PauseScreen.Name, Game.Gui.ScreenName);
			time = Engine.Score.Time;
		});
		_Fixture.Frames(10);
		_Fixture.Run(() => Assert.Equal(time, Engine.Score.Time));
		Assert.True(Tap(() => Game.CurrentGameState == GameState.Gameplay, Keys.Escape), "Escape did not resume");
		_Fixture.Frames(10);
		_Fixture.Run(() =>
		{
			Assert.Equal(GameState.Gameplay, Game.CurrentGameState);
			Assert.True(Engine.Score.Time > time);
		});
		QuitToMenu();
	}

	// Room A's generator shrinks as it loses hit points, and only its own bound shrinks: one made
	// afterwards, as a script makes one, is full size.
	[Fact]
	public void AHitGeneratorShrinksWithItsHealth()
	{
		ToMainMenu();
		PlayFromLevelSelect(0, new[] { 2, 0 });
		_Fixture.Run(() =>
		{
			RoseCharacter generator = FirstNPC<RoseGenerator>();
			generator.Hit(new HitPoints(1), Angle.Left, Engine);
			Assert.InRange(generator.Physical.BoundingArea.Radius, 0.9f, 0.93f);
			Assert.Equal(0.9375f, RoseCharacter.Create(RoseCharacterType.Generator, 0).Physical.BoundingArea.Radius);
		});
		_Fixture.Run(() => Game.SetCheatMode(false));
		QuitToMenu();
	}

	// A script's move with stop, to the left, ends only once Room B's second rasternaut stands still.
	[Fact]
	public void AScriptedMoveWithStopEndsStandingStill()
	{
		ToMainMenu();
		PlayFromLevelSelect(0, new[] { 2, 1 });
		RoseCharacter naut = null;
		_Fixture.Run(() =>
		{
			naut = FirstNPC<RosePlayer>();
			naut.Script = new RoseCharScript("Move");
			naut.Script.AddInstruction(new RoseCharInstruction("MOVE", new[] { 6f, 1f }));
		});
		Assert.True(_Fixture.FramesUntil(() => naut.Script == null, 300), "the move never ended");
		_Fixture.Run(() =>
		{
			Assert.Equal(0f, ((AdvancedPlatformObject)naut.Physical).FloorVelocity);
			Assert.InRange(naut.Position.X, 5.75f, 6.25f);
		});
		_Fixture.Run(() => Game.SetCheatMode(false));
		QuitToMenu();
	}

	// Fired at from the level select start (the player's own shield kept up), the Vector Boss
	// climbs out and drops back in at each new phase, dies on the arena's floor, and its defeat
	// ends the level: the story goes on to the Finale.
	[Fact]
	public void TheVectorBossIsBeatenAndItsDefeatEndsTheLevel()
	{
		ToMainMenu();
		PlayFromLevelSelect(1, new[] { 0, 0 });
		RoseCharacter boss = null;
		_Fixture.Run(() => boss = Engine.Level.GetArea(0).GetNPC(0));
		for (int i = 0; i < 600 && !boss.Health.IsDead; i++)
		{
			Keys toward = Keys.Right;
			_Fixture.Run(() =>
			{
				Engine.Player.SetInvulnerable(true);
				toward = boss.Position.X < Engine.Player.Position.X ? Keys.Left : Keys.Right;
			});
			Hold(1, toward);
			Hold(20, Keys.X);
		}
		Assert.True(boss.Health.IsDead, "the boss was never beaten");
		_Fixture.Run(() => Assert.True(boss.Position.Y <= 17.5f, "the boss fell out of the arena"));
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.Gameplay && Engine.Level.Name == "Finale", 900), "the boss's defeat never ended the level");
		_Fixture.Run(() => Game.SetCheatMode(false));
		QuitToMenu();
	}

	// Every level of every story, picked on the level select screen (cheat mode shows them all),
	// loads and runs from each of its checkpoints.
	[Fact]
	public void EveryLevelOfTheStoriesLoadsAndRuns()
	{
		ToMainMenu();
		var picks = new List<(int Story, List<int> Ids)>();
		_Fixture.Run(() =>
		{
			for (int story = 0; story < Game.Path.Stories.Count; story++)
				AddPicks(picks, story, new List<int>(), Game.Path.Stories[story].Sections);
		});
		Assert.Equal(7, picks.Count);
		foreach (var (story, ids) in picks)
		{
			PlayFromLevelSelect(story, ids);
			for (int checkpoint = 0; ; checkpoint++)
			{
				bool has = false;
				_Fixture.Run(() => { has = Engine.HasCheckpoint(checkpoint); if (has) Engine.LoadCheckpoint(checkpoint); });
				if (!has) break;
				Hold(30, Keys.Right, Keys.X);
				_Fixture.Run(() => Assert.True(Engine.AreaSet && Engine.Player.Active, $"story {story}, {string.Join("/", ids)}, checkpoint {checkpoint}"));
			}
			QuitToMenu();
		}
		_Fixture.Run(() => Game.SetCheatMode(false));
	}

	// The level select ids of every playable item: a hub is picked as itself (-1) and for each room.
	static void AddPicks(List<(int, List<int>)> picks, int story, List<int> ids, List<GamePathItem> sections)
	{
		for (int i = 0; i < sections.Count; i++)
		{
			var path = new List<int>(ids) { i };
			if (sections[i] is GamePathHub)
				picks.Add((story, new List<int>(path) { -1 }));
			if (sections[i].IsPlayable(false))
				picks.Add((story, path));
			else if (sections[i].Sections != null)
				AddPicks(picks, story, path, sections[i].Sections);
		}
	}
}
