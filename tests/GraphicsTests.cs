using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using AllaLin;
using Calranix.LanviVio;
using ContentDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// MonoGame takes the first thread that makes a Game as the one its window and GL context belong to:
// every Game of the tests is made and used on this one thread, one after another.
public static class GameThread
{
	static readonly BlockingCollection<Action> _Work = new BlockingCollection<Action>();

	static GameThread()
	{
		new Thread(() => { foreach(Action a in _Work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
	}

	public static void Run(Action action)
	{
		Exception error = null;
		using(var done = new ManualResetEventSlim())
		{
			_Work.Add(() => { try { action(); } catch(Exception e) { error = e; } finally { done.Set(); } });
			done.Wait();
		}
		if(error != null) throw new Exception(error.ToString(), error);
	}
}

// One GraphicsDevice (under Xvfb), used on the game thread.
public sealed class GraphicsDeviceFixture
{
	public const int Width = 320, Height = 240;
	Game _Game;
	public GraphicsDevice Device;

	public GraphicsDeviceFixture()
	{
		Run(() =>
		{
			_Game = new Game();
			var manager = new GraphicsDeviceManager(_Game) { PreferredBackBufferWidth = Width, PreferredBackBufferHeight = Height };
			((IGraphicsDeviceManager)manager).CreateDevice();
			Device = _Game.GraphicsDevice;
			LanviVioWorld.Initialise(new Texture2D[0]);
		});
	}

	public void Run(Action action)
	{
		GameThread.Run(action);
	}

	// The Game is not disposed: that would shut MonoGame's sound down for the tests after it.
}

[CollectionDefinition("GraphicsDevice")]
public class GraphicsDeviceCollection : ICollectionFixture<GraphicsDeviceFixture> { }

[Collection("GraphicsDevice")]
public class GraphicsTests
{
	const int W = GraphicsDeviceFixture.Width, H = GraphicsDeviceFixture.Height;
	readonly GraphicsDeviceFixture _Fixture;

	public GraphicsTests(GraphicsDeviceFixture fixture) { _Fixture = fixture; }

	// A world whose bound is the screen, seen by a camera of the back buffer's size: world = screen.
	Camera ScreenCamera(LanviVioWorld world)
	{
		world.SetBound(new Bound(0, 0, W, H), false);
		var camera = new Camera(W, H, false, world);
		camera.SetTargetPosition(new Vector2(W / 2, H / 2), true);
		return camera;
	}

	Color[] Render(Camera camera)
	{
		camera.Render(0, 0);
		var pixels = new Color[W * H];
		_Fixture.Device.GetBackBufferData(pixels);
		return pixels;
	}

	[Fact]
	public void SavedAnimationLoadsAndPlaysFrameByFrame()
	{
		var anim = new AnimTexture(null);
		for(int i = 0; i < 3; i++) anim.AddFrame(new AnimTextureFrame(i * 8, 0, 8, 8));
		var sprite = new AnimTextureSprite();
		var walk = new AnimationSequence(7, AnimationProgress.Loop);
		foreach(int frame in new[] { 2, 0, 1 })
		{
			var f = new AnimationFrame(100);
			f.AddDisplayFrame(new AnimationDisplayFrame(frame));
			walk.Frames.Add(f);
		}
		Assert.True(sprite.AddAnimation(walk));
		Assert.False(sprite.AddAnimation(new AnimationSequence(7, AnimationProgress.Stop)));
		anim.AddSprite(sprite);
		string file = Path.GetTempFileName();
		try
		{
			anim.Save(file);
			AnimTexture loaded = AnimTexture.Load(file, null);

			var player = new Sprite(loaded);
			Assert.False(player.SetAnimation(8));
			Assert.True(player.SetAnimation(7));
			var shown = new int[5];
			for(int i = 0; i < 5; i++)
			{
				shown[i] = player.Frame;
				player.UpdateAnimation(100, null);
			}
			Assert.Equal(new[] { 2, 0, 1, 2, 0 }, shown);
		}
		finally { File.Delete(file); }
	}

	[Fact]
	public void CameraMapsWorldToScreenAndStaysInsideTheBoundary()
	{
		_Fixture.Run(() =>
		{
			var world = new LanviVioWorld(_Fixture.Device, 1, 0);
			world.GetLayer(1).Projection = new Vector2(0.5f, 0.5f);
			world.SetBound(new Bound(0, 0, 1000, 1000), false);
			var camera = new Camera(W, H, false, world);

			camera.SetTargetPosition(new Vector2(500, 500), true);
			Assert.Equal(new Vector2(500, 500), camera.Position);
			Assert.Equal(new Vector2(W / 2 + 30, H / 2 - 20), camera.GetOnCameraPosition(new Vector2(530, 480), 0));
			// A background layer at half projection moves half as far.
			Assert.Equal(new Vector2(W / 2 + 15, H / 2 - 10), camera.GetOnCameraPosition(new Vector2(530, 480), 1));

			// Near the top-left corner the view stops at the world's edge.
			camera.SetTargetPosition(new Vector2(10, 990), true);
			Assert.Equal(new Vector2(W / 2, 1000 - H / 2), camera.Position);
			// Without a left boundary it may look past it.
			camera.Boundary = CameraBoundary.Vertical;
			camera.SetTargetPosition(new Vector2(10, 990), true);
			Assert.Equal(new Vector2(10, 1000 - H / 2), camera.Position);
		});
	}

	[Fact]
	public void EmittedParticleMovesAsItsSettingsSayThenExpires()
	{
		_Fixture.Run(() =>
		{
			var world = new LanviVioWorld(_Fixture.Device, 0, 0);
			Camera camera = ScreenCamera(world);
			var texture = new Texture2D(_Fixture.Device, 4, 4);
			var white = new Color[16];
			Array.Fill(white, Color.White);
			texture.SetData(white);
			var settings = new ParticleSettings
			{
				Duration = TimeSpan.FromSeconds(2), EndVelocity = 0.5f, Gravity = new Vector3(0, 200, 0),
				MinAlpha = 255, MaxAlpha = 255, BlendState = BlendState.AlphaBlend, MaxParticles = 1,
			};
			// The game's "ParticleEffects/Vector" loads as a BasicEffect.
			world.AddParticleEffect(false, new ParticleEffect(new BasicEffect(_Fixture.Device), texture, settings));

			// One burst of one particle heading right at 100 px/s.
			var emitterSettings = new EmitterSettings(new EmitterData { Lifespan = 0, Speed = 100, UseRotation = false });
			Emitter emitter = Emitter.Get(0, emitterSettings, 1f, Angle.Zero, 0f);
			emitter.Position = new Vector2(100, 100);
			// Pooled: an emitter the game used keeps what it was given last; the game sets these each time.
			emitter.Color = Color.White;
			emitter.Layer = emitter.Z = 0;
			emitter.Hidden = false;
			world.FocusPosition = emitter.Position;
			world.FocusWidth = world.FocusHeight = 1000;
			world.AddObject(emitter);

			world.Update(100);
			world.Update(400);
			Assert.Equal(0, world.Objects);
			// At 0.5 s of 2: x = 100 * (0.5 - 0.5 * 0.5 * 0.25 / 2) = 46.875 further, y = 200 * 0.5^2 / 2 = 25 lower.
			Color[] pixels = Render(camera);
			float sumX = 0, sumY = 0;
			int lit = 0;
			for(int i = 0; i < pixels.Length; i++)
			{
				if(pixels[i].R > 0)
				{
					sumX += i % W + 0.5f;
					sumY += i / W + 0.5f;
					lit++;
				}
			}
			Assert.InRange(lit, 9, 25);
			Assert.InRange(sumX / lit, 145.9f, 147.9f);
			Assert.InRange(sumY / lit, 124f, 126f);
			// A quarter through its life it has three quarters of its alpha.
			Assert.InRange(pixels[125 * W + 146].R, 165, 215);

			world.Update(1500);
			Assert.DoesNotContain(Render(camera), p => p.R > 0);

			// The expired particle's slot is free again: the only one, as MaxParticles is 1.
			Emitter again = Emitter.Get(0, emitterSettings, 1f, Angle.Zero, 0f);
			again.Position = new Vector2(200, 60);
			world.AddObject(again);
			world.Update(100);
			Assert.Contains(Render(camera), p => p.R > 0);
		});
	}

	[Fact]
	public void FilledPolygonCoversItsAreaAndLeavesItsGap()
	{
		_Fixture.Run(() =>
		{
			var world = new LanviVioWorld(_Fixture.Device, 0, 0);
			Camera camera = ScreenCamera(world);
			var map = new VectorMap(W, H);
			world.AddObject(map);

			// An L (area 100x100 less the 60x60 notch at the top right), counter-clockwise on screen.
			PolyVertex[] l =
			{
				new PolyVertex(20, 20, PolyHideLine.None), new PolyVertex(20, 120, PolyHideLine.None),
				new PolyVertex(120, 120, PolyHideLine.None), new PolyVertex(120, 80, PolyHideLine.None),
				new PolyVertex(60, 80, PolyHideLine.None), new PolyVertex(60, 20, PolyHideLine.None),
			};
			map.AddPoly(l, 0f, true, 0f);
			// A rectangle whose fill is inset by a gap of 5.
			map.AddRectangle(new Vector2(200, 40), 80, 60, 0f, true, 5f);

			Color[] pixels = Render(camera);
			Func<int, int, bool> lit = (x, y) => pixels[y * W + x].R > 0;
			int inL = 0, inRect = 0;
			for(int y = 0; y < H; y++)
				for(int x = 0; x < W; x++)
					if(lit(x, y)) { if(x < 160) inL++; else inRect++; }

			Assert.Equal(100 * 100 - 60 * 60, inL);
			Assert.False(lit(90, 50));
			Assert.Equal(70 * 50, inRect);
			Assert.False(lit(204, 70));
			Assert.True(lit(205, 45));
		});
	}
}
