using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Rasternauts;
using Xunit;

// Collections run one after another: each holds a MonoGame Game, and SDL/GL want one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The real game, started as Program.Main starts it (text input, then frames of its own loop), on one
// thread: its GL context is current only there. Settings, profiles and logs go to a new home folder.
public sealed class GameFixture : IDisposable
{
	readonly BlockingCollection<Action> _Work = new BlockingCollection<Action>();
	readonly Thread _Thread;
	public readonly string Home = Path.Combine(Path.GetTempPath(), "rasternauts-test-" + Guid.NewGuid().ToString("N"));
	public global::Rasternauts.Rasternauts Game;

	public GameFixture()
	{
		Directory.CreateDirectory(Home);
		Environment.SetEnvironmentVariable("HOME", Home);
		_Thread = new Thread(() => { foreach(Action a in _Work.GetConsumingEnumerable()) a(); });
		_Thread.Start();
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
		Exception error = null;
		using(var done = new ManualResetEventSlim())
		{
			_Work.Add(() => { try { action(); } catch(Exception e) { error = e; } finally { done.Set(); } });
			done.Wait();
		}
		if(error != null) throw new Exception(error.ToString(), error);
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

	// The game is left to the end of the process: disposing a Game shuts MonoGame's sound down for
	// every later test.
	public void Dispose()
	{
		_Work.CompleteAdding();
		_Thread.Join();
		try { Directory.Delete(Home, true); } catch(IOException) { }
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
