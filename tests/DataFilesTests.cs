using System;
using System.IO;
using Calranix.LanviVio;
using Xunit;

// The raw animation files of 014_Rasternauts/Data, read as the game reads them (AnimTexture.Load).
public class DataFilesTests
{
	static AnimTexture LoadAnimation(string name)
	{
		string path = Path.Combine(AppContext.BaseDirectory, "../../../../014_Rasternauts/Data/Animations", name + ".anim");
		using(Stream stream = File.OpenRead(path))
			return AnimTexture.Load(stream, null);
	}

	// RoseBiped/RosePlayer fire from alt handle 1 of the torso's shown frame, and keep the torso
	// in step with the legs' animation: every torso pose needs the handle, every leg id its sequence.
	[Theory]
	[InlineData("Rose")]
	[InlineData("base gun")]
	[InlineData("Erica")]
	[InlineData("arnor")]
	[InlineData("miko")]
	public void PlayerTorsoHasAMuzzleInEveryPoseTheLegsCanTake(string name)
	{
		AnimTexture anim = LoadAnimation(name);
		var player = new CompositeSprite(anim);
		Assert.Equal(5, player.Count);
		Sprite legs = player[0], torso = player[2];
		int[] aims = { 301, 302, 303, 304, 305, 306, 307, 311, 317, 321, 337, 341, 342, 351 };
		for(int leg = 1; leg <= 14; leg++)
		{
			Assert.True(legs.SetAnimation(leg));
			foreach(int torsoId in new[] { leg + 100, leg + 200 })
			{
				Assert.True(torso.SetAnimation(torsoId), name + " torso " + torsoId);
				torso.SynchroniseAnimation(legs);
				Assert.True(anim.Frames[torso.Frame].AltHandles.Count >= 2);
			}
		}
		foreach(int aim in aims)
		{
			Assert.True(torso.SetAnimation(aim), name + " torso " + aim);
			Assert.True(anim.Frames[torso.Frame].AltHandles.Count >= 2);
		}
	}

	// RoseBossEye lets a blink run to its end before showing the eye's state again.
	[Fact]
	public void BossEyeBlinkEnds()
	{
		var eye = new Sprite(LoadAnimation("boss eye"));
		Assert.True(eye.SetAnimation(4));
		eye.UpdateAnimation(100, null);
		Assert.True(eye.AnimationRunning);
		eye.UpdateAnimation(1000, null);
		Assert.False(eye.AnimationRunning);
		Assert.True(eye.SetAnimation(1));
		eye.UpdateAnimation(100, null);
		Assert.True(eye.AnimationRunning);
	}
}
