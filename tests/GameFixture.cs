using System;
using System.IO;
using Rasternauts;
using Xunit;

// Collections run one after another: each holds a MonoGame Game, and SDL/GL want one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The real game, started as Program.Main starts it (text input, then frames of its own loop), on the
// game thread. Settings, profiles and logs go to a new home folder.
public sealed class GameFixture : IDisposable
{
	public readonly string Home = Path.Combine(Path.GetTempPath(), "rasternauts-test-" + Guid.NewGuid().ToString("N"));
	public global::Rasternauts.Rasternauts Game;

	public GameFixture()
	{
		// Windowed, as a user sets it in Visual Settings: Xvfb has no window manager for full screen.
		string settings = Path.Combine(Home, "Documents", "Rasternauts", "Settings");
		Directory.CreateDirectory(settings);
		File.WriteAllText(Path.Combine(settings, "Settings.ini"), "display.width = 1280\ndisplay.height = 720\ndisplay.fullscreen = false\n");
		Environment.SetEnvironmentVariable("HOME", Home);
		Run(() =>
		{
			Game = new global::Rasternauts.Rasternauts();
			Calranix.TextInput.CalranixTextInput.Initialise(Game.Window);
			Game.RunOneFrame();
		});
		Assert.True(FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 3000), "the splash never handed over to the front end");
	}

	public void Run(Action action)
	{
		GameThread.Run(action);
	}

	// Runs frames of the game's loop until the condition holds; false if it never does.
	public bool FramesUntil(Func<bool> condition, int maxFrames)
	{
		bool met = false;
		Run(() =>
		{
			for(int i = 0; i < maxFrames && !(met = condition()); i++)
				Game.Tick();
		});
		return met;
	}

	public void Frames(int count)
	{
		FramesUntil(() => false, count);
	}

	// The Game is not disposed: that would shut MonoGame's sound down for the tests after it.
	public void Dispose()
	{
		try { Directory.Delete(Home, true); } catch(IOException) { }
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
