/*
 * Manages pooled tank, robot and platform enemies built on RoseLand: LoadContent fills the static
 * per-subtype textures, bounding boxes and Aim/Fire action table and creates the pool, and Get
 * then runs Initialise followed by Setup and SetupTank to shape one instance. Update clears
 * _AttackSet, runs the base update and then advances the weapon. UpdateAI walks the tank along the
 * floor and picks an Aim or Fire attack, which UpdateAction applies once that attack's sequence
 * reaches Time, PostTime or End. BasicAI adds a default Aim when nothing else set an attack in the
 * frame. Load builds a tank from stored behaviour fields.
 */
namespace Rasternauts.Engine
{
#region Using Statements
using System;
using System.Collections.Generic;
using Calranix;
using Calranix.Audio;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Calranix.Action;
using Calranix.Pool;
using Microsoft.Xna.Framework.Input;
#endregion

/// <summary>
/// Visual is a CompositeSprite whose layers are used as body (0), barrel (1) and treads (2) through
/// the properties below.
/// </summary>
internal class RoseTank : RoseLand
{
	/// <summary>
	/// Setup copies one of the three speeds into both _Speed and _SprintSpeed; CharAcceleration is
	/// passed to SetCharacteristics.
	/// </summary>
	private const float
		CharSlowSpeed = 2,
		CharNormalSpeed = 4,
		CharFastSpeed = 8,
		CharAcceleration = 20;
	/// <summary>
	/// Reload delay counted down in UpdateAction by the difficulty-adjusted frame time; firing with
	/// the Aiming or Intervals reaction waits until it reaches zero or below.
	/// </summary>
	private const int CharFireRate = 2000;
	// Sprite pixels per world unit.
	private const float Unit_SizeTimes = 48f;
	/// <summary>
	/// Tolerance for direction.Near with the Aiming attack reaction: the barrel must already point
	/// this close to the player before a shot is allowed.
	/// </summary>
	private const float CharFireAngle = .262f;

	/// <summary>
	/// Width and height feed the bounding rect in LoadContent; the barrel radius is the distance
	/// from the barrel pivot to the muzzle used by FireWeapon.
	/// </summary>
	private const float
		CharSmallWidth = 6.25f,
		CharSmallHeight = 4.1666665f,
		SmallBarrelRadius = 3.33333325f;
	/// <summary>
	/// Copied into _TokensDropped by SetupTank, and dropped on defeat because Setup sets
	/// CharacterDefeated.DropTokens.
	/// </summary>
	private const int CharSmallTankTokens = 10;

	private const float
		CharLargeWidth = 4.875f,
		CharLargeHeight = 2.375f,
		LargeBarrelRadius = 1.25f;
	private const int CharLargeTankTokens = 3;

	private const float
		CharRobotWidth = 1.375f,
		CharRobotHeight = 2.0833333f,
		RobotBarrelRadius = 1f;
	private const int CharRobotTokens = 5;
	/// <summary>
	/// LoadContent uses this height for both the small robot box and the platform box.
	/// </summary>
	private const float CharSmallRobotHeight = .7708333f;
	private const int CharSmallRobotTokens = 1;


	private const float
		CharPlatformHeight = .7708333f,
		CharPlatformWidth = 1.9166666f;

	/// <summary>
	/// Turret turn rate per second in Rotate mode; a 20 ms frame allows 0.75 * 0.02 = 0.015 of
	/// turn.
	/// </summary>
	private const float TurretRotateSpeed = .75f;

	/// <summary>
	/// CharVision is compared with LengthSquared, so 400 means the player must be within 20 units;
	/// CharVerticalRange limits the absolute height difference for Approach and Face.
	/// </summary>
	private const float
		CharVision = 400, // squared
		CharVerticalRange = 2.0f;

	/// <summary>
	/// The static texture and bounds arrays hold SpriteCount + 1 entries, one per TankType value.
	/// </summary>
	private const int
		PoolSize = 100,

		SpriteCount = 4;
	/// <summary>
	/// Values index _Texture and _BoundArea and are stored in the byte _SubType; UpdateAI depends
	/// on the order through the check _SubType &lt;= Robot.
	/// </summary>
	internal enum TankType
	{
		SmallRobot = 0,
		Robot,
		SmallTank,
		LargeTank,
		Platform
	}
	internal enum SpeedSetting
	{
		Slow = 0,
		Normal,
		Fast
	}
	/// <summary>
	/// FixedForward ties the aim to Orientation through its setter, FixedUp points the barrel up,
	/// and Rotate turns the turret gradually toward the target.
	/// </summary>
	internal enum RotateMode
	{
		FixedForward = 0,
		FixedUp,
		Rotate
	}
	/// <summary>
	/// Ignore keeps patrolling, Hunt always moves toward the player, Approach moves only when the
	/// player is within CharVerticalRange, and Face only turns toward the player.
	/// </summary>
	internal enum MovementReaction
	{
		Ignore = 0,
		Hunt,
		Approach,
		Face,
	}
	/// <summary>
	/// None aims along _Orientation, Always aims at the player, and Ranged aims at the player only
	/// while inRange holds.
	/// </summary>
	internal enum AimReaction
	{
		None = 0,
		Always,
		Ranged,
	}
	internal enum AttackReaction
	{
		None = 0,
		Aiming,
		Intervals,
	}

	/// <summary>
	/// Named combinations applied by SetPreset; every one uses the Aiming attack reaction.
	/// </summary>
	internal enum TankPreset
	{
		Dumb = 0,
		Sentry,
		Guard,
		DumbHunter,
		SmartHunter,
		AimingHunter,
	}

	/// <summary>
	/// IDs for the turret's own action sequences; GetAction looks them up in _Actions before
	/// deferring to the base class.
	/// </summary>
	internal enum AttackType
	{
		Aim = 100,
		Fire
	}
	/// <summary>
	/// Shared by all tanks and refilled by CreateActions; GetAction reads it.
	/// </summary>
	private static Dictionary<int, ActionSequence> _Actions =
		new Dictionary<int, ActionSequence>();
	private static Dictionary<string, int> _ActionNames;
	/// <summary>
	/// Indexed by _SubType and filled in LoadContent; Get and SetupTank need LoadContent to have
	/// run first, since otherwise these fields and _Pool are null.
	/// </summary>
	private static AnimTexture[] _Texture;
	private static BoundingArea[] _BoundArea;
	private static Pool<RoseTank> _Pool;

	/// <summary>
	/// The setter writes _Orientation directly and, in FixedForward mode, also moves the barrel and
	/// light to the new facing through AimAngle.
	/// </summary>
	internal override Angle Orientation
	{
		get
		{
			return base.Orientation;
		}
		set
		{
			_Orientation = value;
			if(_RotateMode == RotateMode.FixedForward)
			{
				AimAngle = value;
			}
		}
	}

	internal Sprite Barrel
	{
		get
		{
			return ((CompositeSprite)Visual)[1];
		}
		set
		{
			((CompositeSprite)Visual)[1] = value;
		}
	}

	internal Sprite Tank
	{
		get
		{
			return ((CompositeSprite)Visual)[0];
		}
		set
		{
			((CompositeSprite)Visual)[0] = value;
		}
	}

	internal Sprite Treads
	{
		get
		{
			return ((CompositeSprite)Visual)[2];
		}
		set
		{
			((CompositeSprite)Visual)[2] = value;
		}
	}

	/// <summary>
	/// Never null after construction; _HasWeapon decides whether the weapon is used, shown or
	/// fired.
	/// </summary>
	internal RoseWeapon _Weapon;
	private bool _HasWeapon;

	/// <summary>
	/// The setter rotates the barrel sprite and the light together, so Light must already exist;
	/// Setup creates it.
	/// </summary>
	internal Angle AimAngle
	{
		get
		{
			return _AimAngle;
		}
		set
		{
			_AimAngle = Barrel.Rotation = ((Sprite)Light).Rotation = value;
		}
	}
	protected Angle _AimAngle;
	protected RotateMode _RotateMode;
	protected float _BarrelRadius;

	protected int _FireTimer = CharFireRate;

	protected bool _Moving = true;
	protected bool _IgnoreEdges = true;

	protected HitPoints _MaxHealth;

	protected MovementReaction _MovementReaction;
	protected AimReaction _AimReaction;
	protected AttackReaction _AttackReaction;
	/// <summary>
	/// The current Aim or Fire instance. _AttackSet records whether an attack was set or cleared in
	/// this frame, so BasicAI does not override it.
	/// </summary>
	protected ActionInstance _Attack;
	private bool _AttackSet;

	/// <summary>
	/// The barrel sprite offset is in pixels, so it is divided by Unit_SizeTimes before being added
	/// to the world position.
	/// </summary>
	internal Vector2 BarrelPosition
	{
		get
		{
			return Barrel.Position / Unit_SizeTimes + Position;
		}
	}
	/// <summary>
	/// The tread layer's rotation is write-only here; UpdateAI sets it to the floor angle so tracks
	/// follow slopes.
	/// </summary>
	internal Angle TreadAngle
	{
		set
		{
			Treads.Rotation = value;
		}
	}

	/// <summary>
	/// The cast assumes the base class supplies an AdvancedPlatformObject. The Carrier flag lets
	/// other objects ride the tank, and the world boundary covers left, right and bottom but not
	/// the top.
	/// </summary>
	public RoseTank()
	{
		Visual = new CompositeSprite(SpriteCount, BlendState.Additive, SamplerState.LinearClamp);

		AdvancedPlatformObject advPhys = (AdvancedPlatformObject)Physical;
		_CollisionDamage = new HitPoints(1);
		advPhys.CarrierSupport |= CarrierSupport.Carrier;

		advPhys.WorldBoundary = PlatformBoundary.Left | PlatformBoundary.Right | PlatformBoundary.Bottom;
		advPhys.CollisionSupport = CollisionSupport.All;

		Physical = advPhys;

		Visual.Color = new Color(0,120,255);
		Visual.Mode = LanviVioObject.RenderMode.Object;

		_Weapon = new RoseWeapon(WeaponGroup.Vector, 0, 0);
		SetZ(Z_Tank);
	}
	/// <summary>
	/// Get runs this after Initialise, so the platform settings applied in SetupTank are not
	/// undone. A negative weapon leaves the tank unarmed, and a new spotlight is created on every
	/// call.
	/// </summary>
	private void Setup(
		TankType subType, SpeedSetting speed = SpeedSetting.Normal, 
		int weapon = -1, RotateMode rotateMode = RotateMode.FixedForward)
	{
		SetCharacteristics(true, 0, 0, CharAcceleration, 0);
		_ReelWhenHit = false;
		_KnockBackWhenDead = false;
		_CharacterDefeated = CharacterDefeated.Explode | CharacterDefeated.DropTokens;

		_SubType = (byte)subType;
		_RotateMode = rotateMode;
		switch(speed)
		{
			case SpeedSetting.Normal:
				_Speed = _SprintSpeed = CharNormalSpeed;
				break;
			case SpeedSetting.Slow:
				_Speed = _SprintSpeed = CharSlowSpeed;
				break;
			case SpeedSetting.Fast:
				_Speed = _SprintSpeed = CharFastSpeed;
				break;
		}
		if(weapon < 0)
		{
			_HasWeapon = false;
		}
		else
		{
			_HasWeapon = true;
			_Weapon.SetType(weapon);
		}
		Light = RoseLight.CreateLight(
			RoseLight.LightGraphics.Vector, RoseLight.LightType.Spotlight, RoseLight.LightSize.Medium);
		Light.Mode = LanviVioObject.RenderMode.Light;

		SetupTank();
	}

	/// <summary>
	/// Returns null when the pool yields no tank; callers must check for that.
	/// </summary>
	public static RoseTank Get(
		TankType subType, SpeedSetting speed = SpeedSetting.Normal, 
		int weapon = -1, RotateMode rotateMode = RotateMode.FixedForward)
	{
		RoseTank tank = _Pool.Get();
		if(tank != null)
		{
			tank.Initialise();
			tank.Setup(subType, speed, weapon, rotateMode);
		}
		return tank;
	}

	/// <summary>
	/// Returns the attack instance to its own pool before this tank goes back, so a reused tank
	/// does not start with a stale attack.
	/// </summary>
	public override void Return()
	{
		if(_Attack != null)
		{
			_Attack.Return();
			_Attack = null;
		}
		base.Return();
		_Pool.Return(this);
	}

	public static PoolMetric GetPoolMetrics()
	{
		return _Pool.GetMetrics();
	}

	/// <summary>
	/// Restores the defaults that SetupTank may change for a platform (collision damage, TopOnly,
	/// PopLock), so a pooled platform reused as a tank loses them.
	/// </summary>
	public override void Initialise()
	{
		base.Initialise();
		SetAction((int)ActionType.Stand);

		_FireTimer = CharFireRate;
		_Moving = true;
		_IgnoreEdges = true;

		_MovementReaction = MovementReaction.Ignore;
		_AimReaction = AimReaction.None;
		_AttackReaction = AttackReaction.None;
		_CollisionDamage = new HitPoints(1);
		
		Physical.CollisionSupport = CollisionSupport.All;
		((MovingPlatformObject)Physical).PopLock = false;
	}

	/// <summary>
	/// Called from Setup and SetWeapon; each call also restores full health and reapplies the
	/// texture and bounds for _SubType.
	/// </summary>
	protected void SetupTank()
	{
		((CompositeSprite)Visual).SetTexture(_Texture[_SubType]);

		switch((TankType)_SubType)
		{
			case TankType.SmallRobot:
			case TankType.Robot:
				_BarrelRadius = RobotBarrelRadius;
				_TokensDropped = CharRobotTokens;
				// Inside this shared case a _SubType of 0 is SmallRobot, which gets 3 hit points
				// and one token; Robot gets 40 hit points.
				if(_SubType == 0)
				{
					_Health = _MaxHealth = new HitPoints(3);
					ExplosionSize = RoseEffectsManager.EffectSize.Small;
					_TokensDropped = CharSmallRobotTokens;
				}
				else
				{
					_Health = _MaxHealth = new HitPoints(40);
					ExplosionSize = RoseEffectsManager.EffectSize.Medium;
					_TokensDropped = CharRobotTokens;
				}
				break;
			case TankType.SmallTank:
				_BarrelRadius = SmallBarrelRadius;
				_Health = _MaxHealth = new HitPoints(20);
				_TokensDropped = CharSmallTankTokens;
				ExplosionSize = RoseEffectsManager.EffectSize.Big;
				break;
			case TankType.LargeTank:
				_BarrelRadius = LargeBarrelRadius;
				_Health = _MaxHealth = new HitPoints(40);
				_TokensDropped = CharLargeTankTokens;
				ExplosionSize = RoseEffectsManager.EffectSize.Small;
				break;
			case TankType.Platform:
				// A platform cannot be destroyed, does no contact damage and is unarmed; PopLock
				// and the one-way (TopOnly) flag make it rideable.
				_Health = _MaxHealth = HitPoints.Invincible;
				_CollisionDamage = HitPoints.None;
				// A platform is forced unarmed even when a weapon type was given, which hides its
				// barrel and light below.
				_HasWeapon = false;
				((MovingPlatformObject)Physical).PopLock = true;
				Physical.CollisionSupport |= CollisionSupport.TopOnly;
				ExplosionSize = RoseEffectsManager.EffectSize.Small;
				break;
		}
		Physical.BoundingArea = _BoundArea[_SubType];
		Barrel.Hidden = !_HasWeapon;
		Light.Hidden = !_HasWeapon;

		// Keeps the spotlight at the barrel pivot, converted to world units.
		LightOffset = Barrel.Position / Unit_SizeTimes;
		UpdateColor();
		Visual.Z = Z_Tank;
	}

	internal void SetBehaviour(
		bool moving, bool ignoreEdges,
		MovementReaction moveReaction, AimReaction aimReaction, AttackReaction attackReaction)
	{
		_Moving = moving;
		_IgnoreEdges = ignoreEdges;

		_MovementReaction = moveReaction;
		_AimReaction = aimReaction;
		_AttackReaction = attackReaction;
	}

	/// <summary>
	/// Dumb, Sentry and Guard differ only in moving and ignoreEdges and aim along their facing; the
	/// hunters also chase and aim at the player, and AimingHunter is the only one with a turning
	/// turret.
	/// </summary>
	internal void SetPreset(TankPreset preset)
	{
		switch(preset)
		{
			case TankPreset.Dumb:
				SetBehaviour(
					true, true, MovementReaction.Ignore, AimReaction.None, AttackReaction.Aiming);
				_RotateMode = RotateMode.FixedForward;
				break;
			case TankPreset.Sentry:
				SetBehaviour(
					true, false, MovementReaction.Ignore, AimReaction.None, AttackReaction.Aiming);
				_RotateMode = RotateMode.FixedForward;
				break;
			case TankPreset.Guard:
				SetBehaviour(
					false, false, MovementReaction.Ignore, AimReaction.None, AttackReaction.Aiming);
				_RotateMode = RotateMode.FixedForward;
				break;
			case TankPreset.DumbHunter:
				SetBehaviour(
					true, true, MovementReaction.Hunt, AimReaction.Always, AttackReaction.Aiming);
				_RotateMode = RotateMode.FixedForward;
				break;
			case TankPreset.SmartHunter:
				SetBehaviour(
					true, false, MovementReaction.Hunt, AimReaction.Always, AttackReaction.Aiming);
				_RotateMode = RotateMode.FixedForward;
				break;
			case TankPreset.AimingHunter:
				SetBehaviour(
					true, true, MovementReaction.Hunt, AimReaction.Always, AttackReaction.Aiming);
				_RotateMode = RotateMode.Rotate;
				break;
		}
	}

	/// <summary>
	/// Reruns SetupTank, so changing the weapon also refills health and updates the barrel and
	/// light visibility.
	/// </summary>
	internal override void SetWeapon(int weapon)
	{
		if(weapon < 0)
		{
			_HasWeapon = false;
			if(_Weapon == null)
			{
				_Weapon = new RoseWeapon(WeaponGroup.Vector, 0, 0);
			}
		}
		else
		{
			_Weapon.SetType(weapon);
			_HasWeapon = true;
		}
		SetupTank();
	}

	/// <summary>
	/// Platforms are green, weapon types 10 and 11 are orange and all others are blue; the light
	/// copies the body color.
	/// </summary>
	internal override void UpdateColor()
	{
		Color color;
		if((TankType)_SubType == TankType.Platform)
		{
			color = new Color(0,255,0);
		}
		else
		{
			switch(_Weapon.Type)
			{
				case 10:
				case 11:
					color = new Color(255, 127, 0);
					break;
				default:
					color = new Color(0, 127, 255);
					break;
			}
		}
		Visual.Color = color;
		Light.Color = Visual.Color;
	}

	/// <summary>
	/// Array slots 0 to 4 match the TankType values; the platform box reuses the small robot
	/// height.
	/// </summary>
	internal static void LoadContent(ContentManager content)
	{
		_BoundArea = new BoundingArea[SpriteCount + 1];
		_BoundArea[0] = new BoundingRect(
			CharRobotWidth, CharSmallRobotHeight, BoundingAutoHandle.Bottom);
		_BoundArea[1] = new BoundingRect(
			CharRobotWidth, CharRobotHeight, BoundingAutoHandle.Bottom);
		_BoundArea[2] = new BoundingRect(
			CharSmallWidth, CharSmallHeight, BoundingAutoHandle.Bottom);
		_BoundArea[3] = new BoundingRect(
			CharLargeWidth, CharLargeHeight, BoundingAutoHandle.Bottom);
		_BoundArea[4] = new BoundingRect(
			CharPlatformWidth, CharSmallRobotHeight, BoundingAutoHandle.Bottom);

		_Texture = new AnimTexture[SpriteCount + 1];
		_Texture[0] = AnimTexture.Load(
			TitleContainer.OpenStream("Data/Animations/small robot.anim"),
			content.Load<Texture2D>(@"Graphics/Characters/Vectors/Small RoboTank"));
		_Texture[1] = AnimTexture.Load(
			TitleContainer.OpenStream("Data/Animations/robot.anim"),
			content.Load<Texture2D>(@"Graphics/Characters/Vectors/RoboTank"));
		_Texture[2] = AnimTexture.Load(
			TitleContainer.OpenStream("Data/Animations/tank.anim"),
			content.Load<Texture2D>(@"Graphics/Characters/Vectors/Tank"));
		_Texture[3] = AnimTexture.Load(
			TitleContainer.OpenStream("Data/Animations/bigtank.anim"),
			content.Load<Texture2D>(@"Graphics/Characters/Vectors/Big Tank"));
		_Texture[4] = AnimTexture.Load(
			TitleContainer.OpenStream("Data/Animations/tank platform.anim"),
			content.Load<Texture2D>(@"Graphics/Characters/Vectors/Tank Platform"));

		CreateActions();

		_Pool = new Pool<RoseTank>(PoolSize, true, true, true);
	}

	/// <summary>
	/// TryGetValue leaves action null on a miss, which triggers the base lookup.
	/// </summary>
	internal override ActionSequence GetAction(int actionID)
	{
		ActionSequence action;
		_Actions.TryGetValue(actionID, out action);
		
		if(action == null)
		{
			action = base.GetAction(actionID);
		}
		return action;
	}

	static private void CreateActions()
	{
		// Clearing first lets LoadContent run again without Dictionary.Add throwing on a duplicate
		// key.
		_Actions.Clear();

		_Actions.Add((int)AttackType.Aim, new ActionSequence((int)AttackType.Aim, ActionMode.Timed));
		_Actions.Add((int)AttackType.Fire, new ActionSequence((int)AttackType.Fire, ActionMode.Timed));

		_ActionNames = EnumExtension.GetNamesDictionary<AttackType>();
	}

	/// <summary>
	/// Reuses the existing attack instance when there is one and otherwise takes one from
	/// ActionInstance.Get. An ID with no sequence leaves both _Attack and _AttackSet unchanged.
	/// </summary>
	protected void SetAttack(int attackID, double angle = 0, bool reset = false)
	{
		ActionSequence action = GetAction(attackID);

		if(action != null)
		{
			if(_Attack != null)
			{
				_Attack.SetAction(action, angle, reset);
			}
			else
			{
				_Attack = ActionInstance.Get(action, angle);
			}
			_AttackSet = true;
		}
	}

	protected void ClearAttack()
	{
		if(_Attack != null)
		{
			_Attack.Return();
			_Attack = null;
		}
		// Counts as setting an attack, so BasicAI will not add a default Aim in this frame.
		_AttackSet = true;
	}

	/// <summary>
	/// The empty body makes any SetAnimation call on a tank do nothing.
	/// </summary>
	protected override void SetAnimation(int animID, bool restart = false, int time = 0)
	{
	}


	internal override void Update(int time, RoseEngine engine)
	{
		// Cleared before the base update so the flag reflects only the current frame.
		_AttackSet = false;
		base.Update(time, engine);
		UpdateWeapon(time, engine);
	}

	internal override void UpdateAction(int time, RoseEngine engine)
	{
		// The timer is decreased only while it is positive, so it can end up below zero and stays
		// there until it is refilled.
		if(_FireTimer > 0)
		{
			int timeAdjustment = RoseDifficulty.AdjustFireTime(time);
			_FireTimer -= timeAdjustment;
		}

		if(_Attack != null)
		{
			_Attack.Update(time);

			// Aim and Fire are applied once the action sequence reaches Time, PostTime or End,
			// not on every frame while it runs.
			switch(_Attack.State)
			{
				case ActionState.End:
				case ActionState.Time:
				case ActionState.PostTime:
					switch((AttackType)_Attack.ID)
					{
						case AttackType.Aim:
							ActionAim(time, _Attack.Angle);
							break;
						case AttackType.Fire:
							ActionFire(engine, time, _Attack.Angle);
							break;
					}
					break;
			}
		}
		base.UpdateAction(time, engine);
	}

	/// <summary>
	/// rangeVector points from the tank's centre to the player's centre; its sign picks the
	/// direction of movement and its length gives the firing range.
	/// </summary>
	protected override void UpdateAI(int time, RoseEngine engine)
	{
		AdvancedPlatformObject physics = (AdvancedPlatformObject)Physical;

		// Setup
		Vector2 rangeVector = engine.Player.Physical.Bound.Centre - Physical.Bound.Centre;

		// Movement
		if(_Action.CanInterrupt)
		{
			if(physics.PlatformMode == PlatformMode.Floor)
			{
				bool move;
				ActionType action = ActionType.Stand;
				Angle direction;
				bool playerInRange;

				playerInRange = System.Math.Abs(rangeVector.Y) <= CharVerticalRange;

				switch(_MovementReaction)
				{
					default:
					case MovementReaction.Ignore:
						move = false;
						break;
					case MovementReaction.Hunt:
						move = true;
						action = ActionType.Move;
						break;
					case MovementReaction.Approach:
						move = playerInRange;
						if(move)
						{
							action = ActionType.Move;
						}
						break;
					// Face sets move so the tank turns toward the player, but it keeps the Stand
					// action and does not advance.
					case MovementReaction.Face:
						move = playerInRange;
						if(move)
						{
							action = ActionType.Stand;
						}
						break;
				}

				if(move)
				{
					if(rangeVector.X < 0)
					{
						direction = Angle.Left;
					}
					else if(rangeVector.X > 0)
					{
						direction = Angle.Right;
					}
					else
					{
						direction = Orientation;
					}
				}
				else
				{
					// Without a player-driven move the tank patrols in its current facing, or
					// stands when _Moving is false.
					action = _Moving ? ActionType.Move : ActionType.Stand;
					direction = Orientation;
				}

				if(action == ActionType.Move)
				{
					if(direction == Angle.Left)
					{
						// A blocked side, or a missing floor ahead when edges are not ignored,
						// stops the tank. A hunter then stands, while a patroller turns around;
						// for example, a patroller heading left with no LeftFloor turns Right.
						if(((physics.PopState & PopState.Left) != PopState.None)
							|| !_IgnoreEdges && (physics.SensorState & SensorState.LeftFloor) == SensorState.None)
						{
							physics.FloorVelocity = 0;
							if(move)
							{
								action = ActionType.Stand;
							}
							else
							{
								direction = Angle.Right;
							}
						}
					}
					else if(direction == Angle.Right)
					{
						if(((physics.PopState & PopState.Right) != PopState.None)
							|| !_IgnoreEdges && (physics.SensorState & SensorState.RightFloor) == SensorState.None)
						{
							physics.FloorVelocity = 0;
							if(move)
							{
								action = ActionType.Stand;
							}
							else
							{
								direction = Angle.Left;
							}
						}
					}
				}
				SetAction((int)action, direction);

				// Only SmallRobot, Robot and Platform tilt their treads to the floor angle.
				if(_SubType <= (byte)TankType.Robot || _SubType == (byte)TankType.Platform)
				{
					TreadAngle = physics.FloorAngle;
				}
			}
			else if((physics.PopState & PopState.Right) != PopState.None)
			{
				SetAction((int)ActionType.PlatformPopInLeft, Angle.Left);
			}
			else if((physics.PopState & PopState.Left) != PopState.None)
			{
				SetAction((int)ActionType.PlatformPopInLeft, Angle.Right);
			}
			else
			{
				SetAction((int)ActionType.PlatformPopLeave);
			}
		}

		// -------------------------------------------------------------------------- Aiming/Firing
		if(Active && _HasWeapon)
		{
			// A new aim or fire decision is made only when no attack is running or the running one
			// can be interrupted.
			if(_Attack == null || _Attack.CanInterrupt)
			{
				bool inRange = rangeVector.LengthSquared() <= CharVision && Visual.Visible;
				Angle direction = rangeVector.Angle();

				Angle aim;
				switch(_AimReaction)
				{
					default:
					case AimReaction.None:
						aim = _Orientation;
						break;
					case AimReaction.Always:
						aim = direction;
						break;
					case AimReaction.Ranged:
						aim = inRange ? direction : _Orientation;
						break;
				}

				bool fire;
				// Once a Fire attack is running and shots remain, firing continues along the
				// current barrel angle whether or not the player is still in range.
				if(_Attack != null && _Attack.ID == (int)AttackType.Fire && _Weapon.ShotsReady > 0)
				{
					fire = true;
					aim = _AimAngle;
				}
				else if(inRange)
				{
					switch(_AttackReaction)
					{
						default:
						case AttackReaction.None:
							fire = false;
							break;
						case AttackReaction.Aiming:
							fire = _FireTimer <= 0
								&& direction.Near(_AimAngle, CharFireAngle)
								&& Visual.Visible;
							break;
						case AttackReaction.Intervals:
							fire = _FireTimer <= 0 && Visual.Visible;
							break;
					}
				}
				else
				{
					fire = false;
				}

				if(fire)
				{
					SetAttack((int)AttackType.Fire, aim, true);
				}
				else
				{
					SetAttack((int)AttackType.Aim, aim, true);
				}

				// When ShotsReady is -1, an expired timer is refilled only on frames that do not
				// fire; when it is 0, the timer is refilled on every pass, so a full CharFireRate
				// delay follows running out of shots.
				if(_Weapon.ShotsReady == -1)
				{
					if(!fire && _FireTimer <= 0)
					{
						_FireTimer = CharFireRate;
					}
				}
				else if(_Weapon.ShotsReady == 0)
				{
					_FireTimer = CharFireRate;
				}
			}
		}
	}

	/// <summary>
	/// Falls back to aiming along the current facing when nothing set or cleared an attack in this
	/// frame.
	/// </summary>
	protected override void BasicAI(int time, RoseEngine engine)
	{
		base.BasicAI(time, engine);
		if(!_AttackSet)
		{
			if(_Attack == null || _Attack.CanInterrupt)
			{
				SetAttack((int)AttackType.Aim, Orientation);
			}
		}
	}

	/// <summary>
	/// Aims first and then fires along _AimAngle, so in Rotate mode the shot follows the turret's
	/// partly turned angle, not the requested one.
	/// </summary>
	protected virtual void ActionFire(RoseEngine engine, int time, Angle angle)
	{
		ActionAim(time, angle);
		FireWeapon(engine, _AimAngle);
	}

	protected virtual void ActionAim(int time, Angle angle)
	{
		switch(_RotateMode)
		{
			case RotateMode.Rotate:
				// The difference is clamped to plus or minus turn; with turn 0.015, a diff of 0.5
				// becomes 0.015 and a diff of -0.01 stays -0.01.
				Angle diff = angle.Difference(_AimAngle, new Angle[] { Angle.DownLeft, Angle.DownRight });
				Angle turn = TurretRotateSpeed * (time / 1000.0f);
				if(diff < 0)
				{
					turn *= -1;
					if(diff < turn)
					{
						diff = turn;
					}
				}
				else if(diff > turn)
				{
					diff = turn;
				}
				AimAngle = _AimAngle + diff;
				break;
			case RotateMode.FixedUp:
				AimAngle = Angle.Up;
				break;
			case RotateMode.FixedForward:
				// FixedForward only flips the facing; the Orientation setter then moves the barrel
				// to match.
				if(System.Math.Abs((float)angle) > (float)Angle.Down)
				{
					Orientation = Angle.Left;
				}
				else
				{
					Orientation = Angle.Right;
				}
				break;
		}
	}

	protected void UpdateWeapon(int time, RoseEngine engine)
	{
		if(_HasWeapon && _Attack != null)
		{
			// The weapon is told whether the current attack is Fire.
			_Weapon.Update(time, _Attack.ID == (int)AttackType.Fire);
		}
	}

	protected void FireWeapon(RoseEngine engine, Angle angle)
	{
		if(_HasWeapon)
		{
			// The muzzle point is the barrel pivot offset by _BarrelRadius along the firing angle.
			Vector2 barrel = BarrelPosition + VectorExtensions.CreateMagnitude(_BarrelRadius, angle);
			_Weapon.Fire(engine, barrel, angle, this);
		}
	}


	internal override bool CanProjectileDamage(RoseProjectile.Impact impact, out bool destroyProjectile)
	{
		bool damage = base.CanProjectileDamage(impact, out destroyProjectile);
		// Any projectile that hits a tank is destroyed, but the base class still decides whether
		// it does damage.
		destroyProjectile = true;
		return damage;
	}

	/// <summary>
	/// Restores full health, points a rotating turret back along its facing, resets the weapon and
	/// refills the fire timer.
	/// </summary>
	internal override void Reset()
	{
		base.Reset();
		_Health = _MaxHealth;
		if(_RotateMode == RotateMode.Rotate)
		{
			AimAngle = _Orientation;
		}
		if(_Weapon != null)
		{
			_Weapon.Reset();
		}
		_FireTimer = CharFireRate;
	}

	internal static RoseTank Load(BMaxStream stream, byte subType, Angle orientation)
	{
		// Fields are read in a fixed order: speed byte, moving and ignoreEdges bools, three
		// reaction bytes, an int weapon and a rotate mode byte. The stream must follow this
		// layout.
		SpeedSetting speed = (SpeedSetting)stream.ReadByte();
		bool moving = stream.ReadBool();
		bool ignoreEdges = stream.ReadBool();
		MovementReaction moveReaction = (MovementReaction)stream.ReadByte();
		AimReaction aimReaction = (AimReaction)stream.ReadByte();
		AttackReaction attackReaction = (AttackReaction)stream.ReadByte();
		int weapon = stream.ReadInt();
		RotateMode rotateMode = (RotateMode)stream.ReadByte();

		TankType tankType = (TankType)subType;
		// Stored SmallTank and LargeTank entries are loaded as Robot.
		if(tankType == TankType.SmallTank || tankType == TankType.LargeTank)
		{
			tankType = TankType.Robot;
		}

		// Get returns null when the pool yields no tank, and then no tank is loaded.
		RoseTank tank = RoseTank.Get(tankType, speed, weapon, rotateMode);
		if(tank == null)
			return null;
		tank.SetBehaviour(moving, ignoreEdges, moveReaction, aimReaction, attackReaction);
		// Only a rotating turret takes its starting aim from the stored orientation.
		if(rotateMode == RotateMode.Rotate)
		{
			tank.AimAngle = orientation;
		}
		return tank;
	}
}
}
