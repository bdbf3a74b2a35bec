using System;
using System.Collections.Generic;
using Calranix.LanviVio;
using AllaLin;
using Calranix.Action;
using Calranix.BMaxStream;
using RenraLor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rasternauts.Engine
{
    /// <summary>
    /// A class for a volatile moving enemy, the Vectornauts
    /// </summary>
    internal class RoseVectorBoss : RoseLand
    {
        /// <summary>
        /// A class for an instruction to use in an attack pattern
        /// </summary>
        private class Instruction
        {
            #region Delegates
            #endregion

            #region Events
            #endregion

            #region Instance Variables
            /// <summary>The time before the instruction is performed</summary>
            public int Time;
            /// <summary>The action performed</summary>
            public InstructionAction Action;
            /// <summary>The amount of times that the action is performed</summary>
            public int Count;
            /// <summary>The type pertaining to the action</summary>
            public int Type;
            /// <summary>Any variables pertaining to the type of instruction</summary>
            public float[] Vars;
            /// <summary>Any secondary variables pertaining to the type of instruction</summary>
            public float[] AltVars;
            #endregion

            #region Constructors
            /// <summary>
            /// Creates an instruction
            /// </summary>
            /// <param name="time">The time before the instruction is performed</param>
            /// <param name="action">The action that the boss will perform</param>
            /// <param name="count">The amount of times to perform the action</param>
            /// <param name="type">The type of the instruction</param>
            public Instruction(int time, InstructionAction action, int count, int type)
            {
                Time = time;
                Action = action;
                Count = count;
                Type = type;
            }

            /// <summary>
            /// Creates an instruction, with various additional variables
            /// </summary>
            /// <param name="time">The time before the instruction is performed</param>
            /// <param name="action">The action that the boss will perform</param>
            /// <param name="count">The amount of times to perform the action</param>
            /// <param name="type">The type of the instruction</param>
            /// <param name="vars">The array of vars</param>
            public Instruction(int time, InstructionAction action, int count, int type, float[] vars)
                : this(time, action, count, type)
            {
                Vars = vars;
            }

            /// <summary>
            /// Creates an instruction, with various additional variables
            /// </summary>
            /// <param name="time">The time before the instruction is performed</param>
            /// <param name="action">The action that the boss will perform</param>
            /// <param name="count">The amount of times to perform the action</param>
            /// <param name="type">The type of the instruction</param>
            /// <param name="vars">The array of vars</param>
            /// <param name="altVars">The array of alternative vars</param>
            public Instruction(int time, InstructionAction action, int count, int type, float[] vars, float[] altVars)
                : this(time, action, count, type, vars)
            {
                AltVars = altVars;
            }
            #endregion

            #region Properties
            #endregion

            #region Methods
            #endregion
        }

        #region Delegates
        #endregion

        #region Events
        #endregion

        #region Enums

        /// <summary>
        /// An enum of the various states that a boss's attack can be in
        /// </summary>
        enum AttackState
        {
            Preparing, Ready, Fired
        }

        /// <summary>
        /// An enum of the different types of Vector boss
        /// </summary>
        internal enum VectornautType
        {
            Forest, Cave, Base
        }

        /// <summary>
        /// An enum of Vector attacks
        /// </summary>
        protected enum VectorAttack
        {
            Fireball = 100, ClimbFireball
        }

        /// <summary>
        /// An enum of Vector animations
        /// </summary>
        protected enum VectorAnim
        {
            Fireball = 101, JumpFireball, ClimbFireball
        }

        /// <summary>
        /// An enum of Vector instruction actions
        /// </summary>
        protected enum InstructionAction
        {
            Fireball = 0, JumpFireball, SpawnProjectiles, TargetProjectile, Reposition
        }

        /// <summary>
        /// An enum of Vector spawn types (for boss projectiles)
        /// </summary>
        protected enum SpawnType
        {
            Asteroid = 0, Fireball
        }

        #endregion

        #region Static Variables

        /// <summary>The pulse of the shield's red flash, as the player's shield</summary>
        private const int ShieldFlashInterval = 1000;
        /// <summary>The speed at which the Vector moves</summary>
        private const float CharTopSpeed = 8f;
        /// <summary>The speed at which the boss moves vertically on a base level</summary>
        private const float BaseTopSpeed = 10f;
        /// <summary>The speed at which the Vector moves when sprinting</summary>
        private const float CharSprintSpeed = 15f;
        /// <summary>How fast the Vector accelerates</summary>
        private const float CharAcceleration = 8f;
        /// <summary>How high the Vector jumps</summary>
        private const float CharJumpHeight = 8f;
        /// <summary>How high Vectornauts jump on base levels</summary>
        private const float BaseJumpHeight = 4f;
        /// <summary>The speed at which the Vector reels</summary>
        private const float ReelSpeed = 5f;
        /// <summary>How fast the Vector jumps after reeling</summary>
        private const float ReelJumpVelocity = -8f;
        /// <summary>Vectors' time to wait before inching closer to position</summary>
        private const int RepositionWaitTime = 1500;
        /// <summary>The height of the Vector</summary>
        private const float CharHeight = 3;
        /// <summary>The width of the Vector</summary>
        private const float CharWidth = 2;
        /// <summary>The distance below that the fireball is fired</summary>
        private const float FireballHeight = -1.5f;
        /// <summary>The width of a dead Vector</summary>
        private const float CharDeadWidth = 4.875f;
        /// <summary>The height of a dead Vector</summary>
        private const float CharDeadHeight = 2.4375f;
        /// <summary>Default pool size for this class</summary>
        private const int PoolSize = 1;
        /// <summary>The boss's HP in the forest</summary>
        private const int HPForestBoss = 180;
        /// <summary>The boss's HP in the cave</summary>
        private const int HPCaveBoss = 120;
        /// <summary>The boss's HP for a base boss fight</summary>
        private const int HPBaseBoss = 120;
        /// <summary>The total number of phases in a boss fight</summary>
        private const int TotalPhases = 3;
        /// <summary>The max player dist for a boss to reposition to the player</summary>
        private const float MaxPlayerDist = 0.5f;
        /// <summary>The max player dist when the level is considered</summary>
        private const float MaxPlayerLevelDist = 2f;
        /// <summary>The scale of the boss in the Forest</summary>
        private const float ForestScale = 1.5f;
        /// <summary>The scale of the boss in the Cave</summary>
        private const float CaveScale = 1.5f;
        /// <summary>The scale of the boss in the Base</summary>
        private const float BaseScale = 1.5f;
        /// <summary>The fireball's spawn distance from the boss object</summary>
        private const float FireballSpawnDist = 1.5f;
        /// <summary>The time that the boss hangs around after dying with sounds before disappearing into the background</summary>
        private const int VectorBossDeathTimer = 5000;
        // Apex times
        /// <summary>The apex time for the boss in the Forest</summary>
        private const int ForestApexTime = 1000;
        /// <summary>The apex time for the boss in the Cave</summary>
        private const int CaveApexTime = 2000;
        /// <summary>The apex time for the boss in the Base</summary>
        private const int BaseApexTime = 1000;

        /// <summary>The texture that all Vector bosses share</summary>
        private static AnimTexture _Texture;
        /// <summary>The action names</summary>
        private static Dictionary<String, Int32> _ActionNames;
        /// <summary>The boxed bounding regions</summary>
        private static BoundingArea[] _BoundArea;
        #endregion

        #region Instance Variables

        private static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();

        /// <summary>A list of the attack patterns for the boss</summary>
        private List<List<Instruction>> _AttackPatterns;
        /// <summary>The attack pattern that the boss is using</summary>
        private List<Instruction> _AttackPattern;
        /// <summary>The time taken into the boss attack timer</summary>
        private int _AttackTimer;
        /// <summary>The current attack pattern index</summary>
        private int _AttackPatternIndex;
        /// <summary>The number of attacks performed at the current attack pattern index</summary>
        private int _AttackPatternCounter;
        /// <summary>The time taken into the instruction action timer</summary>
        private int _InstructionActionTimer;
        /// <summary>The instruction action index</summary>
        private int _InstructionActionIndex;
        /// <summary>The instruction action flag</summary>
        private bool _InstructionActionFlag;
        /// <summary>Whether the boss is repositioning</summary>
        private bool _Repositioning;
        /// <summary>The boss's reposition target</summary>
        private float _RepositionTarget;
        /// <summary>The boss's timer before repositioning happens</summary>
        private int _RepositionWaitTimer;
        /// <summary>The boss's time taken to reposition</summary>
        private int _RepositionApexTime;
        /// <summary>The height of the fireball in weird bosses</summary>
        private float _FireballHeight;
        /// <summary>Used for the base boss</summary>
        private bool _Started;
        /// <summary>The attack state of the boss</summary>
        private AttackState _AttackState;
        /// <summary>The time that the fireball has to be held for before it's thrown</summary>
        private int _FireballAttackTime;
        /// <summary>The boss's weapon</summary>
        private RoseWeapon _Weapon;
        /// <summary>The boss's HP Max</summary>
        private Int32 _HPMax;
        /// <summary>The boss's current attack phase</summary>
        private Int32 _Phase;
        /// <summary>The boss's phase threshold</summary>
        private Single _PhaseThreshold;
        /// <summary>Whether the boss is using its shield</summary>
        private Boolean _Shield;

        #endregion

        #region Properties
        /// <summary>
        /// The orientation of the boss, which is also applied to its sprite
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

                if (Visual != null)
                {
                    ((CompositeSprite)Visual).Orientation = value;
                }
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Allocates and initialises a character, including initialising its Physical member
        /// </summary>
        public RoseVectorBoss(VectornautType type)
        {
            // Common members
            _CharacterDefeated = CharacterDefeated.Explode | CharacterDefeated.DropTokens;
            ExplosionSize = RoseEffectsManager.EffectSize.Big;

            // Physical member
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
            Visual = new CompositeSprite(_Texture, BlendState.Additive, SamplerState.LinearClamp);
            Visual.Mode = LanviVioObject.RenderMode.Object;
            _CollisionDamage = new HitPoints(1f);
            physical.CarrierSupport |= CarrierSupport.Carrier;
            physical.WorldBoundary = PlatformBoundary.Horizontal;
            physical.CollisionSupport = CollisionSupport.Report | CollisionSupport.Object | CollisionSupport.Terrain | CollisionSupport.TopOnly;
            physical.PopLock = true;

            _Weapon = null;
            _ReelWhenHit = false;

            // Enemy set 
            SetVectornautType(type);

            SetZ(-28);
        }
        #endregion

        #region Initialiser

        public override void Initialise()
        {
            base.Initialise();
            SetAction((Int32)ActionType.Walk);
        }

        /// <summary>
        /// Sets the enemy's type to be a Vectornaut, and sets basic stats
        /// </summary>
        internal void SetVectornautType(VectornautType type)
        {
            _SubType = (byte)type;

            // Weapon
            _Weapon = new RoseWeapon(WeaponGroup.Vector, 8);
            // Make the bullet larger than 1 for the purposes of changing size
            _Weapon.SetUpgradeLevel((Int32)type + 1);

            // Set bounding based on type
            Physical.BoundingArea = _BoundArea[_SubType];

            // Set colour and settings based on type
            switch (type)
            {
                // Forest boss
                case VectornautType.Forest:

                    Visual.Color = Color.LightBlue;
                    ((CompositeSprite)Visual).SetScale(new Vector2(ForestScale));

                    _FireballHeight = FireballHeight * 1.5f;
                    _Health = new HitPoints(HPForestBoss);
                    _HPMax = HPForestBoss;

                    SetCharacteristics(true, CharTopSpeed, CharSprintSpeed, CharAcceleration, CharAcceleration);

                    _RepositionApexTime = ForestApexTime;

                    break;
                // Cave boss
                case VectornautType.Cave:

                    Visual.Color = Color.Firebrick;
                    ((CompositeSprite)Visual).SetScale(new Vector2(CaveScale));

                    _FireballHeight = FireballHeight * 1.5f;
                    _Health = new HitPoints(HPCaveBoss);
                    _HPMax = HPCaveBoss;

                    SetCharacteristics(true, CharTopSpeed, CharSprintSpeed, CharAcceleration, CharAcceleration);

                    _RepositionApexTime = CaveApexTime;

                    break;
                // Base boss
                case VectornautType.Base:

                    Visual.Color = Color.LightGreen;
                    ((CompositeSprite)Visual).SetScale(new Vector2(BaseScale));
                    SetAction((Int32)ActionType.ClimbAttack);

                    _FireballHeight = FireballHeight * 1.5f;
                    _Health = new HitPoints(HPBaseBoss);
                    _HPMax = HPBaseBoss;

                    SetCharacteristics(true, BaseTopSpeed, CharSprintSpeed, CharAcceleration, 4);

                    _RepositionApexTime = BaseApexTime;

                    break;
            }

            // Weapon type extras
            _Weapon.AlwaysFocusBullets = true;
            _Weapon.ForceFlameSpark = true;

            // Physical type extras
            Physical.FocusRules = FocusRules.AlwaysInFocus;

            // Each phase covers one third of max health.
            _PhaseThreshold = 1f / ((Single)TotalPhases);

            // Create the attack pattern
            CreateAttackPatterns();
        }

        /// <summary>
        /// Sets the boss's colour after it's been customised in the editor
        /// </summary>
        private void SetVectornautColour()
        {
            switch ((VectornautType)_SubType)
            {
                case VectornautType.Forest:
                    Visual.Color = Color.LightBlue;
                    break;
                case VectornautType.Cave:
                    Visual.Color = new Color(255, HPForestBoss, 0);
                    break;
                case VectornautType.Base:
                    Visual.Color = Color.LightGreen;
                    break;
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Creates the attack patterns for the boss
        /// </summary>
        private void CreateAttackPatterns()
        {
            List<Instruction> phase1 = null;
            List<Instruction> phase2 = null;
            List<Instruction> phase3 = null;

            switch ((VectornautType)_SubType)
            {
                case VectornautType.Forest:

                    // Phase 1 only deals in fireball patterns and jumping
                    phase1 = new List<Instruction>(2)
                    {
                        new Instruction(CaveApexTime, InstructionAction.Fireball, 3, 0),
                        new Instruction(CaveApexTime, InstructionAction.JumpFireball, 3, 0)
                    };


                    // Phase 2 also has fireball patterns, but jumps more frequently
                    phase2 = new List<Instruction>(2)
                    {
                        new Instruction(1000, InstructionAction.Fireball, 3, 0),
                        new Instruction(ForestApexTime, InstructionAction.JumpFireball, 3, 0)
                    };


                    // At the last third of the boss's health, only jumping fireballs remain
                    phase3 = new List<Instruction>(1)
                    {
                        new Instruction(1500, InstructionAction.JumpFireball, 1, 0)
                    };


                    break;

                case VectornautType.Cave:

                    // Phase 1 only deals in fireball patterns and jumping
                    phase1 = new List<Instruction>(2)
                    {
                        new Instruction(1750, InstructionAction.Fireball, 3, 1),
                        new Instruction(1750, InstructionAction.JumpFireball, 2, 1)
                    };


                    // Phase 2 still has fireball attacks featured frequently, but told to reposition seconds after each attack
                    phase2 = new List<Instruction>(2)
                    {
                        new Instruction(1500, InstructionAction.Fireball, 3, 2),
                        new Instruction(1500, InstructionAction.JumpFireball, 2, 2)
                    };


                    // Single attacks before each reposition
                    phase3 = new List<Instruction>(2)
                    {
                        new Instruction(1500, InstructionAction.Fireball, 1, 3),
                        new Instruction(1500, InstructionAction.JumpFireball, 1, 1)
                    };


                    break;


                case VectornautType.Base:

                    phase1 = new List<Instruction>(2)
                    {
                        // Jumps don't help with height problems, so temporarily overshoot the boss
                        new Instruction(2000, InstructionAction.Fireball, 1, 4),
                    };

                    // Ground attack phase one
                    phase2 = new List<Instruction>(3)
                    {
                        new Instruction(1500, InstructionAction.Fireball, 3, 5),
                        new Instruction(1500, InstructionAction.Fireball, 2, 6),
                        new Instruction(2000, InstructionAction.Reposition, 1, 0)
                    };

                    // Ground attack phase two... more of the same
                    phase3 = new List<Instruction>(2)
                    {
                        new Instruction(1500, InstructionAction.Fireball, 1, 5),
                        new Instruction(1500, InstructionAction.Fireball, 3, 6)
                    };


                    break;
            }

            // Add patterns
            _AttackPatterns = new List<List<Instruction>>(TotalPhases - 1);
            _AttackPatterns.Add(phase1);
            _AttackPatterns.Add(phase2);

            // Phase three is optional
            if (phase3 != null)
            {
                _AttackPatterns.Add(phase3);
            }

            // The boss starts on the phase 1 pattern. Reset also returns it here.
            _AttackPattern = phase1;
        }

        /// <summary>
        /// Loads the Vector boss's static content
        /// </summary>
        static internal void LoadContent(ContentManager content)
        {
            _Texture = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/vector boss.anim"), content.Load<Texture2D>("Graphics/Characters/Vectors/Vector Boss"));

            _BoundArea = new BoundingArea[6];
            //normal
            _BoundArea[0] = new BoundingRect(CharWidth * 1.5f, CharHeight * 1.5f, BoundingAutoHandle.Bottom);
            //cave
            _BoundArea[1] = new BoundingRect(CharWidth * 1.5f, CharHeight * 1.5f, BoundingAutoHandle.Bottom);
            //base
            _BoundArea[2] = new BoundingRect(CharWidth * 1.5f, CharHeight * 1.5f, BoundingAutoHandle.Bottom);
            //dead (intial)
            _BoundArea[3] = new BoundingRect(CharDeadWidth * 1.5f, CharDeadHeight * 1.5f, BoundingAutoHandle.Bottom);
            //end
            _BoundArea[4] = new BoundingRect(CharDeadWidth * 1.5f, CharDeadHeight * 1.5f, BoundingAutoHandle.Bottom);
            //base
            _BoundArea[5] = new BoundingRect(CharDeadWidth * 1.5f, CharDeadHeight * 1.5f, BoundingAutoHandle.Bottom);

            // Create the action set
            CreateActions();
        }
        #endregion

        #region Set
        /// <summary>
        /// Sets the enemy bounding box depending on its state
        /// </summary>
        protected override void SetBounding(BoundType boundType)
        {
            // the dead box is smaller - because we're probably being called
            // from Character.Kill() whilst we're really standing up
            if (boundType == BoundType.Dead)
            {
                // Dead bounds sit three slots after the live ones, so the index runs from 3 to 5
                // by variant. This relies on _SubType being 0 to 2.
                Physical.BoundingArea = _BoundArea[3 + _SubType];
                return;
            }

            // Set bounding area based on type
            Physical.BoundingArea = _BoundArea[_SubType];
        }

        #region State 

        /// <summary>
        /// Changes the state
        /// </summary>
        /// <param name="state">True to become active, false to become inactive</param>
        internal override void SetState(bool state)
        {
            base.SetState(state);

            if (state)
            {
                switch ((VectornautType)_SubType)
                {
                    case VectornautType.Forest:
                        _Repositioning = true;
                        // Forest and base bosses begin by repositioning when they become active,
                        // and the cave boss starts by attacking.
                        _RepositionTarget = 50f + 5f;
                        break;

                    case VectornautType.Cave:
                        break;

                    case VectornautType.Base:
                        _Repositioning = true;
                        _RepositionTarget = 50f + 18f;
                        break;
                }
            }
        }
        #endregion

        #region Attack Patterns

        /// <summary>
        /// Checks to see if the boss has had its HP threshold breached
        /// </summary>
        private Boolean IsPhaseOver()
        {
            // Phase p ends once health falls below (TotalPhases - (p + 1)) thirds of max. With 3
            // phases, phase 0 ends below 2/3 and phase 1 ends below 1/3. Phase 2 compares against
            // zero, so it never ends this way.
            return _Health.ProportionalToMax(_HPMax) < (_PhaseThreshold * (TotalPhases - (_Phase + 1)));
        }

        /// <summary>
        /// Increments the phase, triggering a sound bite
        /// </summary>
        private void IncrementPhase(RoseEngine engine)
        {
            // Move to the next phase
            _Phase++;

            // Switch to next attack pattern if possible, because some bosses only have 2 phases
            if (_Phase < _AttackPatterns.Count)
            {
                _AttackPattern = _AttackPatterns[_Phase];
            }
            else
            {
                _AttackPattern = _AttackPatterns[_AttackPatterns.Count - 1];
            }

            ResetAttackPattern();
            engine.World.Audio.PlaySound(RoseSoundCategory.Pain, 2, Position);
        }

        /// <summary>
        /// Resets the attack pattern
        /// </summary>
        private void ResetAttackPattern()
        {
            _AttackPatternIndex = 0;
            _AttackPatternCounter = 0;
            _AttackTimer = 0;
        }

        /// <summary>
        /// Sends the target to the reposition state to send the boss to a new position
        /// </summary>
        /// <param name="repositionTarget">The position to reposition to</param>
        /// <param name="useTimer">Whether to wait before repositioning</param>
        private void Reposition(Single repositionTarget, Boolean useTimer)
        {
            _Repositioning = true;
            _RepositionTarget = repositionTarget;

            if (useTimer)
            {
                _RepositionWaitTimer = RepositionWaitTime;
            }
            else
            {
                _RepositionWaitTimer = 0;
            }

            _InstructionActionFlag = false;
            _InstructionActionIndex = 0;
            _InstructionActionTimer = 0;
        }
        #endregion

        #region Actions

        /// <summary>
        /// Gets the specified ActionSequence object used by the sprite 
        /// </summary>
        /// <param name="actionID">The requested Action Id</param>
        internal override ActionSequence GetAction(Int32 actionID)
        {
            ActionSequence action;

            // Vector-specific actions are looked up first, and any other ID falls back to the base
            // class.
            _Actions.TryGetValue(actionID, out action);

            if (action == null)
            {
                action = base.GetAction(actionID);
            }

            return action;
        }

        /// <summary>
        /// Creates the set of available actions for this object
        /// </summary>
        private static void CreateActions()
        {
            // The shared static table is cleared so that loading content again does not try to add
            // a key that already exists.
            _Actions.Clear();

            // Fireball attack
            ActionSequence action = new ActionSequence((Int32)VectorAttack.Fireball, ActionMode.Timed, ActionState.Started | ActionState.Ready | ActionState.Time | ActionState.PostTime, 175, 175);
            _Actions.Add((Int32)VectorAttack.Fireball, action);

            _ActionNames = EnumExtension.GetNamesDictionary<VectorAttack>();
        }
        #endregion

        #region AI

        protected override void UpdateAI(Int32 time, RoseEngine engine)
        {
            UpdateBossAI(time, engine);
            BasicAI(time, engine);
        }

        protected override void SetAnimation(Int32 animID, bool restart = false, Int32 time = 0)
        {
            ((CompositeSprite)Visual)[0].SetAnimation(animID, restart, time);
        }

        #region Boss AI

        private void UpdateBossAI(Int32 time, RoseEngine engine)
        {
            _AttackTimer += time;

            // Get boss and player positions
            Vector2 playerPos = engine.Player.Physical.Bound.Centre;
            Vector2 bossPos = Physical.Bound.Centre;

            // Get distances and positions
            Vector2 playerDirection = playerPos - bossPos;

            // Get the angle towards the player
            Angle attackAngle = playerDirection.Angle();

            // Boss decisions are only made when the current action can be interrupted. The attack
            // timer still builds up in the meantime.
            if (_Action.CanInterrupt)
            {
                Boolean attacked = false;

                switch ((VectornautType)_SubType)
                {
                    case VectornautType.Forest:
                        attacked = ForestBossAI(time, engine, attackAngle);
                        break;
                    case VectornautType.Cave:
                        attacked = CaveBossAI(time, engine, attackAngle);
                        break;
                    case VectornautType.Base:
                        attacked = BaseBossAI(time, engine, attackAngle);
                        break;
                }

                // Increment attack index if an attack is performed
                if (attacked)
                {
                    // Increment counter
                    _AttackPatternCounter++;

                    //  if the current maximum attacks have been performed, move onto the next part of the attack pattern
                    if (_AttackPatternCounter >= _AttackPattern[_AttackPatternIndex].Count)
                    {
                        _AttackPatternCounter = 0;
                        _AttackPatternIndex++;

                        // If all patterns have been used, restart
                        if (_AttackPatternIndex == _AttackPattern.Count)
                        {
                            _AttackPatternIndex = 0;
                        }
                    }
                }
            }
        }

        private Boolean ForestBossAI(Int32 time, RoseEngine engine, Angle attackAngle)
        {
            Boolean attacked = false;

            #region Repositioning
            if (_Repositioning)
            {
                // A height of 5 is passed in as the rise limit. The boss stays in repositioning
                // until RepositionAI reports a completed landing.
                _Repositioning = !RepositionAI(5, false);
            }
            #endregion

            #region Phases
            else if (IsPhaseOver())
            {
                IncrementPhase(engine);
                SetAction((Int32)ActionType.Reel);

                // Enable shielding
                SetShield(true);

                Single playerX = engine.Player.Physical.Bound.Centre.X;

                // Grovel a bit
                if (playerX < 40)
                {
                    Reposition(playerX + 10, true);
                }
                else
                {
                    Reposition(playerX - 10, true);
                }
            }
            #endregion

            #region Regular Attacking
            else
            {
                Boolean blocking;

                attacked = InstructionActionAI(time, engine, attackAngle, out blocking);

                // Spam fireballs on the third phase
                if (!blocking && _Phase == 2)
                {
                    // If the Vectornaut isn't performing a complicated attack move,
                    // then spam fireballs!
                    Angle direction;

                    if (attackAngle.FacesLeft())
                    {
                        direction = Angle.Left;
                    }
                    else
                    {
                        direction = Angle.Right;
                    }

                    SetAction((Int32)VectorAttack.Fireball, direction);
                }

                // If we attacked, then setup for an aerial assault!
                if (attacked)
                {
                    Single playerX = engine.Player.Physical.Bound.Centre.X;
                    Single distance = Math.Abs(playerX - Position.X);

                    // MaxPlayerDist is scaled by 50, so the boss repositions when the player is
                    // more than 25 units away.
                    if (distance > MaxPlayerDist * 50)
                    {
                        // The boss lands 10 units on the side of the player that faces X 40, so it
                        // stays inside the arena.
                        if (playerX < 40)
                        {
                            Reposition(playerX + 10, false);
                        }
                        else
                        {
                            Reposition(playerX - 10, false);
                        }
                    }
                }
            }
            #endregion

            // Set orientation
            _Orientation = attackAngle;

            return attacked;
        }

        private Boolean CaveBossAI(Int32 time, RoseEngine engine, Angle attackAngle)
        {
            Boolean attacked = false;

            #region Repositioning
            if (_Repositioning)
            {
                _Repositioning = !RepositionAI(30, false);
            }
            #endregion

            #region Regular Attacking

            else
            {
                Single playerX = engine.Player.Physical.Bound.Centre.X;

                #region Phases
                if (IsPhaseOver())
                {
                    IncrementPhase(engine);
                    SetAction((Int32)ActionType.Reel);

                    // Enable shielding
                    SetShield(true);

                    // Grovel a bit
                    if (Position.X > 43.5 && playerX < 40)
                    {
                        Reposition(26, true);
                    }
                    else if (Position.X < 43.5 && playerX > 47)
                    {
                        Reposition(61, true);
                    }
                    else
                    {
                        // Repositioning to the current X still runs the shielded hide-and-drop
                        // sequence, but the boss stays where it is.
                        Reposition(Position.X, true);
                    }
                }
                #endregion

                // Boss is able to sod off
                else
                {
                    Boolean blocking;

                    attacked = InstructionActionAI(time, engine, attackAngle, out blocking);

                    if (attacked)
                    {
                        // Reposition once the last attack of this pattern step has been performed
                        if (_AttackPatternCounter + 1 == _AttackPattern[_AttackPatternIndex].Count)
                        {
                            // Grovel a bit (to circumnavigate the first metallic staircase)
                            if (Position.X > 43.5 && playerX < 40)
                            {
                                Reposition(26, false);
                            }
                            else if (Position.X < 43.5 && playerX > 47)
                            {
                                Reposition(61, false);
                            }
                        }
                    }
                }
            }
            #endregion

            // Set orientation
            _Orientation = attackAngle;
            return attacked;
        }

        private Boolean BaseBossAI(Int32 time, RoseEngine engine, Angle attackAngle)
        {
            Boolean attacked = false;

            #region Positions
            // Get player position
            Single playerX = engine.Player.Physical.Bound.Centre.X;

            Int32 playerPlatform;

            // Determine player platform
            if (playerX < 42.5)
            {
                playerPlatform = 0;
            }
            else if (playerX > 59.5)
            {
                playerPlatform = 2;
            }
            else
            {
                playerPlatform = 1;
            }

            Int32 bossPlatform;

            // Determine boss platform
            if (Position.X < 42.5)
            {
                bossPlatform = 0;
            }
            else if (Position.X > 59.5)
            {
                bossPlatform = 2;
            }
            else
            {
                bossPlatform = 1;
            }
            #endregion

            #region Repositioning
            if (_Repositioning)
            {
                // If the player is on the same platform... move to another one
                if (playerPlatform == bossPlatform)
                {
                    // If the player is on an outer platform, then move to the middle
                    if (playerPlatform == 0 || playerPlatform == 2)
                    {
                        bossPlatform = 1;
                    }
                    // If not... then pick an outer platform
                    else
                    {
                        // From the middle platform the boss picks the outer platform on the same
                        // side as the player, split at X 51.
                        if (playerX < 51)
                        {
                            bossPlatform = 0;
                        }
                        else
                        {
                            bossPlatform = 2;
                        }
                    }
                }
                // If the player isn't on the same platform... follow the player
                else if (_Started)
                {
                    bossPlatform = playerPlatform;
                }
                // If the boss has just appeared for the first time, then use the right platform
                else
                {
                    bossPlatform = 2;
                }

                // Platform targets are 34, 51 and 68. The X passed into Reposition is always
                // replaced here.
                switch (bossPlatform)
                {
                    case 0:
                        _RepositionTarget = 34;
                        break;
                    case 1:
                        _RepositionTarget = 51;
                        break;
                    case 2:
                        _RepositionTarget = 68;
                        break;
                }

                // Climb so as to always catch the mesh during positioning
                _Repositioning = !RepositionAI(5, _Phase < 2, 25);
            }
            #endregion

            #region Regular Attacking
            else
            {
                _Started = true;

                #region Phases
                if (IsPhaseOver())
                {
                    IncrementPhase(engine);
                    SetAction((Int32)ActionType.Reel);

                    // Enable shielding
                    SetShield(true);

                    // The target 0 is a placeholder, because the base boss works out its own
                    // platform target while repositioning.
                    Reposition(0, true);

                    // Cancel climbing
                    ((AdvancedPlatformObject)Physical).PlatformMode = PlatformMode.None;

                }
                #endregion

                // Boss is able to sod off
                else
                {
                    AdvancedPlatformObject asPhysical = (AdvancedPlatformObject)Physical;
                    Boolean blocking = true;

                    // Move against climbing mechs
                    if (_Phase < 2)
                    {
                        if (asPhysical.NearbyMesh != NearbyMesh.None)
                        {
                            // Vertical velocity is cleared so the boss clings to the mesh instead
                            // of sliding while it attacks or climbs.
                            asPhysical.Velocity.Y = 0;

                            if (playerPlatform != bossPlatform)
                            {
                                attacked = InstructionActionAI(time, engine, attackAngle, out blocking);
                            }
                            else
                            {
                                SetAction((Int32)ActionType.Climb, attackAngle);
                                blocking = true;
                            }
                        }
                        else
                        {
                            blocking = false;
                        }

                        // Attempt to get the boss to chase the player
                        if (!blocking)
                        {
                            // If the distance is too much or the boss is walking, reposition
                            if ((Math.Abs(playerX - Position.X) > 18) || asPhysical.PlatformMode == PlatformMode.Floor)
                            {
                                Reposition(0, false);
                            }
                            // If possible, climb and avoid player
                            else if (asPhysical.NearbyMesh != NearbyMesh.None)
                            {
                                ClimbAvoidAI(engine, attackAngle);
                            }
                        }
                    }
                    else
                    {
                        attacked = InstructionActionAI(time, engine, attackAngle, out blocking);

                        // Spam fireballs on the third phase
                        if (!blocking)
                        {
                            if (_Phase == 2)
                            {
                                // If the Vectornaut isn't performing a complicated attack move,
                                // then spam fireballs!
                                Angle direction;

                                if (attackAngle.FacesLeft())
                                {
                                    direction = Angle.Left;
                                }
                                else
                                {
                                    direction = Angle.Right;
                                }

                                SetAction((Int32)VectorAttack.Fireball, direction);
                            }
                        }
                        else
                        {
                            // Must fix vertical velocity...
                            asPhysical.FloorVelocity = 0;
                        }

                        // If we attacked, then setup for a leap!
                        if (attacked)
                        {
                            Single distance = Math.Abs(playerX - Position.X);

                            if (distance > MaxPlayerDist * 50)
                            {
                                Reposition(0, false);
                            }
                        }
                    }
                }
            }
            #endregion

            return attacked;
        }

        /// <summary>
        /// Deals with an attack instruction and returns whether an attack was performed
        /// </summary>
        private Boolean InstructionActionAI(Int32 time, RoseEngine engine, Angle attackAngle, out Boolean blocking)
        {
            Boolean attacked = false;
            blocking = false;
            // The pattern index is reset or wrapped elsewhere, so it always points at a valid
            // step.
            Instruction instruction = _AttackPattern[_AttackPatternIndex];

            // Decide other action
            switch (instruction.Action)
            {
                // Fireball attack
                case InstructionAction.Fireball:
                    attacked = FireballAI(time, engine, attackAngle, instruction.Time, instruction.Type, out blocking);
                    break;

                // JumpFireball attack
                case InstructionAction.JumpFireball:
                    attacked = JumpFireballAI(time, engine, attackAngle, instruction.Time, instruction.Type, out blocking);
                    break;

                // SpawnProjectiles attack
                case InstructionAction.SpawnProjectiles:
                    attacked = SpawnProjectileAI(time, engine, instruction.Time, (SpawnType)instruction.Type, instruction.Vars, instruction.AltVars);
                    break;

                // TargetProjectile attack
                case InstructionAction.TargetProjectile:
                    attacked = TargetAsteroidAI(time, engine, instruction.Time, (SpawnType)instruction.Type, instruction.Vars);
                    break;

                // Reposition attack
                case InstructionAction.Reposition:
                    attacked = RepositionInstructionAI(time, engine, instruction.Time);
                    break;
            }

            return attacked;
        }

        /// <summary>
        /// Spawns fireballs from the boss that head towards the player
        /// </summary>
        private Boolean FireballAI(Int32 time, RoseEngine engine, Angle attackAngle, Int32 patternTime, Int32 weaponPower, out Boolean blocking)
        {
            Boolean attacked = false;

            if (_Action == null || _Action.CanInterrupt)
            {
                if (_AttackTimer >= patternTime)
                {
                    _Weapon.SetUpgradeLevel(weaponPower);
                    SetAction((Int32)VectorAttack.Fireball, attackAngle, true);

                    // Reduce attack timer
                    _AttackTimer %= patternTime;

                    // Setup for blocking, and notify that an attack was performed
                    blocking = true;
                    attacked = true;
                }
                // Not charged attack yet
                else
                {
                    blocking = false;
                }
            }
            else
            {
                blocking = true;
            }

            return attacked;
        }

        private Boolean JumpFireballAI(Int32 time, RoseEngine engine, Angle attackAngle, Int32 patternTime, Int32 weaponPower, out Boolean blocking)
        {
            Boolean attacked = false;
            AdvancedPlatformObject asPhysical = (AdvancedPlatformObject)Physical;
            Boolean onFloor = (asPhysical.PlatformMode == PlatformMode.Floor);

            // Once charged, the boss only jumps when it is walking. In the air it keeps blocking
            // until it lands, so the jump and the timer reset wait for the ground.
            if (_AttackTimer >= patternTime)
            {
                // Jump when walking, otherwise wait until landed
                if (onFloor)
                {
                    SetAction((Int32)ActionType.Jump);
                    // Reduce attack timer
                    _AttackTimer %= patternTime;
                    // Set instruction flag to await ordering
                    _InstructionActionFlag = true;
                }

                blocking = true;
            }
            else
            {
                Orientation = attackAngle;

                if (_Action == null || _Action.CanInterrupt)
                {
                    Int32 apexTime;
                    Boolean rising;
                    TimeToJumpApex(out apexTime, out rising);

                    // If charged, start firing close to the top and stop
                    if (apexTime <= 350 && rising && _InstructionActionFlag)
                    {
                        _Weapon.SetUpgradeLevel(weaponPower);
                        SetAction((Int32)VectorAttack.Fireball, attackAngle, true);
                        _InstructionActionFlag = false;

                        // Notify that an attack was performed
                        attacked = true;
                    }
                }

                // The boss blocks other actions while airborne or climbing, and leaves them free
                // only while walking.
                blocking = !onFloor;
            }

            return attacked;
        }

        /// <summary>
        /// Fires a line of projectiles towards the player
        /// </summary>
        private Boolean SpawnProjectileAI(Int32 time, RoseEngine engine, Int32 patternTime, SpawnType spawnType, float[] vars, float[] xPositions)
        {
            Boolean attacked = false;

            if (!_InstructionActionFlag)
            {
                if (_Action == null || _Action.CanInterrupt)
                {
                    if (_AttackTimer >= patternTime)
                    {
                        _InstructionActionFlag = true;

                        // Reduce attack timer
                        _AttackTimer %= patternTime;

                        // Wind up attack animation
                        SetAction((Int32)ActionType.ClimbUp);
                    }
                }
            }

            if (_InstructionActionFlag)
            {
                _InstructionActionTimer += time;

                float height = vars[0];
                float velY = vars[1];
                int shootTimer = (int)vars[2];
                float length = 3f;
                float width = 3f;

                if (spawnType == SpawnType.Fireball && vars.Length >= 5)
                {
                    length = vars[3];
                    width = vars[4];
                }

                // This needs vars to hold at least three values and xPositions to be non-empty.
                // One projectile spawns per interval, at each listed X in order.
                if (_InstructionActionTimer >= shootTimer || _InstructionActionIndex == 0)
                {
                    // Modulo keeps the overshoot so the next shot stays on schedule. The first
                    // shot (index 0) fires at once, whatever the timer reads.
                    _InstructionActionTimer %= shootTimer;
                    SpawnProjectile(engine, spawnType, new Vector2(xPositions[_InstructionActionIndex], height), new Vector2(0f, velY), length, width);

                    _InstructionActionIndex++;
                    // After the last X position the whole volley counts as a single attack, and
                    // the flag, index and timer go back to their start values.
                    if (_InstructionActionIndex >= xPositions.Length)
                    {
                        _InstructionActionFlag = false;
                        _InstructionActionTimer = 0;
                        _InstructionActionIndex = 0;

                        // Notify that an attack was performed
                        attacked = true;
                    }
                }
            }

            return attacked;
        }

        private Boolean TargetAsteroidAI(Int32 time, RoseEngine engine, Int32 patternTime, SpawnType spawnType, float[] vars)
        {
            Boolean attacked = false;
            Vector2 playerPos = engine.Player.Physical.Bound.Centre;

            if (_Action == null || _Action.CanInterrupt)
            {
                if (_AttackTimer >= patternTime)
                {
                    _AttackTimer %= patternTime;

                    attacked = true;

                    float height = vars[0];
                    float velY = vars[1];
                    // Any non-zero third value turns on predictive aiming.
                    bool predictive = (vars[2] != 0f);
                    float length = 3f;
                    float width = 3f;

                    if (spawnType == SpawnType.Fireball && vars.Length >= 5)
                    {
                        length = vars[3];
                        width = vars[4];
                    }

                    Vector2 position = new Vector2(0f, height);
                    // Predictive aiming depending on player height variable
                    if (predictive)
                    {
                        MovingPlatformObject playerPhysical = (MovingPlatformObject)engine.Player.Physical;
                        float dist = playerPos.Y - height;
                        // Time to reach the player is the vertical gap over vertical speed.
                        // Example: player at Y 20, spawn at 5, velY 5 gives 3 units of time, so
                        // the target X is player X plus 3 times the player's X velocity. A velY of
                        // zero makes this divide by zero.
                        float timeToTarget = (dist / velY);

                        position.X = playerPhysical.Position.X + (playerPhysical.Velocity.X * timeToTarget);
                    }
                    else
                    {
                        position.X = playerPos.X;
                    }

                    SpawnProjectile(engine, spawnType, position, new Vector2(0f, velY), length, width);
                }
            }
            return attacked;
        }

        /// <summary>
        /// Repositions the boss through the second two phases
        /// </summary>
        private Boolean RepositionAI(Single yPos, Boolean catchMesh, float landY = 0f)
        {
            Boolean attacked = false;

            // Nothing is done until the wait timer set by Reposition has run out. Update only
            // counts that timer down while the boss is not jumping.
            if (_RepositionWaitTimer > 0)
            {
                return attacked;
            }

            // Setup
            AdvancedPlatformObject asPhysical = (AdvancedPlatformObject)Physical;

            // Check that the boss is standing on a level
            Boolean stuckToMesh = (asPhysical.PlatformMode == PlatformMode.Floor);

            if (catchMesh)
            {
                // If not climbing, grab a mesh by any means
                if (asPhysical.PlatformMode != PlatformMode.Climbing)
                {
                    // Without climbing, the boss only counts as caught on the mesh during the
                    // falling stage (index 2, flag set), once its centre has dropped to landY or
                    // below. So a fall through the mesh still lands it.
                    stuckToMesh |= (_InstructionActionIndex == 2) && _InstructionActionFlag && Physical.Bound.Centre.Y >= landY;
                }
                else
                {
                    stuckToMesh = true;
                }
            }
            else
            {
                stuckToMesh = (asPhysical.PlatformMode == PlatformMode.Floor);
            }

            switch (_InstructionActionIndex)
            {
                // Initial climb-to-position
                case 0:

                    // If just beginning positioning, climb
                    if (!_InstructionActionFlag)
                    {
                        if (stuckToMesh)
                        {

                            SetAction((Int32)ActionType.ClimbUp);

                            // Cancel gravity and suspend collision while climbing out
                            _InstructionActionFlag = true;
                            asPhysical.UseGravity = false;
                            asPhysical.CollisionSupport &= ~CollisionSupport.Terrain;
                        }
                    }
                    // If off the level, then just fly
                    else if (Position.Y <= yPos)
                    {
                        // Another stage...
                        _InstructionActionIndex++;
                        _InstructionActionFlag = false;

                        // Teleport (not reset because we might've caught the mesh mid-fall).
                        SetHidden(true);
                        // The hidden wait reuses the instruction timer. Update counts it down, and
                        // stage 1 moves on once it reaches zero. A longer apex time keeps the boss
                        // out of sight for longer.
                        _InstructionActionTimer = _RepositionApexTime;
                    }

                    break;

                // Wait state
                case 1:

                    // Continue onto landing once the wait is over
                    if (_InstructionActionTimer <= 0)
                    {
                        _InstructionActionIndex++;
                    }

                    break;

                // Falling state
                case 2:

                    // Stay off level for a bit, then teleport
                    if (!_InstructionActionFlag)
                    {
                        // Teleport state
                        SetPosition(new Vector2(_RepositionTarget, yPos));
                        // The boss is placed at the target X and height yPos with a downward speed
                        // of 10, so it drops onto the level rather than hovering while it is shown
                        // again.
                        asPhysical.Velocity = new Vector2(0, 10f);

                        // Fall state
                        SetHidden(false);
                        _InstructionActionFlag = true;
                        asPhysical.UseGravity = true;
                        asPhysical.CollisionSupport |= CollisionSupport.Terrain;
                    }
                    // Land state... if we're on a level
                    else if (stuckToMesh)
                    {
                        _InstructionActionFlag = false;
                        _InstructionActionIndex = 0;

                        // Reset collision
                        asPhysical.PlatformMode = PlatformMode.Climbing;
                        // A completed reposition returns true. Callers store its negation in
                        // _Repositioning, so repositioning stops here.
                        attacked = true;
                        asPhysical.CollisionSupport |= CollisionSupport.Terrain;

                        // Reset attack pattern
                        ResetAttackPattern();

                        // Disable shielding
                        SetShield(false);
                    }
                    break;
                // Default (error state - revert back to normal)
                default:

                    _InstructionActionFlag = false;
                    _InstructionActionIndex = 0;

                    // Reset collision
                    asPhysical.PlatformMode = PlatformMode.Climbing;
                    attacked = true;
                    asPhysical.CollisionSupport |= CollisionSupport.Terrain;

                    // Reset attack pattern
                    ResetAttackPattern();

                    // Disable shielding
                    SetShield(false);

                    break;
            }

            return attacked;
        }

        /// <summary>
        /// Sets a reposition attack within the boss's attack pattern which doesn't cost mid-positioning
        /// </summary>
        private Boolean RepositionInstructionAI(Int32 time, RoseEngine engine, Int32 patternTime)
        {
            Boolean attacked = false;

            if (_Action == null || _Action.CanInterrupt)
            {
                if (_AttackTimer >= patternTime)
                {
                    _Repositioning = true;
                    attacked = true;
                    _AttackTimer %= patternTime;
                }
            }

            return attacked;
        }

        /// <summary>
        /// Attacks the player whilst avoiding them when climbing
        /// </summary>
        private void ClimbAvoidAI(RoseEngine engine, Angle attackAngle)
        {
            float playerPos = engine.Player.Physical.Bound.Centre.Y;
            float bossPos = Physical.Bound.Centre.Y;
            float floorDist = Math.Abs(playerPos - bossPos);
            Angle moveDirection = attackAngle;
            Boolean moveLogic = false;

            // Avoidance only starts when the player is vertically close: within 5, or within 6 if
            // the boss is already climbing, which keeps it from flickering at the edge.
            if (floorDist < 5f || (floorDist < 6 && _Action.ID == (Int32)ActionType.Climb))
            {
                // Go up if player is above them (or level is below)
                if (playerPos >= bossPos && playerPos > 18 || playerPos < bossPos && playerPos > 28)
                {
                    moveDirection = Angle.Up;
                    // The boss climbs only inside the band from about Y 17 to 29. Outside it, it
                    // stays put and attacks.
                    moveLogic = bossPos >= 17;
                }
                // Go down otherwise
                else
                {
                    moveDirection = Angle.Down;
                    moveLogic = bossPos <= 29;
                }
            }

            if (moveLogic)
            {
                SetAction((Int32)ActionType.Climb, moveDirection);
            }
            else
            {
                SetAction((Int32)ActionType.ClimbAttack, attackAngle);
            }
        }

        /// <summary>
        /// Spawns a projectile into the game as part of the boss AI
        /// </summary>
        /// <param name="engine">The engine</param>
        /// <param name="spawnType">The type of projectile to spawn</param>
        /// <param name="position">The position of the projectile</param>
        /// <param name="velocity">The velocity of the projectile</param>
        private void SpawnProjectile(RoseEngine engine, SpawnType spawnType, Vector2 position, Vector2 velocity, float fireballLength, float fireballRadius)
        {
            switch (spawnType)
            {
                case SpawnType.Asteroid:
                    RoseCharacter asteroid = RoseCharacter.Create(RoseCharacterType.Asteroid, (int)RoseAsteroid.AsteroidType.Medium);
                    asteroid.SetPosition(position);

                    // Physical members (uninitialised)
                    MovingPlatformObject asPhysical = (MovingPlatformObject)(asteroid.Physical);
                    asPhysical.Velocity = velocity;
                    asPhysical.FocusRules = FocusRules.AlwaysInFocus;
                    asPhysical.InFocus = true;

                    engine.ObjectManager.AddNPC(asteroid);
                    break;
                case SpawnType.Fireball:
                    RoseProjectile fireball = RoseProjectile.Get(WeaponGroup.Vector, position, Angle.Down, velocity.Y, fireballLength, fireballRadius, new HitPoints(1f), RoseProjectile.Behaviour.None, this);

                    if (fireball != null)
                    {
                        // Add physical settings
                        ((MovingPlatformObject)fireball.Physical).UseGravity = true;
                        fireball.DestroyOnContact = false;

                        // Add colouring
                        fireball.Color = Color.FromNonPremultiplied(255, HPForestBoss, 0, 255);

                        // Add it to engine
                        engine.ObjectManager.AddProjectile(fireball);
                    }
                    break;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Updates the Rose Character
        /// </summary>
        /// <param name="time">The time since the last call to Update</param>
        /// <param name="engine">Engine, so we can do funky stuff related to the rest of the game</param>
        internal override void Update(Int32 time, RoseEngine engine)
        {
            _ActionSet = false;

            AdvancedPlatformObject asPhysical = (Physical as AdvancedPlatformObject);

            // Update reposition wait timer
            if (_RepositionWaitTimer > 0 && asPhysical.PlatformMode != PlatformMode.None)
            {
                _RepositionWaitTimer -= time;
            }

            // Update other timer
            if (_InstructionActionTimer > 0)
            {
                _InstructionActionTimer -= time;
            }

            // Update the weapon
            UpdateWeapon(time, engine);

            base.Update(time, engine);
        }

        /// <summary>
        /// Updates the bosses weapon system
        /// </summary>
        protected void UpdateWeapon(Int32 time, RoseEngine engine)
        {
            if (_Weapon != null && _Action != null)
            {
                _Weapon.Update(time, (_Action.ID == (Int32)VectorAttack.Fireball));
            }
        }

        /// <summary>
        /// writes out the action animation actions
        /// </summary>
        internal override void UpdateAction(Int32 time, RoseEngine engine)
        {
            base.UpdateAction(time, engine);

            if (_Action != null)
            {
                switch (_Action.State)
                {
                    case ActionState.Ready:
                    case ActionState.Started:

                        switch ((VectorAttack)_Action.ID)
                        {
                            case VectorAttack.Fireball:
                                ActionFireball(engine, _Action.Angle, false);
                                break;
                        }
                        break;

                    // Play attack despite being mid-action
                    case ActionState.Time:
                    case ActionState.PostTime:
                    case ActionState.Running:

                        switch ((VectorAttack)_Action.ID)
                        {
                            case VectorAttack.Fireball:
                                ActionFireball(engine, _Action.Angle, true);
                                break;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Walks.  The angle specifies left or right
        /// </summary>
        protected override void ActionWalk(Int32 time, Angle angle)
        {
            Move(time, angle, _WalkSpeed, _Acceleration);

            Orientation = angle;
            SetAnimation((Int32)AnimType.Walk);
        }

        /// <summary>
        /// defines what's done for the fireball attack
        /// </summary>
        /// <param name="engine">The engine</param>
        /// <param name="angle">The angle to fire at to the character</param>
        /// <param name="fire">True to fire, false to prepare the attack</param>
        protected virtual void ActionFireball(RoseEngine engine, Angle angle, Boolean fire)
        {
            AdvancedPlatformObject asPhysical = (Physical as AdvancedPlatformObject);

            // Set animation
            switch (asPhysical.PlatformMode)
            {
                case PlatformMode.Floor:
                    SetAnimation((Int32)VectorAnim.Fireball);
                    break;
                case PlatformMode.Climbing:
                    SetAnimation((Int32)VectorAnim.ClimbFireball);
                    break;
                case PlatformMode.None:
                    SetAnimation((Int32)VectorAnim.JumpFireball);
                    break;
            }

            Orientation = angle;

            Boolean attackFrame = false;

            #region Fire
            if (fire)
            {
                switch (_AttackState)
                {
                    // Preparing state
                    case AttackState.Preparing:

                        // Wait for 62.5% - 100% of the time to enter into ready state
                        if (angle >= 0f || angle == Angle.FromDegrees(180))
                        {
                            _FireballAttackTime = 280;
                        }
                        else
                        {
                            float percentage;

                            if (angle.FacesLeft())
                            {
                                // Facing left, the result is 0 at 90 degrees and 1 at 180 degrees
                                // of magnitude.
                                percentage = (float)(Math.Abs(angle.Degrees) - 90) / 90f;
                            }
                            else
                            {
                                // Facing right, the result is 1 at 0 degrees and 0 at 90 degrees.
                                percentage = 1f - ((float)(Math.Abs(angle.Degrees) / 90));
                            }


                            // The delay runs from 175 to 280. Example: a percentage of 0.5 gives
                            // 175 + 52 = 227. Upward angles close to horizontal take longer than
                            // steep ones.
                            _FireballAttackTime = 175 + (int)(105f * percentage);
                        }

                        _AttackState = AttackState.Ready;


                        break;

                    // Ready state
                    case AttackState.Ready:

                        // The shot fires once per wind-up, on the first update after the held time
                        // passes. The Fired state then stops any more shots until the action ends
                        // and the state returns to Preparing.
                        if (_Action.TimeElapsed < _FireballAttackTime)
                        {
                            break;
                        }

                        attackFrame = true;

                        // Change to fired state
                        _AttackState = AttackState.Fired;

                        break;
                }
            }
            // Begin on preparing state, until needing to shift to ready state
            else
            {
                _AttackState = AttackState.Preparing;
            }
            #endregion

            // If the character can attack, then do so!
            if (attackFrame)
            {
                // The spawn point sits at the fireball height, offset by FireballSpawnDist along
                // the aim angle from the boss's position.
                Vector2 fireballPosition = new Vector2(0f, _FireballHeight);
                fireballPosition += VectorExtensions.CreateMagnitude(FireballSpawnDist, angle);

                _Weapon.Fire(engine, Position + fireballPosition, angle, this);
            }
        }

        /// <summary>
        /// Reels.  This is when a character loses control due to a hit, and might want to jump back etc.
        /// Reel does not actually use Acceleration, because it uses a grounded state which doesn't take accel into account
        /// However, it leaves jump height as with normal movement
        /// </summary>
        protected override void ActionReel(Int32 time, Angle angle)
        {
            // While repositioning, the boss only reels during the wait before it moves. Once the
            // move is under way, hits do not knock it off course.
            if (!_Repositioning || _RepositionWaitTimer > 0)
            {
                base.ActionReel(time, angle);
                SetAnimation((Int32)AnimType.Reel);
            }
        }

        /// <summary>
        /// Causes them to die in a charred pile of singed fur
        /// </summary>
        internal override void Kill(RoseEngine engine, int deathTimer, Angle angle, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            KnockBack(angle, 1f, false);
            base.Kill(engine, VectorBossDeathTimer, angle, defeatFlags);

            SetAction((Int32)ActionType.Dead, angle);
            engine.World.Audio.PlaySound(RoseSoundCategory.Pain, 2, Position);
        }

        /// <summary>
        /// This character has been hit, reduce HP
        /// </summary>
        /// <param name="damage">The amount of damage to incur</param>
        /// <param name="angle">The angle of collision</param>
        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            // While shielded, hits do no damage. The shield goes on at a phase change and comes
            // off when the boss lands after repositioning.
            if (!_Shield)
            {
                base.Hit(damage, angle, engine);
            }
        }

        /// <summary>
        /// Turns the boss's shield on or off
        /// </summary>
        private void SetShield(Boolean on)
        {
            if (on)
            {
                Visual.IndefiniteFlash(Color.Red, ShieldFlashInterval);
                _Shield = true;
            }
            else
            {
                Visual.StopFlash();
                _Shield = false;
            }
        }

        /// <summary>
        /// Resets the character
        /// </summary>
        internal override void Reset()
        {
            base.Reset();

            // Health is rebuilt from _HPMax, which was set from the variant's HP in
            // SetVectornautType.
            _Health = new HitPoints(_HPMax);
            _Shield = false;

            // Reset attack pattern
            _AttackPattern = _AttackPatterns[0];
            _AttackPatternIndex = 0;
            _AttackPatternCounter = 0;
            _AttackTimer = 0;
            _Phase = 0;

            // Reset instructions
            _InstructionActionFlag = false;
            _InstructionActionIndex = 0;
            _InstructionActionTimer = 0;
            _Repositioning = false;
            _RepositionWaitTimer = 0;

            // Set physical stuff
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
            physical.UseGravity = true;
            physical.CollisionSupport = CollisionSupport.Report | CollisionSupport.Object | CollisionSupport.Terrain | CollisionSupport.TopOnly;
            SetHidden(false);

            // Resume starting position for base boss
            if ((VectornautType)_SubType == VectornautType.Base)
            {
                // The base boss starts clinging to a climbable mesh, so its platform mode is set
                // back to climbing.
                physical.PlatformMode = PlatformMode.Climbing;
            }


            _Started = false;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Loads a Vectornaut boss
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <param name="subType">The sub-type / variant</param>
        /// <param name="orientation">The orientation</param>
        static internal RoseVectorBoss Load(BMaxStream stream, Byte subType, Angle orientation)
        {
            RoseVectorBoss newAsteroidBoss = new RoseVectorBoss((VectornautType)subType);
            newAsteroidBoss.SetVectornautColour();

            return newAsteroidBoss;
        }
        #endregion
    }
}
