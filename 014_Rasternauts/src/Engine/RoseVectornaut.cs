/*
 * Runs a pooled enemy that stands or patrols until it notices the player, then moves according to
 * a chosen reaction, fires fireball volleys, charges and jump-kicks, and may float inside a bubble
 * that pops when hit. LoadContent must run before any instance exists: it loads the shared
 * texture, bounding shapes and action table, then builds the pool from which Get hands out
 * instances, each configured by Setup (directly, through SetupSpawn, or from a stream in Load).
 * UpdateAI picks an action from attack logic first and movement logic second, and UpdateAction
 * carries out the current action through the Action handlers. Static counters shared by every
 * instance limit how many shots all vectornauts together may fire per time window;
 * UpdateAttackTimers ticks them and ResetStatic restores them along with the token drop counter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.BMaxStream;
using Calranix.Action;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Calranix.Pool;

namespace Rasternauts.Engine
{
    /// <summary>
    /// Builds on RoseLand's physics, actions and damage handling. The physical object must be an
    /// AdvancedPlatformObject, because nearly every method casts Physical to it and uses the result
    /// without a null check.
    /// </summary>
    class RoseVectornaut : RoseLand
    {
        // Character movement
        const float CharTopSpeed = 3.0f;
        const float CharSprintSpeed = 7.0f;
        const float CharAcceleration = 8.0f;
        const float CharJumpHeight = 3.0f;

        /// <summary>
        /// Top speeds for ActionCharge: a normal Charge is capped at this value and FastCharge at
        /// CharSprintSpeed.
        /// </summary>
        const float CharChargeSpeed = 5.0f;
        const float CharHeavyTopSpeed = 2.0f;
        /// <summary>
        /// Bubble accelerations in units per second, applied in ActionBubbleFly and doubled there
        /// while the bubble is turning by more than 15 degrees.
        /// </summary>
        const float CharBubbleAcceleration = 2.0f;
        const float CharBubbleEvadeAcceleration = 3.0f;
        const float CharBubbleTopSpeed = 3.0f;
        /// <summary>
        /// Factor on the reflected velocity in UpdateTerrainCollision, so each bubble bounce keeps
        /// 95% of its speed.
        /// </summary>
        const float CharBubbleBounceSpeed = 0.95f;

        // HP levels
        const float HPWeakest = 0.1f;
        /// <summary>
        /// Setup and Reset give Heavy HPHeavy and SpecialAttack HPSpecial; every other kind,
        /// Bubblenaut included, gets HPWeakest.
        /// </summary>
        const float HPSpecial = 3.0f;
        const float HPHeavy = 6.0f;

        // Reeling
        const float ReelSpeed = 5.0f;
        const float ReelJumpVelocity = -8.0f; // For jump reel

        // Character Bound Sizes
        const float CharHeight = 1.5f;
        const float CharWidth = 1.0f;
        /// <summary>
        /// Dead bounds, which SetBounding picks when it is asked for BoundType.Dead while not in a
        /// bubble.
        /// </summary>
        const float CharDeadWidth = 1.625f;
        const float CharDeadHeight = 0.8125f;
        /// <summary>
        /// Radius of the circle stored at bound index 4, used for the whole time a vectornaut is
        /// bubbled.
        /// </summary>
        const float CharBubbleRadius = 1.0416666f;

        /// <summary>
        /// Scales the sprite and the fireball spawn offset for Heavy. LoadContent builds the heavy
        /// bounding boxes with a literal 1.5, so a change here must be matched there.
        /// </summary>
        const float CharHeavyScale = 1.5f;

        /// <summary>
        /// Capacity handed to the pool in LoadContent; Get and Load both handle a null from the
        /// pool.
        /// </summary>
        const int PoolSize = 200;

        #region Static Members

        static AnimTexture _Texture;
        static Pool<RoseVectornaut> _Pool;

        static Dictionary<String, int> _ActionNames;

        /// <summary>
        /// Shared table of vectornaut-only actions keyed by VectorAction value. CreateActions
        /// clears and refills it, and GetAction checks it before falling back to the base class.
        /// </summary>
        static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();

        #endregion // Static Member

        /// <summary>
        /// The HP the Vectornaut starts with
        /// </summary>
        const int HPStandard = 2;

        /// <summary>
        /// Setup copies one of these into _TokensDropped; Kill only advances the shared token
        /// counter for kinds holding NormalDropped.
        /// </summary>
        const int HeavyDropped = 3;
        const int SpecialDropped = 1;
        const int NormalDropped = 0;

        /// <summary>
        /// After ResetStatic the counter starts at NormalCounterStart (1), so the first qualifying
        /// kill drops a token and every third one after that does, because the counter is then
        /// refilled to 3.
        /// </summary>
        const int NormalCounter = 3;
        const int NormalCounterStart = 1;

        /// <summary>
        /// Pause a patrolling vectornaut makes at a wall or ledge before turning; it is stored in
        /// _AttackTimer, and Update flags the turn when that timer runs out.
        /// </summary>
        const int IdleTurnTimer = 2000;

        /// <summary>
        /// The angle around which dozy vectors will turn to face when the player is approaching
        /// </summary>
        const float DozyAngleRange = 30.0f;

        /// <summary>
        /// The distance away a dozy vector must stand to be considered using its eyes
        /// </summary>
        const float DozyDistanceSquared = 8.0f * 8.0f;

        /// <summary>
        /// The timer between starting a death animation and killing the object
        /// </summary>
        const int VectornautDeathTimer = 1500;

        // Attack times
        const int AttackRate = 3000;
        /// <summary>
        /// Gap between shots inside a volley; after the last shot UpdateAttackAI waits AttackRate
        /// instead.
        /// </summary>
        const int RapidAttackRate = 500; // Attack rate between shots of a rapid fireball
        /// <summary>
        /// BecomeAlert waits 2000 plus a random offset in roughly -1000 to 1000 before the first
        /// shot; a declined attack waits (2000 plus an offset in roughly -1000 to 0) halved, about
        /// 500 to 1000.
        /// </summary>
        const int AttackRateAverageStart = 2000; // The average value of the vectornaut's attack rate
        const int AttackRateVariance = 1000; // The amount the vectornaut's attack rate can vary by

        /// <summary>
        /// ResetGlobalAttacks scales the limit by difficulty within this window: Normal allows 2
        /// shots, Hard 3 and Extreme 4, shared by all vectornauts.
        /// </summary>
        const int GlobalAttackTime = 3000; // The global time limit on attacks
        const int GlobalAttackLimit = 3; // The total number of attacks that can be made within the time above
        const int SimultaneousAttackTime = 333; // The minimum time between attacks between multiple Vectornauts
        /// <summary>
        /// Extreme raises this to 2 in ResetSimultaneousAttacks; other difficulties keep 1.
        /// </summary>
        const int SimultaneousAttackLimit = 1; // The numer of simultaneous attacks that may take place at any given time

        /// <summary>
        /// Shots per volley; Setup uses RapidFireballs only for RapidFireball and NormalFireballs
        /// for every other type.
        /// </summary>
        const int NormalFireballs = 1;
        const int RapidFireballs = 5;

        // AI Parameters
        const float BackAwayMinDist = CharWidth * 3.0f;
        /// <summary>
        /// The BackAway reaction stands still when farther than BackAwayMaxDist, backs off when
        /// nearer, and runs when nearer than BackAwayMinDist; on walls the same limits decide when
        /// to land or watch mesh edges.
        /// </summary>
        const float BackAwayMaxDist = CharWidth * 8.0f;
        /// <summary>
        /// Cautious keeps horizontal distance between 8 and 10 widths: nearer it backs off, farther
        /// it walks closer, in between it stands.
        /// </summary>
        const float CautiousMinDist = CharWidth * 8.0f;
        const float CautiousMaxDist = CharWidth * 10.0f;
        /// <summary>
        /// Approach walks toward the player until within this horizontal distance, then stands.
        /// </summary>
        const float ApproachMinDist = CharWidth * 3.0f;

        /// <summary>
        /// Charging starts when the player is at least ChargeMinDistX away horizontally or within
        /// ChargeMaxDistY vertically; either condition is enough.
        /// </summary>
        const float ChargeMaxDistY = CharHeight;
        const float ChargeMinDistX = CharWidth * 6.0f;

        const float ArcFireballLift = 45.0f; // Angle to lift Arc Fireball by

        /// <summary>
        /// Added along the aim angle to the fireball spawn point in ThrowFireball.
        /// </summary>
        const float FireballSpawnDist = CharWidth * 0.5f; // Distance away from origin the fireball spawns

        /// <summary>
        /// Kick range box used by CanUseKickAttack; MeleeDistY also raises the bubble circle's
        /// centre and the fireball spawn point.
        /// </summary>
        const float MeleeDistX = CharWidth * 3.0f;
        const float MeleeDistY = CharHeight * 0.5f;

        /// <summary>
        /// KickDistX is the horizontal range at which a leaping vectornaut begins the kick;
        /// KickTime is how long the JumpKick action is held once begun.
        /// </summary>
        const float KickDistX = CharWidth;
        const int KickTime = 500;

        const float MeleeOffsetX = CharWidth * 0.375f;
        const float MeleeOffsetY = CharWidth * 0.375f;

        // Vectornaut Bubble
        const float BubbleMinDistanceSquared = 7.0f * 7.0f;

        /// <summary>
        /// Pi/9 radians, 20 degrees; the amount the retreat direction wavers when a bubbled
        /// vectornaut is too close to the player.
        /// </summary>
        const double RandomAngleModifier = Math.PI / 9;

        // For Bubbles
        const float BubblePopSpeed = 4.0f;

        // Death angle
        const float AboveAngleRange = 45.0f;

        /// <summary>
        /// Load casts raw stream bytes to this enum, so its numeric order must match the stored
        /// data.
        /// </summary>
        internal enum Alertness
        {
            Alert,
            Dozy,
        }

        /// <summary>
        /// Read from a stream byte in Load, so the numeric values are part of the stored format.
        /// </summary>
        internal enum IdleBehaviour
        {
            Stand,
            Patrolling,
        }

        /// <summary>
        /// Both SetupSpawn (preset / 10) and Load cast integers to this enum, so reordering it
        /// changes spawned behaviour; for example 3 is Approach.
        /// </summary>
        internal enum Reaction
        {
            Stand,
            Flee,
            BackAway,
            Approach,
            Charge,
            FastCharge,
            Cautious,
        }

        /// <summary>
        /// Charging is entered from UpdateMovementAI, Kicking from UpdateAttackAI, and Kicking
        /// returns to None once the vectornaut touches a floor or wall again.
        /// </summary>
        protected enum AttackState
        {
            None,
            Kicking,
            Charging,
        }

        protected enum VectorAction
        {
            Charge = 100,
            FastCharge = 101,
            BackAway = 102,
            Fireball = 103,
            ArcFireball = 104,
            JumpKick = 105,
            BubbleFly = 106,
            BubbleEvade = 107,
            BubblePop = 108,
            React = 109
        }

        /// <summary>
        /// Body-layer animation IDs; ThrowFireball chooses among the first three by platform mode
        /// and ActionJumpKick plays the last.
        /// </summary>
        protected enum VectorAnim
        {
            Fireball = 101,
            JumpFireball = 102,
            ClimbFireball = 103,
            JumpKick = 104
        }

        /// <summary>
        /// Animation IDs for the eye layer, set through SetEyeAnimation.
        /// </summary>
        internal enum VectorEyes
        {
            Neutral = 201,
            Angry,
            Afraid
        }

        /// <summary>
        /// Stored as the byte _SubType, which SetBounding, UpdateColor, Reset and
        /// CanProjectileDamage all switch on.
        /// </summary>
        internal enum VectornautType
        {
            Vectornaut,
            Heavy,
            SpecialAttack,
            Bubblenaut
        }

        /// <summary>
        /// The numeric values matter: SetupSpawn reads preset % 10 as this type, and ThrowFireball
        /// passes the value minus one as the weapon upgrade level.
        /// </summary>
        internal enum FireballType
        {
            None = 0,
            Fireball = 1,
            ArcFireball = 2,
            BigFireball = 3,
            SpreadFireball = 4,
            RapidFireball = 5,
        }

        /// <summary>
        /// ThrowFireball moves Preparing to Ready when it computes the fire time, then Ready to
        /// Fired when that time passes; any call with fire false returns it to Preparing.
        /// </summary>
        protected enum FireballState
        {
            Preparing,
            Ready,
            Fired
        }

        // ***** Vectornaut Members *****

        private IdleBehaviour _IdleBehaviour = IdleBehaviour.Stand;
        /// <summary>
        /// Dozy vectornauts only wake when the player is in front of them and visible, or close by
        /// in any direction; Alert ones wake as soon as they are visible.
        /// </summary>
        private Alertness _Alertness = Alertness.Alert;
        private Reaction _Reaction; // How the Vectornaut reacts to the player

        /// <summary>
        /// Five shared shapes: 0 stand, 1 dead, 2 heavy stand, 3 heavy dead, 4 bubble circle;
        /// SetBounding relies on this layout.
        /// </summary>
        private static BoundingArea[] _BoundArea;

        // Our attack types

        private FireballType _FireballType;
        private FireballState _FireballState = FireballState.Preparing;
        private AttackState _AttackState = AttackState.None;

        /// <summary>
        /// Elapsed action time after which the pending fireball is released, set when the state
        /// moves to Ready.
        /// </summary>
        private int _FireballTime;
        private int _MaxFireballs = 0;
        /// <summary>
        /// Counts down within a volley; while it is below _MaxFireballs a volley is under way and
        /// UpdateAttackAI keeps firing regardless of the shared limits.
        /// </summary>
        private int _FireballsRemaining = 0;
        /// <summary>
        /// Serves two roles: delay before the next attack once alert, and the patrol pause before
        /// turning while idle.
        /// </summary>
        private int _AttackTimer = 0; // Timer from last attack action

        /// <summary>
        /// Counts down in Update while it is zero or more, so it ends slightly negative and stops
        /// there until a kick sets it again.
        /// </summary>
        private int _KickTimer = 0;

        // Attack types

        private bool _OffScreenAttack = false;

        /// <summary>
        /// The orientation of the Vectornaut according to its character visual.
        /// </summary>
        internal override Angle Orientation
        {
            get
            {
                return base.Orientation;
            }
            set
            {
                // Writes the field and mirrors the value onto the sprite; code that writes
                // _Orientation directly, as patrol turning and BecomeAlert do, does not pass
                // through this setter.
                _Orientation = value;

                if (Visual != null)
                    ((CompositeSprite) Visual).Orientation = value;
            }
        }

        /// <summary>
        /// Cleared by BecomeAlert and Kill, and set again by Initialise and Reset; while it is true
        /// UpdateAI only runs the idle logic.
        /// </summary>
        private bool _Idle = true;     // Is the Vectornaut not reacting to the player
        /// <summary>
        /// Set by Update when the patrol pause in _AttackTimer runs out; the next idle floor update
        /// reverses orientation and clears it.
        /// </summary>
        private bool _Turn = false;    // Is the Vectornaut turning back to the other side
        private bool _InBubble;         // Has the Vectornaut been put into a bubble

        /// <summary>
        /// Kept so ThrowFireball can scale the spawn offset for Heavy.
        /// </summary>
        private float _Scale = 1.0f;

        #region Global Attack Members

        /// <summary>
        /// These four counters are static, so all vectornauts share one shot budget; CanAttack
        /// reads them and ReportAttack spends them.
        /// </summary>
        private static int _GlobalAttackTimer;           // Counts down the Global Attack time
        private static int _GlobalAttacks;               // Total number of attacks that can take place

        private static int _SimultaneousAttackTimer;     // Counts down the Simultaneous Attack
        private static int _SimultaneousAttacks;         // Number of Simultaneous attack limits remaining

        #endregion 

        /// <summary>
        /// Fires the projectiles in ThrowFireball, and UpdateWeapon advances it each update.
        /// </summary>
        private RoseWeapon _Weapon;

        /// <summary>
        /// Static and shared by all vectornauts, so token drops are counted across every normal
        /// kill in the level.
        /// </summary>
        private static int _TokenCounter = NormalCounter;

        public RoseVectornaut()
        {
            // The cast assumes the base class created an AdvancedPlatformObject; ap is used below
            // without a check.
            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            // Reads the static _Texture, so LoadContent must have run first. The sprite's layer 0
            // takes body animations, layer 1 the eyes, and layer 2 is the bubble, shown only while
            // bubbled.
            Visual = new CompositeSprite(_Texture, BlendState.Additive, SamplerState.LinearClamp);
            Visual.Color = new Color(0, 255, 255);
            Visual.Mode = LanviVioObject.RenderMode.Object;

            // Damage dealt to the player on contact.
            _CollisionDamage = new HitPoints(1.0f);

            ap.WorldBoundary = PlatformBoundary.Horizontal;
            ap.CarrierSupport = CarrierSupport.Carried;
            ap.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Report;

            // Reads the static _BoundArea, which LoadContent fills before it creates the pool, so
            // any instance the pool builds finds the shapes ready.
            ap.BoundingArea = _BoundArea[0];

            _Weapon = new RoseWeapon(WeaponGroup.Vector, 9, 0);
            _Weapon.ForceFlameSpark = true;

            SetZ(-28);
        }

        // The setup is the general creation of it
        private void Setup(VectornautType vectornautType,
                            IdleBehaviour behaviour,
                            Alertness alertness,
                            Reaction reaction,
                            FireballType fireball)
        {
            // Get calls this after Initialise, and Load and SetupSpawn call it again, so every
            // field it controls is rewritten on each call. _SubType is set first because SetBubble
            // and UpdateColor below read it.
            _SubType = (byte)vectornautType;
            float health = HPWeakest;
            int fireballs = NormalFireballs;
            float scale = 1.0f;
            _ReelWhenHit = true;
            bool bubble = false;

            // Defaults are applied for every kind first; only Heavy overrides them with a lower
            // top speed.
            SetCharacteristics(true, CharTopSpeed, CharSprintSpeed, CharAcceleration, CharJumpHeight);
            
            switch (vectornautType)
            {
                case VectornautType.Vectornaut:
                    // Plain vectornauts keep at most a simple fireball: a request for
                    // SpreadFireball (4) becomes Fireball (1), while None (0) stays None.
                    if (fireball > FireballType.Fireball)
                    { 
                        fireball = FireballType.Fireball;
                    }

                    _TokensDropped = NormalDropped;

                    break;
                case VectornautType.Heavy:
                    // Heavy ignores the requested alertness, reaction and fireball, and always
                    // wakes dozy, approaches and throws big fireballs.
                    alertness = Alertness.Dozy;
                    reaction = Reaction.Approach;
                    fireball = FireballType.BigFireball;
                    health = HPHeavy;
                    scale = CharHeavyScale;

                    SetCharacteristics(true, CharHeavyTopSpeed, CharSprintSpeed, CharAcceleration, CharJumpHeight);
                    _ReelWhenHit = false; // Heavy vectornaut will not reel from attack

                    _TokensDropped = HeavyDropped;

                    break;
                case VectornautType.SpecialAttack:
                    alertness = Alertness.Alert;
                    reaction = Reaction.Cautious;
                    health = HPSpecial;

                    // SpecialAttack keeps Big, Spread and Rapid, but turns None or ArcFireball
                    // into a plain Fireball.
                    if (fireball == FireballType.None || fireball == FireballType.ArcFireball)
                    {
                        fireball = FireballType.Fireball;
                    }

                    _TokensDropped = SpecialDropped;

                    break;
                case VectornautType.Bubblenaut:
                    alertness = Alertness.Alert;
                    fireball = FireballType.Fireball;
                    bubble = true;
                    // Bubblenauts skip the idle phase and start alert.
                    _Idle = false;

                    _TokensDropped = NormalDropped;

                    break;
            }

            _IdleBehaviour = behaviour;
            _Alertness = alertness;
            _Reaction = reaction;
            _FireballType = fireball;

            // Only the rapid type fires volleys; for example a volley of 5 shots spaced by
            // RapidAttackRate.
            if (fireball == FireballType.RapidFireball)
            {
                fireballs = RapidFireballs;
            }

            _FireballsRemaining = fireballs;
            _MaxFireballs = fireballs;

            _Health = new HitPoints(health);

            ((CompositeSprite)Visual).SetScale(new Vector2(scale));

            _Scale = scale;

            // Must follow the _SubType assignment, because SetBubble picks bounds through
            // SetBounding, which checks the subtype for Heavy.
            SetBubble(bubble);

            // Runs last because the colour depends on both _SubType and the final _FireballType.
            UpdateColor();
        }

        internal void SetupSpawn(int preset)
        {
            // The preset packs reaction in the tens digit and fireball type in the units digit;
            // for example 34 gives Reaction 3 (Approach) and FireballType 4 (SpreadFireball),
            // which Setup then clamps to Fireball for a plain Vectornaut.
            _Reaction = (Reaction)(preset / 10);
            FireballType fireball = (FireballType)(preset % 10);

            // Runs before Setup, so it sees the previous _Alertness and the new _Reaction. It
            // clears _Idle, which Setup leaves alone except for bubblenauts, so spawned
            // vectornauts begin already alert.
            BecomeAlert(_Orientation);

            Setup((VectornautType)_SubType, IdleBehaviour.Patrolling, Alertness.Alert, _Reaction, fireball);

            Physical.FocusRules = FocusRules.Remove;
        }

        internal override void UpdateColor()
        {
            // Colour comes from the kind; SpecialAttack instead takes its colour from its fireball
            // type, and anything unmatched falls back to the default.
            switch ((VectornautType)_SubType)
            {
                default:
                    Visual.Color = new Color(0, 127, 255);
                    break;
                case VectornautType.Heavy:
                    Visual.Color = new Color(255, 127, 0);
                    break;
                case VectornautType.SpecialAttack:
                    switch (_FireballType)
                    {
                        case FireballType.Fireball:
                        case FireballType.ArcFireball:
                            Visual.Color = new Color(143, 0, 255);
                            break;
                        case FireballType.BigFireball:
                            Visual.Color = new Color(255, 127, 0);
                            break;
                        case FireballType.SpreadFireball:
                            Visual.Color = new Color(0, 255, 0);
                            break;
                        case FireballType.RapidFireball:
                            Visual.Color = new Color(255, 255, 0);
                            break;
                        default:
                            Visual.Color = new Color(0, 127, 255);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets a Vectornaut with the specified behaviours
        /// </summary>
        public static RoseVectornaut Get(
            VectornautType vectornautType,
            IdleBehaviour behaviour,
            Alertness alertness,
            Reaction reaction,
            FireballType attack)
        {
            // The pool can return null, in which case nothing is set up and the null is passed to
            // the caller.
            RoseVectornaut vectornaut = _Pool.Get();

            if (vectornaut != null)
            {
                // Initialise returns the instance to a standing, idle, non-attacking state before
                // Setup applies the requested kind.
                vectornaut.Initialise();

                vectornaut.Setup(vectornautType,
                                 behaviour,
                                 alertness,
                                 reaction,
                                 attack);
            }

            return vectornaut;
        }

        public static RoseVectornaut Get(VectornautType type)
        {
            // Default profile: standing, alert, no reaction movement, single fireballs; Setup's
            // per-kind rules may still override these.
            return Get(type, IdleBehaviour.Stand, Alertness.Alert, Reaction.Stand, FireballType.Fireball);
        }

        public override void Return()
        {
            // The base class releases its own state before the instance goes back to the pool for
            // reuse.
            base.Return();
            _Pool.Return(this);
        }

        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }

        public override void Initialise()
        {
            // Besides standing, this clears any kick or charge state and the pending off-screen
            // shot, and makes the instance idle again.
            base.Initialise();

            // Set to standing
            SetAction((int)ActionType.Stand);
            _AttackState = AttackState.None;
            _OffScreenAttack = false;

            _Idle = true;
        }

        internal static void LoadContent(ContentManager content)
        {
            // Loads the animation data and the texture into the single texture shared by all
            // instances.
            _Texture = AnimTexture.Load(
                TitleContainer.OpenStream("Data/Animations/vectornaut.anim"),
                content.Load<Texture2D>("Graphics/Characters/Vectors/Vectornaut"));

            // Index layout must match SetBounding: stand and dead pairs for normal and heavy, then
            // the bubble circle.
            _BoundArea = new BoundingArea[5];

            _BoundArea[0] = new BoundingRect(CharWidth, CharHeight, BoundingAutoHandle.Centre);
            _BoundArea[1] = new BoundingRect(CharDeadWidth, CharDeadHeight, BoundingAutoHandle.Centre);
            _BoundArea[2] = new BoundingRect(CharWidth*1.5f, CharHeight*1.5f, BoundingAutoHandle.Centre); // Heavy
            _BoundArea[3] = new BoundingRect(CharDeadWidth*1.5f, CharDeadHeight*1.5f, BoundingAutoHandle.Centre); // Heavy
            // The circle is offset by MeleeDistY from the origin, so the bubble sits off-centre
            // from the body.
            _BoundArea[4] = new BoundingCircle(CharBubbleRadius, new Vector2(0, MeleeDistY)); // Bubble

            // The action table is filled before the pool is created, so no instance can exist
            // without its actions.
            CreateActions();
            _Pool = new Pool<RoseVectornaut>(PoolSize, true, true, true);
        }

        // We need to override this because for some vectornauts we change
        // the bounding area indexes
        protected override void SetBounding(BoundType boundType)
        {
            // Example: a Heavy asked for Dead bounds gets index 2 + 1 = 3; a bubbled vectornaut
            // gets 4 whatever type is asked for.
            int boundIndex = 0;
            
            if (_InBubble)
            {
                boundIndex = 4;
            }
            else
            {
                if (_SubType == (int)VectornautType.Heavy)
                    boundIndex = 2;

                if (boundType == BoundType.Dead)
                    boundIndex += 1;
            }

            Physical.BoundingArea = _BoundArea[boundIndex];
        }

        private void SetBubble(bool inBubble)
        {
            // Bubbled vectornauts float, so gravity and terrain sensors are turned off;
            // UpdateTerrainCollision then bounces them instead.
            _InBubble = inBubble;

            SetBounding(BoundType.Stand);

            ((CompositeSprite)Visual)[2].Hidden = !inBubble;

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;
            physical.UseGravity = !inBubble;
            physical.UseTerrainSensors = !inBubble;
        }

        internal override ActionSequence GetAction(int actionID)
        {
            ActionSequence action;
            // Vectornaut actions come from the shared table; any other ID, such as the base Stand
            // or Fall, falls through to the base class.
            _Actions.TryGetValue(actionID, out action);

            if (action == null)
            {
                action = base.GetAction(actionID);
            }

            return action;
        }
         
        /// <summary>
        /// Create a list of actions this character can di
        /// </summary>
        private static void CreateActions()
        {
            // Clearing first matters because Dictionary.Add throws on a duplicate key if
            // LoadContent runs more than once.
            _Actions.Clear();

            // Vectornaut specific
            _Actions.Add((int)RoseVectornaut.VectorAction.Fireball, new ActionSequence(
                (int)RoseVectornaut.VectorAction.Fireball,
                ActionMode.Timed,
                ActionState.BeforeEnd,
                175,
                175));
            _Actions.Add((int)RoseVectornaut.VectorAction.ArcFireball, new ActionSequence(
                (int)RoseVectornaut.VectorAction.ArcFireball,
                ActionMode.Timed,
                ActionState.BeforeEnd,
                175,
                175));
            // Continuous actions are carried out each update by the handlers in UpdateAction for
            // as long as they stay set.
            _Actions.Add((int)RoseVectornaut.VectorAction.Charge, new ActionSequence(
                (int)RoseVectornaut.VectorAction.Charge,
                ActionMode.Continuous));
            _Actions.Add((int)RoseVectornaut.VectorAction.FastCharge, new ActionSequence(
                (int)RoseVectornaut.VectorAction.FastCharge,
                ActionMode.Continuous));
            _Actions.Add((int)RoseVectornaut.VectorAction.BackAway, new ActionSequence(
                (int)RoseVectornaut.VectorAction.BackAway,
                ActionMode.Continuous));
            _Actions.Add((int)RoseVectornaut.VectorAction.JumpKick, new ActionSequence(
                (int)RoseVectornaut.VectorAction.JumpKick,
                ActionMode.Continuous));
            _Actions.Add((int)RoseVectornaut.VectorAction.BubbleFly, new ActionSequence(
                (int)RoseVectornaut.VectorAction.BubbleFly,
                ActionMode.Continuous));
            _Actions.Add((int)RoseVectornaut.VectorAction.BubbleEvade, new ActionSequence(
                (int)RoseVectornaut.VectorAction.BubbleEvade,
                ActionMode.Continuous));
            // BubblePop is timed so it reaches its later states, where UpdateAction calls
            // ActionBubblePop once to burst the bubble.
            _Actions.Add((int)RoseVectornaut.VectorAction.BubblePop, new ActionSequence(
                (int)RoseVectornaut.VectorAction.BubblePop,
                ActionMode.Timed,
                ActionState.BeforeEnd,
                1,
                0));
            // The startle jump after waking lasts VectornautDeathTimer, and ActionReact lands or
            // falls the vectornaut once the action has started.
            _Actions.Add((int)RoseVectornaut.VectorAction.React, new ActionSequence(
                (int)RoseVectornaut.VectorAction.React,
                ActionMode.Timed,
                ActionState.BeforeEnd,
                VectornautDeathTimer,
                0));

            _ActionNames = EnumExtension.GetNamesDictionary<VectorAction>();
        }

        /// <summary>
        /// Body animations always go to layer 0, leaving the eyes on layer 1 untouched.
        /// </summary>
        protected override void SetAnimation(int animID, bool restart = false, int time = 0)
        {
            ((CompositeSprite)Visual)[0].SetAnimation(animID, restart, time);
        }

        /// <summary>
        /// Eye expression is separate from the body animation, so the AI can change mood without
        /// restarting movement.
        /// </summary>
        private void SetEyeAnimation(VectorEyes eyes)
        {
            ((CompositeSprite)Visual)[1].SetAnimation((int)eyes);
        }

        /// <summary>
        /// Update what action we should be doing
        /// </summary>
        protected override void UpdateAI(int time, RoseEngine engine)
        {
            // Set direction to player
            Vector2 playerPos = engine.Player.Physical.Bound.Centre;
            // Offset from this vectornaut's centre to the player's centre; its X and Y drive the
            // distance checks in the attack and movement logic.
            Vector2 playerDist = playerPos - Physical.Bound.Centre;

            Angle playerAngle = Physical.Bound.Centre.AngleAToB(playerPos);

            // When off the title-safe area and the player is within 45 degrees of straight down
            // from it, the vectornaut only settles (stands, lands or falls) and skips both idle
            // and alert logic.
            if (!Visual.TitleSafeVisible && playerAngle.Near(Angle.Down, Angle.FromDegrees(AboveAngleRange)))
            {
                // Only interruptible or absent actions are replaced, so a timed action such as a
                // fireball or React plays out first.
                if (_Action == null || _Action.CanInterrupt)
                {
                    AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

                    int action;

                    switch (ap.PlatformMode)
                    {
                        case PlatformMode.Floor:
                            action = (int)ActionType.Stand;
                            break;
                        case PlatformMode.Climbing:
                            action = (int)ActionType.Land;
                            break;
                        case PlatformMode.None:
                        default:
                            // In mid-air, land when a mesh is near below, otherwise keep falling.
                            if (ap.NearbyMesh == NearbyMesh.Below)
                            {
                                action = (int)ActionType.Land;
                            }
                            else
                            {
                                action = (int)ActionType.Fall;
                            }
                            break;
                    }

                    SetAction(action, Orientation);
                }
                return;
            }

            // Only left or right, from the horizontal positions; used wherever the vectornaut
            // should face the player along the floor.
            Angle facingAngle = playerPos.X > this.Position.X ? Angle.Right : Angle.Left;

            // Are we currently dozing?
            if (_Idle)
            {
                UpdateIdleAI(engine, facingAngle);
            }
            else // We've become alert
            {
                if (_Action == null || _Action.CanInterrupt)
                {
                    // A bubbled vectornaut is forced off any platform so the air branch of
                    // movement handles it.
                    if (_InBubble)
                    {
                        AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;
                        ap.PlatformMode = PlatformMode.None;
                    }

                    AdvancedPlatformObject playerAdvancedPhysical = engine.Player.Physical as AdvancedPlatformObject;
                    // Attack logic runs first; movement is only chosen when it set no action, so
                    // an attack always takes priority over walking.
                    if (!UpdateAttackAI(playerDist, playerAngle, facingAngle, playerAdvancedPhysical.PlatformMode))
                    {
                        // Do movement
                        UpdateMovementAI(playerPos, playerDist, playerAngle, facingAngle);
                    }
                }
            }
        }

        private void UpdateIdleAI(RoseEngine engine, Angle playerDirection)
        {
            // The eyes are reset to neutral on every idle update.
            SetEyeAnimation(VectorEyes.Neutral);

            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            // Should we Become Alert?
            bool becomeAlert = false;
            bool waitForView = false;

            switch (_Alertness)
            {
                // Alert vectornauts only wait to be seen.
                case Alertness.Alert: // Always alert
                    waitForView = true;
                    break;
                case Alertness.Dozy:
                    // Dozy vectornauts wake through view if the player is within 30 degrees of
                    // where they face, or at once if the player is elsewhere but within 8 units.
                    Vector2 playerDist = engine.Player.Physical.Bound.Centre - Physical.Bound.Centre;
                    Angle playerAngle = playerDist.Angle();

                    // Is the player directly in front of us
                    if (playerAngle.Near(_Orientation, Angle.FromDegrees(DozyAngleRange)))
                    {
                        waitForView = true;
                    }
                    else if (playerDist.LengthSquared() <= DozyDistanceSquared)
                    {
                        becomeAlert = true;
                    }
                    break;
            }

            if (waitForView)
            {
                // Stand, Approach and the charges wake when merely visible; the other reactions
                // wait until the sprite is within the title-safe area.
                switch (_Reaction)
                {
                    case Reaction.Stand:
                    case Reaction.Approach:
                    case Reaction.Charge:
                    case Reaction.FastCharge:
                        becomeAlert = Visual.Visible;
                        break;
                    default:
                        if (Visual.TitleSafeVisible)
                            becomeAlert = true;
                        break;
                }
            }

        

            if (becomeAlert)
            {
                BecomeAlert(playerDirection);
            }
            else
            {
                // Patrolling only happens on a floor; in the air or on a wall the idle vectornaut
                // lands or climbs instead.
                if (ap.PlatformMode == PlatformMode.Floor)
                {
                    switch (_IdleBehaviour)
                    {
                        default:
                            break;
                        case IdleBehaviour.Stand:
                            SetAction((int)ActionType.Stand, Orientation, true);
                            break;
                        case IdleBehaviour.Patrolling:
                            ActionType patrolAction;

                            // While the patrol pause in _AttackTimer is running it stands; Update
                            // sets _Turn once that pause expires.
                            if (_AttackTimer > 0)
                            {
                                patrolAction = ActionType.Stand;
                            }
                            else if (_Turn)
                            {
                                // Turn around
                                _Orientation.Reverse();
                                _Turn = false;
                                _AttackTimer = 0;

                                patrolAction = ActionType.Move;
                            }
                            else if (!CanWalk(_Orientation, false))
                            {
                                // Blocked by a wall or ledge: stop, zero floor speed and start the
                                // pause that leads to a turn.
                                _AttackTimer = IdleTurnTimer;
                                patrolAction = ActionType.Stand;
                                ap.FloorVelocity = 0;
                            }
                            else
                            {
                                patrolAction = ActionType.Move;
                            }

                            SetAction((int)patrolAction, _Orientation);
                            break;
                    }
                }
                else if (ap.NearbyMesh != NearbyMesh.None)
                {
                    if (_IdleBehaviour == IdleBehaviour.Stand)
                    {
                        SetAction((int)ActionType.Land, _Orientation);
                    }
                    else
                    {
                        // Non-standing idlers climb toward the player's centre.
                        Angle angleAtPlayer = ap.Bound.Centre.AngleAToB(engine.Player.Physical.Bound.Centre);
                        SetAction((int)ActionType.Climb, angleAtPlayer);
                    }
                }
            }
        }

        private bool UpdateAttackAI(Vector2 playerDist, Angle playerAngle, Angle playerDirection, PlatformMode playerMode)
        {
            int action = -1;
            // Defaults to the current orientation; the branches below replace it when an attack
            // needs to face the player.
            Angle facing = _Orientation;

            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            // Being seen arms one off-screen shot, which is cleared again when an attack is fired.
            if (Visual.TitleSafeVisible)
            {
                _OffScreenAttack = true;
            }

            switch (_AttackState)
            {
                case AttackState.Kicking:
                    // Touching a floor or wall ends the kick and returns to normal attack logic.
                    if (ap.PlatformMode != PlatformMode.None)
                    {
                        _KickTimer = 0;
                        _AttackState = AttackState.None;
                    }
                    else if (_KickTimer > 0)
                    {
                        action = (int)VectorAction.JumpKick;
                    }
                    else if (Math.Abs(playerDist.X) <= KickDistX)
                    {
                        // Start kicking
                        _KickTimer = KickTime;
                        action = (int)VectorAction.JumpKick;
                    }
                    else
                    {
                        action = (int)ActionType.Leap;
                    }

                    // Still wait before we attack again
                    _AttackTimer = AttackRate;

                    break;
                case AttackState.Charging:
                    // A charge that reaches kick range switches to kicking; from a wall it first
                    // wall-jumps toward the player.
                    if (CanUseKickAttack(playerDist))
                    {
                        // Kick
                        _AttackState = AttackState.Kicking;
                        _KickTimer = 0;

                        if (ap.PlatformMode == PlatformMode.Climbing)
                        {
                            // Jump off wall
                            action = (int)ActionType.WallJump;
                            facing = playerAngle;
                        }
                        break;
                    }
                    // Continue charging at the enemy
                    if (_Reaction == Reaction.FastCharge)
                    {
                        action = (int)VectorAction.FastCharge;
                    }
                    else
                    {
                        action = (int)VectorAction.Charge;
                    }

                    facing = playerDirection;
                    break;
                default:
                    // Normal mode
                    if (_AttackTimer <= 0)
                    {
                        if (CanUseKickAttack(playerDist))
                        {
                            _AttackState = AttackState.Kicking;
                            _KickTimer = 0;

                            if (ap.PlatformMode == PlatformMode.Climbing)
                            {
                                action = (int)ActionType.WallJump;
                                facing = playerAngle;
                            }
                        }
                        else
                        {
                            // Off the title-safe area an attack is refused unless the difficulty
                            // is Hard or above and a shot is still armed from being seen.
                            bool mustBeOnScreen = !Visual.TitleSafeVisible &&
                                                (!_OffScreenAttack || RoseDifficulty.Difficulty < DifficultyLevel.Hard);

                            // Don't attack an airborne player while off screen
                            bool playerAirborne = (playerMode == PlatformMode.None) && !Visual.TitleSafeVisible;

                            // Keep firing while a volley is under way
                            bool haveAmmo = _FireballsRemaining < _MaxFireballs;
                            // A volley already under way ignores the airborne check and the shared
                            // limits; a new attack needs a grounded or visible player, a fireball
                            // type and room in the shared budget.
                            bool doAttack = !mustBeOnScreen && ((!playerAirborne && _FireballType != FireballType.None && CanAttack()) || haveAmmo);

                            if (!doAttack)
                            {
                                // A refused attack retries after about 500 to 1000, the same
                                // formula used after a bubble pops.
                                _AttackTimer = (AttackRateAverageStart + AllaLin.RandomNumber.Int(-AttackRateVariance, 0)) / 2;
                            }
                            else
                            {
                                // A moving vectornaut first brakes and fires on the next update;
                                // it skids only when this is the volley's last shot, so a
                                // single-shot type always skids.
                                if (ap.PlatformMode == PlatformMode.Floor && ap.FloorVelocity != 0)
                                {
                                    // Stop and Fire
                                    if (_FireballsRemaining <= 1)
                                        action = (int)ActionType.Skid;
                                    else
                                        action = (int)ActionType.Stand;

                                    _AttackTimer = 1; // Still do attack timing, but shoot next frame
                                }
                                else
                                {
                                    // Do attack
                                    switch (_FireballType)
                                    {
                                        case FireballType.Fireball:
                                        case FireballType.ArcFireball:
                                            action = (int)VectorAction.Fireball;
                                            break;
                                        default:
                                            action = (int)VectorAction.Fireball;
                                            break;
                                    }
                                    facing = playerAngle;

                                    // Example for a rapid type: 5 shots leave 4, 3, 2, 1 with
                                    // RapidAttackRate between them, and the shot that reaches 0
                                    // refills to 5 and waits AttackRate.
                                    _FireballsRemaining--;

                                    if (_FireballsRemaining <= 0)
                                    {
                                        _AttackTimer = AttackRate;
                                        _FireballsRemaining = _MaxFireballs;
                                    }
                                    else
                                    {
                                        _AttackTimer = RapidAttackRate;
                                    }

                                    _OffScreenAttack = false;
                                    // Spends one shot from both shared budgets, which is why every
                                    // other vectornaut's CanAttack may now refuse.
                                    ReportAttack();
                                }
                            }
                        }
                    }
                    break;
            }

            if (action > -1)
            {
                // Do action
                SetAction(action, facing);
            }

            // True whenever an action was set, telling UpdateAI to skip movement this update.
            return (action > -1);
        }

        private void UpdateMovementAI(Vector2 playerPos, Vector2 playerDist, Angle playerAngle, Angle playerDirection)
        {
            int action = (int)ActionType.Stand;
            // Defaults to standing in the current orientation; a reaction that sets nothing, such
            // as Stand, keeps the Stand action.
            Angle facing = _Orientation;

            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            
            switch (ap.PlatformMode)
            {
                case PlatformMode.Floor: // -- Floor Movement

                    // Cleared on any floor so a later landing can deal harm again.
                    _Jumped = false;

                    bool run = false;
                    // Floor reactions measure only horizontal distance.
                    float distanceToPlayer = Math.Abs(playerDist.X);

                    switch (_Reaction)
                    {
                        case Reaction.Flee:
                            action = (int) ActionType.Sprint;
                            facing = playerDirection;
                            // Flee sprints in the opposite direction with afraid eyes.
                            facing.Reverse();
                            run = true;
                            SetEyeAnimation(VectorEyes.Afraid);
                            break;
                        case Reaction.Stand:
                            facing = playerDirection;
                            SetEyeAnimation(VectorEyes.Neutral);
                            break;
                        case Reaction.Approach:
                            if (distanceToPlayer <= ApproachMinDist)
                            {
                                action = (int)ActionType.Stand;
                            }
                            else
                            {
                                action = (int)ActionType.Move;
                            }
                            facing = playerDirection;
                            SetEyeAnimation(VectorEyes.Angry);
                            break;
                        case Reaction.Cautious:
                            facing = playerDirection;
                            // Example: at 5 units it backs away, at 12 it walks closer, and
                            // between 8 and 10 it holds position.
                            if (distanceToPlayer < CautiousMinDist)
                            {
                                action = (int)VectorAction.BackAway;
                                facing.Reverse();
                            }
                            else if (distanceToPlayer > CautiousMaxDist)
                            {
                                // Walk closer
                                action = (int)ActionType.Move;
                            }
                            else
                            {
                                action = (int)ActionType.Stand;          
                            }
                            SetEyeAnimation(VectorEyes.Neutral);
                            break;
                        case Reaction.BackAway:
                            facing = playerDirection;
                            if (distanceToPlayer > BackAwayMaxDist)
                            {
                                action = (int)ActionType.Stand;
                            }
                            else
                            {
                                // Back off
                                action = (int)VectorAction.BackAway;
                                facing.Reverse();

                                // Backing off uses a run speed only when the player is nearer than
                                // BackAwayMinDist.
                                run = distanceToPlayer < BackAwayMinDist;
                            }
                            SetEyeAnimation(VectorEyes.Neutral);
                            break;
                        case Reaction.Charge:
                        case Reaction.FastCharge:
                            // This only arms the Charging state; the charge itself is chosen by
                            // UpdateAttackAI on the next update, since movement here only sets a
                            // run and the facing.
                            if (distanceToPlayer >= ChargeMinDistX || Math.Abs(playerDist.Y) <= ChargeMaxDistY)
                            {
                                _AttackState = AttackState.Charging;
                            }

                            facing = playerDirection;
                            run = true;
                            SetEyeAnimation(VectorEyes.Angry);
                            break;
                    }

                    bool wallInFront;
                    bool ledgeInFront;

                    // A wall ahead becomes a jump over it; a ledge or any other block becomes a
                    // stop, so reactions never walk off edges.
                    if (!CanWalk(facing, out wallInFront, out ledgeInFront, run))
                    {
                        if (wallInFront)
                        {
                            action = (int)ActionType.Jump;
                        }
                        else
                        {
                            action = (int)ActionType.Stand;
                        }
                    }

                    if (action == (int)ActionType.Jump)
                    {
                        _Jumped = true; // Set jumped so there is no harm dealt when landing
                    }

                    break;
                case PlatformMode.Climbing: // -- Wall Movement

                    // On walls the default is to land, and only non-Stand reactions climb.
                    action = (int)ActionType.Land;
                    facing = playerDirection;

                    SetEyeAnimation(VectorEyes.Neutral);

                    switch (_Reaction)
                    {
                        case Reaction.Stand:
                            action = (int)ActionType.Land;
                            break;
                        default:
                            float distance = playerDist.Length();
                            action = (int)ActionType.Climb;
                            // Climbing aims straight at the player, or straight away from them for
                            // BackAway and Flee.
                            facing = playerAngle;

                            bool backwards = false;
                            if (_Reaction == Reaction.BackAway || _Reaction == Reaction.Flee)
                            {
                                backwards = true;
                                facing.Reverse();
                            }

                            // Mesh edges are watched only for Approach, Cautious, and BackAway at
                            // middle range; otherwise the vectornaut may leave the wall by
                            // jumping.
                            _ObserveMeshEdges = false;

                            if (_Reaction == Reaction.BackAway)
                            {
                                if (distance > BackAwayMaxDist)
                                {
                                    action = (int)ActionType.Land;
                                }
                                else if (distance > BackAwayMinDist)
                                {
                                    _ObserveMeshEdges = true;
                                }
                            }
                            else if (_Reaction == Reaction.Approach ||
                                    _Reaction == Reaction.Cautious)
                            {
                                _ObserveMeshEdges = true;
                            }
                            
                            // Determine escape options
                            bool escapeRight = ap.MeshBound.Right - ap.Bound.Right <= DistanceToMeshEdge;
                            bool escapeLeft = ap.Bound.Left - ap.MeshBound.Left <= DistanceToMeshEdge;

                            if (_ObserveMeshEdges)
                            {
                                // On a mesh it can stand on, climbing is bent to straight up or
                                // down, or it lands if the aim is sideways.
                                if (ap.MeshCanStand)
                                {
                                    if (facing.FacesUp())
                                    {
                                        facing = Angle.Up;
                                    }
                                    else if (facing.FacesDown())
                                    {
                                        facing = Angle.Down;
                                    }
                                    else // If we are still facing side to side, climb to top first
                                    {
                                        action = (int)ActionType.Land;
                                    }
                                }

                                // When only one side is near an edge, the climb is turned toward
                                // the other side, keeping its up or down component.
                                if (escapeRight && !escapeLeft)
                                {
                                    if (facing.FacesUp())
                                    {
                                        facing = Angle.UpLeft;
                                    }
                                    else if (facing.FacesDown())
                                    {
                                        facing = Angle.DownLeft;
                                    }
                                    else
                                    {
                                        facing = Angle.Left;
                                    }
                                }
                                else if (escapeLeft && !escapeRight)
                                {
                                    if (facing.FacesUp())
                                    {
                                        facing = Angle.UpRight;
                                    }
                                    else if (facing.FacesDown())
                                    {
                                        facing = Angle.DownRight;
                                    }
                                    else
                                    {
                                        facing = Angle.Right;
                                    }
                                }
                            }
                            else if (escapeRight || escapeLeft)
                            {
                                // Near an edge without watching edges, it jumps off toward the
                                // player, or away for backing reactions.
                                action = (int)ActionType.Jump;
                                facing = playerDirection;
                                _Jumped = true;

                                if (backwards)
                                    facing.Reverse();
                            }
                            break;
                    }
                    break;
                case PlatformMode.None: // -- Air Movement

                    if (_InBubble)
                    {
                        // Float towards player
                        action = (int)VectorAction.BubbleFly;
                        facing = playerAngle;

                        if (playerDist.LengthSquared() <= BubbleMinDistanceSquared)
                        {
                            facing.Reverse();
                            facing.Waver((Angle)RandomAngleModifier);
                        }
                    }
                    else if (ap.NearbyMesh != NearbyMesh.None && ap.Velocity.Y >= 0)
                    {
                        // Falling or level near a mesh lands; otherwise it leaps on in the current
                        // action's direction.
                        action = (int)ActionType.Land;
                    }
                    else
                    {
                        action = (int)ActionType.Leap;
                        // Reads the current action's angle, so an action must already be set when
                        // this branch runs.
                        facing = _Action.Angle;
                        
                    }
                    break;
            }
        
            SetAction(action, facing);
        }

        /// <summary>
        /// Wake up to the player
        /// </summary>
        /// <param name="playerDirection"></param>
        private void BecomeAlert(Angle playerDirection)
        {
            // Example: the first shot comes after 2000 plus an offset in roughly -1000 to 1000, so
            // about 1 to 3 seconds.
            _Idle = false;

            // Wait a few seconds before we attack
            _AttackTimer = AttackRateAverageStart + AllaLin.RandomNumber.Int(-AttackRateVariance, AttackRateVariance);

            // Look to the player
            if (_Alertness == Alertness.Dozy || _Reaction == Reaction.Flee)
            {
                // Dozy and fleeing vectornauts turn to the player and play the startle React;
                // others wake without it.
                _Orientation = playerDirection;
                SetAction((int)VectorAction.React, playerDirection, false);
            }
        }

        private bool CanUseKickAttack(Vector2 playerDist)
        {
            // A bubbled vectornaut never kicks.
            if (_InBubble) // Bubbled kicking not implemented
                return false;

            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            bool onWall = ap.PlatformMode == PlatformMode.Climbing;
            bool xDistanceKick = Math.Abs(playerDist.X) <= MeleeDistX;
            bool yDistanceKick = Math.Abs(playerDist.Y) <= MeleeDistY;

            // Kicking needs the player within 3 widths horizontally and half a height vertically,
            // and the vectornaut off any wall.
            return !onWall && xDistanceKick && yDistanceKick;
        }

        /// <summary>
        /// Updates all Vectornaut attack timers
        /// </summary>
        internal static void UpdateAttackTimers(int time)
        {
            // Timers stop being decremented once they reach zero or below, so they end at or under
            // zero.
            if (_GlobalAttackTimer > 0)
                _GlobalAttackTimer -= time;

            if (_SimultaneousAttackTimer > 0)
                _SimultaneousAttackTimer -= time;
        }

        /// <summary>
        /// Whether the vectornaut is meant to attack
        /// </summary>
        private static bool CanAttack()
        {
            // An attack is allowed when shots remain in a window or that window's timer has run
            // out; both the simultaneous and the global budget must agree. Example: on Normal
            // after one shot, the simultaneous count is 0 and its timer is 333, so no one fires
            // until it expires.
            bool canAttack = _SimultaneousAttacks > 0 || !(_SimultaneousAttackTimer > 0);
            bool canGlobalAttack = _GlobalAttacks > 0 || !(_GlobalAttackTimer > 0);
            
            return canAttack && canGlobalAttack;
        }

        /// <summary>
        /// When an attack is fired this is called to adjust the attack rates
        /// </summary>
        private static void ReportAttack()
        {
            // An expired window is restarted before spending, so the first shot after a quiet
            // spell opens fresh windows.
            if (_GlobalAttackTimer <= 0)
                ResetGlobalAttacks();

            if (_SimultaneousAttackTimer <= 0)
                ResetSimultaneousAttacks();

            _SimultaneousAttacks--;
            _GlobalAttacks--;
        }

        /// <summary>
        /// Resets the limits of the global attack parameters (Hard)
        /// </summary>
        private static void ResetGlobalAttacks()
        {
            // Opens a new 3000 window with 2, 3 or 4 shots by difficulty; unlisted difficulties
            // get the Hard value.
            _GlobalAttackTimer = GlobalAttackTime;

            switch (RoseDifficulty.Difficulty)
            {
                case DifficultyLevel.Normal:
                    _GlobalAttacks = GlobalAttackLimit - 1;
                    break;
                case DifficultyLevel.Extreme:
                    _GlobalAttacks = GlobalAttackLimit + 1;
                    break;
                case DifficultyLevel.Hard:
                default:
                    _GlobalAttacks = GlobalAttackLimit;
                    break;
            }
        }

        /// <summary>
        /// Resets the limits of the simultaneous (Hard)
        /// </summary>
        private static void ResetSimultaneousAttacks()
        {
            // Opens a new 333 window with one shot, or two on Extreme.
            _SimultaneousAttackTimer = SimultaneousAttackTime;

            switch (RoseDifficulty.Difficulty)
            {
                case DifficultyLevel.Normal:
                case DifficultyLevel.Hard:
                default:
                    _SimultaneousAttacks = SimultaneousAttackLimit;
                    break;
                case DifficultyLevel.Extreme:
                    _SimultaneousAttacks = SimultaneousAttackLimit + 1;
                    break;
            }
        }

        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            if (_InBubble)
            {
                AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;
                // A bubble reflects off terrain about the surface normal, loses 5% of its speed
                // and lets go of any floor, instead of taking the base collision response.
                ap.Velocity = Vector2.Reflect(collision.Velocity, collision.Normal) * CharBubbleBounceSpeed;
                ap.ReleaseFloor();
            }
            else
            {
                base.UpdateTerrainCollision(collision, engine);
            }
        }

        internal override void Update(int time, RoseEngine engine)
        {
            _ActionSet = false;

            if (State && Active)
            {
                if (_AttackTimer > 0)
                {
                    // Difficulty adjusts how fast the attack timer drains; the kick timer below
                    // uses raw time.
                    int time2 = RoseDifficulty.AdjustFireTime(time);

                    _AttackTimer -= time2;

                    // For an idle vectornaut the timer's expiry is the end of the patrol pause, so
                    // it is flagged to turn.
                    if (_AttackTimer <= 0 && _Idle)
                    {
                        _Turn = true;
                    }
                }

                if (_KickTimer >= 0)
                {
                    _KickTimer -= time;
                }
            }

            // The weapon is updated before the base update carries out AI and actions.
            UpdateWeapon(time, engine);

            base.Update(time, engine);
        }

        protected void UpdateWeapon(int time, RoseEngine engine)
        {
            if (_Weapon != null && _Action != null)
            {
                // The weapon is told whether the current action is Fireball.
                _Weapon.Update(time, _Action.ID == (int)VectorAction.Fireball);
            }
        }

        internal override void UpdateAction(int time, RoseEngine engine)
        {
            base.UpdateAction(time, engine);

            if (_Action != null)
            {
                // Started and Running drive continuous movement and aiming; Time, PostTime and End
                // release fireballs and burst bubbles.
                switch (_Action.State)
                {
                    case ActionState.Started:
                    case ActionState.Running:
                        switch ((VectorAction) _Action.ID)
                        {
                            case VectorAction.BackAway:
                                ActionBackAway(time, _Action.Angle);
                                break;
                            case VectorAction.Charge:
                                ActionCharge(time, _Action.Angle, false);
                                break;
                            case VectorAction.FastCharge:
                                ActionCharge(time, _Action.Angle, true);
                                break;
                            case VectorAction.Fireball:
                                ActionFireball(engine, false);
                                break;
                            case VectorAction.ArcFireball:
                                ActionArcFireball(engine, false);
                                break;
                            case VectorAction.JumpKick:
                                ActionJumpKick();
                                break;
                            case VectorAction.BubbleFly:
                                ActionBubbleFly(time, _Action.Angle, false);
                                break;
                            case VectorAction.BubbleEvade:
                                ActionBubbleFly(time, _Action.Angle, true);
                                break;
                            case VectorAction.React:
                                // Whether the action just started decides between the startle jump
                                // and the landing step.
                                ActionReact(_Action.Angle, _Action.State == ActionState.Started);
                                break;
                        }
                        break;
                    case ActionState.Time:
                    case ActionState.PostTime:
                    case ActionState.End:
                        switch ((VectorAction) _Action.ID)
                        {
                            case VectorAction.BubblePop:
                                ActionBubblePop(engine);
                                break;
                            case VectorAction.Fireball:
                                ActionFireball(engine, true);
                                break;
                            case VectorAction.ArcFireball:
                                ActionArcFireball(engine, true);
                                break;

                        }
                        break;
                }
            }
        }

        protected virtual void ActionFireball(RoseEngine engine, bool fire)
        {
            // While preparing, the aim follows the player every update; once firing begins the
            // angle stays fixed.
            if (!fire)
                _Action.Angle = Physical.Bound.Centre.AngleAToB(engine.Player.Physical.Bound.Centre);

            ThrowFireball(engine, _Action.Angle, fire);
        }

        protected virtual void ActionArcFireball(RoseEngine engine, bool fire)
        {
            if (!fire)
            {
                // Arc shots aim at the top-centre of the player's bounds, not at their centre.
                Angle atPlayer = Physical.Bound.Centre.AngleAToB(new Vector2(engine.Player.Physical.Bound.Centre.X,
                                                                             engine.Player.Physical.Bound.Top));

                // The 45-degree lift is added for left-facing angles and subtracted for
                // right-facing ones, mirroring it between the two sides; an angle facing neither
                // way is not lifted.
                if (atPlayer.FacesLeft())
                {
                    atPlayer += Angle.FromDegrees(ArcFireballLift);
                }
                else if (atPlayer.FacesRight())
                {
                    atPlayer -= Angle.FromDegrees(ArcFireballLift);
                }

                _Action.Angle = atPlayer;
            }

            ThrowFireball(engine, _Action.Angle, fire);
        }

        protected virtual void ThrowFireball(RoseEngine engine, Angle angle, bool fire)
        {
            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            // The animation follows the platform mode, with the bubble using the floor pose;
            // climbing also zeroes velocity so the vectornaut holds still to throw.
            if (_InBubble)
            {
                SetAnimation((int)VectorAnim.Fireball, false, _Action.TimeElapsed);
            }
            else
            {
                switch (ap.PlatformMode)
                {
                    case PlatformMode.Floor:
                        SetAnimation((int)VectorAnim.Fireball, false, _Action.TimeElapsed);
                        break;
                    case PlatformMode.Climbing:
                        SetAnimation((int)VectorAnim.ClimbFireball, false, _Action.TimeElapsed);
                        ap.Velocity = Vector2.Zero;
                        break;
                    case PlatformMode.None:
                        SetAnimation((int)VectorAnim.JumpFireball, false, _Action.TimeElapsed);
                        break;
                }
            }

            bool timeToFire = false;

            // Goes through the property so the sprite turns to the aim angle.
            Orientation = angle;

            if (fire)
            {
                switch (_FireballState)
                {
                    case FireballState.Preparing:
                        // To give the fireball a different feel we will adjust
                        // its fire time depending on what angle we are shooting at
                        if (angle >= 0f || angle == Angle.FromDegrees(180))
                        {
                            _FireballTime = 280;
                        }
                        else
                        {
                            float adjust;
                            if (angle.FacesLeft())
                            {
                                adjust = (float)(Math.Abs(angle.Degrees) - 90.0) / 90.0f;
                            }
                            else
                            {
                                adjust = 1.0f - (float)(Math.Abs(angle.Degrees) / 90.0);
                            }

                            _FireballTime = 175 + (int)(105.0f * adjust);
                        }
                        
                        _FireballState = FireballState.Ready;
                        break;
                    case FireballState.Ready:
                        // Releases once, when elapsed action time passes the computed delay; Fired
                        // then blocks repeats until the state is reset to Preparing.
                        if (_Action.TimeElapsed >= _FireballTime)
                        {
                            timeToFire = true;
                            _FireballState = FireballState.Fired;
                        }
                        break;
                }
            }
            else
            {
                _FireballState = FireballState.Preparing;
            }

            if (timeToFire)
            {
                // Spawns above the origin by half a character height times scale, then 0.5 units
                // along the aim; for a Heavy the lift is 0.75 × 1.5 = 1.125.
                Vector2 spawnOffset = new Vector2(0, -MeleeDistY) * _Scale;
                spawnOffset += VectorExtensions.CreateMagnitude(FireballSpawnDist, angle);

                bool arc = (_FireballType == FireballType.ArcFireball);
                
                // Fireball gives level 0 up to RapidFireball at level 4; the arc flag is set only
                // for ArcFireball.
                _Weapon.SetUpgradeLevel((int)_FireballType - 1);

                _Weapon.Fire(engine, Position + spawnOffset, angle, this, arc);
            }
        }

        protected override void ActionReel(int time, Angle angle)
        {
            base.ActionReel(time, angle);
        }

        protected void ActionBackAway(int time, Angle angle)
        {
            // The movement angle points away from the player, and the sprite is turned back so it
            // keeps facing the player while retreating.
            Angle toFace = angle;
            toFace.Reverse();

            Move(time, angle, _Speed, _Acceleration, 1.0f);
            Orientation = toFace;

            SetAnimation((int)ActionType.Move);
        }

        protected void ActionCharge(int time, Angle angle, bool fast)
        {
            float maxSpeed;
            // A fast charge uses sprint speed (7), a normal one the charge speed (5).
            if (fast)
                maxSpeed = CharSprintSpeed;
            else
                maxSpeed = CharChargeSpeed;

            Move(time, angle, maxSpeed, _Acceleration, 1.0f);
            Orientation = angle;

            SetAnimation((int)ActionType.Move);
        }

        protected void ActionJumpKick()
        {
            // Keeps the animation's current position rather than restarting it each update.
            SetAnimation((int)VectorAnim.JumpKick, false, 0);
        }

        private void ActionBubbleFly(int time, Angle angle, bool evade)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            float accelerate;
            if (evade)
            {
                accelerate = CharBubbleEvadeAcceleration;
            }
            else
            {
                accelerate = CharBubbleAcceleration;
            }

            // Additional speedup if we are trying to turn
            if (!angle.Near(_Orientation, Angle.FromDegrees(15.0f)))
            {
                accelerate *= 2.0f;
            }

            // Acceleration is per second, so it is scaled by elapsed time; for example 2 over 16
            // ms adds 0.032.
            Vector2 velocity = VectorExtensions.CreateMagnitude(accelerate, angle) * (time / 1000.0f);
            physical.Velocity += velocity;

            // Cap bubbled vectornaut
            if (physical.Velocity.Length() > CharBubbleTopSpeed)
            {
                // Speed is clamped to 3 while keeping the direction of travel.
                physical.Velocity = VectorExtensions.CreateMagnitude(CharBubbleTopSpeed,
                                                            physical.Velocity.Angle());
            }

            // The bubble circle gets the standing pose, any other bound the walking one.
            if (Physical.BoundingArea == _BoundArea[4])
            {
                SetAnimation((int)ActionType.Stand);
            }
            else
            {
                SetAnimation((int)ActionType.Move);
            }
        }

        private void ActionBubblePop(RoseEngine engine)
        {
            // Restores gravity, terrain sensors and standing bounds before the burst effect and
            // sound.
            SetBubble(false);
            engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Small, Physical.Bound.Centre, Visual.Color, false);

            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;
            // Gives the freed vectornaut a negative-Y velocity of 4 as it falls out of the bubble.
            ap.Velocity = new Vector2(0, -BubblePopSpeed);

            // Short delay before it may attack again, about 500 to 1000.
            _AttackTimer = (AttackRateAverageStart + AllaLin.RandomNumber.Int(-AttackRateVariance, 0)) / 2;

            SetAction((int)ActionType.Fall);

            engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 6, Position); // Bubble Pop
        }

        private void ActionReact(Angle angle, bool start)
        {
            // On the first update of React it makes a tiny jump and faces the player; later
            // updates stand on a floor or fall otherwise.
            if (start)
            {
                ActionJump(JumpMode.Tiny);
                Orientation = angle;
                return;
            }

            AdvancedPlatformObject ap = Physical as AdvancedPlatformObject;

            if (ap.PlatformMode == PlatformMode.Floor)
            {
                SetAction((int)ActionType.Stand);
            }
            else
            {
                ActionFall(0);
            }
        }

        internal override void Reset()
        {
            base.Reset();

            // Health and bubble are rebuilt from the kind, matching Setup: Heavy and SpecialAttack
            // get their HP, Bubblenaut gets its bubble back.
            float health = HPWeakest;
            bool inBubble = false;

            switch ((VectornautType)_SubType)
            {
                case VectornautType.SpecialAttack:
                    health = HPSpecial;
                    break;
                case VectornautType.Heavy:
                    health = HPHeavy;
                    break;
                case VectornautType.Bubblenaut:
                    inBubble = true;
                    break;
                default:
                    break;
            }

            _Health = new HitPoints(health);
            _Idle = true;
            _AttackTimer = 0;
            // The volley is refilled and the vectornaut made idle, but fireball type, reaction and
            // alertness stay as Setup left them.
            _FireballsRemaining = _MaxFireballs;
            _AttackState = AttackState.None;
            SetBubble(inBubble);

            // A loaded vectornaut is set back to NoUpdate, the same focus rule Load gives it.
            if (Loaded)
            {
                Physical.FocusRules = FocusRules.NoUpdate;
            }
        }

        /// <summary>
        /// Resets all static members
        /// </summary>
        internal static void ResetStatic()
        {
            // Called between levels or runs to restart token drops and open fresh attack windows
            // for the current difficulty.
            _TokenCounter = NormalCounterStart;
            ResetGlobalAttacks();
            ResetSimultaneousAttacks();
        }

        internal override void Kill(RoseEngine engine, int deathTimer, Angle angle, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            // The passed death timer is replaced by VectornautDeathTimer, and the Dead action is
            // forced so AI cannot override it.
            base.Kill(engine, VectornautDeathTimer, angle, defeatFlags);

            // Enforce death action
            SetAction((int)ActionType.Dead, angle);
            _Idle = false;

            // Count down tokens
            if ((defeatFlags & CharacterDefeated.DropTokens) != 0 && _TokensDropped == NormalDropped)
            {
                // Only kills that drop tokens and belong to normal-drop kinds count; every
                // NormalCounter such kills one token drops.
                _TokenCounter--;
                if (_TokenCounter <= 0)
                {
                    _TokenCounter = NormalCounter; // Set another count before next token dropped
                    DropTokens(engine, 1);
                }
            }
        }

        internal override bool CanProjectileDamage(RoseProjectile.Impact impact, out bool destroyProjectile)
        {
            // The base decides first; the kind can then turn a hit into a bubble pop or force the
            // projectile to be destroyed.
            bool canDamage = base.CanProjectileDamage(impact, out destroyProjectile);

            switch ((VectornautType)_SubType)
            {
                case VectornautType.Bubblenaut:
                    if (canDamage && _InBubble)
                    {
                        // A hit on a bubble only pops it: no damage is dealt, and the projectile
                        // is destroyed unless it pierces.
                        SetAction((int)VectorAction.BubblePop);
                        canDamage = false;
                        destroyProjectile = !(impact == RoseProjectile.Impact.Pierce);
                    }
                    break;
                case VectornautType.Heavy:
                    // While a Heavy is alive, every projectile that reaches it is destroyed, even
                    // when it deals no damage.
                    if (!_Health.IsDead)
                    {
                        destroyProjectile = true;
                    }
                    break;
            }

            return canDamage;
        }

        internal override void HitPlayer(RoseEngine engine, Angle angle)
        {
            base.HitPlayer(engine, angle);

            // Touching the player while bubbled pops the bubble too.
            if (_InBubble)
            {
                SetAction((int)VectorAction.BubblePop);
            }
        }

        internal static RoseVectornaut Load(BMaxStream stream, byte subType, Angle orientation)
        {
            // Get already runs Setup with defaults. Here Setup runs again with the four bytes from
            // the stream, read in the order behaviour, alertness, reaction, fireball, which must
            // match the written format. Get returns null when the pool is empty, and then no
            // vectornaut is loaded.
            RoseVectornaut vector = Get((VectornautType)subType);
            IdleBehaviour behaviour = (IdleBehaviour)stream.ReadByte();
            Alertness alertness = (Alertness)stream.ReadByte();
            Reaction reaction = (Reaction)stream.ReadByte();
            FireballType attack = (FireballType)stream.ReadByte();
            if (vector == null)
                return null;

            vector.Setup((VectornautType)subType, behaviour, alertness, reaction, attack);
            // Loaded vectornauts start with NoUpdate, the same focus rule Reset restores.
            vector.Physical.FocusRules = FocusRules.NoUpdate;

            return vector;
        }
    }
}
