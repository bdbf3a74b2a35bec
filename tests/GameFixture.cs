using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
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

	static readonly FieldInfo GameTimer = typeof(Microsoft.Xna.Framework.Game).GetField("_gameTimer", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo PreviousTicks = typeof(Microsoft.Xna.Framework.Game).GetField("_previousTicks", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo AccumulatedTime = typeof(Microsoft.Xna.Framework.Game).GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);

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
				Tick();
		});
		return met;
	}

	// One frame at the game's rate: one update, then one draw, as on a machine that keeps up.
	// Software GL under Xvfb draws slowly, and MonoGame's fixed time step then catches up with
	// two or more updates before a draw: a press is polled in the first and gone by the draw
	// that the game reads it in.
	void Tick()
	{
		Stopwatch timer = (Stopwatch)GameTimer.GetValue(Game);
		long wait = Game.TargetElapsedTime.Ticks - (timer.Elapsed.Ticks - (long)PreviousTicks.GetValue(Game));
		if (wait > 0)
			Thread.Sleep(TimeSpan.FromTicks(wait));
		PreviousTicks.SetValue(Game, timer.Elapsed.Ticks);
		AccumulatedTime.SetValue(Game, Game.TargetElapsedTime);
		Game.Tick();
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
