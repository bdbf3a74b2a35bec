/*
 * Drives ground-based characters through a shared table of actions. Each frame UpdateAction
 * advances the current ActionSequence and dispatches to an Action handler. The handler steers the
 * AdvancedPlatformObject body through FloorVelocity on the floor, Velocity.X in the air, or a
 * direction-scaled Velocity while climbing, then picks an animation, and UpdateAction picks a
 * bounding box. BasicAI fills in an idle action when none was set, and ExecuteScriptInstruction
 * turns script steps into actions, reporting blocking while a destination or landing is not yet
 * reached. The action table is static, so LoadContent must run before GetAction or
 * ParseActionName. Collision and hit handlers add impact sounds, dust, dead-body bounces and
 * knockback.
 */
using Calranix.Action;
using Calranix.Log;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rasternauts.Engine
{
    /// <summary>
    /// Abstract base for land characters. A subclass supplies its tuning through SetCharacteristics
    /// and can override SetBounding, GoToDestination and any Action handler.
    /// </summary>
    abstract class RoseLand : RoseCharacter
    {
        /// <summary>
        /// Numbering starts at 1, so the 0 that ParseActionName returns for an unknown name matches
        /// no member. CreateActions registers a sequence for only some members, for example not
        /// Trip or WallJump, and GetAction returns null for those it skips.
        /// </summary>
        internal enum ActionType
        {
            Stand = 1,
            Crouch,
            Move,
            Sprint,
            Skid,
            Slide,
            Jump,
            SmallJump,
            BigJump,
            JumpStop,
            Fall,
            MoveAir,
            Climb,
            ClimbStop,
            Interact,
            Reel,
            Walk,
            TinyJump,
            Dead,
            Work,
            Trip,
            Turn,
            BubbleTurn,
            SpawnWork,
            PlatformPopInLeft,
            PlatformPopLeave,
            Land,
            Leap,
            WallJump,
            ClimbAttack,
            ClimbUp
        }

        /// <summary>
        /// Cast to int and handed to SetAnimation. Several actions share one animation: Move,
        /// Sprint and Walk all show Move, and Fall and MoveAir switch between Jump and Fall by
        /// vertical speed.
        /// </summary>
        internal enum AnimType
        {
            Stand = 1,
            Crouch,
            Move,
            Skid,
            Jump,
            Fall,
            Climb,
            ClimbStop,
            Reel,
            Walk,
            ReelFly,
            Dead,
            Work,
            Turn
        }

        /// <summary>
        /// UpdateAction picks only Crouch, Dead or Stand, and it does so every frame from the
        /// current action id.
        /// </summary>
        internal enum BoundType
        {
            Stand = 0, 
            Crouch, 
            Dead,
            Bubble
        }

        /// <summary>
        /// Selects the launch speed in ActionJump. Normal, Small and Tiny come from the jump
        /// height, Big uses a fixed constant, and Stop reshapes the current ascent instead of
        /// starting a new one.
        /// </summary>
        internal enum JumpMode
        {
            Normal,
            Small,
            Tiny,
            Big,
            Stop
        }

        /// <summary>
        /// Braking rates per second. Stop scales them by time / 1000, because frame time is in
        /// milliseconds.
        /// </summary>
        protected const float CharDeceleration = 12f;
        protected const float CharSkid = 21f;        
        protected const float CharAirResistance = 2f;
        
        /// <summary>
        /// Multiplies ground acceleration to give air acceleration, but only for high-momentum
        /// characters.
        /// </summary>
        protected const float AirAccelerationFactor = 2.5f;
        /// <summary>
        /// When accelerating from below this speed, Move snaps straight to it, so a start from rest
        /// skips the slowest frames.
        /// </summary>
        protected const float CharMinSpeed = 1f;
        
        /// <summary>
        /// Given to the physics body in degrees as MaxWalkAngle and MaxSlideAngle.
        /// </summary>
        protected const float CharMaxFloorAngle = 42f;
        protected const float CharMaxSlideAngle = 60f;

        /// <summary>
        /// Negative because negative Y is upwards here. Unlike the other jump speeds, it is used
        /// as-is and is not derived from a jump height.
        /// </summary>
        protected const float CharBigJumpSpeed = -35f;
        // The gravity the world applies to characters, which the jump speeds are worked out from.
        protected const float CharGravity = RoseWorld.Gravity;
        protected const float CharWalkSpeed = 0.5f;

        /// <summary>
        /// Airborne animation threshold. Below it, which includes any upward speed, Jump shows; at
        /// or above it Fall shows, so the switch comes just past the apex.
        /// </summary>
        protected const float CharFallVelocityThreshold = 0.5f;

        /// <summary>
        /// Low-momentum tuning, used by SetCharacteristics when useHighMomentum is false.
        /// ActionFall applies CharLMAirResistance once horizontal speed reaches CharLMMinAirSpeed.
        /// </summary>
        protected const float CharLMDeceleration = 36f;
        protected const float CharLMSkid = 63f;
        protected const float CharLMAirAcceleration = 32f;
        protected const float CharLMAirResistance = 12f;
        protected const float CharLMMinAirSpeed = 4f;
        /// <summary>
        /// Margin Move keeps between the body and the climbable mesh edge before it cuts climbing
        /// velocity.
        /// </summary>
        protected const float DistanceToMeshEdge = 0.2f;

        /// <summary>
        /// A dead body on a floor steeper than this many degrees bounces off instead of resting.
        /// DeadBounceSpeed scales the impact speed into the bounce speed.
        /// </summary>
        protected const float MaxDeadAngle = 15f;
        const float DeadBounceSpeed = 1f;

        /// <summary>
        /// Base knockback velocities. KnockBack multiplies them by a random factor between
        /// KnockBackMin and KnockBackMax, then by KnockBackSmall for a survived hit or
        /// KnockBackLarge for a death.
        /// </summary>
        const float KnockBackSpeed = 6f;
        const float KnockBackJumpVelocity = -6f;
        const float KnockBackMin = 0.75f;
        const float KnockBackMax = 1.5f;
        protected const float KnockBackSmall = 0.5f;
        protected const float KnockBackLarge = 1f;

        /// <summary>
        /// MaxBounceSpeed caps a dead body's bounce. ImpactSoundSpeed is the downward speed at
        /// which a landing plays a sound and may raise dust.
        /// </summary>
        const float MaxBounceSpeed = 6f;
        const float DeathVelocitySquared = 0.25f;
        const float ImpactSoundSpeed = 6f;

        /// <summary>
        /// Millisecond durations: how long a standing turn keeps the skid animation, the delay
        /// before turning toward the player, and the minimum gap between dust puffs. PlayerMaxYDist
        /// is the vertical range within which the player is tracked.
        /// </summary>
        const int StandTurnTime = 200;
        const int FacePlayerTime = 500;
        const int DustTime = 200;
        const float PlayerMaxYDist = 7f;

        /// <summary>
        /// Keyed by ActionType value and static, so CreateActions fills it once for every land
        /// character.
        /// </summary>
        static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();
        /// <summary>
        /// Name-to-id lookup for ParseActionName. It stays null until CreateActions runs.
        /// </summary>
        static Dictionary<string, int> _ActionNames;

        /// <summary>
        /// Per-character tuning written by SetCharacteristics. Speeds and accelerations are
        /// per-second rates that Move scales by frame time.
        /// </summary>
        protected float _Speed;
        protected float _SprintSpeed;
        protected float _WalkSpeed;
        protected float _Acceleration;
        protected float _SprintAcceleration;
        protected float _AirAcceleration;

        /// <summary>
        /// Jump speeds are negative, meaning upwards, and are derived from _JumpHeight.
        /// </summary>
        protected float _JumpHeight;
        protected float _JumpSpeed;
        protected float _SmallJumpSpeed, _TinyJumpSpeed;
        protected float _Deceleration, _SkidDeceleration;

        /// <summary>
        /// _Jumped latches a blocking scripted jump, so later calls can wait for the landing.
        /// _QuickStop triples braking in Stop. _ObserveMeshEdges makes Move trim climbing velocity
        /// near the edges of the climbable mesh.
        /// </summary>
        protected bool _UseHighMomentum;
        protected bool _Jumped;
        protected bool _QuickStop;
        protected bool _ObserveMeshEdges;

        /// <summary>
        /// Settings Hit reads: whether a survived hit reels, whether a death knocks back, and the
        /// flags passed to Kill.
        /// </summary>
        protected bool _ReelWhenHit = true;
        protected bool _KnockBackWhenDead = true;
        protected CharacterDefeated _CharacterDefeated =
            CharacterDefeated.DropTokens | CharacterDefeated.Shatter;
        
        /// <summary>
        /// Set when a standing character changes facing at rest. It keeps the Skid animation
        /// showing until the Stand action has run longer than StandTurnTime.
        /// </summary>
        protected bool _Turning;
        /// <summary>
        /// Countdown and flag for the delayed turn toward the player in BasicAI. Update lowers the
        /// timer by the frame time.
        /// </summary>
        int _FacePlayerTimer;
        bool _WaitingToFacePlayer;

        /// <summary>
        /// Dust flag and colour of the last floor touched, set in UpdateTerrainCollision.
        /// _DustTimer limits how often KickUpDust fires.
        /// </summary>
        Color _FloorColor;
        bool _FloorDust;
        int _DustTimer;

        /// <summary>
        /// Keeps the sprite's facing in step with the object's orientation. When Visual is not null
        /// it must be a CompositeSprite, or the cast throws.
        /// </summary>
        internal override Angle Orientation
        {
            get
            {
                return base.Orientation;
            }
            set
            {
                base.Orientation = value;

                if (Visual != null)
                    ((Calranix.LanviVio.CompositeSprite)Visual).Orientation = value;
            }
        }

        /// <summary>
        /// True only while the current action is Crouch. _Action must be set when this is read.
        /// </summary>
        internal virtual bool IsCrouching
        {
            get
            {
                return _Action.ID == (int)ActionType.Crouch;
            }
        }

        /// <summary>
        /// Gives each land character a platform physics body. The body collides with terrain and
        /// objects, reports collisions, can be carried, and supports floor and climbing modes. Its
        /// slope limits come from the degree constants.
        /// </summary>
        public RoseLand()
        {
            AdvancedPlatformObject advancedPlatformObject = new AdvancedPlatformObject(this);
            Physical = advancedPlatformObject;

            advancedPlatformObject.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Object |
                CollisionSupport.Report;

            advancedPlatformObject.CarrierSupport = CarrierSupport.Carried;

            advancedPlatformObject.ModeSupport = PlatformMode.Floor | PlatformMode.Climbing;

            advancedPlatformObject.MaxWalkAngle = Angle.FromDegrees(CharMaxFloorAngle);

            advancedPlatformObject.MaxSlideAngle = Angle.FromDegrees(CharMaxSlideAngle);
        }

        /// <summary>
        /// Clears the scripted-jump latch, so the next jump instruction launches rather than
        /// waiting for a landing.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            _Jumped = false;
        }

        /// <summary>
        /// Loads content for both subclass families, then builds the shared action table. This must
        /// run before GetAction or ParseActionName is used.
        /// </summary>
        internal static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            RoseBiped.LoadContent(content);
            RoseTank.LoadContent(content);

            CreateActions();
        }

        /// <summary>
        /// UpdateAction calls this every frame with the bound for the current action. The base
        /// version does nothing, so only overrides change the collision box.
        /// </summary>
        protected virtual void SetBounding(BoundType boundType)
        {
        }

        /// <summary>
        /// The two branches share ground and sprint acceleration and differ only in air
        /// acceleration and braking rates. Walk speed is always half of speed. speed must be
        /// non-zero, because sprint acceleration divides by it.
        /// </summary>
        protected void SetCharacteristics(bool useHighMomentum, float speed,
            float sprintSpeed, float acceleration, float jumpHeight)
        {
            _UseHighMomentum = useHighMomentum;
            _Speed = speed;
            _SprintSpeed = sprintSpeed;
            _WalkSpeed = speed * 0.5f;
            _JumpHeight = jumpHeight;
            // Uses v = sqrt(2·g·h), negated for upward travel. Example: if gravity were 40 and
            // jumpHeight 5, _JumpSpeed is -sqrt(400) = -20. The small jump uses half the height,
            // giving about -14.1, and the tiny jump uses 0.4 of it, giving about -12.6.
            _JumpSpeed = (float)Math.Sqrt(Math.Abs(CharGravity * 2f) * jumpHeight) * -1;
            _SmallJumpSpeed = (float)Math.Sqrt(Math.Abs(CharGravity * 2f) * (jumpHeight * 0.5)) * -1;
            _TinyJumpSpeed = (float)Math.Sqrt(Math.Abs(CharGravity * 2f) * (jumpHeight * 0.4)) * -1;

            if (useHighMomentum)
            {
                _Acceleration = acceleration;
                // Sprint acceleration is scaled so a sprint reaches its top speed in the same time
                // as a run. Example: speed 8, sprintSpeed 12 and acceleration 20 give 30, and both
                // take 0.4 s from rest.
                _SprintAcceleration = acceleration * (sprintSpeed / speed);
                _AirAcceleration = acceleration * AirAccelerationFactor;
                _Deceleration = CharDeceleration;
                _SkidDeceleration = CharSkid;
            }
            else
            {
                _Acceleration = acceleration;
                _SprintAcceleration = acceleration * (sprintSpeed / speed);
                // Low-momentum characters use fixed air acceleration and braking rates instead of
                // ones scaled from their own acceleration.
                _AirAcceleration = CharLMAirAcceleration;
                _Deceleration = CharLMDeceleration;
                _SkidDeceleration = CharLMSkid;
            }
        }

        /// <summary>
        /// restart and time are passed straight to the composite sprite, which Visual must be.
        /// </summary>
        protected virtual void SetAnimation(int animID, bool restart = false, int time = 0)
        {
            ((Calranix.LanviVio.CompositeSprite)Visual).SetAnimation(animID, restart, time);
        }

        /// <summary>
        /// TryGetValue leaves the default, null, for an id with no registered sequence.
        /// </summary>
        internal override ActionSequence GetAction(int actionID)
        {
            ActionSequence action;
            _Actions.TryGetValue(actionID, out action);

            return action;
        }

        /// <summary>
        /// Clears the table first, so a repeated LoadContent does not throw on the duplicate keys
        /// that Dictionary.Add rejects. Continuous actions are handled every Running frame in
        /// UpdateAction. Timed ones, the jumps and Interact, apply their effect when the sequence
        /// reports ActionState.Time.
        /// </summary>
        static void CreateActions()
        {
            _Actions.Clear();

            _Actions.Add((int)ActionType.Stand, new ActionSequence((int)ActionType.Stand, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Crouch, new ActionSequence((int)ActionType.Crouch, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Move, new ActionSequence((int)ActionType.Move, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Sprint, new ActionSequence((int)ActionType.Sprint, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Skid, new ActionSequence((int)ActionType.Skid, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Slide, new ActionSequence((int)ActionType.Slide, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Jump, new ActionSequence((int)ActionType.Jump,
                    ActionMode.Timed, ActionState.BeforeTime));

            _Actions.Add((int)ActionType.SmallJump, new ActionSequence((int)ActionType.SmallJump,
                   ActionMode.Timed, ActionState.BeforeTime));

            _Actions.Add((int)ActionType.BigJump, new ActionSequence((int)ActionType.BigJump,
                ActionMode.Timed, ActionState.BeforeTime));

            _Actions.Add((int)ActionType.JumpStop, new ActionSequence((int)ActionType.JumpStop,
                ActionMode.Timed, ActionState.BeforeTime));

            _Actions.Add((int)ActionType.TinyJump, new ActionSequence((int)ActionType.TinyJump,
                ActionMode.Timed, ActionState.BeforeTime));

            _Actions.Add((int)ActionType.Fall, new ActionSequence((int)ActionType.Fall, ActionMode.Continuous));

            _Actions.Add((int)ActionType.MoveAir, new ActionSequence((int)ActionType.MoveAir, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Climb, new ActionSequence((int)ActionType.Climb, ActionMode.Continuous));

            _Actions.Add((int)ActionType.ClimbStop, new ActionSequence((int)ActionType.ClimbStop, ActionMode.Continuous));

            _Actions.Add((int)ActionType.ClimbUp, new ActionSequence((int)ActionType.ClimbUp, ActionMode.Continuous));

            _Actions.Add((int)ActionType.ClimbAttack, new ActionSequence((int)ActionType.ClimbAttack, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Interact, new ActionSequence((int)ActionType.Interact,
                    ActionMode.Timed, ActionState.BeforeTime));

            // Reel is the only sequence registered with two extra arguments, 400 and 0.
            _Actions.Add((int)ActionType.Reel, new ActionSequence((int)ActionType.Reel,
                    ActionMode.Timed, ActionState.BeforeTime, 400, 0));

            _Actions.Add((int)ActionType.Walk, new ActionSequence((int)ActionType.Walk, ActionMode.Continuous));

            _Actions.Add((int)ActionType.Dead, new ActionSequence((int)ActionType.Dead, ActionMode.Continuous,
                    ActionState.Ever));

            _Actions.Add((int)ActionType.Work, new ActionSequence((int)ActionType.Work, ActionMode.Continuous));

            // Built after the table; ParseActionName relies on it.
            _ActionNames = EnumExtension.GetNamesDictionary<ActionType>();
        }

        /// <summary>
        /// Chooses an idle action only when no action was set this frame and the current one is
        /// absent or interruptible: Stand on the floor, ClimbStop while climbing, and Fall
        /// otherwise.
        /// </summary>
        protected override void BasicAI(int time, RoseEngine engine)
        {
            base.BasicAI(time, engine);

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            if (!_ActionSet && (_Action == null || _Action.CanInterrupt))
            {
                switch (physical.PlatformMode)
                {
                    case PlatformMode.Floor:
                        {
                            // Standing keeps the current facing unless the face-player logic below
                            // replaces it.
                            Angle goForwards = _Orientation;

                            if (_FacePlayer)
                            {
                                // engine.Player must exist whenever _FacePlayer is set.
                                Vector2 playerCentre = engine.Player.Physical.Bound.Centre;
                                
                                // The player is tracked only within PlayerMaxYDist vertically, so
                                // a player far above or below does not turn the character.
                                if (Math.Abs(playerCentre.Y - Physical.Bound.Centre.Y) 
                                    <= PlayerMaxYDist)
                                {
                                    Angle goBack;

                                    // goBack points toward the player. When both are exactly level
                                    // in X it equals the current facing, so no turn starts.
                                    if (Physical.Bound.Centre.X > playerCentre.X)
                                        goBack = Angle.Left;
                                    else if (Physical.Bound.Centre.X < playerCentre.X)
                                        goBack = Angle.Right;
                                    else
                                        goBack = goForwards;

                                    // Two-step turn. The first frame the player is behind starts a
                                    // FacePlayerTime countdown, and the character turns on the
                                    // first idle frame after the countdown reaches zero. Example:
                                    // with 16 ms frames, the 500 ms timer runs out after 32
                                    // frames.
                                    if (_WaitingToFacePlayer)
                                    {
                                        if (_FacePlayerTimer <= 0)
                                        {
                                            goForwards = goBack;
                                            _WaitingToFacePlayer = false;
                                        }
                                    }
                                    else if (goBack != goForwards)
                                    {
                                        _WaitingToFacePlayer = true;
                                        _FacePlayerTimer = FacePlayerTime;
                                    }
                                }
                            }

                            SetAction((int)ActionType.Stand, goForwards);
                        }

                        break;

                    case PlatformMode.Climbing:
                        SetAction((int)ActionType.ClimbStop);
                        break;

                    default:
                        SetAction((int)ActionType.Fall);
                        break;
                }
            }

            // Runs after the idle choice, so a climber with no nearby mesh falls even when
            // ClimbStop was just chosen above.
            if (physical.NearbyMesh == NearbyMesh.None &&
                physical.PlatformMode == PlatformMode.Climbing)
            {
                physical.PlatformMode = PlatformMode.None;
                SetAction((int)ActionType.Fall);
            }
        }

        /// <summary>
        /// An unknown name yields 0, which no ActionType member uses.
        /// </summary>
        internal override int ParseActionName(string action)
        {
            int actionID;
            _ActionNames.TryGetValue(action, out actionID);

            return actionID;
        }

        /// <summary>
        /// Handles one script step per call and sets blocking to true while that step is
        /// unfinished, so a blocking step re-checks its condition on later calls. vars depends on
        /// the step: a target X and stop flag for Move, Sprint and Walk; X, Y and stop for Climb; a
        /// facing in degrees for Stand; a wait flag for jumps. Any value above 0 counts as true.
        /// </summary>
        internal override bool ExecuteScriptInstruction(
            int actionID, float[] vars, ref bool blocking)
        {
            bool success = true;

            AdvancedPlatformObject advancedPlatformObject = (AdvancedPlatformObject)Physical;

            switch ((ActionType)actionID)
            {
                case ActionType.Move:
                    {
                        success = GoToDestination(actionID, new Vector2(vars[0], 0f),
                            vars[1] > 0f, ref blocking);
                    }

                    break;

                case ActionType.Sprint:
                    {
                        success = GoToDestination(actionID, new Vector2(vars[0], 0f),
                            vars[1] > 0f, ref blocking);
                    }

                    break;

                case ActionType.Walk:
                    {
                        success = GoToDestination(actionID, new Vector2(vars[0], 0f),
                            vars[1] > 0f, ref blocking);
                    }

                    break;

                case ActionType.Climb:
                    {
                        success = GoToDestination(actionID, new Vector2(vars[0], vars[1]),
                            vars[2] > 0f, ref blocking);
                    }

                    break;

                case ActionType.Stand:
                    {
                        // Stand applies only on the floor. Off the floor the character falls while
                        // facing the given angle.
                        if (advancedPlatformObject.PlatformMode == PlatformMode.Floor)
                        {
                            SetAction((int)ActionType.Stand,
                                Angle.FromDegrees(vars[0]), true);
                        }
                        else
                        {
                            SetAction((int)ActionType.Fall, Angle.FromDegrees(vars[0]));
                        }
                    }

                    break;

                case ActionType.Jump:
                case ActionType.SmallJump:
                case ActionType.TinyJump:
                    {
                        // With the wait flag, _Jumped acts as a latch. The first call launches and
                        // blocks, later calls block while rising or off the floor, and the first
                        // grounded call without upward speed clears the latch and lets the script
                        // go on. Without the flag the jump fires and nothing blocks.
                        if (!_Jumped)
                        {
                            SetAction(actionID);

                            if (vars[0] > 0f)
                            {
                                blocking = true;
                                _Jumped = true;
                            }
                        }
                        else if (vars[0] > 0f)
                        {
                            // Negative Y velocity means still rising, so the jump is not over.
                            if (advancedPlatformObject.Velocity.Y < 0f ||
                                advancedPlatformObject.PlatformMode != PlatformMode.Floor)
                                blocking = true;
                            else
                                _Jumped = false;
                        }
                        else
                        {
                            // A later jump step without the wait flag just clears a leftover
                            // latch; it does not launch.
                            _Jumped = false;
                        }
                    }

                    break;

                case ActionType.Fall:
                    {
                        // Blocks only while airborne. On the floor the step finishes at once
                        // without setting an action.
                        if (advancedPlatformObject.PlatformMode != PlatformMode.Floor)
                        {
                            SetAction((int)ActionType.Fall);
                            blocking = true;
                        }
                    }

                    break;

                default:
                    // Any other id, including ones this class does not handle, goes to the base
                    // class.
                    success = base.ExecuteScriptInstruction(actionID, vars, ref blocking);
                    break;
            }

            return success;
        }

        /// <summary>
        /// Walks toward destination.X for Move, Sprint and Walk, or toward a 2D point for Climb,
        /// setting blocking while not there. Other ids do nothing. In this version success stays
        /// true.
        /// </summary>
        protected virtual bool GoToDestination(int actionID, Vector2 destination,
            bool stop, ref bool blocking)
        {
            bool success = true;

            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            switch ((ActionType)actionID)
            {
                case ActionType.Move:
                case ActionType.Sprint:
                case ActionType.Walk:
                    {
                        // Only X is compared; vertical position is ignored for ground movement.
                        float xDist = destination.X - Position.X;

                        // Within 0.25 of the target, arrival is done unless the character is
                        // airborne, or must stop and is still moving along the floor.
                        if (Math.Abs(xDist) < 0.25f)
                        {
                            if (physical.PlatformMode != PlatformMode.Floor ||
                                (stop && physical.FloorVelocity != 0f))
                            {
                                blocking = true;
                            }
                        }
                        else
                        {
                            Angle angle;

                            // The sign of the remaining distance gives the direction. Zero cannot
                            // occur here because of the 0.25 test above.
                            if (xDist < 0f)
                                angle = Angle.Left;
                            else
                                angle = Angle.Right;

                            if (physical.PlatformMode == PlatformMode.Floor)
                            {
                                // When asked to stop and already moving toward the target, this
                                // compares arrival time with braking time and keeps driving only
                                // while braking would finish sooner. Example: 3 units away at
                                // speed 4, arrival takes 0.75 s and braking 4 / 12 = 0.33 s, so it
                                // keeps moving. At speed 6, both take 0.5 s, so no action is set
                                // this frame.
                                if (stop && Math.Sign(xDist) ==
                                    Math.Sign(physical.Velocity.X))
                                {
                                    float speed = physical.FloorVelocity.CreateMagnitude(
                                        physical.FloorAngle).X;

                                    // Prevents a division by zero. A tiny speed makes timeToStop
                                    // huge, so movement continues.
                                    if (speed == 0f)
                                        speed = 0.001f;

                                    float timeToStop = xDist / speed;

                                    // Braking time uses the fixed CharDeceleration, not the
                                    // character's own _Deceleration.
                                    float newTime = physical.FloorVelocity / CharDeceleration;

                                    if (Math.Abs(newTime) < Math.Abs(timeToStop))
                                        SetAction(actionID, angle);
                                }
                                else
                                {
                                    SetAction(actionID, angle);
                                }
                            }
                            else
                            {
                                // Off the floor the character steers with MoveAir, whichever
                                // ground action was requested.
                                SetAction((int)ActionType.MoveAir, angle);
                            }

                            // Blocks whenever the target is outside the 0.25 window, even on
                            // frames where no action was set.
                            blocking = true;
                        }
                    }

                    break;

                case ActionType.Climb:
                    {
                        // Climbing is attempted only if the body supports climbing mode and a mesh
                        // is nearby. Otherwise nothing is set and blocking keeps whatever value it
                        // came in with. The stop flag is not read for Climb.
                        if ((physical.ModeSupport & PlatformMode.Climbing) ==
                            PlatformMode.Climbing && physical.NearbyMesh != NearbyMesh.None)
                        {
                            float distToDest = Vector2.DistanceSquared(Position, destination);

                            // Squared distance is compared against NearRange2, which avoids a
                            // square root. Once inside that range the character halts with
                            // ClimbStop and the step finishes.
                            if (distToDest > NearRange2)
                            {
                                SetAction(actionID, Position.AngleAToB(destination));
                                blocking = true;
                            }
                            else
                            {
                                SetAction((int)ActionType.ClimbStop);
                            }
                        }
                    }

                    break;
            }

            return success;
        }

        /// <summary>
        /// On floor contact, stores the floor's dust flag and colour for later dust puffs. A hard
        /// landing also plays an impact sound and may raise dust, and a dead body is bounced off
        /// steep floors.
        /// </summary>
        internal override void UpdateTerrainCollision(
            TerrainCollisionEvent collision, RoseEngine engine)
        {
            base.UpdateTerrainCollision(collision, engine);

            if (collision.IsFloor)
            {
                _FloorDust = RoseTerrain.TerrainVectorHasDust(collision.Floor);
                _FloorColor = RoseTerrain.GetTerrainVectorColor(collision.Floor);

                // Y grows downward, so this tests a falling speed of at least ImpactSoundSpeed.
                if (collision.Velocity.Y >= ImpactSoundSpeed)
                {
                    engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 0, Position);

                    if (_FloorDust)
                    {
                        // Dust starts at the bottom centre of the bound and points along the
                        // collision normal.
                        Vector2 dustPos = new Vector2(Position.X, Physical.Bound.Bottom);

                        engine.EffectsManager.CreateDust(dustPos,
                            collision.Normal.Angle(), _FloorColor);
                    }
                }

                AdvancedPlatformObject advancedPhysical = Physical as AdvancedPlatformObject;

                // A dead body on a floor steeper than MaxDeadAngle leaves along the normal at its
                // impact speed, capped at MaxBounceSpeed, and releases the floor. Example: impact
                // speed 10 gives a bounce of 6, and impact speed 4 gives a bounce of 4.
                if (Health.IsDead && Math.Abs(advancedPhysical.FloorAngle.Degrees) > MaxDeadAngle)
                {
                    float bounceSpeed = collision.Velocity.Length() * DeadBounceSpeed;

                    if (bounceSpeed > MaxBounceSpeed)
                        bounceSpeed = MaxBounceSpeed;

                    advancedPhysical.Velocity = bounceSpeed.CreateMagnitude(collision.Normal.Angle());
                    advancedPhysical.ReleaseFloor();
                }
            }
        }

        /// <summary>
        /// Landing on another object plays the impact sound only if the collision has a response.
        /// Dust appears only when the object is a RosePlatform that supplies a dust colour, and it
        /// always points up.
        /// </summary>
        internal override void UpdateObjectCollision(RoseObject obj,
            ObjectCollisionEvent collision, RoseEngine engine)
        {
            base.UpdateObjectCollision(obj, collision, engine);

            if (collision.ObjectVelocity(Physical).Y >= ImpactSoundSpeed && collision.Response)
            {
                engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 0, Position);

                Color dustColor;

                RosePlatform platform = obj as RosePlatform;

                if (platform != null && platform.GetDustColor(out dustColor))
                {
                    Vector2 dustPos = new Vector2(Position.X, Physical.Bound.Bottom);

                    engine.EffectsManager.CreateDust(dustPos, Angle.Up, dustColor);
                }
            }
        }

        /// <summary>
        /// Counts the face-player and dust timers down by the frame time. They can go below zero,
        /// which their &lt;= 0 checks treat as expired.
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            base.Update(time, engine);

            if (_FacePlayerTimer > 0)
                _FacePlayerTimer -= time;

            UpdateDustTimer(time);
        }

        /// <summary>
        /// Advances the current sequence. While it is Running, this calls the matching continuous
        /// handler; when it reaches Time, it fires the one-shot jump or interact effect. Fall,
        /// MoveAir, Climb and ClimbStop have no effect at Time.
        /// </summary>
        internal override void UpdateAction(int time, RoseEngine engine)
        {
            if (_Action != null)
            {
                _Action.Update(time);

                switch (_Action.State)
                {
                    case ActionState.Running:
                        switch ((ActionType)_Action.ID)
                        {
                            case ActionType.Stand: ActionStand(time, _Action.Angle); break;
                            case ActionType.Crouch: ActionCrouch(engine, time); break;
                            case ActionType.Work: ActionWork(time, _Action.Angle); break;

                            case ActionType.Move: ActionMove(time, _Action.Angle); break;
                            case ActionType.Sprint: ActionSprint(time, _Action.Angle, engine); break;
                            case ActionType.Skid: ActionSkid(engine, time, _Action.Angle); break;
                            case ActionType.Slide: ActionSlide(time); break;
                            case ActionType.Walk: ActionWalk(time, _Action.Angle); break;

                            case ActionType.MoveAir: ActionMoveAir(time, _Action.Angle); break;
                            case ActionType.Fall: ActionFall(time); break;

                            case ActionType.Climb: ActionClimb(time, _Action.Angle, true); break;
                            case ActionType.ClimbStop: ActionClimb(time, _Action.Angle, false); break;
                            // ClimbUp ignores the action's angle and always climbs straight up.
                            case ActionType.ClimbUp: ActionClimb(time, Angle.Up, true); break;
                            // ClimbAttack holds its position on the mesh the same way ClimbStop
                            // does.
                            case ActionType.ClimbAttack: ActionClimb(time, _Action.Angle, false); break;

                            case ActionType.Reel: ActionReel(time, _Action.Angle); break;
                            case ActionType.Dead: ActionDead(engine, time, _Action.Angle); break;
                        }

                        break;

                    case ActionState.Time:
                        switch ((ActionType)_Action.ID)
                        {
                            case ActionType.Fall:
                            case ActionType.MoveAir:
                            case ActionType.Climb:
                            case ActionType.ClimbStop:
                                break;

                            case ActionType.Jump: ActionJump(JumpMode.Normal); break;
                            case ActionType.SmallJump: ActionJump(JumpMode.Small); break;
                            case ActionType.TinyJump: ActionJump(JumpMode.Tiny); break;
                            case ActionType.BigJump: ActionJump(JumpMode.Big); break;
                            case ActionType.JumpStop: ActionJump(JumpMode.Stop); break;

                            case ActionType.Interact: ActionInteract(engine); break;
                        }

                        break;
                }

                // The bound follows the action id every frame, so leaving Crouch or Dead restores
                // the standing bound on the next update.
                switch ((ActionType)_Action.ID)
                {
                    case ActionType.Crouch:
                        SetBounding(BoundType.Crouch);
                        break;

                    case ActionType.Dead:
                        SetBounding(BoundType.Dead);
                        break;

                    default:
                        SetBounding(BoundType.Stand);
                        break;
                }
            }

            // The base update runs even when there is no current action.
            base.UpdateAction(time, engine);
        }

        /// <summary>
        /// Accelerates along angle toward topSpeed and writes into whichever velocity the current
        /// mode uses. With zero acceleration the speed is set to topSpeed at once. angle is
        /// compared exactly with Angle.Left and Angle.Right, so on the floor or in the air, any
        /// other angle with positive acceleration leaves the speed as it was.
        /// </summary>
        protected void Move(int time, Angle angle, float topSpeed,
            float acceleration = 0f, float minSpeed = 0f)
        {
            float xVelocity = 0f;

            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            switch (physical.PlatformMode)
            {
                case PlatformMode.None:
                    xVelocity = physical.Velocity.X;
                    break;

                case PlatformMode.Floor:
                    xVelocity = physical.FloorVelocity;
                    break;

                case PlatformMode.Climbing:
                    // Climbing speed is the velocity's length, so it is never negative; angle
                    // supplies the direction.
                    xVelocity = physical.Velocity.Length();
                    break;
            }

            // Frame time is in milliseconds. Example: acceleration 20 over a 16 ms frame gives a
            // step of 0.32.
            float step = acceleration * (time / 1000f);

            // Partly submerged characters accelerate at half rate and reach only half the top
            // speed.
            if (physical.LiquidSubmersion >= LiquidSubmersion.Partial)
            {
                step *= 0.5f;
                topSpeed *= 0.5f;
            }

            // Airborne and already faster than topSpeed while pushing the same way: the character
            // brakes with CharDeceleration and returns. On the floor, the clamp below snaps the
            // speed down to topSpeed instead.
            if (Math.Abs(xVelocity) > topSpeed)
            {
                if (xVelocity > 0f && angle == Angle.Right || xVelocity < 0f && angle == Angle.Left)
                {
                    if (physical.PlatformMode == PlatformMode.None)
                    {
                        Stop(time, CharDeceleration);
                        return;
                    }
                }
            }

            if (acceleration > 0f)
            {
                if (angle == Angle.Left)
                {
                    // Below minSpeed, even when moving the other way, the speed jumps straight to
                    // minSpeed in the requested direction. Example: a velocity of 0.3 with
                    // minSpeed 1 and angle Left becomes -1.
                    if (Math.Abs(xVelocity) < minSpeed)
                    {
                        xVelocity = minSpeed * -1;
                    }
                    else
                    {
                        xVelocity -= step;

                        if (xVelocity < topSpeed * -1)
                            xVelocity = topSpeed * -1;
                    }
                }
                else if (angle == Angle.Right)
                {
                    if (Math.Abs(xVelocity) < minSpeed)
                    {
                        xVelocity = minSpeed;
                    }
                    else
                    {
                        xVelocity += step;

                        if (xVelocity > topSpeed)
                            xVelocity = topSpeed;
                    }
                }
            }
            else
            {
                // With no acceleration the speed is set directly. Climbing uses the unsigned value
                // because angle carries the direction.
                if (physical.PlatformMode == PlatformMode.Climbing)
                    xVelocity = topSpeed;
                else if (angle == Angle.Left)
                    xVelocity = topSpeed * -1;
                else
                    xVelocity = topSpeed;
            }

            switch (physical.PlatformMode)
            {
                case PlatformMode.None:
                    physical.Velocity.X = xVelocity;
                    break;

                case PlatformMode.Floor:
                    physical.FloorVelocity = xVelocity;
                    break;

                case PlatformMode.Climbing:
                    // Climbing velocity points exactly along angle at the computed speed.
                    Vector2 newVelocity = xVelocity.CreateMagnitude(angle);

                    // Near a mesh edge, the component heading out of the mesh is removed and the
                    // rest is rescaled to full speed. If nothing is left, the character stops.
                    // Example: moving up and right at speed 5 near the top becomes 5 straight to
                    // the right.
                    if (_ObserveMeshEdges)
                    {
                        // The top edge counts only when the mesh cannot be stood on. When it can,
                        // the bottom test measures from the bound's centre rather than its bottom.
                        bool nearTop = newVelocity.Y < 0f && (physical.Bound.Top -
                            physical.MeshBound.Top <= DistanceToMeshEdge) &&
                            !physical.MeshCanStand;

                        float bottom;

                        if (physical.MeshCanStand)
                            bottom = physical.Bound.Centre.Y;
                        else
                            bottom = physical.Bound.Bottom;

                        bool nearBottom = newVelocity.Y > 0f && (physical.MeshBound.Bottom
                            - bottom <= DistanceToMeshEdge);

                        if (nearTop || nearBottom)
                        {
                            if (newVelocity.X.NearZero())
                            {
                                newVelocity = Vector2.Zero;
                            }
                            else
                            {
                                newVelocity.Y = 0f;
                                angle = newVelocity.Angle();
                                newVelocity = xVelocity.CreateMagnitude(angle);
                            }
                        }

                        // The side checks run on the already-trimmed velocity, so at a corner both
                        // components can be removed.
                        bool nearLeft = newVelocity.X < 0f && (physical.Bound.Left -
                            physical.MeshBound.Left <= DistanceToMeshEdge);

                        bool nearRight = newVelocity.X > 0f && (physical.MeshBound.Right -
                            physical.Bound.Right <= DistanceToMeshEdge);

                        if (nearLeft || nearRight)
                        {
                            if (newVelocity.Y.NearZero())
                            {
                                newVelocity = Vector2.Zero;
                            }
                            else
                            {
                                newVelocity.X = 0f;
                                angle = newVelocity.Angle();
                                newVelocity = xVelocity.CreateMagnitude(angle);
                            }
                        }
                    }

                    physical.Velocity = newVelocity;

                    break;
            }
        }

        /// <summary>
        /// Brakes the current mode's speed toward zero by deceleration × time / 1000 without ever
        /// reversing its sign. A deceleration of 0, the default, stops at once. Example: floor
        /// speed -5, deceleration 12 and a 100 ms frame give -3.8. A speed that is zero or NaN is
        /// written back unchanged.
        /// </summary>
        protected void Stop(int time, float deceleration = 0f)
        {
            float xVelocity = 0f;

            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            // Applied before the liquid halving, so a quick stop in liquid brakes at 1.5 times the
            // rate. A zero deceleration stays zero and still stops instantly.
            if (_QuickStop)
                deceleration *= 3f;

            switch (physical.PlatformMode)
            {
                case PlatformMode.Floor: xVelocity = physical.FloorVelocity; break;
                case PlatformMode.Climbing: xVelocity = physical.Velocity.Length(); break;
                case PlatformMode.None: xVelocity = physical.Velocity.X; break;
            }

            if (!float.IsNaN(xVelocity) && xVelocity != 0f)
            {
                if (physical.LiquidSubmersion >= LiquidSubmersion.Partial)
                    deceleration *= 0.5f;

                if (deceleration > 0f)
                {
                    float newSpeed = Math.Abs(xVelocity) -
                        (deceleration * (time / 1000f));

                    if (newSpeed < 0f)
                        newSpeed = 0f;

                    xVelocity = newSpeed * Math.Sign(xVelocity);
                }
                else
                {
                    xVelocity = 0f;
                }
            }

            switch (physical.PlatformMode)
            {
                case PlatformMode.Floor:
                    physical.FloorVelocity = xVelocity;
                    break;

                case PlatformMode.Climbing:
                    // Climbing keeps the current direction and shrinks only its length.
                    physical.Velocity = xVelocity.CreateMagnitude(physical.Velocity.Angle());
                    break;

                case PlatformMode.None:
                    physical.Velocity.X = xVelocity;
                    break;
            }
        }

        /// <summary>
        /// Reports milliseconds until the upward speed reaches zero under gravity, using t = |vy /
        /// g|. Example: if gravity were 40, vy = -20 gives 0.5 s, reported as 500. A body that is
        /// not rising reports 0 and false.
        /// </summary>
        protected void TimeToJumpApex(out int time, out bool movingUpwards)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
            
            if (physical.Velocity.Y < 0f)
            {
                float timeSeconds = Math.Abs(physical.Velocity.Y / CharGravity);
                time = (int)(timeSeconds * 1000);
                movingUpwards = true;
            }
            else
            {
                time = 0;
                movingUpwards = false;
            }
        }

        /// <summary>
        /// Brakes with the character's own deceleration and faces angle. Leftover floor speed shows
        /// Move. A facing change at rest plays Skid, and _Turning keeps it showing after
        /// Orientation has already changed, until the Stand action has run longer than
        /// StandTurnTime.
        /// </summary>
        protected virtual void ActionStand(int time, Angle angle)
        {
            Stop(time, _Deceleration);

            AnimType anim = AnimType.Stand;

            if (_Turning && _Action.TimeElapsed > StandTurnTime)
                _Turning = false;

            if (Math.Abs(((AdvancedPlatformObject)Physical).FloorVelocity) > 0f)
            {
                anim = AnimType.Move;
            }
            else if (_Turning || (angle.FacesLeft() && _Orientation.FacesRight()) ||
                (angle.FacesRight() && _Orientation.FacesLeft()))
            {
                anim = AnimType.Skid;
                _Turning = true;
            }

            // Set after the comparison above, so the opposite-facing test fires only on the first
            // frame of a turn.
            Orientation = angle;
            SetAnimation((int)anim);
        }

        /// <summary>
        /// Brakes like standing and raises dust while any floor speed remains.
        /// </summary>
        protected virtual void ActionCrouch(RoseEngine engine, int time)
        {
            Stop(time, _Deceleration);
            SetAnimation((int)AnimType.Crouch);

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            if (Math.Abs(physical.FloorVelocity) > 0f)
                KickUpDust(engine);
        }

        protected virtual void ActionMove(int time, Angle angle)
        {
            Move(time, angle, _Speed, _Acceleration, CharMinSpeed);
            Orientation = angle;
            SetAnimation((int)AnimType.Move);
        }

        /// <summary>
        /// Dust appears only once the floor speed exceeds the normal run speed.
        /// </summary>
        protected virtual void ActionSprint(int time, Angle angle, RoseEngine engine)
        {
            Move(time, angle, _SprintSpeed, _SprintAcceleration, CharMinSpeed);
            Orientation = angle;
            SetAnimation((int)AnimType.Move);

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            if (Math.Abs(physical.FloorVelocity) > _Speed)
                KickUpDust(engine);
        }

        /// <summary>
        /// Uses the run acceleration but is capped at _WalkSpeed, which is half the run speed.
        /// </summary>
        protected virtual void ActionWalk(int time, Angle angle)
        {
            Move(time, angle, _WalkSpeed, _Acceleration, CharMinSpeed);
            Orientation = angle;
            SetAnimation((int)AnimType.Move);
        }

        /// <summary>
        /// Brakes at the skid rate and then cuts any speed above sprint speed down to it. Dust is
        /// attempted every frame, with KickUpDust limiting how often it appears.
        /// </summary>
        protected virtual void ActionSkid(RoseEngine engine, int time, Angle angle)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            Stop(time, _SkidDeceleration);

            if (Math.Abs(physical.FloorVelocity) > _SprintSpeed)
                physical.FloorVelocity = _SprintSpeed * Math.Sign(physical.FloorVelocity);

            Orientation = angle;
            SetAnimation((int)AnimType.Skid);

            KickUpDust(engine);
        }

        /// <summary>
        /// Faces right on a positive floor angle and left otherwise, and caps speed at sprint
        /// speed. Moving with the sign of the floor angle shows Fall; moving against it brakes at
        /// CharSkid and shows Skid.
        /// </summary>
        protected virtual void ActionSlide(int time)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            if ((float)physical.FloorAngle > 0f)
                Orientation = Angle.Right;
            else
                Orientation = Angle.Left;

            if (Math.Abs(physical.FloorVelocity) > _SprintSpeed)
                physical.FloorVelocity = _SprintSpeed * Math.Sign(physical.FloorVelocity);

            AnimType anim;

            if (Math.Sign(physical.FloorVelocity) == Math.Sign((float)physical.FloorAngle))
            {
                anim = AnimType.Fall;
            }
            else
            {
                anim = AnimType.Skid;
                Stop(time, CharSkid);
            }

            SetAnimation((int)anim);
        }

        protected virtual void ActionJump(JumpMode mode = JumpMode.Normal)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            float jumpSpeed;

            switch (mode)
            {
                // Normal and Stop both start from _JumpSpeed. Big uses the fixed CharBigJumpSpeed
                // instead of a height-derived value.
                default:
                    jumpSpeed = _JumpSpeed;
                    break;

                case JumpMode.Small:
                    jumpSpeed = _SmallJumpSpeed;
                    break;

                case JumpMode.Tiny:
                    jumpSpeed = _TinyJumpSpeed;
                    break;

                case JumpMode.Big:
                    jumpSpeed = CharBigJumpSpeed;
                    break;
            }

            float velocity = jumpSpeed;

            if (physical.LiquidSubmersion >= LiquidSubmersion.Partial)
                velocity *= 0.5f;

            // Stop keeps the current vertical speed but limits an ascent to half the normal jump
            // speed. A fall or a slower rise is left as it is, and the liquid halving is
            // overwritten. Example: with _JumpSpeed -20, rising at -15 becomes -10, while rising
            // at -6 stays -6.
            if (mode == JumpMode.Stop)
            {
                velocity = physical.Velocity.Y;

                if (velocity < jumpSpeed * 0.5f)
                    velocity = jumpSpeed * 0.5f;
            }

            physical.Velocity.Y = velocity;
            // Leaving floor mode and clearing grip happen together, so the body is airborne from
            // this frame.
            physical.PlatformMode = PlatformMode.None;
            physical.FloorGrip = false;
        }

        /// <summary>
        /// Shows Jump or Fall by vertical speed. Horizontal drag applies only when GravState is
        /// Unaffected. Low-momentum characters get the stronger CharLMAirResistance once horizontal
        /// speed reaches CharLMMinAirSpeed; otherwise the weaker CharAirResistance applies.
        /// </summary>
        protected virtual void ActionFall(int time)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            if (physical.Velocity.Y < CharFallVelocityThreshold)
                SetAnimation((int)AnimType.Jump);
            else
                SetAnimation((int)AnimType.Fall);

            if (physical.GravState == AdvancedPlatformObject.GravitationState.Unaffected)
            {
                if (_UseHighMomentum || Math.Abs(physical.Velocity.X) < CharLMMinAirSpeed)
                    Stop(time, CharAirResistance);
                else
                    Stop(time, CharLMAirResistance);
            }
        }

        /// <summary>
        /// Steers with the character's air acceleration and no minimum speed, and forces
        /// PlatformMode to None on every frame it runs.
        /// </summary>
        protected virtual void ActionMoveAir(int time, Angle angle)
        {
            Move(time, angle, _Speed, _AirAcceleration);
            Orientation = angle;

            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            if (physical.Velocity.Y < CharFallVelocityThreshold)
                SetAnimation((int)AnimType.Jump);
            else
                SetAnimation((int)AnimType.Fall);

            physical.PlatformMode = PlatformMode.None;
        }

        /// <summary>
        /// Forces climbing mode each frame. With movement it climbs along angle at half the run
        /// speed, set at once because Move gets no acceleration; without movement it stops
        /// instantly. An angle whose magnitude is below Angle.Down faces right, one above it faces
        /// left, and one equal to it keeps the current facing.
        /// </summary>
        protected virtual void ActionClimb(int time, Angle angle, bool movement)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
            physical.PlatformMode = PlatformMode.Climbing;
            physical.FloorGrip = false;

            if (movement)
            {
                Move(time, angle, _Speed * 0.5f);

                if (physical.Velocity != Vector2.Zero)
                    SetAnimation((int)AnimType.Climb);
                else
                    SetAnimation((int)AnimType.ClimbStop);
            }
            else
            {
                Stop(time);
                SetAnimation((int)AnimType.ClimbStop);
            }

            if (Math.Abs((float)angle) < (float)Angle.Down)
                Orientation = Angle.Right;
            else if (Math.Abs((float)angle) > (float)Angle.Down)
                Orientation = Angle.Left;
        }

        /// <summary>
        /// Does nothing when there is no interactive object.
        /// </summary>
        protected virtual void ActionInteract(RoseEngine engine)
        {
            if (InteractiveObject != null)
                InteractiveObject.Interact(engine);
        }

        /// <summary>
        /// On the floor the character skids to a stop with grip released. In the air it brakes
        /// lightly and is held in airborne mode.
        /// </summary>
        protected virtual void ActionReel(int time, Angle angle)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            if (physical.PlatformMode == PlatformMode.Floor)
            {
                Stop(time, CharSkid);
                physical.FloorGrip = false;
            }
            else
            {
                Stop(time, CharAirResistance);
                physical.PlatformMode = PlatformMode.None;
            }

            SetAnimation((int)AnimType.Reel);
        }

        /// <summary>
        /// Brakes on the floor and shows the Dead animation; in the air it brakes lightly and shows
        /// ReelFly. The body faces against its horizontal motion, so one moving left faces right.
        /// </summary>
        protected virtual void ActionDead(RoseEngine engine, int time, Angle angle)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            if (physical.PlatformMode == PlatformMode.Floor)
            {
                Stop(time, CharDeceleration);
                physical.FloorGrip = false;
                SetAnimation((int)AnimType.Dead);
            }
            else
            {
                Stop(time, CharAirResistance);
                physical.PlatformMode = PlatformMode.None;
                SetAnimation((int)AnimType.ReelFly);
            }

            if (physical.Velocity.X < 0f)
                Orientation = Angle.Right;
            else if (physical.Velocity.X > 0f)
                Orientation = Angle.Left;
        }

        /// <summary>
        /// A deceleration of 0 stops the character at once while it faces angle.
        /// </summary>
        protected virtual void ActionWork(int time, Angle angle)
        {
            Stop(time);
            Orientation = angle;
            SetAnimation((int)AnimType.Work);
        }

        /// <summary>
        /// Lowers the dust timer by the frame time; Update calls it every frame.
        /// </summary>
        protected void UpdateDustTimer(int time)
        {
            if (_DustTimer > 0)
                _DustTimer -= time;
        }

        /// <summary>
        /// Raises at most one puff per DustTime ms, and only on floors flagged as dusty. The puff
        /// is aimed at the floor angle minus ninety degrees.
        /// </summary>
        private void KickUpDust(RoseEngine engine)
        {
            if (_DustTimer <= 0 && _FloorDust)
            {
                AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

                engine.EffectsManager.CreateDust(
                    new Vector2(Position.X, Physical.Bound.Bottom), physical.FloorAngle -
                    Angle.Ninety, _FloorColor);

                _DustTimer = DustTime;
            }
        }

        /// <summary>
        /// dir opposes the current horizontal velocity: right when moving left, left otherwise,
        /// including at rest. It is read before knockback changes the velocity. A survivor reels
        /// and gets the small knockback; a dead character gets the large one if enabled and is then
        /// killed with the configured flags.
        /// </summary>
        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            base.Hit(damage, angle, engine);

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            Angle dir = physical.Velocity.X < 0f ? Angle.Right : Angle.Left;

            if (!_Health.IsDead)
            {
                if (_ReelWhenHit)
                {
                    SetAction((int)ActionType.Reel, dir);
                    KnockBack(angle, KnockBackSmall, true);
                }
            }
            else
            {
                if (_KnockBackWhenDead)
                    KnockBack(angle, KnockBackLarge, true);

                Kill(engine, 1, dir, _CharacterDefeated);
            }
        }

        /// <summary>
        /// Releases the floor and then launches the body up and sideways. Example: a random factor
        /// of 1.2 with KnockBackSmall gives an x speed of 6 × 1.2 × 0.5 = 3.6 and a y speed of
        /// -3.6. Sideways direction follows angle if it faces left or right, otherwise the current
        /// orientation, otherwise the sign of the existing x velocity, which is zero at rest.
        /// </summary>
        internal virtual void KnockBack(Angle angle, float speedMultiplier,
            bool useRandomSpeed)
        {
            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            physical.ReleaseFloor();

            float xVelocity = KnockBackSpeed;
            float yVelocity = KnockBackJumpVelocity;

            if (useRandomSpeed)
            {
                float mul = RandomNumber.Float(KnockBackMin, KnockBackMax);

                xVelocity *= mul;
                yVelocity *= mul;
            }

            xVelocity *= speedMultiplier;
            yVelocity *= speedMultiplier;

            if (angle.FacesLeft())
            {
                physical.Velocity.X = -xVelocity;
            }
            else if (angle.FacesRight())
            {
                physical.Velocity.X = xVelocity;
            }
            else
            {
                if (Orientation.FacesLeft())
                    physical.Velocity.X = -xVelocity;
                else if (Orientation.FacesRight())
                    physical.Velocity.X = xVelocity;
                else
                    physical.Velocity.X = xVelocity * Math.Sign(physical.Velocity.X);
            }

            physical.Velocity.Y = yVelocity;
        }

        /// <summary>
        /// After the base reset, puts the body in airborne mode with no floor speed or grip and
        /// sets Stand facing _DefaultOrientation.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();

            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
            physical.PlatformMode = PlatformMode.None;
            physical.FloorVelocity = 0f;
            physical.FloorGrip = false;

            SetAction((int)ActionType.Stand, _DefaultOrientation);
        }
    }
}
