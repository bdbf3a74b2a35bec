/*
 * Round-trip and behaviour tests for the Calranix base libraries: the BMaxStream file layout,
 * object pooling, timed and looped actions, the audio world's repeat rules and distance mixing,
 * the logger, and the number and colour string helpers. The audio tests get their effects from
 * SilenceContent, so they need no built sound content. The BMaxStream test writes its files into
 * the test output folder, because BMaxStream.Read is given only a file name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Calranix.Action;
using Calranix.Audio;
using Calranix.BMaxStream;
using Calranix.Log;
using Calranix.Pool;
using Calranix.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Xunit;

public class BaseLibrariesTests
{
	class Item : IPoolable
	{
		public bool InPool { get; set; }
		public bool BelongsToPool { get; set; }
	}

	// Serves every asset as two seconds of silence, in place of built sound content.
	class SilenceContent : ContentManager
	{
		public SilenceContent() : base(new GameServiceContainer()) { }
		public override T Load<T>(string assetName)
		{
			// 44100 samples a second, two bytes per 16-bit mono sample, two seconds: 176400 zero
			// bytes.
			return (T)(object)new SoundEffect(new byte[44100 * 2 * 2], 44100, AudioChannels.Mono);
		}
	}

	[Fact]
	public void BMaxStreamReadsAndWritesAFileInItsLayout()
	{
		var bytes = new MemoryStream();
		using(var writer = new BinaryWriter(bytes))
		{
			// A string is stored as a short character count followed by that many UTF-16
			// characters, so "Sky" takes 2 + 6 bytes.
			writer.Write((short)3);
			writer.Write(Encoding.Unicode.GetBytes("Sky"));
			writer.Write((byte)1);
			writer.Write(-3);
			writer.Write(1.5f);
			// A colour is one int read as ARGB: 0x80 gives alpha 128, then R 0xFF, G 0x40 (64) and
			// B 0x10 (16), as the ReadColor assertion below expects.
			writer.Write(unchecked((int)0x80FF4010));
			writer.Write((byte)7);
		}
		File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "bmax-test.bkg"), bytes.ToArray());

		BMaxStream stream = BMaxStream.Read("bmax-test.bkg");
		Assert.Equal("Sky", stream.ReadString());
		Assert.True(stream.ReadBool());
		Assert.Equal(-3, stream.ReadInt());
		Assert.Equal(1.5f, stream.ReadFloat());
		Assert.Equal(new Color(255, 64, 16, 128), stream.ReadColor());
		Assert.Equal(7, stream.ReadByte());
		stream.Close();

		// Written back, the same values give the same bytes.
		string written = Path.Combine(AppContext.BaseDirectory, "bmax-test-written.bkg");
		stream = BMaxStream.Write(written);
		stream.WriteString("Sky");
		stream.WriteBool(true);
		stream.WriteInt(-3);
		stream.WriteFloat(1.5f);
		stream.WriteColor(new Color(255, 64, 16, 128));
		stream.WriteByte(7);
		stream.Close();
		Assert.Equal(bytes.ToArray(), File.ReadAllBytes(written));
	}

	[Fact]
	public void PoolReusesReturnedObjectsAndResetsOnReturnAll()
	{
		var pool = new Pool<Item>(2, true, false, false);
		Item a = pool.Get(), b = pool.Get();
		// Both of the pool's two objects are out, so Get gives null instead of making a third.
		Assert.Null(pool.Get());
		pool.Return(a);
		// Returning the same object twice counts it once.
		pool.Return(a);
		Assert.Equal(1, pool.Available);
		Assert.Same(a, pool.Get());
		// An Item the pool never made is turned away and does not raise Available.
		pool.Return(new Item());
		Assert.Equal(0, pool.Available);
		// A level reset takes every object back once, and a late return adds nothing.
		pool.ReturnAll();
		pool.Return(b);
		Assert.Equal(2, pool.Available);
	}

	[Fact]
	public void TimedActionRunsThroughItsStatesAndInterruptsOnlyOutsideItsMask()
	{
		// The BeforeTime mask keeps the action from being interrupted until it reaches Time:
		// Started at 16 ms, Running at 66, Time at 126, PostTime at 146, End at 176.
		var action = ActionInstance.Get(new ActionSequence(1, ActionMode.Timed, ActionState.BeforeTime, 100, 50));
		action.Update(16);
		Assert.Equal(ActionState.Started, action.State);
		Assert.False(action.CanInterrupt);
		action.Update(50);
		Assert.Equal(ActionState.Running, action.State);
		action.Update(60);
		Assert.Equal(ActionState.Time, action.State);
		Assert.True(action.CanInterrupt);
		action.Update(20);
		Assert.Equal(ActionState.PostTime, action.State);
		action.Update(30);
		Assert.Equal(ActionState.End, action.State);
		action.Return();

		var loop = ActionInstance.Get(new ActionSequence(2, ActionMode.Looped, ActionState.None, 100));
		loop.Update(0);
		// 130 ms into a 100 ms loop wraps around and leaves 30 ms elapsed.
		loop.Update(130);
		Assert.Equal(ActionState.Time, loop.State);
		Assert.Equal(30, loop.TimeElapsed);
		loop.Return();
	}

	[Fact]
	public void AudioWorldRefusesQuickRepeatsAndCutsOffEarlyOnes()
	{
		AudioEffect effect = AudioEffect.Load(new SilenceContent(), "shot", 2, 0f, 50, AudioCutOffType.Early, 200);
		var world = new AudioWorld(1);
		AudioSound first = world.AddSound(effect, 0, 1f, Vector2.Zero, VolumeType.Loud);
		Assert.NotNull(first);
		// A second play of the same effect straight after the first is refused.
		Assert.Null(world.AddSound(effect, 0, 1f, Vector2.Zero, VolumeType.Loud));
		world.Update(100);
		// 100 ms later it is accepted, and the Early cut-off type stops the first sound; the next
		// update leaves only one sound counted.
		Assert.NotNull(world.AddSound(effect, 0, 1f, Vector2.Zero, VolumeType.Loud));
		Assert.True(first.Stopped);
		world.Update(10);
		Assert.Equal(1, world.Sounds);
	}

	[Fact]
	public void SoundsFadeAndPanWithDistanceFromTheMicrophone()
	{
		// Range 20: full volume to 20, silent from 40; pan starts at 10 and is full at 20.
		var world = new AudioWorld(1) { Microphone = new AudioMicrophone(Vector2.Zero, 20) };
		AudioSound right = world.AddSound(AudioEffect.Load(new SilenceContent(), "a", 1), 0, 1f, new Vector2(30, 0), VolumeType.Standard);
		AudioSound left = world.AddSound(AudioEffect.Load(new SilenceContent(), "b", 1), 0, 1f, new Vector2(-15, 0), VolumeType.Standard);
		world.Update(16);
		FieldInfo sound = typeof(AudioSound).GetField("_Sound", BindingFlags.NonPublic | BindingFlags.Instance);
		var rightInstance = (SoundEffectInstance)sound.GetValue(right);
		// Volume falls off with squared distance: (30² − 20²) / (40² − 20²) = 500 / 1200, taken
		// from 1.
		Assert.Equal(1f - 500f / 1200f, rightInstance.Volume, 4);
		Assert.Equal(1f, rightInstance.Pan, 4);
		// Pan also uses squared distance: (15² − 10²) / (20² − 10²) = 125 / 300, negative because
		// the sound is on the left.
		Assert.Equal(-125f / 300f, ((SoundEffectInstance)sound.GetValue(left)).Pan, 4);
	}

	[Fact]
	public void LoggerWritesTodaysFileAndSetsEachRunApart()
	{
		string dir = Path.Combine(Path.GetTempPath(), "rasternauts-log-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
		Logger.Initialise(dir, "Game", false, true);
		var log = new Logger("Main");
		// Debug is below the logged level, so this line never reaches the file.
		log.Debug("hidden");
		log.Warn("careful");
		log.Error("broken");
		// A second Initialise on the same file adds an empty line before the new run's entries.
		Logger.Initialise(dir, "Game", false, true);
		log.Error("again");

		string[] lines = File.ReadAllLines(dir + "Game-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
		Directory.Delete(dir, true);
		Assert.Equal(4, lines.Length);
		Assert.EndsWith(": WARN: Main: careful", lines[0]);
		Assert.EndsWith(": ERROR: Main: broken", lines[1]);
		Assert.Equal("", lines[2]);
		Assert.EndsWith(": ERROR: Main: again", lines[3]);
	}

	[Fact]
	public void NumbersAndColoursAreWrittenAndParsedAsTheHudAndWeaponDataNeed()
	{
		// The HUD clock: minutes, then seconds padded to two digits.
		var text = new StringBuilder();
		text.AppendNumber(1, 1);
		text.Append(':');
		text.AppendNumber(5, 2);
		text.Append(' ');
		// The width pads with zeros after the sign: −7 in three digits gives "-007".
		text.AppendNumber(-7, 3);
		Assert.Equal("1:05 -007", text.ToString());

		// Eight hex digits are read as ARGB; six are read as RGB with alpha 255.
		Assert.Equal(new Color(255, 0, 0, 128), "80FF0000".ToColor());
		Assert.Equal(new Color(0, 255, 0, 255), "00FF00".ToColor());
	}
}
