/*
 * Manages pooled bullets and flames fired by characters. Get takes a projectile from the pool, and
 * Setup sets its velocity, sprite scale, trail emitter, bounding line, blend modes and light from
 * the weapon group and behaviour. On each update, a projectile that is in focus, on or entering
 * the screen, and moving runs its homing or flame step; otherwise it is removed without a spark.
 * Terrain and object collisions pass through UpdateImpact and UpdateObjectCollision, which bounce,
 * split, pierce or end the projectile through Hit. _CollisionObject and _CollidedThisUpdate
 * together stop one object being struck again on back-to-back updates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AllaLin;
using Calranix.LanviVio;
using RenraLor;
using Calranix.Pool;

namespace Rasternauts.Engine
{
	internal class RoseProjectile : RoseObject
	{
		/// <summary>
		/// None flies straight. Homing steers in Home. Flame lives for FlameLifeTime, grows in
		/// UpdateFlame and survives contact.
		/// </summary>
		internal enum Behaviour
		{
			None,
			Homing,
			Flame
		}
		/// <summary>
		/// _ImpactCount means something different for each value: bounces left for Ricochet, shard
		/// count for Shrapnel, and targets it can still pass through for Pierce.
		/// </summary>
		internal enum Impact
		{
			None,
			Ricochet,
			Shrapnel,
			Pierce
		}

		#region Constants
		/// <summary>
		/// Get returns null once all of these are in use.
		/// </summary>
		const int PoolSize = 400; // maximum number of projectiles alive

		/// <summary>
		/// These radii are multiplied by each shot's radius and length to size its BoundingLine,
		/// for the Raster and Vector groups respectively.
		/// </summary>
		const float RasterProjectileRadius = 0.15625f;
		const float VectorProjectileRadius = 0.125f;

		const float LightScaleFactor = 2f;
		/// <summary>
		/// The light gets the projectile colour scaled by this factor, which halves each channel.
		/// </summary>
		const float LightColor = 0.5f;

		const float FlameLightScaleFactor = 4f;
		/// <summary>
		/// Degrees. Shrapnel uses it to fan shards around the impact angle.
		/// </summary>
		const float ShrapnelSpread = 5f; // total arc ±
		const float ShrapnelSize = 0.5f;
		/// <summary>
		/// Each shard gets a third of the parent's damage, and ShrapnelSize halves its length and
		/// radius.
		/// </summary>
		const float ShrapnelDamage = 0.33f;

		/// <summary>
		/// Speed added per second toward the homing target, scaled by frame time in Home.
		/// </summary>
		const float HomingAcceleration = 20f;
		/// <summary>
		/// Milliseconds between nearest-target searches for Raster homing shots.
		/// </summary>
		const int HomingInterval = 250;
		/// <summary>
		/// Radius searched for homing targets on the projectile's own layer.
		/// </summary>
		const float HomingDistance = 15f;

		/// <summary>
		/// Milliseconds a flame lives. FlameDieTime is the final 62.5 ms, during which it fades and
		/// deals no damage.
		/// </summary>
		const int FlameLifeTime = 500;
		const float FlameDieTime = FlameLifeTime * 0.125f;
		const float FlameMaxSize = 4f; // 4 times base size == FlameLightScaleFactor

		const float MinRelativeSpeedDifference = 1f;
		#endregion

		#region Fields
		Angle _Orientation;
		HitPoints _Damage;
		public bool DestroyOnContact;
		RoseCharacter _Owner;
		float _Length;
		float _Radius;
		Impact _Impact;
		int _ImpactCount;
		Behaviour _Behaviour;
		int _BehaviourTimer;
		WeaponGroup _WeaponGroup;
		bool _FlameSpark;
		/// <summary>
		/// Set to the launch speed in Setup. Home clamps to it, so steering changes direction but
		/// never adds speed.
		/// </summary>
		float _HomingTopSpeed;
		RoseCharacter _HomingTarget;
		/// <summary>
		/// Set whenever a collision is recorded this update. Update reads and clears it to decide
		/// whether _CollisionObject is still remembered.
		/// </summary>
		bool _CollidedThisUpdate;
		/// <summary>
		/// The object last struck. A repeat contact with it is ignored while the overlap continues
		/// across updates.
		/// </summary>
		RoseObject _CollisionObject;
		#endregion

		#region Static Objects
		static AnimTexture _Texture;
		static AnimTexture _LightTexture;
		static Pool<RoseProjectile> _Pool;
		#endregion

		#region Accessors
		/// <summary>
		/// Keeps the projectile sprite and the light turned the same way as the flight direction.
		/// </summary>
		internal virtual Angle Orientation
		{
			get { return _Orientation; }
			set
			{
				_Orientation = value;

				if (Visual != null)
				{
					Projectile.Rotation = value;
				}

				((Sprite)Light).Rotation = value;
			}
		}
		internal HitPoints Damage
		{
			get { return _Damage; }
		}
		internal Composite<LanviVioObject> Composite
		{
			get { return ((Composite<LanviVioObject>)Visual); }
		}
		/// <summary>
		/// Slot 0 of the composite holds the bullet sprite and slot 1 the trail emitter. The trail
		/// slot exists only after the first Setup.
		/// </summary>
		internal Sprite Projectile
		{
			get { return ((Sprite)((Composite<LanviVioObject>)Visual)[0]); }
			set { ((Composite<LanviVioObject>)Visual)[0] = value; }
		}
		internal Emitter Trail
		{
			get { return ((Emitter)((Composite<LanviVioObject>)Visual)[1]); }
			set { ((Composite<LanviVioObject>)Visual)[1] = value; }
		}
		/// <summary>
		/// The light follows the colour at half intensity through LightColor.
		/// </summary>
		internal Color Color
		{
			get { return Visual.Color; }
			set
			{
				Visual.Color = value;
				Trail.Color = value;
				Light.Color = value * LightColor;
			}
		}
		internal RoseCharacter Owner
		{
			get { return _Owner; }
		}
		internal bool FlameSpark
		{
			get { return _FlameSpark; }
			set { _FlameSpark = true; }
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Physics ignores gravity and the grid and tests terrain quickly, reporting both terrain
		/// and object contacts. The static textures must already be loaded.
		/// </summary>
		public RoseProjectile()
		{
			// physics
			MovingPlatformObject physical = new MovingPlatformObject(this);
			this.Physical = physical;
			physical.UseGravity = false;
			physical.UseGrid = false;
			physical.Mass = 0f; // no friction
			physical.QuickTerrainTest = true;
			physical.CarrierSupport = CarrierSupport.None;
			physical.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Report;

			// graphics
			this.Visual = new Composite<LanviVioObject>(2);
			Visual.Color = Color.White;

			Light = new Sprite(_LightTexture, BlendState.Additive, SamplerState.LinearClamp, 0);
			Light.Mode = LanviVioObject.RenderMode.Light;

			// bounding area
			physical.BoundingArea = new BoundingLine(RasterProjectileRadius, RasterProjectileRadius);

			// setup visual composite
			Composite.AddObject(new Sprite(_Texture, 0));

			SetPosition(Vector2.Zero, Z_Projectile, 0);
		}
		#endregion

		#region Setup
		/// <summary>
		/// Initialise runs first because it resets the behaviour, impact, flags and collision
		/// memory that the steps below then set.
		/// </summary>
		public void Setup(WeaponGroup weaponGroup, Vector2 position, Angle orientation, float speed, float length, float radius, HitPoints damage, RoseProjectile.Behaviour behaviour, RoseCharacter owner)
		{
			Initialise();
			SetPosition(position);
			this.Orientation = orientation;
			((MovingPlatformObject)Physical).Velocity = VectorExtensions.CreateMagnitude(speed, orientation);
			_Owner = owner;
			_Length = length;
			_Radius = radius;
			_Damage = damage;
			_HomingTopSpeed = speed;

			// X scales along the flight direction by length, and Y across it by radius.
			Projectile.Scale = new Vector2(length, radius);

			// trail
			Emitter trail;
			// A flame trail always points up and turns on fire sparks. Other shots trail along the
			// orientation.
			if (behaviour == Behaviour.Flame)
			{
				trail = RoseParticle.CreateEmitter(Vector2.Zero, EmitterType.Fire, ParticleType.Fire, _Radius, Angle.Up, Visual.Color);
				_FlameSpark = true;
			}
			else
			{
				trail = RoseParticle.CreateEmitter(Vector2.Zero, EmitterType.Trail, ParticleType.Trail, _Radius, orientation, Visual.Color);
			}
			// On the first use of a pooled projectile the trail is added. On later uses it
			// replaces slot 1; the old emitter was handed back in Return.
			if (Composite.Count == 1)
			{
				Composite.AddObject(trail);
			}
			else
			{
				Composite[1] = trail;
			}

			_WeaponGroup = weaponGroup;
			BoundingLine bound = (BoundingLine)Physical.BoundingArea;
			// Bound sizes scale with the shot. For example, a Raster shot with radius 2 gets a
			// bound radius of 0.3125.
			switch (weaponGroup)
			{
				case WeaponGroup.Vector:
					Projectile.BlendState = Trail.BlendState = BlendState.Additive;
					Projectile.SamplerState = Trail.SamplerState = Light.SamplerState = SamplerState.LinearClamp;
					bound.Radius = VectorProjectileRadius * radius;
					bound.Length = VectorProjectileRadius * length;
					break;
				case WeaponGroup.Raster:
					Projectile.BlendState = BlendState.AlphaBlend;
					Projectile.SamplerState = Light.SamplerState = SamplerState.PointClamp;
					bound.Radius = RasterProjectileRadius * radius;
					bound.Length = RasterProjectileRadius * length;
					break;
			}

			// light
			if (behaviour == Behaviour.Flame)
			{
				((Sprite)Light).Scale = Projectile.Scale * FlameLightScaleFactor;
			}
			else
			{
				((Sprite)Light).Scale = Projectile.Scale * LightScaleFactor;
			}

			this.Orientation = orientation;
			// This runs after Initialise has set DestroyOnContact to true, so a flame can switch
			// it back off.
			SetBehaviour(behaviour);
		}
		#endregion

		#region Factory
		/// <summary>
		/// Returns null when the pool is exhausted. Shrapnel checks for this.
		/// </summary>
		internal static RoseProjectile Get(WeaponGroup weaponGroup, Vector2 position, Angle orientation, float speed, float length, float radius, HitPoints damage, RoseProjectile.Behaviour behaviour, RoseCharacter owner)
		{
			RoseProjectile projectile = _Pool.Get();
			if (projectile != null)
			{
				projectile.Setup(weaponGroup, position, orientation, speed, length, radius, damage, behaviour, owner);
			}
			return projectile;
		}
		/// <summary>
		/// Also gives back the trail emitter, which the next Setup replaces.
		/// </summary>
		public override void Return()
		{
			_Pool.Return(this);
			Trail.Return();
		}
		public static PoolMetric GetPoolMetrics()
		{
			return _Pool.GetMetrics();
		}
		/// <summary>
		/// Clears every per-shot field, so shards and reused projectiles start with no impact, no
		/// behaviour and no remembered collision.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();
			this.DestroyOnContact = true;
			_Impact = Impact.None;
			_ImpactCount = 0;
			_Behaviour = Behaviour.None;
			_BehaviourTimer = 0;
			_HomingTopSpeed = 0f;
			_HomingTarget = null;
			_CollidedThisUpdate = false;
			_CollisionObject = null;
			Physical.InFocus = true;
			Physical.FocusRules = FocusRules.NoUpdate;
			_FlameSpark = false;
			((MovingPlatformObject)Physical).UseGravity = false;
		}
		#endregion

		#region Content
		internal static void LoadContent(ContentManager content)
		{
			_Texture = new AnimTexture(content.Load<Texture2D>(@"Graphics/Weapons/Bullet"), 24, 24, false);
			_Texture.SetAllHandles(12f, 12f);

			_LightTexture = new AnimTexture(content.Load<Texture2D>(@"Graphics/Objects/Lights/Point"), 64, 64, false);
			_LightTexture.SetAllHandles(32f, 32f);

			_Pool = new Pool<RoseProjectile>(PoolSize, true, true, true);
		}
		#endregion

		#region Update
		internal override void Update(int time, RoseEngine engine)
		{
			MovingPlatformObject physical = (MovingPlatformObject)Physical;

			// A projectile counts as on screen if it is visible, falling under gravity, a flame,
			// or heading into view. It counts as moving if its speed is at least 0.001 or it uses
			// gravity.
			bool onScreen = Visual.Visible || physical.UseGravity || (_Behaviour == RoseProjectile.Behaviour.Flame) || IsEnteringScreen(engine);
			bool inMotion = (physical.Velocity.Length() >= 0.001f) || physical.UseGravity;

			//General update code for Physics and Sprite
			if (physical.InFocus && onScreen && inMotion)
			{
				switch (_Behaviour)
				{
					case RoseProjectile.Behaviour.Homing:
						Home(time, engine);
						break;
					case RoseProjectile.Behaviour.Flame:
						UpdateFlame(time, engine);
						break;
				}

				// collision counting
				if (!_CollidedThisUpdate)
				{
					_CollisionObject = null;
				}
				_CollidedThisUpdate = false;
			}
			else
			{
				// Failing any of the three tests removes the projectile quietly, with no spark.
				Hit(0f, engine, false);
			}
		}
		/// <summary>
		/// Returns false only when the projectile is beyond an edge and moving further away on that
		/// axis. A shot right of the screen moving left still counts as entering.
		/// </summary>
		bool IsEnteringScreen(RoseEngine engine)
		{
			Bound worldScreen = engine.World.Camera.GetWorldScreen();
			MovingPlatformObject physical = Physical as MovingPlatformObject;
			bool inX = true;
			if (Physical.Position.X < worldScreen.Left && physical.Velocity.X < 0f)
			{
				inX = false;
			}
			else if (Physical.Position.X > worldScreen.Right && physical.Velocity.X > 0f)
			{
				inX = false;
			}

			bool inY = true;
			if (Physical.Position.Y < worldScreen.Top && physical.Velocity.Y < 0f)
			{
				inY = false;
			}
			else if (Physical.Position.Y > worldScreen.Bottom && physical.Velocity.Y > 0f)
			{
				inY = false;
			}

			return (inX && inY);
		}
		#endregion

		/// <summary>
		/// The details value is stored as _ImpactCount and read according to the impact kind.
		/// </summary>
		internal void SetImpact(Impact impact, int details)
		{
			_Impact = impact;
			_ImpactCount = details;
		}

		#region Update Impacts
		/// <summary>
		/// A Ricochet with no bounces left, and every Pierce or None impact, ends at the surface.
		/// The impact sound plays in every case.
		/// </summary>
		private void UpdateImpact(Vector2 normal, Vector2 initialVelocity, RoseEngine engine)
		{
			switch (_Impact)
			{
				case Impact.Ricochet:
					if (_ImpactCount > 0)
					{
						Ricochet(normal, initialVelocity, engine);
					}
					else
					{
						Hit(normal.Angle(), engine);
					}
					break;
				case Impact.Shrapnel:
					Shrapnel(normal.Angle(), initialVelocity, engine);
					break;
				default:
					Hit(normal.Angle(), engine);
					break;
			}

			engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 2, Position);
		}
		/// <summary>
		/// Reflect keeps the speed for a unit normal. For example, (3,-4) off normal (0,1) becomes
		/// (3,4). Each bounce uses one count.
		/// </summary>
		void Ricochet(Vector2 normal, Vector2 initialVelocity, RoseEngine engine)
		{
			MovingPlatformObject physical = (MovingPlatformObject)Physical;
			
			Spark(engine, normal.Angle());

			// use normal of surface to reflect the initial velocity
			// bounce off at same speed and same reflected angle
			physical.Velocity = Vector2.Reflect(initialVelocity, normal);
			Orientation = physical.Velocity.Angle();
			_ImpactCount--;
		}
		/// <summary>
		/// For example, with 3 shards the spread is 20° and the step is 40°/2 = 20°, giving shards
		/// at -20°, 0° and +20°. With 1 shard the spread is zero, and with 0 only the Hit happens.
		/// Shards go through Setup, so their impact resets to None and they cannot split again.
		/// </summary>
		void Shrapnel(Angle angle, Vector2 initialVelocity, RoseEngine engine)
		{
			Hit(angle, engine);

			Angle fullSpread = _ImpactCount > 1 ? Angle.FromDegrees(ShrapnelSpread + (_ImpactCount * ShrapnelSpread)) : Angle.Zero;
			// A single shard flies straight along the impact angle.
			Angle step = _ImpactCount > 1 ? (fullSpread * 2d) / (double)(_ImpactCount - 1) : fullSpread; // 2 times arc spread distributed over _ImpactCount shards
			float speed = initialVelocity.Length();
			float length = _Length * ShrapnelSize;
			float radius = _Radius * ShrapnelSize;
			HitPoints damage = _Damage * ShrapnelDamage;
			for (int i = 0; i < _ImpactCount; i++)
			{
				Angle fanAngle = angle - fullSpread + (step * (double)i);
				RoseProjectile projectile = RoseProjectile.Get(_WeaponGroup, Position, fanAngle, speed, length, radius, damage, _Behaviour, _Owner);
				if (projectile != null)
				{
					// Shards inherit the struck object and a set flag, so on their first update
					// they skip the object the parent just hit.
					projectile._CollisionObject = _CollisionObject;
					projectile._CollidedThisUpdate = true;
					engine.ObjectManager.AddProjectile(projectile);
				}
			}
		}
		#endregion

		/// <summary>
		/// A flame gets its 500 ms lifetime and is not destroyed on contact.
		/// </summary>
		internal void SetBehaviour(Behaviour behaviour)
		{
			_Behaviour = behaviour;
			if (behaviour == Behaviour.Flame)
			{
				_BehaviourTimer = FlameLifeTime;
				this.DestroyOnContact = false;
			}
		}

		#region Update Behaviours
		/// <summary>
		/// The target is picked again when there is none, the timer has expired, or the target is
		/// inactive. Vector shots always take the player. Raster shots take the nearest active
		/// non-player character by squared distance and reset the timer. If none is found, an
		/// active previous target is kept.
		/// </summary>
		internal void Home(int time, RoseEngine engine)
		{
			if (_BehaviourTimer > 0)
			{
				_BehaviourTimer -= time;
			}
			if (_HomingTarget == null || _BehaviourTimer <= 0 || !_HomingTarget.Active)
			{
				if (_WeaponGroup == WeaponGroup.Vector)
				{
					_HomingTarget = engine.Player;
				}
				else
				{
					float shortestDistance = float.MaxValue;
					if (_HomingTarget != null && !_HomingTarget.Active) _HomingTarget = null;
					List<PlatformObject> nearbyObjects = engine.World.Physical.GetNearbyObjects(Position, Physical.Layer, HomingDistance);
					foreach (PlatformObject obj in nearbyObjects)
					{
						RoseCharacter target = obj.Owner.Target as RoseCharacter;
						if (target != null && target.Active && target != engine.Player)
						{
							float distance = Vector2.DistanceSquared(Position, target.Physical.Bound.Centre);
							if (_HomingTarget == null || distance < shortestDistance)
							{
								_HomingTarget = target;
								shortestDistance = distance;
							}
						}
					}

					_BehaviourTimer = HomingInterval;
				}
			}
			if (_HomingTarget != null)
			{
				// homing velocity
				MovingPlatformObject physical = (MovingPlatformObject)Physical;
				Angle fireAngle = Position.AngleAToB(_HomingTarget.Physical.Bound.Centre);
				// At a 16 ms frame this adds 20 × 0.016 = 0.32 to the velocity toward the target
				// before the speed clamp.
				Vector2 acceleration = VectorExtensions.CreateMagnitude(HomingAcceleration, fireAngle) * (time / 1000f);
				physical.Velocity += acceleration;

				// normalise velocity
				if (physical.Velocity.Length() > _HomingTopSpeed)
				{
					physical.Velocity = VectorExtensions.CreateMagnitude(_HomingTopSpeed, physical.Velocity.Angle());
				}
			}
		}
		/// <summary>
		/// The Lerp runs from the base radius toward FlameMaxSize as time runs out. At 500 ms left
		/// the radius is _Radius, at 250 ms it is 2.5 × _Radius, and it nears 4 × _Radius at the
		/// end. Both bound sizes use the Vector factor whatever the weapon group.
		/// </summary>
		internal void UpdateFlame(int time, RoseEngine engine)
		{
			// lifetime calculation
			_BehaviourTimer -= time;
			if (_BehaviourTimer <= 0)
			{
				Hit(0f, engine, false);
				return;
			}

			// shrink based on lerp
			float radius = MathHelper.Lerp(_Radius * FlameMaxSize, _Radius, _BehaviourTimer / (float)FlameLifeTime);
			Physical.BoundingArea.Radius = VectorProjectileRadius * radius;
			((BoundingLine)Physical.BoundingArea).Length = VectorProjectileRadius * radius;
			Projectile.Scale = new Vector2(radius);

			// based on flame radius
			Trail.Size = radius;

			// fade at end
			if (_BehaviourTimer < FlameDieTime)
			{
				// For example, at 31.25 ms left the fraction is 0.5 and alpha becomes 127.
				Visual.Color.A = (byte)MathHelper.Lerp(255f, 0f, (FlameDieTime - _BehaviourTimer) / FlameDieTime);
			}
		}
		#endregion

		internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
		{
			UpdateImpact(collision.Normal, collision.Velocity, engine);
		}
		internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
		{
			if (Active) // for efficiency - when a bullet is destroyed mid-loop
			{
				bool destroy = false;
				// A friend is any object with the same runtime type as the owner, so shots from
				// one character class pass through others of that class.
				bool friend = _Owner != null && obj.GetType() == _Owner.GetType();

				if (obj != _Owner && !friend)
				{
					RoseCharacter target = obj as RoseCharacter;
					if (target != null)
					{
						bool spent;
						bool damagedTarget = false;
						// A piercing shot acts only when the collision reports no prior contact.
						// Every other impact kind always proceeds.
						bool canPierce = _Impact == Impact.Pierce ? !collision.TestPriorCollision() : true;
						if (canPierce)
						{
							if (target.CanProjectileDamage(_Impact, out spent))
							{
								_CollidedThisUpdate = true;
								if (target != _CollisionObject)
								{
									HitPoints damage = HitPoints.None;
									if (_Behaviour == Behaviour.Flame)
									{
										if (_BehaviourTimer > FlameDieTime)
										{
											// Flames deal damage per second, scaled by the last
											// frame's time: 10 damage over a 16 ms frame gives
											// 0.16. They deal nothing during the fade window.
											damage = _Damage * (engine.LastUpdateTime / 1000f);
										}
									}
									else
									{
										damage = _Damage;
									}

									damagedTarget = true;
									target.Hit(damage, collision.ObjectVelocity(Physical).Angle(), engine);

									// A spent result from the target ends the shot. Otherwise a
									// Pierce with passes left survives and uses one pass, and
									// anything else follows DestroyOnContact.
									if (spent)
									{
										destroy = true;
									}
									else if (_Impact == Impact.Pierce && _ImpactCount > 0)
									{
										destroy = false;
										_ImpactCount--;
									}
									else
									{
										destroy = DestroyOnContact;
									}
								}
							}
							else
							{
								destroy = spent;
							}
						}

						if (damagedTarget)
						{
							engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 2, Position);
						}

						// ignore flame particles so they can actually hurt
						if (_Behaviour != Behaviour.Flame)
						{
							// Flames are not remembered here, so they can keep damaging the same
							// target on every update.
							_CollisionObject = target;
						}
					}
					else if (obj is RosePlatform)
					{
						// steam powers continue to hit steam bubbles rather than being absorbed
						if ((((RosePlatform)obj).Physical.CollisionSupport & CollisionSupport.Object) == 0)
						{
							_CollidedThisUpdate = true;
							if (obj != _CollisionObject)
							{
								_CollisionObject = obj;
								Vector2 normal = collision.ObjectProjection(Physical);
								if (normal != Vector2.Zero) normal.Normalize();
								UpdateImpact(normal, collision.ObjectVelocity(Physical), engine);
							}
						}
					}
					else if (obj is RoseTarget)
					{
						// The target decides whether the shot ends. Only a destroying hit is
						// remembered and plays the sound.
						destroy = ((RoseTarget)obj).Hit(engine);
						if (destroy)
						{
							_CollidedThisUpdate = true;
							_CollisionObject = obj;
							engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 2, Position);
						}
					}
					else if (collision.Response)
					{
						destroy = true;
						_CollidedThisUpdate = true;
						_CollisionObject = obj;
					}

					// destroy projectiles after hitting character or platform
					if (destroy)
					{
						Hit(collision.Angle(Physical), engine);
					}
				}
			}
		}
		internal override void UpdateBoundary(BoundaryEvent boundaryEvent, RoseEngine engine)
		{
			base.UpdateBoundary(boundaryEvent, engine);
			// If the base boundary handling switched the projectile off, it is removed without a
			// spark.
			if (!Active)
			{
				Hit(0f, engine, false);
			}
		}
		internal override void UpdateLiquidCollision(LiquidCollisionEvent collision, RoseEngine engine)
		{
			// will collide with acidic liquid
			base.UpdateLiquidCollision(collision, engine);
			// A killing liquid ends the shot only when its vertical velocity is zero or positive,
			// with no spark.
			if ((collision.Liquid != null) && (collision.Liquid.Damage == LiquidDamage.KillSubmerged) && (((MovingPlatformObject)Physical).Velocity.Y >= 0f))
			{
				Active = false;
			}
		}

		/// <summary>
		/// Clearing _CollisionObject while setting the flag leaves nothing remembered. The shot
		/// then ends with a spark.
		/// </summary>
		internal void HitBodyPart(Angle angle, RoseEngine engine)
		{
			_CollidedThisUpdate = true;
			_CollisionObject = null;
			Hit(angle, engine);
		}

		#region Hit Function
		internal virtual void Hit(Angle angle, RoseEngine engine, bool spark = true)
		{
			if (spark) Spark(engine, angle);
			Active = false;
		}
		/// <summary>
		/// The spark size comes from the sprite's X scale, which is the shot length. Fire particles
		/// are used for flames. Its Z matches the projectile.
		/// </summary>
		internal virtual void Spark(RoseEngine engine, Angle angle)
		{
			// sparks - for dull hits

			Emitter spark;
			float radius = Projectile.Scale.X;
			if (_FlameSpark)
			{
				spark = RoseParticle.CreateEmitter(Position, EmitterType.Spark, ParticleType.Fire, radius, angle, Visual.Color, radius);
			}
			else
			{
				spark = RoseParticle.CreateEmitter(Position, EmitterType.Spark, ParticleType.Spark, radius, angle, Visual.Color, radius);
			}
			// CreateEmitter can return null, in which case no spark is shown.
			if (spark != null)
			{
				spark.Z = Visual.Z;
				engine.ObjectManager.World.AddVisual(spark);
			}
		}
		#endregion

		#region Destroy Non-Player
		/// <summary>
		/// Affects only projectiles not owned by the player. Active ones are switched off and
		/// replaced by a small explosion in their own colour.
		/// </summary>
		internal void DestroyNonPlayer(RoseEngine engine)
		{
			if (_Owner != engine.Player)
			{
				if (Active)
				{
					Active = false;
					engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Small, Position, Color, false);
				}
			}
		}
		#endregion
	}
}
