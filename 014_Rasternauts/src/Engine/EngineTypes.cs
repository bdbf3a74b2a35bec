/*
 * Shared enums and plain data structs for the engine: detail and difficulty settings, object and
 * character kinds, emitter and particle kinds, level-end rules, engine state, and snapshots of
 * pool and camera metrics. Several are bit flags meant to be combined. Others carry fixed numeric
 * ids, so their numbers matter wherever they are stored or compared. EmitterType is one of these,
 * because it is read as a raw byte from level data.
 */
using System;
using Microsoft.Xna.Framework;
using Calranix.Pool;

namespace Rasternauts.Engine
	{
	#region BackgroundDetail
	public enum BackgroundDetail
		{
		High = 0,
		Medium = 1,
		Low = 2,
		Lowest = 3
		}
	#endregion

	#region CharacterColorGroup
	public enum CharacterColorGroup
		{
		Blue = 0,
		Orange = 1,
		Turquoise = 2
		}
	#endregion

	#region CharacterDefeated
	/// <summary>
	/// Bit flags: each value is a distinct power of two so several defeat effects can be OR'd
	/// together, e.g. Explode | NoSound is 17. None (0) means no flag is set, and HasFlag(None) is
	/// true for any value.
	/// </summary>
	[Flags]
	internal enum CharacterDefeated
		{
		None = 0,
		Explode = 1,
		DropTokens = 2,
		Shatter = 4,
		ConvertToToken = 8,
		NoSound = 16
		}
	#endregion

	#region DifficultyLevel
	public enum DifficultyLevel
		{
		Easy = 0,
		Normal = 1,
		Hard = 2,
		Extreme = 3
		}
	#endregion

	#region EmitterType
	/// <summary>
	/// RoseEmitter.Load casts a raw byte from the level stream to this type, so renumbering or
	/// inserting a member changes what existing levels load as. RoseEmitter maps every member
	/// except Sun to ParticleType by name, so each other name here needs an identically named
	/// ParticleType member.
	/// </summary>
	internal enum EmitterType
		{
		Explosion = 0,
		Trail = 1,
		Spark = 2,
		Fire = 3,
		Splash = 4,
		Sun = 5,
		Teleport = 6,
		Token = 7,
		Dust = 8,
		MinorSplash = 9,
		FlameWarning = 10
		}
	#endregion

	#region InstructionResponse
	internal enum InstructionResponse
		{
		Blocking = 0,
		Failed = 1,
		Complete = 2
		}
	#endregion

	#region ItemDropFrequency
	internal enum ItemDropFrequency
		{
		Never = 0,
		Always = 1,
		Infrequent = 6,
		Rare = 12
		}
	#endregion

	#region LevelEndAction
	/// <summary>
	/// Combinable flags like CharacterDefeated, e.g. PlayerOff | DestroyEnemies is 9.
	/// </summary>
	[Flags]
	public enum LevelEndAction
		{
		None = 0,
		PlayerOff = 1,
		PlayerStop = 2,
		PlayerTeleport = 4,
		DestroyEnemies = 8,
		PlayerTargetTalk = 16
		}
	#endregion

	#region LevelEndMethod
	public enum LevelEndMethod
		{
		InProgress = 0,
		Door = 1,
		Switch = 2,
		Script = 3,
		Targets = 4,
		Skip = 5,
		CompleteGame = 6
		}
	#endregion

	#region ParticleType
	/// <summary>
	/// With no Sun member, the numbers from Teleport on run one lower than EmitterType's. For
	/// example, EmitterType.Token is 7 but ParticleType.Token is 6, so the two convert correctly
	/// only by name, as RoseEmitter does.
	/// </summary>
	internal enum ParticleType
		{
		Explosion = 0,
		Trail = 1,
		Spark = 2,
		Fire = 3,
		Splash = 4,
		Teleport = 5,
		Token = 6,
		Dust = 7,
		MinorSplash = 8,
		FlameWarning = 9
		}
	#endregion

	#region PoolMetrics
	/// <summary>
	/// Holds one PoolMetric per engine pool. Being a struct it is copied on assignment, so a caller
	/// edits its own copy.
	/// </summary>
	public struct PoolMetrics
		{
		public PoolMetric Projectiles;
		public PoolMetric Geoms;
		public PoolMetric Asteroids;
		public PoolMetric Tanks;
		public PoolMetric Tokens;
		public PoolMetric Items;
		public PoolMetric Actions;
		public PoolMetric Vectornauts;
		public PoolMetric Emitters;
		public PoolMetric Sounds;
		public PoolMetric Boundaries;
		public PoolMetric LiquidCollisions;
		public PoolMetric ObjectCollisions;
		public PoolMetric TerrainCollisions;
		public PoolMetric GridCells;
		public PoolMetric RoseEvents;
		public PoolMetric Speeches;
		}
	#endregion

	#region RoseCharacterType
	internal enum RoseCharacterType
		{
		None = 0,
		Player = 9000,
		Vectornaut = 9001,
		VectorBoss = 9002,
		Tank = 9003,
		Scientist = 9004,
		Geometry = 9020,
		Asteroid = 9021,
		Turret = 9040,
		Spawn = 9050,
		Generator = 9051
		}
	#endregion

	#region RoseEngineMetrics
	public struct RoseEngineMetrics
		{
		public float CameraWidth;
		public float CameraHeight;
		public int PhysicalItems;
		public int VisualItems;
		public int Sounds;
		public int FocusItems;
		public Vector2 CameraPosition;
		}
	#endregion

	#region RoseEngineState
	public enum RoseEngineState
		{
		Stopped = 0,
		Running = 1,
		Checkpoint = 2,
		LevelComplete = 3,
		PlayerDead = 4
		}
	#endregion

	#region RoseEventId
	/// <summary>
	/// Door is 1, apart from the 201-205 block. Comparisons use these numbers, not the declaration
	/// order.
	/// </summary>
	public enum RoseEventId
		{
		None = 0,
		Fade = 201,
		Ambient = 202,
		Music = 203,
		SkipScene = 204,
		RejectPause = 205,
		Door = 1
		}
	#endregion

	#region RoseLiquidType
	internal enum RoseLiquidType
		{
		Water = 1,
		Lava = 2
		}
	#endregion

	#region RoseObjectType
	internal enum RoseObjectType
		{
		Item = 1001,
		Platform = 1002,
		SpawnPoint = 1003,
		Switch = 1004,
		Token = 1005,
		Door = 1006,
		Spitter = 1008,
		Laser = 1009,
		Trigger = 1010,
		Emitter = 1011,
		BlackHole = 1012,
		Pulsar = 1013,
		Light = 1014,
		Target = 1015
		}
	#endregion

	#region RoseSoundCategory
	public enum RoseSoundCategory
		{
		Explosion = 0,
		Impact = 1,
		Interaction = 2,
		Pain = 3,
		Token = 4,
		Weapon = 5
		}
	#endregion

	#region SwitchType
	internal enum SwitchType
		{
		Pass = 0,
		Interactive = 1,
		Level = 2,
		Checkpoint = 3
		}
	#endregion

	#region SwitchUseState
	internal enum SwitchUseState
		{
		Used = 0,
		Once = 1,
		Always = 2
		}
	#endregion

	#region WeaponGroup
	internal enum WeaponGroup
		{
		Vector = 0,
		Raster = 1
		}
	#endregion
	}
