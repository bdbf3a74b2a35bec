using System.Linq;
using System.Reflection;
using Calranix.GUI;
using Rasternauts;
using Rasternauts.Engine;
using Xunit;

[Collection("Game")]
public class MenuTests
{
	readonly GameFixture _Fixture;

	public MenuTests(GameFixture fixture) { _Fixture = fixture; }

	// Level select, entered from the main menu's handler, lists only what the path has unlocked: on
	// a fresh path the first section of each story (a world lists its first level), and after
	// Trial 1 is completed as GameProgress completes it, Trial 2 too, with Trial 1's best time.
	[Fact]
	public void LevelSelectListsOnlyWhatThePathHasUnlocked()
	{
		_Fixture.Run(() =>
		{
			var game = _Fixture.Game;
			var screen = game.Gui.LevelSelect;
			game.Path.Reset();
			game.FrontEnd.StartGame(StartGame.GameStartMode.LevelSelect);
			Choose(game, game.Gui.StorySelect, game.Gui.StorySelect.StoryMenu, 0);
			Assert.Equal(GameState.LevelSelect, game.CurrentGameState);
			Assert.Equal(new[] { 0 }, Ids(game.LevelSelect.Menu));
			var time = (Label<int, float>)typeof(LevelSelectScreen).GetField("_LevelTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
			Send(game, screen, GuiEvent.Get(EventType.CursorOver, screen.LevelSelectMenu, 0, 0, 0));
			Assert.True(time.Hidden);

			Send(game, screen, GuiEvent.Get(EventType.BackScreen, null, 0, 0, 0));
			Choose(game, game.Gui.StorySelect, game.Gui.StorySelect.StoryMenu, 1);
			Assert.Equal(new[] { 0 }, Ids(game.LevelSelect.Menu));
			Choose(game, screen, screen.LevelSelectMenu, 0);
			Assert.Equal(new[] { 0 }, Ids(game.LevelSelect.Menu));
			Send(game, screen, GuiEvent.Get(EventType.BackScreen, null, 0, 0, 0));
			Send(game, screen, GuiEvent.Get(EventType.BackScreen, null, 0, 0, 0));

			game.Path.SetupGame(0, 0);
			game.Path.ResetProgress(0);
			GamePathItem trial1 = game.Path.GetLevel();
			trial1.SetScore(0, 83400, DifficultyLevel.Hard);
			Assert.False(game.Path.CompleteLevel(0));
			Choose(game, game.Gui.StorySelect, game.Gui.StorySelect.StoryMenu, 0);
			Assert.Equal(new[] { 0, 1 }, Ids(game.LevelSelect.Menu));
			Send(game, screen, GuiEvent.Get(EventType.CursorOver, screen.LevelSelectMenu, 0, 0, 0));
			Assert.False(time.Hidden);

			game.Path.Reset();
			game.SetGameState(GameState.FrontEnd);
		});
		_Fixture.Frames(2);
	}

	// On a new game, difficulty select sets the chosen difficulty and moves on to character select,
	// which lists the unlocked characters only.
	[Fact]
	public void DifficultySelectSetsTheDifficultyAndCharacterSelectListsTheUnlocked()
	{
		_Fixture.Run(() =>
		{
			var game = _Fixture.Game;
			DifficultyLevel before = RoseDifficulty.Difficulty;
			game.FrontEnd.StartGame(StartGame.GameStartMode.New);
			Choose(game, game.Gui.StorySelect, game.Gui.StorySelect.StoryMenu, 0);
			Choose(game, game.Gui.DifficultySelect, game.Gui.DifficultySelect.DifficultyMenu, (int)DifficultyLevel.Hard);
			Assert.Equal(DifficultyLevel.Hard, RoseDifficulty.Difficulty);

			Assert.Equal(GameState.CharacterSelect, game.CurrentGameState);
			int[] unlocked = Enumerable.Range(0, game.Characters.Count).Where(i => !game.Characters[i].Locked).ToArray();
			Assert.InRange(unlocked.Length, 1, game.Characters.Count - 1);
			Assert.Equal(unlocked, Ids(game.Gui.CharacterSelect.DigitalCharacterSelectMenu));

			game.Options.SetDifficulty(before);
			game.SetGameState(GameState.FrontEnd);
		});
		_Fixture.Frames(2);
	}

	static int[] Ids(Menu menu)
	{
		return menu.Item.Where(i => !i.IsHidden).Select(i => i.ID).ToArray();
	}

	// A menu choice, handed to the screen as GameGui hands the GUI's events to the current screen.
	static void Choose(global::Rasternauts.Rasternauts game, Screen screen, Menu menu, int id)
	{
		Send(game, screen, GuiEvent.Get(EventType.Select, menu, id, 0, menu.FindIndexWithId(id)));
	}

	static void Send(global::Rasternauts.Rasternauts game, Screen screen, GuiEvent e)
	{
		screen.EventHandler(e, game);
		e.Return();
	}
}
