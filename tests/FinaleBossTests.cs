using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Rasternauts;
using Rasternauts.Engine;
using Xunit;

// The Finale's Final Boss from the level select, played with PlayTests' keyboard: the player keeps
// left of where the fists land and shoots the fist that slams down; while the boss's eyes glow orange
// it stands under one and shoots up. The player's shield is kept up; the boss is only looked at.
[Collection("Game")]
public class FinaleBossTests
{
	static readonly Color Glowing = new Color(255, 180, 0);   // RoseBossEye.SetColor, Vulnerable

	readonly GameFixture _Fixture;
	readonly PlayTests _Play;
	global::Rasternauts.Rasternauts Game => _Fixture.Game;
	RoseEngine Engine => Game.Engine.Engine;

	public FinaleBossTests(GameFixture fixture) { _Fixture = fixture; _Play = new PlayTests(fixture); }

	static object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

	[Fact]
	public void ShootingItsFistsAndEyesBeatsTheFinalBossAndRollsTheCredits()
	{
		_Play.ToMainMenu();
		_Play.PlayFromLevelSelect(1, new[] { 1 });
		RoseBossEye[] eyes = null;
		_Fixture.Run(() => eyes = (RoseBossEye[])Field(Field(Engine.ObjectManager, "_FinalBoss"), "_Eyes"));
		bool credits = false;
		for (int i = 0; i < 1000 && !credits; i++)
		{
			float x = 0, target = 26;   // the fists land at x 31.6 and more
			Keys aim = Keys.Right;
			_Fixture.Run(() =>
			{
				credits = Game.CurrentGameState == GameState.EndCredits;
				Engine.Player.SetInvulnerable(true);
				x = Engine.Player.Position.X;
				RoseBossEye eye = Array.Find(eyes, e => !e.Eyeball.Hidden && e.Eyeball.Color == Glowing);
				if (eye != null)
				{
					target = eye.Position.X;
					aim = Keys.Up;
				}
			});
			if (Math.Abs(x - target) > 0.5f)
				_Play.HoldUntil(() => Math.Abs(Engine.Player.Position.X - target) < 0.3f, 10, x < target ? Keys.Right : Keys.Left, Keys.C);
			else
				_Play.HoldUntil(() => false, 10, Keys.LeftShift, aim, Keys.X);
		}
		Assert.True(credits, "the credits never came");
		Assert.All(eyes, eye => Assert.True(eye.Hurt));

		_Fixture.Run(() =>
		{
			Game.SetGameState(GameState.FrontEnd);
			Game.SetCheatMode(false);
		});
	}
}
