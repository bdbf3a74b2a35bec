namespace Rasternauts.Engine
{
    using Calranix.BMaxStream;
    using Calranix.LanviVio;
    using AllaLin;
    using RenraLor;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    // A standard (or basic) turret in aRe:Volution.
    // They are the spaceships of the game, all owned by Colonel
    // Vorcado.
    internal class RoseStandardTurret : RoseTurret
    {
        /// <summary>
        /// Only given to the Destructible subtype, in the constructor and in Reset; other subtypes
        /// get HitPoints.Invincible.
        /// </summary>
        private const float CharHealth = 10; // Only destructible turrets have this amount of hit points.
        private const float CharVision = 225; // Sees you from 1/2 a screen away.
        /// <summary>
        /// 0.262 radians is about 15 degrees; Targeted fire mode fires only while the player is
        /// within this angle of the current orientation.
        /// </summary>
        private const float CharFireAngle = 0.262f; // 15 degrees.

        private const int CharTokens = 2; // Amount of tokens dropped.

        private static AnimTexture[] _Texture; // The textures used to represent the turret.
        private static BoundingArea _BoundArea; // The BoundingArea for all turrets.

        // Provides access to the turrets Orientation (angle).
        // It must be overridden because the turrets barrel also changes with the orientation.
        internal override Angle Orientation
        {
            get { return base.Orientation; }
            set
            {
                // Only firename turrets don't have a barrel.
                base.Orientation = value;
                // A fireball turret's Visual is a plain Composite whose slot 1 is an emitter, not
                // a sprite, so the Barrel cast would fail for it.
                if (Visual != null && _SubType != (byte)TurretType.Fireball)
                    Barrel.Rotation = value;

                if (Light != null)
                    ((Sprite)Light).Rotation = value;
            }
        }

        // Provides access to the turrets Barrel (sprite).
        internal Sprite Barrel
        {
            // Slot 1 of the composite is a barrel sprite for standard turrets; for fireball
            // turrets the same slot holds the Emitter.
            get { return ((CompositeSprite)Visual)[1]; }
            set { ((CompositeSprite)Visual)[1] = value; }
        }
        // Provides access to the turrets Dome (sprite).
        internal Sprite Dome
        {
            get { return ((CompositeSprite)Visual)[0]; }
            set { ((CompositeSprite)Visual)[0] = value; }
        }
        // Provides access to the turrets Emitter (sprite).
        internal Emitter Emitter
        {
            get { return (Emitter)((Composite<LanviVioObject>)Visual)[1]; }
            set { ((Composite<LanviVioObject>)Visual)[1] = value; }
        }

        // Constructor.
        internal RoseStandardTurret(TurretType turretType)
            : this(turretType, Angle.Up, 0)
        {
        }
        internal RoseStandardTurret(TurretType turretType, Angle orientation, int weaponType)
            : base(orientation)
        {
            // Prepare the weapon.
            _Weapon = new RoseWeapon(WeaponGroup.Vector, weaponType);
            // Store subtype identification.
            _SubType = (byte)turretType;
            // Every TurretType must set both Visual and Light here, because both are dereferenced
            // right after the switch.
            switch (turretType)
            {
                // Invincible.
                case TurretType.Invincible:
                    Visual = new CompositeSprite(_Texture[0]);
                    Visual.Color = Color.FromNonPremultiplied(255, 60, 0, 255);
                    Light = RoseLight.CreateLight(RoseLight.LightGraphics.Vector, RoseLight.LightType.Spotlight, RoseLight.LightSize.Large);
                    break;
                // Fireball.
                case TurretType.Fireball:
                    // No barrels, just a firey explosion look.
                    Composite<LanviVioObject> cmp = new Composite<LanviVioObject>(2);
                    Color c = new Color(255, 180, 0);
                    cmp.AddObject(new Sprite(_Texture[1], 0));
                    cmp.AddObject(RoseParticle.CreateEmitter(Vector2.Zero, EmitterType.Sun, ParticleType.Fire, 1.0f, Angle.Zero, c, CharRadius));
                    cmp.Color = c;
                    Visual = cmp;
                    Light = RoseLight.CreateLight(RoseLight.LightGraphics.Vector, RoseLight.LightType.Point, RoseLight.LightSize.Large);
                    // Only fireball turrets deal collision damage, 1 hit point per contact.
                    _CollisionDamage = new HitPoints(1);
                    break;
                // Destructible.
                case TurretType.Destructible:
                    Visual = new CompositeSprite(_Texture[0]);
                    Visual.Color = Color.FromNonPremultiplied(0, 120, 255, 255);
                    Light = RoseLight.CreateLight(RoseLight.LightGraphics.Vector, RoseLight.LightType.Spotlight, RoseLight.LightSize.Large);
                    break;
            }

            // The light always takes the turret's colour, so a colour change above carries over to
            // it.
            Light.Color = Visual.Color;
            Light.Mode = LanviVioObject.RenderMode.Light;

            SetZ(-21);
            Visual.BlendState = BlendState.Additive;
            Visual.Mode = LanviVioObject.RenderMode.Light;
            Physical.BoundingArea = _BoundArea;
            Physical.CollisionSupport = CollisionSupport.All;

            // Destructible turrets have health, invincible turrets don't.
            switch (turretType)
            {
                // Destructible is value 0, which is why Reset checks _SubType == 0.
                case TurretType.Destructible: _Health = new HitPoints(CharHealth); break;
                default: _Health = HitPoints.Invincible; break;
            }

            _TokensDropped = CharTokens;
        }

        // Loads content (graphics and sounds) for this class.
        internal static void LoadContent(ContentManager content)
        {
            // Set the bounding area, this won't change over the course of the game.
            _BoundArea = new BoundingCircle(CharRadius);
            // Load graphics for this class.
            // The subtype does change depending on the type of turret it is, but this doesn't affect the textures.
            _Texture = new AnimTexture[2];
            // Both textures share one animation file; only the image differs between the standard
            // and fireball looks.
            _Texture[0] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/turret.anim"), content.Load<Texture2D>("Graphics/Characters/Vectors/Turret"));
            _Texture[1] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/turret.anim"), content.Load<Texture2D>("Graphics/Characters/Vectors/Fireball Turret"));
        }

        // Updates the AI of the RoseStandardTurret.
        protected override void UpdateAI(int time, RoseEngine engine)
        {
            // Don't bother to do AI stuff if Shira's out of the focusing area.
            if (Physical.InFocus)
            {
                // ---Calculate distance to Shira and facing angle.---

                // First get the vector from the turret to Shira.
                Vector2 vector = Vector2.Subtract(engine.Player.Physical.Bound.Centre, Physical.Bound.Centre);
                // Aiming uses bound centres, so turret size does not shift the angle to the
                // player.
                Angle toShira = vector.Angle();
                // Work out if Shira is nearer than the visibility range.
                bool near = (vector.LengthSquared() <= _AimRangeSquared && Visual.Visible);
                // Work out if Shira is in the accepted angle range used by aiming.
                bool inRange = TestAngle(toShira);
                // Work out if Shira's inside the firing range angle.
                bool nearFiring = toShira.Near(_Orientation, CharFireAngle);


                // ---Calculate action.---

                // Work out the action by what type of firing the turret is supposed to do.
                ActionType action;
                switch (_FireType)
                {
                    case FireType.None: action = ActionType.Aim; break; // Don't fire.
                    case FireType.Continuous: action = ActionType.Fire; break; // Always fire.
                    // A negative fire timer means the pause between volleys has run out.
                    case FireType.Intervals: action = _FireTimer < 0 ? ActionType.Fire : ActionType.Aim; break; // Fire with pauses.
                    default: action = ActionType.Aim; break; // Should never get this one.
                }

                // Now check it's as it should be...
                if (action == ActionType.Fire)
                    // Check if certain fire type conditions are sufficiently met to determine the fire state.
                    switch (_FireMode)
                    {
                        case FireMode.Ranged:
                            action = (near && inRange) ? ActionType.Fire : ActionType.Aim;
                            break;
                        case FireMode.Targeted:
                            // Once a Targeted turret is firing it keeps firing even after the
                            // player leaves the firing cone, so a volley is not cut short.
                            action = (near && nearFiring) || _Action.ID == (int)ActionType.Fire ? ActionType.Fire : ActionType.Aim;
                            break;
                    }


                // ---Calculate aiming.---

                // Work out the current state.
                Angle state;
                // Don't bother aiming if the turret's attacking in random intervals.
                if (action != ActionType.Fire || _FireMode != FireMode.Targeted || _FireType != FireType.Intervals)
                {
                    switch (_AimMode)
                    {
                        case AimMode.None: state = _Orientation; break; // Don't aim.
                        case AimMode.Fixed: state = _DefaultOrientation; break; // Keep the same angle.
                        case AimMode.Target: state = toShira; break; // Target Shira.
                        case AimMode.Clockwise:
                        case AimMode.Anticlockwise:
                            // If the turret's on full rotation aiming, only update the angle if the rotation had just finished.
                            state = _RotateLock ? _RotateAngle : _Orientation; break;
                        default: state = _Orientation; break;
                    }
                    // However there should always be an immediate response if Shira is in the specified area and the turret targets her...
                    if (near && _AimReaction == AimReaction.Target)
                    {
                        // Snapping to the player clears the rotate lock, so a Clockwise or
                        // Anticlockwise turret does not resume a stale rotation.
                        state = toShira; _RotateLock = false;
                    }
                }
                else state = _Orientation;

                // Finally set the current action state.
                SetAction((int)action, state);
            }
        }

        // Resets the turret back to its maximum health (if destructible).
        internal override void Reset()
        {
            // Health is reset after base.Reset so the destructible value is the one that remains.
            base.Reset();

            if (_SubType == 0)
                _Health = new HitPoints(CharHealth);

            _Weapon.Reset();
        }

        // Loads a RoseStandardTurret from a stream. Subtype refers to where the turret is invincible, fireball or destructable.
        internal static RoseStandardTurret Load(BMaxStream stream, byte subType, Angle orientation)
        {
            // Get turret specification.
            RotateSpeed aimRotateSpeed = (RotateSpeed)stream.ReadByte();
            // Fields must be read in this exact order and width: seven bytes, three ints, then one
            // byte for the weapon.
            AimDirection aimDirection = (AimDirection)stream.ReadByte();
            AimRange aimRange = (AimRange)stream.ReadByte();
            AimMode aimMode = (AimMode)stream.ReadByte();
            AimReaction aimReaction = (AimReaction)stream.ReadByte();
            FireType fireType = (FireType)stream.ReadByte();
            FireMode fireMode = (FireMode)stream.ReadByte();
            // Fire interval.
            int lowerTimer = stream.ReadInt();
            int upperTimer = stream.ReadInt();
            int fireTiming = stream.ReadInt();
            // Type of weapon.
            byte weaponType = stream.ReadByte();

            // Build turret.
            RoseStandardTurret turret = new RoseStandardTurret((TurretType)subType, orientation, weaponType);
            // Characteristics and fire timing are applied after construction, overriding any
            // defaults the constructor set.
            turret.SetCharacteristics(aimRotateSpeed, aimRange, aimDirection, aimMode, aimReaction, fireType, fireMode);
            turret.SetFireTiming(lowerTimer, upperTimer, fireTiming);
            return turret;
        }

        // The different types of subordinate turrets.
        internal enum TurretType
        {
            Destructible = 0,
            Invincible = 1,
            Fireball = 2
        }
    }
}
