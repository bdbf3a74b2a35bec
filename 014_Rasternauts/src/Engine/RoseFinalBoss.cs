/*
 * Runs the final boss as a state machine. Once outside code moves it from Dormant to Rising,
 * Update runs one handler for the current state each frame, then updates both eyes and both fists.
 * In Attack the boss steps through the current phase's instruction list. It picks each strike from
 * where the player stands horizontally relative to the boss centre. A hurt fist sends the boss
 * through Hurt into Angry, where the eyes are vulnerable; hitting an eye in phase 0 or 1 advances
 * the phase and returns to Attack, while in phase 2 both eyes must be hurt, which leads through
 * Hurt into Defeated, where the head sinks and a script is queued. LoadContent must run before
 * construction, because the constructor builds its sprite from the static texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Calranix;
using Calranix.LanviVio;
using AllaLin;

namespace Rasternauts.Engine
{
	class RoseFinalBoss
	{
		/// <summary>
		/// Horizontal centre of the head. PrepareAttack measures the player's position against it.
		/// </summary>
		private const float PositionX = 64.0f;
		/// <summary>
		/// DormantY minus RiseY is 20 - (-8) = 28, which equals RiseDistance, so the rise covers
		/// exactly that span.
		/// </summary>
		private const float DormantY = 20.0f;
		private const float RiseY = -8.0f;
		private const float RiseDistance = 28.0f;
		/// <summary>
		/// Velocities are in units per second. They are negative, so Y shrinks toward RiseY while
		/// rising.
		/// </summary>
		private const float MaxRiseVelocity = -4.0f;
		private const float MinRiseVelocity = -1.0f;
		private const float EyeLeftX = -3.5f;
		private const float EyeRightX = 3.5f;
		/// <summary>
		/// Timers are in milliseconds and are counted down by the frame time passed to Update.
		/// </summary>
		private const int AngryTimer = 10000;
		private const int PostAngryTimer = 2000;
		private const int HurtTimer = 2000;
		/// <summary>
		/// A value of 1 makes the defeat script fire on the first defeated update with a nonzero
		/// frame time.
		/// </summary>
		private const int DefeatedTimer = 1;
		private const int DefeatScript = 1;
		/// <summary>
		/// With PositionX 64, the player is extreme outside 57..71, in the side band outside
		/// 61.5..66.5, and central otherwise.
		/// </summary>
		private const float ExtremeDistance = 7.0f;
		private const float SideDistance = 2.5f;

		internal enum BossState
		{
			Dormant,
			Rising,
			Attack,
			Angry,
			Hurt,
			Defeated,
		}

		/// <summary>
		/// Smash and Punch narrow the random strike choice in PrepareAttack; Any leaves both kinds
		/// open.
		/// </summary>
		private enum InstructionAction
		{
			Smash,
			Punch,
			Any,
		}

		/// <summary>
		/// Both equals Left | Right, but sides are only ever compared with ==.
		/// </summary>
		[Flags]
		private enum AttackSide
		{
			None	= 0,
			Left	= 0x01,
			Right	= 0x02,
			Both	= 0x03,
		}

		/// <summary>
		/// One pattern step: Time is the telegraph wait, Count is the number of strikes before
		/// moving to the next step, and PostTime is the wait after a strike lands.
		/// </summary>
		private class Instruction
		{
			public int Time;
			public InstructionAction Action;
			public int Count;
			public int PostTime;

			public Instruction(int time, InstructionAction action,int count,int postTime)
			{
				this.Time = time;
				this.Action = action;
				this.Count = count;
				this.PostTime = postTime;
			}
		}

		public static AnimTexture _Texture;

		private BossState _State;
		private Sprite _Visual;
		private RoseBossEye[] _Eyes;
		private RoseBossFist[] _Fists;

		/// <summary>
		/// Holds one instruction list per phase, indexed by _Phase.
		/// </summary>
		private List<List<Instruction>> _AttackPatterns;
		private List<Instruction> _AttackPattern;
		private int _Timer;
		private int _AttackPatternIndex;
		private int _AttackPatternCounter;
		/// <summary>
		/// Set once a strike has been launched. The next time the tracked fist is raised or
		/// retracted, the strike counts as finished. In Angry it marks that the timeout slam has
		/// landed.
		/// </summary>
		private bool _Attacked;
		/// <summary>
		/// Set after the timeout blink in Angry. It closes the window in which eyes can be hurt and
		/// makes the next timeout slam both fists.
		/// </summary>
		private bool _PostAngryBlink;
		/// <summary>
		/// Becomes true once the telegraph is issued, so later frames count down the Time wait
		/// instead of telegraphing again.
		/// </summary>
		private bool _Telegraphed;
		/// <summary>
		/// The state that UpdateHurt switches to when HurtTimer runs out.
		/// </summary>
		private BossState _PostHurtState;
		private AttackSide _AttackSide;
		private InstructionAction _AttackType;
		/// <summary>
		/// Ranges from 0 to 2 and selects the entry of _AttackPatterns.
		/// </summary>
		private int _Phase;

		public Sprite Visual { get { return this._Visual; } }
		public Vector2 Position { get { return this._Visual.Position; } }

		/// <summary>
		/// Both fists start at RiseY, the height the head stops at when it finishes rising.
		/// </summary>
		internal RoseFinalBoss()
		{
			this._State = BossState.Dormant;
			this._Visual = new Sprite(_Texture, BlendState.Additive, SamplerState.LinearWrap, 0);
			this._Visual.Mode = Sprite.RenderMode.Object;
			this._Visual.Position = new Vector2(PositionX, DormantY);
			this._Visual.Color = new Color(0, 180, 255);
			this._Visual.Z = 110;

			this._Eyes = new RoseBossEye[2];
			this._Eyes[0] = new RoseBossEye(EyeLeftX);
			this._Eyes[1] = new RoseBossEye(EyeRightX);

			this._Fists = new RoseBossFist[2];
			this._Fists[0] = new RoseBossFist(0, new Vector2(PositionX, RiseY));
			this._Fists[1] = new RoseBossFist(1, new Vector2(PositionX, RiseY));

			this.CreateAttackPattern();
			this.UpdateEyePositions();
		}

		/// <summary>
		/// Phase 0 only smashes, and phases 1 and 2 allow either kind, with phase 2 using shorter
		/// 750 ms waits. Each list holds a single instruction with Count 1, so every finished
		/// strike runs PrepareAttack again.
		/// </summary>
		private void CreateAttackPattern()
		{
			List<Instruction> phaseInstructions0 = new List<Instruction>();
			phaseInstructions0.Add(new Instruction(1000, InstructionAction.Smash, 1, 1000));
			
			List<Instruction> phaseInstructions1 = new List<Instruction>();
			phaseInstructions1.Add(new Instruction(1000, InstructionAction.Any, 1, 1000));

			List<Instruction> phaseInstructions2 = new List<Instruction>();
			phaseInstructions2.Add(new Instruction(750, InstructionAction.Any, 1, 750));

			_AttackPatterns = new List<List<Instruction>>(3);
			_AttackPatterns.Add(phaseInstructions0);
			_AttackPatterns.Add(phaseInstructions1);
			_AttackPatterns.Add(phaseInstructions2);

			this.SetAttackPattern(0);
		}

		private void SetAttackPattern(int pattern)
		{
			this._AttackPattern = this._AttackPatterns[pattern];
			this.ResetAttackPattern();
		}

		private void ResetAttackPattern()
		{
			this._AttackPatternIndex = 0;
			this._AttackPatternCounter = 0;
		}

		/// <summary>
		/// Starts the current instruction: loads its Time, clears the strike flags, raises both
		/// fists, and picks the attack kind and side from the player's centre X.
		/// </summary>
		private void PrepareAttack(RoseEngine engine, bool blink)
		{
			this._Timer = this._AttackPattern[this._AttackPatternIndex].Time;
			this._Attacked = false;
			this._Telegraphed = false;
			this._Fists[0].Raise();
			this._Fists[1].Raise();

			float playerPosition = engine.Player.Physical.Bound.Centre.X;
			AttackSide side = AttackSide.Left;

			// Example: a player at 75 is beyond 71, so a Punch instruction punches and Smash or
			// Any smashes.
			if(playerPosition < PositionX - ExtremeDistance || playerPosition > PositionX + ExtremeDistance)
			{
				if (this._AttackPattern[this._AttackPatternIndex].Action == InstructionAction.Punch)
				{
					this._AttackType = InstructionAction.Punch;
				}
				else
				{
					this._AttackType = InstructionAction.Smash;
				}

				// A draw of zero attacks the player's side; any other draw uses both fists.
				if (RandomNumber.Int(0, 1) == 0)
				{
					if (playerPosition < RoseFinalBoss.PositionX)
					{
						side = AttackSide.Left;
					}
					else
					{
						side = AttackSide.Right;
					}
				}	
				else
				{
					side = AttackSide.Both;
				}
			}
			else
			{
				int minimum;
				int maximum;
				int result;

				// Example: a player at 68 is in the side band. A Smash instruction draws from
				// 1..2, and a draw of 1 gives a left smash, which the check below mirrors to the
				// right because 68 > 64.
				if (playerPosition < (PositionX) - SideDistance || playerPosition > (PositionX) + SideDistance)
				{
					minimum = 0;
					maximum = 0;

					switch (this._AttackPattern[this._AttackPatternIndex].Action)
					{
						case InstructionAction.Punch:
						{
							minimum = 0;
							maximum = 0;
						}
						break;

						case InstructionAction.Smash:
						{
							minimum = 1;
							maximum = 2;
						}
						break;

						default:
						{
							minimum = 0;
							maximum = 2;
						}
						break;
					}

					// The draw selects a case below. Each case fixes both the side and the attack
					// kind.
					result = RandomNumber.Int(minimum, maximum);

					switch (result)
					{
						case 0:
						{
							side = AttackSide.Left;
							this._AttackType = InstructionAction.Punch;
						}
						break;
						case 1:
						{
							side = AttackSide.Left;
							this._AttackType = InstructionAction.Smash;
						}
						break;
						case 2:
						{
							side = AttackSide.Both;
							this._AttackType = InstructionAction.Smash;
						}
						break;
					}

					// The cases above only name Left for one-sided strikes, so a player right of
					// centre gets the right fist instead.
					if (playerPosition > PositionX && side == AttackSide.Left)
					{
						side = AttackSide.Right;
					}
				}
				else
				{
					// In the central band, Punch draws 0..2, Smash draws 3..4 and Any draws 0..4.
					// Here a one-sided strike may come from either fist.
					minimum = 0;
					maximum = 0;

					switch (this._AttackPattern[this._AttackPatternIndex].Action)
					{
						case InstructionAction.Punch:
						{
							minimum = 0;
							maximum = 2;
						}
						break;

						case InstructionAction.Smash:
						{
							minimum = 3;
							maximum = 4;
						}
						break;

						default:
						{
							minimum = 0;
							maximum = 4;
						}
						break;
					}

					result = RandomNumber.Int(minimum, maximum);

					switch (result)
					{
						case 0:
						{
							side = AttackSide.Left;
							this._AttackType = InstructionAction.Punch;
						}
						break;
						case 1:
						{
							side = AttackSide.Right;
							this._AttackType = InstructionAction.Punch;
						}
						break;
						case 2:
						{
							side = AttackSide.Both;
							this._AttackType = InstructionAction.Punch;
						}
						break;
						case 3:
						{
							side = AttackSide.Left;
							this._AttackType = InstructionAction.Smash;
						}
						break;
						case 4:
						{
							side = AttackSide.Right;
							this._AttackType = InstructionAction.Smash;
						}
						break;
					}
				}
			}

			this._AttackSide = side;

			if(blink)
			{
				this._Eyes[0].Blink();
				this._Eyes[1].Blink();
			}
		}

		/// <summary>
		/// Called only while _Phase &lt; 2, so the index never passes the third list. Eye health is
		/// restored for the next phase.
		/// </summary>
		private void IncrementPhase()
		{
			this._Phase++;
			this._AttackPattern = this._AttackPatterns[this._Phase];
			this.ResetAttackPattern();
			this._Eyes[0].ResetHealth();
			this._Eyes[1].ResetHealth();
		}

		/// <summary>
		/// The handle x of 740 is half of the 1480 passed to AnimTexture.
		/// </summary>
		internal static void LoadContent(ContentManager content)
		{
			_Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Characters/Vectors/Boss Head"),
				1480, 1196, false);
			_Texture.SetAllHandles(740.0f, 80.0f);

			RoseBossEye.LoadContent(content);
			RoseBossFist.LoadContent(content);
		}

		/// <summary>
		/// Performs the entry actions for the new state. Dormant and Attack have no timer of their
		/// own here; Attack's timer is set by PrepareAttack.
		/// </summary>
		internal void SetState(RoseEngine engine,BossState state)
		{
			this._State = state;

			switch(state)
			{
				case BossState.Rising:
				{
					this._Fists[0].Slam(true);
					this._Fists[1].Slam(true);
				}
				break;

				case BossState.Angry:
				{
					this._Fists[0].Raise();
					this._Fists[1].Raise();
					this._Eyes[0].SetVulnerable();
					this._Eyes[1].SetVulnerable();
					this._Timer = RoseFinalBoss.AngryTimer;

					this._PostAngryBlink = false;
					this._Attacked = false;
				}
				break;				

				case BossState.Attack:
				{
					this.ResetAttackPattern();
					this.PrepareAttack(engine, true);
					this._Eyes[0].SetNormal();
					this._Eyes[1].SetNormal();
				}
				break;

				case BossState.Defeated:
				{
					this._Fists[0].Raise();
					this._Fists[1].Raise();
					this._Timer = DefeatedTimer;
				}
				break;

				case BossState.Hurt:
				{
					this._Timer = HurtTimer;
					this._Eyes[0].SetHurt();
					this._Eyes[1].SetHurt();
				}
				break;
			}

			// Fists can harm the player only in Attack. Every other state, including Dormant,
			// which has no case above, turns this off.
			this._Fists[0].CanHurt = this._Fists[1].CanHurt = state == BossState.Attack;
		}

		internal void Update(int time,RoseEngine engine)
		{
			switch(this._State)
			{
				case BossState.Rising:
				{
					UpdateRising(time, engine);
				}
				break;

				case BossState.Attack:
				{
					UpdateAttack(time, engine);
				}
				break;

				case BossState.Angry:
				{
					UpdateAngry(time, engine);
				}
				break;

				case BossState.Defeated:
				{
					UpdateDefeated(time, engine);
				}
				break;

				case BossState.Hurt:
				{
					UpdateHurt(time, engine);
				}
				break;
			}

			// Eyes and fists update every frame, even in Dormant.
			this._Eyes[0].Update(time, engine);
			this._Eyes[1].Update(time, engine);
			this._Fists[0].Update(time, engine);
			this._Fists[1].Update(time, engine);
		}

		/// <summary>
		/// Eases the head up from DormantY to RiseY, then switches to Attack.
		/// </summary>
		private void UpdateRising(int time,RoseEngine engine)
		{
			float distance = this._Visual.Position.Y - RoseFinalBoss.RiseY;

			float velocity;

			// With RiseDistance 28, the head moves at full speed until it is within 7 of RiseY.
			if(distance > RiseDistance * 0.25f)
			{
				velocity = RoseFinalBoss.MaxRiseVelocity;
			}
			else
			{
				// Example: at distance 3.5 the ratio is 0.5, giving Lerp(-1, -4, 0.5) = -2.5 units
				// per second.
				velocity = MathHelper.Lerp(RoseFinalBoss.MinRiseVelocity, RoseFinalBoss.MaxRiseVelocity, distance / (RiseDistance * 0.25f));
			}

			this._Visual.Position.Y += velocity * (time / 1000.0f); ;
			
			// Clamping keeps an overshoot from leaving the head above RiseY.
			if(this._Visual.Position.Y <= RoseFinalBoss.RiseY)
			{
				this._Visual.Position.Y = RoseFinalBoss.RiseY;
				this.SetState(engine, BossState.Attack);
			}

			this.UpdateEyePositions();
		}

		/// <summary>
		/// Runs the strike AI for the chosen kind. When a strike finishes, the instruction counter
		/// advances.
		/// </summary>
		private void UpdateAttack(int time,RoseEngine engine)
		{
			bool attacked;

			switch(this._AttackType)
			{
				case InstructionAction.Smash:
				{
					attacked = this.SmashAI(time, engine);
				}
				break;

				case InstructionAction.Punch:
				{
					attacked = this.PunchAI(time,engine);
				}
				break;

				default:
				{
					attacked = true;
				}
				break;
			}

			if (attacked)
			{
				this._AttackPatternCounter++;

				if (this._AttackPatternCounter >= this._AttackPattern[this._AttackPatternIndex].Count)
				{
					this._AttackPatternCounter = 0;
					this._AttackPatternIndex++;

					// Wraps to the first instruction so the phase's pattern repeats.
					if (this._AttackPatternIndex >= this._AttackPattern.Count)
					{
						this._AttackPatternIndex = 0;
					}

					this.PrepareAttack(engine, true);
				}
			}
			
			// Checked after the AI so that a fist hurt this frame interrupts any strike in
			// progress. Raising both fists clears it.
			if (this._Fists[0].Hurt || this._Fists[1].Hurt)
			{
				this._Fists[0].Raise();
				this._Fists[1].Raise();
				this._PostHurtState = BossState.Angry;
				this.SetState(engine, BossState.Hurt);
				engine.World.Audio.PlaySound(RoseSoundCategory.Pain, 3);
			}
		}

		/// <summary>
		/// Opens a window of AngryTimer ms in which eye hits count. If nothing hits, the boss
		/// blinks, slams both fists, raises them and returns to Attack.
		/// </summary>
		private void UpdateAngry(int time,RoseEngine engine)
		{
			this._Timer -= time;

			bool hurt = false;

			// Hits are ignored once the blink or slam has begun, or once the window has closed.
			if (this._Timer > 0 && !this._Attacked && !this._PostAngryBlink)
			{
				if (this._Eyes[0].NewlyHurt)
				{
					hurt = true;

					if(this._Phase == 2)
					{
						this._Eyes[0].SetState(RoseBossEye.EyeState.Dead);
					}
				}
					
				if (this._Eyes[1].NewlyHurt)
				{
					hurt = true;

					if(this._Phase == 2)
					{
						this._Eyes[1].SetState(RoseBossEye.EyeState.Dead);
					}
				}

				// In phase 2 each newly hurt eye is set Dead, and only both eyes reporting Hurt
				// leads to Defeated.
				if (this._Phase == 2 && this._Eyes[0].Hurt && this._Eyes[1].Hurt)
				{
					this._PostHurtState = BossState.Defeated;
					this.SetState(engine, BossState.Hurt);
					engine.World.Audio.PlaySound(RoseSoundCategory.Pain, 3);
				}
				else if (hurt)
				{
					// Fist health is reset so that the next Attack needs fresh hits. Hurt is
					// entered before the phase changes, and the new pattern is used when HurtTimer
					// later switches to Attack.
					this._PostHurtState = BossState.Attack;
					this.SetState(engine, BossState.Hurt);
					this._Fists[0].ResetHealth();
					this._Fists[1].ResetHealth();

					if (this._Phase < 2)
					{
						this.IncrementPhase();
					}

					engine.World.Audio.PlaySound(RoseSoundCategory.Pain, 3);
				}
			}

			// The steps run in order: blink and wait PostAngryTimer, slam until fist 0 reports
			// Slammed, wait PostAngryTimer, raise, and re-enter Attack once fist 0 reports Raised.
			if (this._Timer <= 0)
			{
				if (!this._Attacked)
				{
					if(this._Fists[0].State == RoseBossFist.FistState.Raised)
					{
						if (!this._PostAngryBlink)
						{
							this._Eyes[0].SetNormal();
							this._Eyes[1].SetNormal();
							this._Eyes[0].Blink();
							this._Eyes[1].Blink();
							this._PostAngryBlink = true;

							this._Timer = RoseFinalBoss.PostAngryTimer;
						}
						else
						{
							this._Fists[0].Slam(true);
							this._Fists[1].Slam(true);
						}
					}
					else if(this._Fists[0].State == RoseBossFist.FistState.Slammed)
					{
						this._Attacked = true;
						this._Timer = RoseFinalBoss.PostAngryTimer;
					}
				}
				else
				{
					if (this._Fists[0].State == RoseBossFist.FistState.Slammed)
					{
						this._Fists[0].Raise();
						this._Fists[1].Raise();
					}
					else if(this._Fists[0].State ==RoseBossFist.FistState.Raised)
					{
						this.SetState(engine, BossState.Attack);
						this._Fists[0].ResetHealth();
						this._Fists[1].ResetHealth();
					}	
				}
			}
		}

		/// <summary>
		/// Moves the head back down until it reaches DormantY, then goes Dormant. Update has no
		/// handler for Dormant, so the descent stops there.
		/// </summary>
		private void UpdateDefeated(int time,RoseEngine engine)
		{
			if(this._Visual.Position.Y < DormantY)
			{
				// Subtracting the negative MaxRiseVelocity increases Y by 4 units per second.
				this._Visual.Position.Y -= MaxRiseVelocity * (time / 1000.0f);
				this.UpdateEyePositions();
			}
			else
			{
				this.SetState(engine, BossState.Dormant);
			}

			// The timer only counts while above zero, so the defeat script is added once.
			if(this._Timer > 0)
			{
				this._Timer -=  time;

				if(this._Timer <= 0)
				{
					engine.AddScript(DefeatScript);
				}
			}
		}

		/// <summary>
		/// Holds for HurtTimer ms, then enters the state chosen by whoever set _PostHurtState.
		/// </summary>
		private void UpdateHurt(int time,RoseEngine engine)
		{
			this._Timer -= time;

			if (this._Timer <= 0)
			{
				this.SetState(engine, this._PostHurtState);
			}
		}

		/// <summary>
		/// Returns true once on the frame a finished smash is seen, when the tracked fist is raised
		/// or retracted again after striking.
		/// </summary>
		private bool SmashAI(int time,RoseEngine engine)
		{
			bool attacked = false;
			// Left and Both follow fist 0, and Right follows fist 1.
			int index = this._AttackSide == AttackSide.Right ? 1 : 0;

			switch(this._Fists[index].State)
			{
				case RoseBossFist.FistState.Raised:
				case RoseBossFist.FistState.Retracted:
				{
					if(this._Attacked)
					{
						attacked = true;
						this._Attacked = false;
						this._Telegraphed = false;
					}
					else
					{
						if (!this._Telegraphed)
						{
							switch (this._AttackSide)
							{
								case AttackSide.Left:
								{
									this._Fists[0].TelegraphSlam();
								}
								break;
								case AttackSide.Right:
								{
									this._Fists[1].TelegraphSlam();
								}
								break;
								case AttackSide.Both:
								{
									this._Fists[0].TelegraphSlam();
									this._Fists[1].TelegraphSlam();
								}
								break;
							}

							this._Telegraphed = true;
						}
						else
						{
							// The Time wait counts down here after the telegraph frame.
							this._Timer -= time;

							if (this._Timer <= 0)
							{
								switch (this._AttackSide)
								{
									case AttackSide.Left:
									{
										this._Fists[0].Slam(false);
									}
									break;
									case AttackSide.Right:
									{
										this._Fists[1].Slam(false);
									}
									break;
									case AttackSide.Both:
									{
										this._Fists[0].Slam(true);
										this._Fists[1].Slam(true);
									}
									break;
								}

								this._Attacked = true;
								// The PostTime wait counts down only while the tracked fist
								// reports Slammed.
								this._Timer = this._AttackPattern[this._AttackPatternIndex].PostTime;
							}
						}
					}
				}
				break;

				case RoseBossFist.FistState.Slammed:
				{
					this._Timer -= time;

					if(this._Timer <= 0)
					{
						this._Fists[0].Raise();
						this._Fists[1].Raise();
					}
				}
				break;

				default:
				{
				}
				break;
			}

			return attacked;
		}

		/// <summary>
		/// Mirrors SmashAI for punches. It retracts both fists before the telegraph and again
		/// before the strike.
		/// </summary>
		private bool PunchAI(int time,RoseEngine engine)
		{
			bool attacked = false;
			int index = this._AttackSide == AttackSide.Right ? 1 : 0;

			switch (this._Fists[index].State)
			{
				case RoseBossFist.FistState.Raised:
				case RoseBossFist.FistState.Retracted:
				{
					if (this._Attacked)
					{
						attacked = true;
						this._Attacked = false;
					}
					else
					{
						if (!this._Telegraphed)
						{
							this._Fists[0].Retract();
							this._Fists[1].Retract();

							switch (this._AttackSide)
							{
								case AttackSide.Left:
								{
									this._Fists[0].TelegraphPunch();
								}
								break;
								case AttackSide.Right:
								{
									this._Fists[1].TelegraphPunch();
								}
								break;
								case AttackSide.Both:
								{
									this._Fists[0].TelegraphPunch();
									this._Fists[1].TelegraphPunch();
								}
								break;
							}

							this._Telegraphed = true;
						}
						else
						{
							this._Timer -= time;

							if (this._Timer <= 0)
							{
								this._Fists[0].Retract();
								this._Fists[1].Retract();

								switch (this._AttackSide)
								{
									case AttackSide.Left:
									{
										this._Fists[0].Punch(false);
									}
									break;
									case AttackSide.Right:
									{
										this._Fists[1].Punch(false);
									}
									break;
									case AttackSide.Both:
									{
										this._Fists[0].Punch(true);
										this._Fists[1].Punch(true);
									}
									break;
								}

								this._Attacked = true;
								this._Timer = this._AttackPattern[this._AttackPatternIndex].PostTime;
							}
						}
					}
				}
				break;

				// The PostTime wait counts down only while the tracked fist reports Punched, and
				// then both fists retract.
				case RoseBossFist.FistState.Punched:
				{
					this._Timer -= time;

					if (this._Timer <= 0)
					{
						this._Fists[0].Retract();
						this._Fists[1].Retract();
					}
				}
				break;

				default:
				{
				}
				break;
			}

			return attacked;
		}

		/// <summary>
		/// Eyes follow the head's position, so this runs after every move of the head.
		/// </summary>
		private void UpdateEyePositions()
		{
			this._Eyes[0].UpdatePosition(this.Position);
			this._Eyes[1].UpdatePosition(this.Position);
		}

		internal void AddToWorld(RoseWorld world)
		{
			world.AddVisual(this._Visual);
			this._Eyes[0].AddToWorld(world);
			this._Eyes[1].AddToWorld(world);
			this._Fists[0].AddToWorld(world);
			this._Fists[1].AddToWorld(world);
		}

		/// <summary>
		/// Returns the boss to its starting layout: the phase 0 pattern, Dormant at DormantY, and
		/// eyes and fists reset.
		/// </summary>
		internal void Reset()
		{
			this.SetAttackPattern(0);
			this._State = BossState.Dormant;
			this._Visual.Position = new Vector2(PositionX, DormantY);
			this.UpdateEyePositions();
			this._Timer = 0;
			this._Phase = 0;

			this._Fists[0].Reset();
			this._Fists[1].Reset();
			this._Eyes[0].Reset();
			this._Eyes[1].Reset();
		}
	}
}
