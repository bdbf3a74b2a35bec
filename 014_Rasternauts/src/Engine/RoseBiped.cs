/*
 * Two-legged characters are built on RoseLand: the code drives a composite sprite of legs, head,
 * torso and mouth, plus a bubble, and runs an attack layer alongside the base movement action.
 * Each frame, Update runs the base update, then feeds the attack state to the weapon, then counts
 * down any teleport. UpdateAction runs the base action, then bubble actions, then the current
 * attack instance, and finally chooses the head animation from movement and aim. LoadContent must
 * run before any instance is constructed, because the constructor reads the static bounding table
 * it fills. Bubble mode swaps in a circular bound, turns off gravity and terrain sensors and
 * bounces off terrain, while teleporting is a timed fade driven by _TeleportTimer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Calranix;
using AllaLin;
using RenraLor;
using Calranix.LanviVio;
using Calranix.Action;

namespace Rasternauts.Engine
{
    internal abstract class RoseBiped : RoseLand
    {
        ///////////////////////////////////////////////////////////////////
        //
        // CONSTANT MEMBERS
        //
        ///////////////////////////////////////////////////////////////////

        private const int BoundTypes = 4;

        /// <summary>
        /// Standing and crouching boxes share CharWidth and differ only in height, 1.5 against 1.
        /// </summary>
        private const float CharHeight = 1.5f;
        private const float CharCrouchHeight = 1f;
        private const float CharWidth = 1f;
        /// <summary>
        /// The dead box is wider than it is tall: 13/8 wide by 13/16 high.
        /// </summary>
        private const float CharDeadHeight = 13f / 16;
        private const float CharDeadWidth = 13f / 8;
        /// <summary>
        /// Vertical speech-bubble anchor; negative Y is upward here, since UpdateHeadAnimation
        /// treats positive vertical velocity as falling.
        /// </summary>
        private const float CharSpeechY = -1.3499999f;
        private const float CharSpeechX = 0f;
        /// <summary>
        /// Bubble acceleration is per second, because ActionBubbleFly scales it by time / 1000;
        /// ActionBubbleHover also derives its deceleration rates from this value.
        /// </summary>
        private const float CharBubbleAcceleration = 8f;
        /// <summary>
        /// Speed cap applied after each acceleration step in ActionBubbleFly.
        /// </summary>
        private const float CharBubbleTopSpeed = 6f;
        /// <summary>
        /// Fraction of the reflected velocity kept when a bubble hits terrain.
        /// </summary>
        private const float CharBubbleBounceSpeed = 0.65f;
        /// <summary>
        /// Upward launch speed given when the bubble pops.
        /// </summary>
        private const float CharBubblePopSpeed = 4f;
        /// <summary>
        /// Radius of the circular bound used while in a bubble.
        /// </summary>
        private const float CharBubbleRadius = 25f / 24;

        /// <summary>
        /// Added to a legs animation id to get the matching plain torso id; a legs id of 3 becomes
        /// TorsoAnim 103 (Run).
        /// </summary>
        private const int TorsoAnimOffset = 100;
        /// <summary>
        /// Gun variant of the same mapping; legs id 3 becomes 203 (GunRun).
        /// </summary>
        private const int TorsoGunOffset = 200;
        /// <summary>
        /// Added to an aim id while climbing: AimRight 301 becomes ClimbAimRight 321.
        /// </summary>
        private const int TorsoClimbOffset = 20;
        /// <summary>
        /// Added to an aim id while the weapon is kicking: AimRight 301 becomes FireRight 311, and
        /// with the climb offset as well, 331 (ClimbFireRight).
        /// </summary>
        private const int TorsoFireOffset = 10;
        /// <summary>
        /// Length of the fade phase in milliseconds; Teleport adds PreTeleportTime, so the timer
        /// starts at 1000.
        /// </summary>
        private const int TeleportTime = 500;
        /// <summary>
        /// The timer spends values above this in the pre-teleport phase and values from this down
        /// to 0 in the fade.
        /// </summary>
        private const int PreTeleportTime = 500;
        private const float MeleeDamage = 1f;
        /// <summary>
        /// Horizontal melee offset as a fraction of body width: 1 × 0.375 = 0.375.
        /// </summary>
        private const float MeleeOffsetX = CharWidth * 0.375f;

        ///////////////////////////////////////////////////////////////////
        //
        // DERIVED TYPES
        //
        ///////////////////////////////////////////////////////////////////

        protected enum AttackType
        {
            /// <summary>
            /// Attack values 100–102 serve both as action ids in the shared _Actions table and as
            /// ActionInstance ids; they sit apart from the bubble ids in the 300s.
            /// </summary>
            None    = 100,
            Aim     = 101,
            Fire    = 102,
        }

        /// <summary>
        /// Values Legs through Mouth are passed as child indices into the composite sprite.
        /// </summary>
        protected enum BodyPart
        {
            Legs    = 0,
            Head    = 1,
            Torso   = 2,
            Mouth   = 3,
            GunArm  = 4,
            Bubble  = 5,
        }

        /// <summary>
        /// Bubble action ids share the _Actions table with attacks, so they must not collide with
        /// AttackType values.
        /// </summary>
        protected enum BubbleAction
        {
            Fly    = 300,
            Hover  = 301,
            Pop    = 302,
        }

        /// <summary>
        /// Head animation ids passed straight to the head sprite.
        /// </summary>
        protected enum HeadAnim
        {
            LookAhead   = 401,
            LookUp      = 402,
            Back        = 403,
            Fall        = 404,
            ReelFly     = 411,
            Dead        = 412
        }

        /// <summary>
        /// Mouth animation ids chosen by AnimateSpeech.
        /// </summary>
        protected enum MouthAnim
        {
            Closed      = 501,
            Open        = 502,
            HalfOpen    = 503,
            Talk        = 504,
            ShortTalk   = 505
        }

        /// <summary>
        /// Ids follow a pattern: 1xx are plain torso poses, 2xx their gun-arm versions, and 3xx aim
        /// poses, where +10 selects the fire variant and +20 the climbing variant.
        /// </summary>
        protected enum TorsoAnim
        {
            Stand           = 101,
            Crouch          = 102,
            Run             = 103,
            Skid            = 104,
            Jump            = 105,
            Fall            = 106,
            Climb           = 107,
            ClimbStop       = 108,
            Reel            = 109,
            Walk            = 110,
            ReelFly         = 111,
            Dead            = 112,
            Work            = 113,
            JumpWave        = 115,
            GunStand        = 201,
            GunCrouch       = 202,
            GunRun          = 203,
            GunSkid         = 204,
            GunJump         = 205,
            GunFall         = 206,
            GunClimb        = 207,
            GunClimbStop    = 208,
            GunReel         = 209,
            GunWalk         = 210,
            GunReelFly      = 211,
            GunDead         = 212,
            AimRight        = 301,
            AimUpRight      = 302,
            AimUp           = 303,
            AimUpFlipped    = 304,
            AimDownRight    = 305,
            AimDown         = 306,
            AimDownFlipped  = 307,
            FireRight       = 311,
            FireUpRight     = 312,
            FireUp          = 313,
            FireUpFlipped   = 314,
            FireDownRight   = 315,
            FireDown        = 316,
            FireDownFlipped = 317,
            ClimbAimRight       = 321,
            ClimbAimUpRight     = 322,
            ClimbAimUp          = 323,
            ClimbAimUpFlipped   = 324,
            ClimbAimDownRight   = 325,
            ClimbAimDown        = 326,
            ClimbAimDownFlipped = 327,
            ClimbFireRight      = 331,
            ClimbFireUpRight    = 332,
            ClimbFireUp         = 333,
            ClimbFireUpFlipped  = 334,
            ClimbFireDownRight  = 335,
            ClimbFireDown       = 336,
            ClimbFireDownFlipped= 337,
            CrouchAim           = 341,
            CrouchFire          = 342,
            Melee               = 351
        }


        ///////////////////////////////////////////////////////////////////
        //
        // STATIC MEMBERS
        //
        ///////////////////////////////////////////////////////////////////

        private static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();
        /// <summary>
        /// Maps AttackType names to their values for ParseActionName; it is filled by
        /// CreateActions.
        /// </summary>
        private static Dictionary<string, int> _ActionNames;

        /// <summary>
        /// Shared bounding shapes indexed by BoundType; they are created once in LoadContent and
        /// assigned by reference to each instance's Physical.
        /// </summary>
        private static BoundingArea[] _BoundArea;

        ///////////////////////////////////////////////////////////////////
        //
        // FIELDS
        //
        ///////////////////////////////////////////////////////////////////

        protected bool _AttackSet = false;

        /// <summary>
        /// Current weapon; the weapon properties below report 0 while it is null.
        /// </summary>
        protected RoseWeapon _Weapon = null;
        /// <summary>
        /// Checked separately from _Weapon; ActionAim dereferences _Weapon once this flag is true,
        /// so the two must agree.
        /// </summary>
        protected bool _HasWeapon = false;
        /// <summary>
        /// When true, ActionNoAttack uses the gun-arm torso ids even without a weapon.
        /// </summary>
        protected bool _HideGunArm = false;
        /// <summary>
        /// Attack layer that runs in parallel with _Action; it is released and nulled by Return,
        /// ClearAttack and Reset.
        /// </summary>
        protected ActionInstance _Attack = null;
        /// <summary>
        /// Milliseconds left in a teleport; any positive value means a teleport is in progress.
        /// </summary>
        protected int _TeleportTimer = 0;
        /// <summary>
        /// Direction of the current teleport; it picks both the fade direction and what happens
        /// when the timer runs out.
        /// </summary>
        protected bool _TeleportingIn = false;
        protected RoseVectornaut _MeleeTarget = null;
        /// <summary>
        /// Added to every torso animation id in SetAnimation, so subclasses can shift the whole
        /// torso id range.
        /// </summary>
        protected int _TorsoOffset = 0;

        /// <summary>
        /// While true, SetBounding ignores the requested type and uses the bubble circle.
        /// </summary>
        protected bool _InBubble = false;

        ///////////////////////////////////////////////////////////////////
        //
        // PROPERTIES
        //
        ///////////////////////////////////////////////////////////////////

        protected virtual Sprite Legs
        {
            // Each body-part property casts Visual to CompositeSprite, which throws if Visual is
            // another sprite type.
            get { return ((CompositeSprite)Visual)[(int)BodyPart.Legs]; }
        }

        protected virtual Sprite Head
        {
            get { return ((CompositeSprite)Visual)[(int)BodyPart.Head]; }
        }

        protected virtual Sprite Torso
        {
            get { return ((CompositeSprite)Visual)[(int)BodyPart.Torso]; }
        }

        protected virtual Sprite Mouth
        {
            get { return ((CompositeSprite)Visual)[(int)BodyPart.Mouth]; }
        }

        protected virtual Sprite Bubble
        {
            // Child sprite at index 4; SetBubble shows or hides it.
            get { return ((CompositeSprite)Visual)[4]; }
        }

        /// <summary>
        /// The setter copies the facing to legs, head and mouth but leaves the torso alone, because
        /// the torso's orientation holds the aim angle (see Aim).
        /// </summary>
        internal override Angle Orientation
        {
            get { return base.Orientation; }
            set
            {
                _Orientation = value;
                if (Visual != null)
                {
                    Legs.Orientation = Head.Orientation = Mouth.Orientation = value;
                }
            }
        }

        /// <summary>
        /// A torso with no orientation reads as Angle.Zero.
        /// </summary>
        internal Angle Aim
        {
            get { return (Torso.Orientation ?? Angle.Zero); }
            set { Torso.Orientation = value; }
        }

        protected internal int WeaponPower
        {
            get { return _Weapon == null ? 0 : _Weapon.UpgradeLevel; }
        }

        protected internal int MaxWeaponPower
        {
            get { return _Weapon == null ? 0 : _Weapon.MaxLevel; }
        }

        protected internal int WeaponType
        {
            get { return _Weapon == null ? 0 : _Weapon.Type; }
        }

        /// <summary>
        /// Stays true through both the pre-teleport and fade phases, until the timer reaches 0 or
        /// below.
        /// </summary>
        protected internal bool IsTeleporting
        {
            get { return _TeleportTimer > 0; }
        }

        public bool HasWeapon
        {
            get
            {
                return _HasWeapon;
            }
        }
      
        ///////////////////////////////////////////////////////////////////
        //
        // CONSTRUCTORS
        //
        ///////////////////////////////////////////////////////////////////

        internal RoseBiped()
        {
            // Depends on _BoundArea already being filled by LoadContent.
            SetBounding(BoundType.Stand);
            _SpeechHandle = new Vector2(0f, CharSpeechY);
        }

        ///////////////////////////////////////////////////////////////////
        //
        // OVERRIDDEN METHODS
        //
        ///////////////////////////////////////////////////////////////////

        public override void Return()
        {
            base.Return();

            // The attack instance is handed back and the reference dropped, so a later SetAttack
            // obtains a fresh one.
            if (_Attack != null)
            {
                _Attack.Return();
                _Attack = null;
            }
        }

        ///////////////////////////////////////////////////////////////////
        //
        // STATIC METHODS
        //
        ///////////////////////////////////////////////////////////////////

        internal static void LoadContent(ContentManager content)
        {
            // The table is rebuilt on every call, replacing the shapes that earlier instances
            // still reference.
            _BoundArea = new BoundingArea[BoundTypes];


            _BoundArea[(int)BoundType.Stand] = new BoundingRect(CharWidth, CharHeight, BoundingAutoHandle.Bottom);
            _BoundArea[(int)BoundType.Crouch] = new BoundingRect(CharWidth, CharCrouchHeight, BoundingAutoHandle.Bottom);
            _BoundArea[(int)BoundType.Dead] = new BoundingRect(CharDeadWidth, CharDeadHeight, BoundingAutoHandle.Bottom);
            // Circle of radius 25/24, offset by (0, 0.75) from the handle.
            _BoundArea[(int)BoundType.Bubble] = new BoundingCircle(CharBubbleRadius, new Vector2(0f, .75f * CharWidth));

            // Rebuilds the shared action table before the other character types load their
            // content.
            CreateActions();

            RosePlayer.LoadContent(content);
            RoseVectornaut.LoadContent(content);
            RoseVectorBoss.LoadContent(content);
            RoseScientist.LoadContent(content);
        }

        ///////////////////////////////////////////////////////////////////
        //
        // BUBBLE METHODS
        //
        ///////////////////////////////////////////////////////////////////

        protected override void SetBounding(BoundType boundType)
        {
            // The bubble always wins: while _InBubble is set, a request for Crouch or Dead still
            // yields the circle.
            int i;
            if (_InBubble)
            {
                i = (int)BoundType.Bubble;
            }
            else
            {
                i = (int)boundType;
            }

            Physical.BoundingArea = _BoundArea[i];
        }

        protected void SetBubble(bool inBubble)
        {
            // The flag has to be stored before SetBounding, which reads it: entering selects the
            // circle and leaving falls back to the standing box.
            _InBubble = inBubble;

            SetBounding(BoundType.Stand);

            // Gravity and terrain sensors are disabled while in the bubble, so it floats and is
            // steered only by the bubble actions.
            Bubble.Hidden = !inBubble;
          
            ((AdvancedPlatformObject)Physical).UseGravity = !inBubble;
            ((AdvancedPlatformObject)Physical).UseTerrainSensors = !inBubble;
        }

        ///////////////////////////////////////////////////////////////////
        //
        // VARIABLE METHODS
        //
        ///////////////////////////////////////////////////////////////////

        protected override void SetAnimation(int animID, bool restart = false, int time = 0)
        {
            // The base-class signature routes to the legs, which may cascade a torso change.
            SetAnimation(animID, BodyPart.Legs, restart, time);
        }

        /// <summary>
        /// Legs, Torso, Head and Mouth are handled; any other part value does nothing.
        /// </summary>
        protected virtual void SetAnimation(int animID, BodyPart bodyPart = BodyPart.Legs, bool restart = false, int time = 0)
        {
            switch (bodyPart)
            {
                case BodyPart.Legs:
                    Legs.SetAnimation(animID, restart, time);

                    // A skid or reel on the legs also forces a matching torso pose, which passes
                    // through the Torso case and picks up _TorsoOffset.
                    if (animID == (int)AnimType.Skid)
                    {
                        SetAnimation((int)TorsoAnim.AimRight, BodyPart.Torso);
                    }
                    else if (animID == (int)AnimType.Reel)
                    {
                        SetAnimation((int)TorsoAnim.Reel, BodyPart.Torso);
                    }
                    break;

                case BodyPart.Torso:
                    // The torso id is shifted by _TorsoOffset, so callers pass unshifted TorsoAnim
                    // values.
                    Torso.SetAnimation(animID + _TorsoOffset, restart, time);
                    break;

                case BodyPart.Head:
                    Head.SetAnimation(animID, restart, time);
                    break;

                case BodyPart.Mouth:
                    // Skips calls that would repeat the current mouth animation, so calling this
                    // every frame does not reset a talk cycle unless restart is requested.
                    if (Mouth.AnimationId != animID || restart)
                    {
                        Mouth.SetAnimation(animID, restart, time);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps the current speech animation to a mouth animation; when not talking, the mouth is
        /// closed.
        /// </summary>
        internal override void AnimateSpeech(bool talking)
        {
            if (talking)
            {
                switch (_Speech.CurrentAnimation)
                {
                    case Calranix.Speech.SpeechLine.SpeechAnim.Short:
                        // Short talk restarts whenever the speech begins a new line, so each line
                        // replays the short animation.
                        SetAnimation((int)MouthAnim.ShortTalk, BodyPart.Mouth, _Speech.NewLine);
                        break;

                    case Calranix.Speech.SpeechLine.SpeechAnim.Talking:
                        SetAnimation((int)MouthAnim.Talk, BodyPart.Mouth);
                        break;

                    case Calranix.Speech.SpeechLine.SpeechAnim.HalfOpen:
                        SetAnimation((int)MouthAnim.HalfOpen, BodyPart.Mouth);
                        break;

                    case Calranix.Speech.SpeechLine.SpeechAnim.Open:
                        SetAnimation((int)MouthAnim.Open, BodyPart.Mouth);
                        break;

                    case Calranix.Speech.SpeechLine.SpeechAnim.Closed:
                        SetAnimation((int)MouthAnim.Closed, BodyPart.Mouth);
                        break;
                }
            }
            else
            {
                SetAnimation((int)MouthAnim.Closed, BodyPart.Mouth);
            }
        }

        /// <summary>
        /// Looks in the biped table first and defers to the base class on a miss, because
        /// TryGetValue leaves action null when the key is absent.
        /// </summary>
        internal override ActionSequence GetAction(int actionID)
        {
            ActionSequence action;
            _Actions.TryGetValue(actionID, out action);
            if (action == null)
            {
                action = base.GetAction(actionID);
            }

            return action;
        }

        private static void CreateActions()
        {
            // The table is cleared first because Dictionary.Add throws on duplicate keys, and
            // LoadContent may run more than once.
            _Actions.Clear();
            _Actions.Add((int)AttackType.None,  new ActionSequence((int)AttackType.None, ActionMode.Continuous));
            _Actions.Add((int)AttackType.Aim,   new ActionSequence((int)AttackType.Aim, ActionMode.Continuous));
            _Actions.Add((int)AttackType.Fire,  new ActionSequence((int)AttackType.Fire, ActionMode.Continuous));
            _Actions.Add((int)BubbleAction.Fly,  new ActionSequence((int)BubbleAction.Fly, ActionMode.Continuous));
            _Actions.Add((int)BubbleAction.Hover, new ActionSequence((int)BubbleAction.Hover, ActionMode.Continuous));
            // Pop is the only timed sequence here; the others run until replaced. Its Time,
            // PostTime and End states trigger ActionBubblePop in UpdateAction.
            _Actions.Add((int)BubbleAction.Pop, new ActionSequence((int)BubbleAction.Pop, ActionMode.Timed, ActionState.BeforeTime, 1, 0));

            // Only attack names are registered, so ParseActionName resolves attack names here and
            // passes everything else to the base class.
            _ActionNames = EnumExtension.GetNamesDictionary<AttackType>();
        }

        /// <summary>
        /// Any switch to a reel action cancels the current attack.
        /// </summary>
        internal override void SetAction(int actionID, double angle = 0, bool reset = false)
        {
            base.SetAction(actionID, angle, reset);

            switch ((ActionType)_Action.ID)
            {
                case ActionType.Reel:
                    ClearAttack();
                    break;
            }
        }

        /// <summary>
        /// Reuses the existing attack instance when there is one, and otherwise obtains a new one;
        /// an unknown id leaves both the attack and _AttackSet untouched.
        /// </summary>
        protected void SetAttack(int attackID, double angle = 0, bool reset = false)
        {
            ActionSequence attack = GetAction(attackID);
            if (attack != null)
            {
                if (_Attack != null)
                {
                    _Attack.SetAction(attack, (Angle)angle, reset);
                }
                else
                {
                    _Attack = ActionInstance.Get(attack, angle);
                }
                _AttackSet = true;
            }
        }

        /// <summary>
        /// Also sets _AttackSet, so BasicAI does not put a None attack back while the flag remains
        /// set.
        /// </summary>
        protected void ClearAttack()
        {
            if (_Attack != null)
            {
                _Attack.Return();
                _Attack = null;
            }

            _AttackSet = true;
        }

        /// <summary>
        /// In a bubble, the velocity is mirrored about the surface normal and scaled: hitting a
        /// wall with normal (-1, 0) at (4, 0) gives (-4, 0) × 0.65 = (-2.6, 0).
        /// </summary>
        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            if (_InBubble)
            {
                ((AdvancedPlatformObject)Physical).Velocity = Vector2.Reflect(collision.Velocity, collision.Normal) * CharBubbleBounceSpeed;
                ((AdvancedPlatformObject)Physical).ReleaseFloor();
            }
            else
            {
                // Outside a bubble, normal platform collision handling applies.
                base.UpdateTerrainCollision(collision, engine);
               
            }
        }

        /// <summary>
        /// When nothing set an attack this pass, the code falls back to AttackType.None at the
        /// current facing, but only if no attack exists or the current one can be interrupted.
        /// </summary>
        protected override void BasicAI(int time, RoseEngine engine)
        {
            base.BasicAI(time, engine);
            if (!_AttackSet)
            {
                if (_Attack == null
                    || _Attack.CanInterrupt)
                {
                    SetAttack((int)AttackType.None, (double)_Orientation);
                }
            }
        }

        /// <summary>
        /// A result of 0 means a miss, since TryGetValue yields default 0 and no AttackType has
        /// value 0.
        /// </summary>
        internal override int ParseActionName(string action)
        {
            int actionId;
            _ActionNames.TryGetValue(action, out actionId);
            if (actionId == 0)
            {
                actionId = base.ParseActionName(action);
            }

            return actionId;
        }

        /// <summary>
        /// The weapon is updated after the base update and before the teleport countdown.
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            base.Update(time, engine);
            UpdateWeapon(time, engine);
            UpdateTeleport(time, engine);
        }        

        /// <summary>
        /// Order matters: the movement action runs first, then bubble handling, then the attack
        /// pose (which reads the legs animation), and the head last so it sees the final aim.
        /// </summary>
        internal override void UpdateAction(int time, RoseEngine engine)
        {
            base.UpdateAction(time, engine);

            if (_Action != null)
            {
                switch (_Action.State)
                {
                    case ActionState.Ready:
                    case ActionState.Started:
                    case ActionState.Running:
                        // Any action id is cast here; ids that are not bubble actions match no
                        // case and fall through.
                        switch ((BubbleAction)_Action.ID)
                        {
                            case BubbleAction.Fly:
                                ActionBubbleFly(time, _Action.Angle);
                                break;

                            case BubbleAction.Hover:
                                ActionBubbleHover(time);
                                break;
                        }
                        break;

                    // Pop fires in every state from Time onward, so ActionBubblePop runs each
                    // update while the action stays in those states.
                    case ActionState.Time:
                    case ActionState.PostTime:
                    case ActionState.End:
                        switch ((BubbleAction)_Action.ID)
                        {
                            case BubbleAction.Pop:
                                ActionBubblePop(engine);
                                break;
                        }
                        break;
                }
            }

            if (_Attack != null)
            {
                // The attack instance is advanced before dispatch, so the handlers see its current
                // id and angle.
                _Attack.Update(time);

                switch ((AttackType)_Attack.ID)
                {
                    case AttackType.None:
                        ActionNoAttack(_Attack.Angle);
                        break;

                    case AttackType.Aim:
                        ActionAim(_Attack.Angle);
                        break;

                    case AttackType.Fire:
                        ActionFire(engine, _Attack.Angle);
                        break;
                }
            }

            UpdateHeadAnimation();
        }

        /// <summary>
        /// Runs only while _DeathTimer is 0 or below, so death poses set by ActionDead are not
        /// overwritten.
        /// </summary>
        internal virtual void UpdateHeadAnimation()
        {
            // set default head anim
            if (_DeathTimer <= 0)
            {
                HeadAnim headAnim;

                // determine head anim from action state
                if (_Action.ID == (int)ActionType.Skid || _Action.ID == (int)ActionType.Turn)
                {
                    // special case, look back for skid or turn
                    headAnim = HeadAnim.Back;
                }
                else
                {
                    // get vertical velocity
                    float velY = ((MovingPlatformObject)Physical).Velocity.Y;

                    // fall anim
                    if (velY > 0.001f)
                    {
                        // Positive Y velocity means falling; any speed above 0.001 gives the fall
                        // head.
                        headAnim = HeadAnim.Fall;
                    }
                    else
                    {
                        // aiming anims
                        Angle attackAngle = Aim;
                        // Snaps the torso aim to the nearest of 8 directions, 45° apart.
                        Angle attackMode = attackAngle.Digital(8);

                        // Looks up when aiming upward, or when rising faster than 0.001 unless
                        // aiming downward.
                        if (attackMode.FacesUp() || (velY < -0.001f && !attackMode.FacesDown()))
                        {
                            headAnim = HeadAnim.LookUp;
                        }
                        else
                        {
                            headAnim = HeadAnim.LookAhead;
                        }
                    }
                }

                // finally set head anim
                SetAnimation((int)headAnim, BodyPart.Head);
                // While climbing with an active aim or fire, the head follows the torso, except
                // that straight up or down keeps the head at the body facing.
                if (_Action.ID == (int)ActionType.Climb
                    && _Attack != null
                    && _Attack.ID != (int)AttackType.None)
                {
                    // make head use same aim as torso
                    if (Aim.Digital(8) == Angle.Up || Aim.Digital(8) == Angle.Down)
                    {
                        Head.Orientation = _Orientation;
                    }
                    else
                    {
                        Head.Orientation = Torso.Orientation;
                    }
                }
            }
        }

        protected override void ActionClimb(int time, Angle angle, bool movement)
        {
            base.ActionClimb(time, angle, movement);
        }

        /// <summary>
        /// ActionAim sets a snapped or facing-based aim; the raw angle then replaces it so the shot
        /// direction matches the request. A skid suppresses firing.
        /// </summary>
        protected virtual void ActionFire(RoseEngine engine, Angle angle)
        {
            ActionAim(angle);
            Aim = angle;
            if (_Action.ID != (int)ActionType.Skid)
            {
                FireWeapon(engine, angle);
            }
        }

        protected virtual void ActionNoAttack(Angle angle)
        {
            // The gun-arm range is used when armed or when _HideGunArm is set.
            int armOffset = _HasWeapon || _HideGunArm ? TorsoGunOffset : TorsoAnimOffset;
            // The torso id is derived from the legs id; with a weapon, legs id 3 gives 203
            // (GunRun).
            TorsoAnim torsoAnim = (TorsoAnim)(Legs.AnimationId + armOffset);
            SetAnimation((int)torsoAnim, BodyPart.Torso);
            // Keeps torso frames in step with the legs that share the same cycle.
            Torso.SynchroniseAnimation(Legs);

            // Straight up or down is tilted to the diagonal on the facing side; facing left with
            // an up input gives UpLeft.
            angle = angle.Digital(8);
            if (angle == Angle.Up)
            {
                if (_Orientation.FacesRight())
                {
                    angle = Angle.UpRight;
                }
                else
                {
                    angle = Angle.UpLeft;
                }
            }
            else if (angle == Angle.Down)
            {
                if (_Orientation.FacesRight())
                {
                    angle = Angle.DownRight;
                }
                else
                {
                    angle = Angle.DownLeft;
                }
            }
            Aim = angle;
        }

        /// <summary>
        /// Without a weapon, or while skidding, the plain torso pose is used instead of an aim
        /// pose.
        /// </summary>
        protected virtual void ActionAim(Angle angle)
        {
            TorsoAnim anim = TorsoAnim.AimRight;
            if (!_HasWeapon || _Action.ID == (int)ActionType.Skid)
            {
                ActionNoAttack(angle);
                return;
            }

            // Crouching has a single aim pose and always aims along the body facing, whatever
            // angle was passed.
            if (IsCrouching)
            {
                if (_Weapon.Kicking)
                {
                    anim = TorsoAnim.CrouchFire;
                }
                else
                {
                    anim = TorsoAnim.CrouchAim;
                }
                angle = _Orientation;
            }
            else
            {
                // Left and right share the Right ids, since orientation handles the mirroring;
                // only straight up and down have separate Flipped ids.
                angle = angle.Digital(8);
                if (angle == Angle.Up)
                {
                    if (_Orientation.FacesRight())
                    {
                        anim = TorsoAnim.AimUp;
                    }
                    else
                    {
                        anim = TorsoAnim.AimUpFlipped;
                    }
                }
                else if (angle == Angle.Down)
                {
                    if (_Orientation.FacesRight())
                    {
                        anim = TorsoAnim.AimDown;
                    }
                    else
                    {
                        anim = TorsoAnim.AimDownFlipped;
                    }
                }
                else if (angle == Angle.Right
                         || angle == Angle.Left)
                {
                    anim = TorsoAnim.AimRight;
                }
                else if (angle == Angle.UpLeft
                         || angle == Angle.UpRight)
                {
                    anim = TorsoAnim.AimUpRight;
                }
                else if (angle == Angle.DownLeft
                         || angle == Angle.DownRight)
                {
                    anim = TorsoAnim.AimDownRight;
                }

                // Offsets stack: UpLeft while climbing and kicking gives 302 + 20 + 10 = 332
                // (ClimbFireUpRight).
                int animOffset = (int)anim;
                if (_Action.ID == (int)ActionType.Climb)
                {
                    animOffset += TorsoClimbOffset;
                }
                if (_Weapon.Kicking)
                {
                    animOffset += TorsoFireOffset;
                }
                anim = (TorsoAnim)animOffset;
            }
            SetAnimation((int)anim, BodyPart.Torso);
            Aim = angle;
        }

        /// <summary>
        /// The reel torso always restarts, aim resets to the facing, and any attack is cancelled.
        /// </summary>
        protected override void ActionReel(int time, Angle angle)
        {
            base.ActionReel(time, angle);

            // The offset is 100 unless there is no weapon and the gun arm is hidden, in which case
            // it is 0; Reel 109 becomes 209 (GunReel) or stays 109.
            int armOffset = _HasWeapon || !_HideGunArm ? TorsoAnimOffset : 0;

            SetAnimation((int)TorsoAnim.Reel + armOffset, BodyPart.Torso, true);

            Aim = _Orientation;
            ClearAttack();
        }

        /// <summary>
        /// The same arm offset rule as ActionReel chooses between the plain and gun torso poses.
        /// </summary>
        protected override void ActionDead(RoseEngine engine, int time, Angle angle)
        {
            base.ActionDead(engine, time, angle);

            int armOffset = _HasWeapon || !_HideGunArm ? TorsoAnimOffset : 0;

            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
            // On a floor the Dead torso and head are used; otherwise the ReelFly pair is
            // used.
            if (physical.PlatformMode == PlatformMode.Floor)
            {
                SetAnimation((int)TorsoAnim.Dead + armOffset, BodyPart.Torso);
                SetAnimation((int)HeadAnim.Dead, BodyPart.Head);
            }
            else
            {
                SetAnimation((int)TorsoAnim.ReelFly + armOffset, BodyPart.Torso);
                SetAnimation((int)HeadAnim.ReelFly, BodyPart.Head);
            }

            // Aim resets to the facing so the torso lies along the body.
            Aim = _Orientation;
        }

        protected override void ActionWork(int time, Angle angle)
        {
            base.ActionWork(time, angle);
            // The work torso pose is set after the base action has run.
            SetAnimation((int)TorsoAnim.Work, BodyPart.Torso);
        }

        /// <summary>
        /// Applies acceleration along the input angle, then clamps the speed to CharBubbleTopSpeed.
        /// </summary>
        private void ActionBubbleFly(int time, Angle angle)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            float acc = CharBubbleAcceleration;
            // Acceleration doubles when steering more than 15° away from the facing, which makes
            // turning around quicker.
            if (!angle.Near(_Orientation, Angle.FromDegrees(15)))
            {
                acc *= 2;
            }

            // Per-frame change is acc × seconds: 8 × 0.016 = 0.128 over a 16 ms frame, or 0.256
            // when doubled.
            Vector2 acceleration = VectorExtensions.CreateMagnitude(acc, angle) * (time / 1000f);
            physical.Velocity += acceleration;

            // The cap keeps the direction and rescales the speed to 6.
            if (physical.Velocity.Length() > CharBubbleTopSpeed)
            {
                physical.Velocity = VectorExtensions.CreateMagnitude(CharBubbleTopSpeed, physical.Velocity.Angle());
            }

            // Which legs animation is chosen depends on whether the bubble circle is the active
            // bound.
            if (Physical.BoundingArea == _BoundArea[(int)BoundType.Bubble])
            {
                SetAnimation(1, BodyPart.Legs);
            }
            else
            {
                SetAnimation(3, BodyPart.Legs);
            }

            // Straight up or down movement keeps the current facing; other directions turn the
            // body.
            if (angle != Angle.Up && angle != Angle.Down)
            {
                Orientation = angle;
            }
        }

        /// <summary>
        /// Slows the bubble along its current direction until it stops, without reversing it.
        /// </summary>
        private void ActionBubbleHover(int time)
        {
            float speed = 0f;

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            speed = physical.Velocity.Length();

            float deceleration;
            // Gentle braking of 2 per second applies with high momentum or below speed 4;
            // otherwise braking is 12 per second.
            if (_UseHighMomentum || speed < CharBubbleAcceleration / 2)
            {
                deceleration = CharBubbleAcceleration / 4;
            }
            else
            {
                deceleration = CharBubbleAcceleration * 1.5f;
            }

            // A quick stop triples whichever rate was chosen.
            if (_QuickStop)
            {
                deceleration *= 3f;
            }

            if (!float.IsNaN(speed) && speed != 0)
            {
                // A liquid submersion level of 2 or more halves the braking.
                if ((int)physical.LiquidSubmersion >= 2)
                {
                    deceleration *= 0.5f;
                }

                if (deceleration > 0)
                {
                    // Speed 5 with braking 12 over 100 ms gives 5 − 1.2 = 3.8; a result below 0 is
                    // clamped to 0.
                    float newSpeed = (Math.Abs(speed) - (deceleration * (time / 1000f)));
                    if (newSpeed < 0)
                    {
                        newSpeed = 0;
                    }
                    speed = newSpeed * Math.Sign(speed);
                }
                else
                {
                    speed = 0;
                }
            }

            // Velocity is rebuilt from the reduced speed along its old angle.
            physical.Velocity = VectorExtensions.CreateMagnitude(speed, physical.Velocity.Angle());
        }

        /// <summary>
        /// Leaves the bubble, spawns a small explosion in the sprite colour at the bound centre,
        /// launches the body upward, switches action and plays an impact sound.
        /// </summary>
        private void ActionBubblePop(RoseEngine engine)
        {
            // Leaving the bubble first restores gravity, terrain sensors and the standing box
            // before the launch velocity is set.
            SetBubble(false);
            engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Small, Physical.Bound.Centre, Visual.Color, false);
            ((AdvancedPlatformObject)Physical).Velocity = new Vector2(0, -CharBubblePopSpeed);
            SetAction(11);
            engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 6, Position);
        }

        internal override void SetDefeated(RoseEngine engine, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            base.SetDefeated(engine, defeatFlags);
            // The attack is cleared after the base defeat handling has run.
            ClearAttack();
        }

        protected void UpdateWeapon(int time, RoseEngine engine)
        {
            if (_Weapon != null && _Attack != null)
            {
                // The weapon is told each frame whether a fire attack is active; nothing updates
                // it without both a weapon and an attack.
                _Weapon.Update(time, _Attack.ID == (int)AttackType.Fire);
            }
        }

        protected virtual bool FireWeapon(RoseEngine engine, Angle angle)
        {
            // Firing needs the current torso frame to carry at least two alternate handles;
            // otherwise nothing fires and false is returned.
            if (_Weapon != null && Torso.Texture.Frames[Torso.Frame].AltHandles.Count >= 2)
            {
                // The camera refreshes the sprite's render area before the handle is read.
                engine.World.Camera.UpdateObjectRenderArea(Visual);
                Vector2 spawnHandle = ((CompositeSprite)Visual).GetAltHandle((int)BodyPart.Torso, 1);
                // Alternate handle 1 is converted through layer 0 into a world offset, and the
                // shot starts at Position plus that offset.
                Vector2 spawnPosition = engine.World.Visual.GetLayer(0).GetWorldCoordinates(spawnHandle);
                Vector2 startingPosition = Position + spawnPosition;
                return _Weapon.Fire(engine, startingPosition, angle, this);
            }
            return false;
        }

        /// <summary>
        /// Starts a 1000 ms teleport: it removes any script, freezes physics, shows the body, plays
        /// effects and sound, and always returns true.
        /// </summary>
        internal override bool Teleport(RoseEngine engine, bool teleportingIn, bool vibration = false)
        {
            RemoveScript();
            _TeleportTimer = TeleportTime + PreTeleportTime;
            _TeleportingIn = teleportingIn;
            engine.EffectsManager.CreateTeleport(RoseEffectsManager.EffectSize.Small, Physical.Bound.Centre,
                                                 new Color(192, 160, 0, 192));

            // With vibration the sound is played without a position; otherwise it is placed at the
            // character.
            if (vibration)
            {
                engine.World.Audio.PlaySound(RoseSoundCategory.Interaction, 1);
            }
            else
            {
                engine.World.Audio.PlaySound(RoseSoundCategory.Interaction, 1, Position);
            }

            SetHidden(false);

            ((AdvancedPlatformObject)Physical).UseGravity = false;
            ((AdvancedPlatformObject)Physical).Velocity = Vector2.Zero;
            ((AdvancedPlatformObject)Physical).FloorVelocity = 0f;

            if (vibration
                && engine.Player.Pad != null)
            {
                // Vibration lasts the whole teleport, since the timer was set just above.
                engine.Player.Pad.SetVibration(_TeleportTimer, Calranix.Pad.CalranixPad.VibrationSpeed.Low);
            }
            return true;
        }

        /// <summary>
        /// After subtracting time, the code chooses a phase: above 500 is the pre phase, 0 to 500
        /// is the fade, and 0 or below finishes.
        /// </summary>
        protected virtual void UpdateTeleport(int time, RoseEngine engine)
        {
            if (_TeleportTimer > 0)
            {
                _TeleportTimer -= time;
                if (_TeleportTimer > PreTeleportTime)
                {
                    // preteleport anim
                    if (_TeleportingIn)
                    {
                        // Teleporting in keeps the body invisible until the fade begins;
                        // teleporting out keeps it fully visible.
                        Visual.Color = Color.Transparent;
                    }
                    else
                    {
                        Visual.Color = Color.White;
                    }
                }
                else if (_TeleportTimer <= 0)
                {
                    // Teleporting out ends by calling TeleportOut; teleporting in ends fully
                    // visible with gravity back on.
                    if (!_TeleportingIn)
                    {
                        // teleport out
                        TeleportOut(engine);
                    }
                    else
                    {
                        Visual.Color = Color.White;
                        ((AdvancedPlatformObject)Physical).UseGravity = true;
                    }
                    // teleport done
                }
                else
                {
                    // teleport
                    byte colourValue = (byte)(255f * _TeleportTimer / PreTeleportTime);
                    // The fade value falls with the timer (t = 250 gives 127), so teleporting out
                    // fades away and teleporting in inverts it to 128, fading in.
                    if (_TeleportingIn)
                    {
                        colourValue = (byte)(255 - colourValue);
                    }
                    // All four channels carry the same value, so colour and alpha fade together.
                    Visual.Color = new Color(colourValue, colourValue, colourValue, colourValue);
                }
            }
        }

        /// <summary>
        /// By default the character is simply deactivated; subclasses may override this.
        /// </summary>
        protected virtual void TeleportOut(RoseEngine engine)
        {
            Active = false;
        }

        /// <summary>
        /// Returns the biped to its default state: no attack, weapon reset, full colour, no
        /// teleport, gravity on, out of the bubble and mouth closed.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            ClearAttack();
            if (_Weapon != null)
            {
                _Weapon.Reset();
            }
            Visual.Color = Color.White;
            _TeleportTimer = 0;
            ((AdvancedPlatformObject)Physical).UseGravity = true;
            SetBubble(false);
            SetAnimation((int)MouthAnim.Closed, BodyPart.Mouth);
        }
    }
}
