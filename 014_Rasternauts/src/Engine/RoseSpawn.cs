/*
 * A spawner that counts down a timer and raises a fire flag when the timer runs out. On the next
 * AI update where its action can be interrupted, it switches to a timed Spawn action. When that
 * action ends, it creates NPCs through a RoseSpawnSystem, aimed in a random, pulse or spiral
 * pattern of angles. Update sets the flag, UpdateAI uses it up, and UpdateAction spawns. The
 * action sequences and the name map are static and shared by every instance, so LoadContent must
 * run before GetAction or ParseActionName return anything. Load builds a spawner from values read
 * from a stream in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Calranix;
using Calranix.Action;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;

using ContentDataTypes;

namespace Rasternauts.Engine
{
	class RoseSpawn : RoseCharacter
	{
		#region --- Enumerations ---

		/// <summary>
		/// Values start at 1. ParseActionName returns 0 for an unknown name, and 0 matches no entry
		/// here or in _Actions.
		/// </summary>
		protected enum ActionType { Wait = 1, Spawn = 2 }

		internal enum SpawnType { Random = 0, Pulse = 1, Spiral = 2 }

		#endregion

		#region --- Fields ---

		/// <summary>
		/// _ConcurrentSpawns is how many NPCs one spawn creates. Spiral forces it to 1 and keeps
		/// the requested count in _SpiralAngles instead.
		/// </summary>
		protected int _SpawnRate, _ConcurrentSpawns = 1;
		/// <summary>
		/// _TimerSpeed scales the difficulty-adjusted elapsed time before it is taken off
		/// _SpawnTimer.
		/// </summary>
		protected float _Speed, _TimerSpeed = 1f;
		protected int _SpawnTimer;
		protected bool _Fire;
		protected RoseSpawnSystem _SpawnSystem;
		protected bool _UseAngle;

		/// <summary>
		/// _SpawnCounter is the spiral position. With _UseAngle it can go negative, and ActionSpawn
		/// uses its absolute value.
		/// </summary>
		private int _SpawnCounter;
		private int _SpiralAngles;
		/// <summary>
		/// For Random these two hold the lower and upper ends of the angle range. For Pulse and
		/// Spiral they hold the first angle and the step between angles.
		/// </summary>
		private Angle _AngleStart, _AngleIncrement;
		private int _DefaultTimer;

		private static Dictionary<string, int> _ActionNames;
		private static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();

		#endregion

		#region --- Constructors ---

		/// <summary>
		/// A Random spawner with no profile, no angle limit, rate 5000, one NPC per spawn, zero
		/// speed, spawns 1 and rolling true.
		/// </summary>
		internal RoseSpawn()
			: this(SpawnType.Random, null, false, false, Angle.Zero, Angle.Zero, 5000, 1, 0, 1, true) { }


		internal RoseSpawn(SpawnType spawnType, string spawnProfile, bool difficultyAdjust, bool useAngle, Angle angle, Angle angleRange, int spawnRate, int concurrentSpawns, float speed, int spawns, bool rolling, int defaultTimer = -1)
		{
			Physical = new PlatformObject(this);
			_SubType = (byte)spawnType;
			// With difficultyAdjust, both ChangeMaxSpawns and NoExtremeAdjustment are passed.
			// Otherwise only NoExtremeAdjustment is passed.
			_SpawnSystem = new RoseSpawnSystem(spawnProfile, spawns, rolling, difficultyAdjust ? RoseSpawnSystem.DifficultyFlag.ChangeMaxSpawns | RoseSpawnSystem.DifficultyFlag.NoExtremeAdjustment : RoseSpawnSystem.DifficultyFlag.NoExtremeAdjustment, false);

			if (spawnRate == 0)
			{
				spawnRate = _SpawnSystem.GetDefaultSpawnRate();
			}

			_SpawnRate = spawnRate;
			_Speed = speed;
			_ConcurrentSpawns = concurrentSpawns;

			// A negative defaultTimer makes the first countdown equal the spawn rate. Zero or more
			// sets the first delay on its own.
			if (defaultTimer < 0)
			{
				_DefaultTimer = _SpawnRate;
			}
			else
			{
				_DefaultTimer = defaultTimer;
			}

			_SpawnTimer = _DefaultTimer;
			_UseAngle = useAngle;
			Orientation = angle;

			switch (spawnType)
			{
				case SpawnType.Random:
					_AngleStart = angle - angleRange;
					_AngleIncrement = angle + angleRange;
					break;
				case SpawnType.Pulse:
				case SpawnType.Spiral:
					// Pulse example with _UseAngle, angle 90°, range 30° and 3 spawns: the step is
					// 60/3 = 20° and the start is 60°, giving 60°, 80° and 100°. Without _UseAngle
					// and 4 spawns, the step is 90° starting at 0.
					_SpiralAngles = concurrentSpawns;

					if (_UseAngle)
					{
						_AngleIncrement = angleRange * 2 / _SpiralAngles;
						_AngleStart = angle - angleRange;
					}
					else
					{
						_AngleIncrement = Angle.Circle / _SpiralAngles;
						_AngleStart = 0;
					}

					if (spawnType == SpawnType.Spiral)
					{
						_ConcurrentSpawns = 1;
					}
					break;
			}

			// Starting in Wait means _Action is set before the first update.
			SetAction((int)ActionType.Wait, 0, false);

			Physical.FocusRules = FocusRules.AlwaysInFocus;
		}

		#endregion

		#region --- Methods ---

		internal static void LoadContent(ContentManager content)
		{
			CreateActions();
			RoseGenerator.LoadContent(content);
		}

		/// <summary>
		/// Switching on restarts the countdown from _DefaultTimer.
		/// </summary>
		internal override void SetState(bool state)
		{
			if (state)
			{
				_SpawnTimer = _DefaultTimer;
			}

			base.SetState(state);
		}

		internal override ActionSequence GetAction(int actionID)
		{
			ActionSequence action;

			// An unknown ID leaves action null, and null is returned.
			_Actions.TryGetValue(actionID, out action);

			return action;
		}

		protected static void CreateActions()
		{
			// Clearing first keeps a second LoadContent call from making Add throw on duplicate
			// keys.
			_Actions.Clear();
			_Actions.Add((int)ActionType.Wait, new ActionSequence((int)ActionType.Wait, ActionMode.Timed));
			_Actions.Add((int)ActionType.Spawn, new ActionSequence((int)ActionType.Spawn, ActionMode.Timed));

			_ActionNames = EnumExtension.GetNamesDictionary<ActionType>();
		}

		protected override void UpdateAI(int time, RoseEngine engine)
		{
			if (_Action.CanInterrupt && State)
			{
				if (_Fire && _SpawnSystem.SpawnsRemaining != 0)
				{
					SetAction((int)ActionType.Spawn, 0, false);
				}
				else
				{
					SetAction((int)ActionType.Wait, 0, false);
				}
			}

			// The flag is cleared on every call. A fire raised while the spawner is off, or while
			// the action cannot be interrupted, is discarded rather than held for later.
			_Fire = false;
		}

		protected override void BasicAI(int time, RoseEngine engine)
		{
			base.BasicAI(time, engine);

			if (!_ActionSet)
			{
				// When no action was set this tick (_ActionSet false) and the current one is
				// missing or interruptible, Wait is set again.
				if (_Action == null || _Action.CanInterrupt)
				{
					SetAction((int)ActionType.Wait, 0, false);
				}
			}
		}

		internal override int ParseActionName(string action)
		{
			int actionID;

			// Keys are upper-case names such as "WAIT", and lookup is case-sensitive. An unknown
			// name leaves actionID at 0.
			_ActionNames.TryGetValue(action, out actionID);

			return actionID;
		}

		internal override void Update(int time, RoseEngine engine)
		{
			if (State)
			{
				// Compensate for difficulty change after created*
				int adjustedTime = _SpawnSystem.AdjustTimeUpdate(RoseDifficulty.Difficulty, time);
				_SpawnTimer -= (int)(adjustedTime * _TimerSpeed);

				// Example: rate 1000, timer 50 and adjusted time 100 give a timer of -50, so the
				// spawner fires and the timer becomes 950. At most one fire happens per update. A
				// deficit larger than the rate stays negative and fires again on the next update.
				if (_SpawnTimer < 0)
				{
					_Fire = true;
					_SpawnTimer += _SpawnRate;
				}
			}

			base.Update(time, engine);
		}

		internal override void UpdateAction(int time, RoseEngine engine)
		{
			if (_Action != null)
			{
				_Action.Update(time);
				ActionState state = _Action.State;

				// NPCs are created only when a Spawn action reaches End. Wait does nothing when it
				// ends.
				if (state == ActionState.End)
				{
					ActionType actionType = (ActionType)_Action.ID;

					switch (actionType)
					{
					case ActionType.Wait:
						break;
					case ActionType.Spawn:
						ActionSpawn(engine);
						break;
					default:
						break;
					}
				}
			}

			base.UpdateAction(time, engine);
		}

		protected virtual void ActionSpawn(RoseEngine engine)
		{
			// When fewer spawns remain than _ConcurrentSpawns, this action creates none at all, so
			// a group is never partly spawned.
			if (_SpawnSystem.SpawnsRemaining >= _ConcurrentSpawns)
			{
				switch ((SpawnType)_SubType)
				{
				case SpawnType.Random:
					for (int count = 0; count < _ConcurrentSpawns; count++)
					{
						Angle angle;

						if (_UseAngle)
						{
							// _AngleStart and _AngleIncrement here are angle minus and angle plus
							// the range, as set in the constructor.
							angle = Angle.Random(_AngleStart, _AngleIncrement);
						}
						else
						{
							angle = Angle.Random();
						}

						SpawnNPC(engine, angle);					
					}
					break;
				case SpawnType.Pulse:
					Angle spawnAngle = _AngleStart;

					for (int count = 0; count < _ConcurrentSpawns; count++)
					{
						SpawnNPC(engine, spawnAngle);
						spawnAngle += _AngleIncrement;
					}
					break;
				case SpawnType.Spiral:
					// With _UseAngle and 3 angles, the index runs 0, 1, 2, then the counter
					// becomes -2 and gives 2, 1, 0, 1, 2, 2, 1, … The reset check only matches at
					// _SpiralAngles, so the counter passes through zero without resetting. Without
					// _UseAngle it cycles 0, 1, 2, 0 around the full circle.
					Angle spiralAngle = _AngleStart + _AngleIncrement * Math.Abs(_SpawnCounter);
                    SpawnNPC(engine, spiralAngle);
                    _SpawnCounter++;

                    if (_SpawnCounter == _SpiralAngles)
                    {
                        if (_UseAngle)
                        {
                            // The single max or min spawn should begin again from the start angle
                            _SpawnCounter = -_SpiralAngles + 1;
                        }
                        else
                        {
                            _SpawnCounter = 0;
                        }
                    }
					break;
				}
			}
		}

		// NB: if you want to access speed, NPC must be an AirNpc
		protected virtual RoseCharacter SpawnNPC(RoseEngine engine, Angle angle)
		{
			// When the spawn system returns null, nothing is added and null is returned.
			RoseCharacter NPC = _SpawnSystem.Spawn(RoseDifficulty.Difficulty, Position);

			if (NPC != null)
			{
				NPC.Orientation = angle;
				MovingPlatformObject physObject = NPC.Physical as MovingPlatformObject;
				// Only a MovingPlatformObject gets an initial velocity, of magnitude _Speed along
				// angle.
				if (physObject != null) physObject.Velocity = VectorExtensions.CreateMagnitude(_Speed, angle);
				
				
				// An AirNpc needs the top speed set.
				if (NPC is RoseAir && ((RoseAir)NPC).TopSpeed == 0)
				{
					((RoseAir)NPC).TopSpeed = _Speed;
				}

				// The spawn explosion is tinted with the spawner's visual colour, or transparent
				// when the spawner has no visual.
				Color color;

				if (Visual != null)
				{
					color = Visual.Color;
				}
				else
				{
					color = Color.Transparent;
				}

				Emitter emitter = RoseParticle.CreateEmitter(Position, EmitterType.Explosion, ParticleType.Explosion, 1, Angle.Zero, color);
				engine.World.AddVisual(emitter);
				engine.ObjectManager.AddNPC(NPC);
			}

			return NPC;
		}

		/// <summary>
		/// Returns the action, countdown, spiral position and spawn system to their starting state.
		/// </summary>
		internal override void Reset()
		{
			base.Reset();
			SetAction((int)ActionType.Wait, 0, false);
			_SpawnTimer = _DefaultTimer;
			_SpawnCounter = 0;
			_SpawnSystem.Reset();
		}

		#region Loader
		
		internal static RoseSpawn Load(BMaxStream stream, Angle orientation)
		{
			// Reads must stay in this order to match the stream. The range is stored in degrees,
			// orientation comes from the caller, and difficulty adjustment is always off.
			SpawnType type = (SpawnType)stream.ReadInt();
			bool useAngle = stream.ReadBool();
			Angle range = Angle.FromDegrees(stream.ReadFloat());
			int simultaneous = stream.ReadInt();
			string spawnProfile = stream.ReadString().Trim();
			int rate = stream.ReadInt();
			int defaultTimer = stream.ReadInt();
			int spawns = stream.ReadInt();
			bool rolling = stream.ReadBool();
			float speed = stream.ReadFloat();

			RoseSpawn spawn = new RoseSpawn(type, spawnProfile, false, useAngle, orientation, range, rate, simultaneous, speed, spawns, rolling, defaultTimer);

			return spawn;
		}

		#endregion

		#endregion
	}
}
