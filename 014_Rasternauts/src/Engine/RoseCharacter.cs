/*
 * Provides the shared behaviour of level characters: per-frame AI and script dispatch, damage,
 * death, speech bubbles, walking checks and loading from a level stream. Each Update clears
 * `_ActionSet`, runs either the subclass AI or the script-only `BasicAI`, then `UpdateAction` and
 * the death countdown. `Kill` marks health dead and arms `_DeathTimer` with defeat flags; when the
 * countdown expires, `SetDefeated` deactivates the character once, spawns an explosion effect,
 * notifies the spawner and queues the defeated script. `Load` reads a common header, hands the
 * rest of the stream to a type-specific loader, then applies the header values and records them as
 * the reset point that `Reset` later restores. `Return` and `Initialise` release and clear per-use
 * state so pooled instances can be reused.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Calranix.Action;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using Calranix.Speech;
using Calranix.Pool;
using RenraLor;


namespace Rasternauts.Engine
{
    /// <summary>
    /// This class represents a charater that can help the player finish
    /// the level, or kill them.
    /// 
    /// Characters are specified in the character section of the fileformat.
    /// </summary>
    class RoseCharacter : RoseObject
    {
        #region Constants
        /// <summary>
        /// Distance within which something counts as near.
        /// </summary>
        protected const float NearRange = 0.25f;
        /// <summary>
        /// Squared form of NearRange, 0.25 × 0.25 = 0.0625, for comparison against squared
        /// distances without a square root.
        /// </summary>
        protected const float NearRange2 = NearRange * NearRange;

        /// <summary>
        /// Content folder prefixes: EnemyPath becomes "Characters/Vectors/" and PlayerPath becomes
        /// "Characters/Rasternauts/".
        /// </summary>
        private const string Path = "Characters/";
        internal const string EnemyPath = Path + "Vectors/";
        internal const string PlayerPath = Path + "Rasternauts/";

        /// <summary>
        /// Duration passed to Visual.Flash when Hit tints the character red.
        /// </summary>
        protected const int CharHitFlashTime = 500;
        protected const int CharInvulnerableFlashInterval = 100;

        // Character Health
        protected const float HPOneHit = 0.1f;
        /// <summary>
        /// Health presets in ascending order, from a tenth of HPNormal up to forty times it.
        /// </summary>
        protected const float HPWeak = 0.5f;
        protected const float HPNormal = 1f;
        protected const float HPSolid = 2f;
        protected const float HPTough = 3f;
        protected const float HPStrong = 10f;
        protected const float HPVeryStrong = 20f;
        protected const float HPSuperStrong = 30f;
        protected const float HPDiamond = 40f;

        /// <summary>
        /// Default amount of damage dealt on contact.
        /// </summary>
        protected const float HPCollision = 1f;

        // Z_Layers
        protected const int Z_Generator = Z_Character - 0;
        /// <summary>
        /// Depths are offsets below Z_Character (-20), so Turret is -21, Asteroid -22 and Tank -23;
        /// Z_Generator equals Z_Character.
        /// </summary>
        protected const int Z_Turret = Z_Character - 1;
        protected const int Z_Asteroid = Z_Character - 2;
        protected const int Z_Tank = Z_Character - 3;

        /// <summary>
        /// Vectornaut and Rasters share depth -28; Player is one step further at -29.
        /// </summary>
        protected const int Z_Vectornaut = Z_Character - 8;
        protected const int Z_Player = Z_Character - 9;
        protected const int Z_Rasters = Z_Character - 8;

        /// <summary>
        /// Geometry sits at -30, below every other character depth listed here.
        /// </summary>
        protected const int Z_Geometry = Z_Character - 10;

        /// <summary>
        /// A timer of 1 passed to Kill expires on the next UpdateDeathTimer call with a positive
        /// time, because 1 minus any positive time is at most 0.
        /// </summary>
        protected const int DeathTimer = 1;
        #endregion

        #region Static Variables
        // Temporay game stuff
        public static CharacterColorGroup ColorGroup;
        #endregion

        #region Instance Variables

        /// <summary>
        /// The subtype of this character
        /// </summary>
        protected byte _SubType;

        /// <summary>
        /// This characters health.
        /// </summary>
        protected HitPoints _Health;

        /// <summary>
        /// The direction this characer faces
        /// </summary>
        protected Angle _Orientation;

        /// <summary>
        /// Damage HitPlayer deals to the player on contact; a value of zero or less disables
        /// contact damage.
        /// </summary>
        protected HitPoints _CollisionDamage;

        /// <summary>
        /// When false, UpdateLiquidCollision skips both the acid-shallows hit and the submerged
        /// kill.
        /// </summary>
        protected bool _Drowns = true;

        /// <summary>
        /// When hit do not allow projectiles to effect it
        /// </summary>
        internal bool IgnoreProjectiles;

        /// <summary>
        /// Should the actor automatically face the player?
        /// </summary>
        protected bool _FacePlayer;
        /// <summary>
        /// Value Reset copies back into _FacePlayer; Load sets both fields from the file.
        /// </summary>
        protected bool _DefaultFacePlayer;

        /// <summary>
        /// The class to manage how this character moves and changes
        /// frames based on their behaviour. (e.g controlling the
        /// AnimationController object)
        /// </summary>
        protected ActionInstance _Action;
        /// <summary>
        /// Cleared at the start of each Update and by ClearAction, and set only when SetAction
        /// finds a sequence, so it reports whether an action was accepted this frame.
        /// </summary>
        protected bool _ActionSet;

        /// <summary>
        /// How many tokens this character will drop
        /// </summary>
        protected int _TokensDropped;

        /// <summary>
        /// The object this character is looking at using.
        /// </summary>
        internal RoseObject InteractiveObject;

        /// <summary>
        /// The spawn point this character came from
        /// </summary>
        internal RoseSpawnSystem Spawner;
        #endregion

        #region Properties

        /// <summary>
        /// Current speech bubble from engine.World.Talk; InUse marks it as held until RefreshSpeech
        /// releases it.
        /// </summary>
        protected SpeechObject _Speech;
        /// <summary>
        /// Offset from Position at which the speech bubble is placed; it is reapplied every
        /// FinalUpdate.
        /// </summary>
        protected Vector2 _SpeechHandle;

        /// <summary>
        /// While non-null, Update runs BasicAI instead of UpdateAI, so the script replaces the
        /// character's own AI until it finishes.
        /// </summary>
        internal RoseCharScript Script;

        /// <summary>
        /// Size of the effect SetDefeated creates for the Explode and Shatter flags.
        /// </summary>
        protected RoseEffectsManager.EffectSize ExplosionSize = RoseEffectsManager.EffectSize.Small;

        /// <summary>
        /// Script index queued with engine.AddScript on defeat; -1 means none.
        /// </summary>
        internal int DefeatedScript = -1;

        /// <summary>
        /// This represents whether the character is still active
        /// or not.
        /// </summary>
        internal bool State = true;
        /// <summary>
        /// State restored by Reset; SetResetPoint captures it.
        /// </summary>
        private bool _DefaultState = true;
        #endregion

        #region Reset Methods
        /// <summary>
        /// Position and orientation captured by SetResetPoint and restored by Reset.
        /// </summary>
        private Vector2 _DefaultPosition;
        protected Angle _DefaultOrientation;
        #endregion

        #region Death Time
        /// <summary>
        /// Remaining time before SetDefeated is called; 0 or less means no countdown is running.
        /// </summary>
        protected int _DeathTimer;
        /// <summary>
        /// Flags stored by Kill and handed to SetDefeated when the countdown expires.
        /// </summary>
        private CharacterDefeated _DefeatFlags;
        #endregion

        #region IPoolable Methods
        /// <summary>
        /// Returns the pooled action instance and the speech bubble to their pools; the action
        /// reference is nulled so it cannot be returned twice.
        /// </summary>
        public override void Return()
        {
            if (_Action != null)
            {
                _Action.Return();
                _Action = null;
            }

            if (_Speech != null)
                _Speech.Return();
        }

        /// <summary>
        /// Prepares a pooled instance for reuse: the base resets Active, Loaded and the physics
        /// body, and this clears the action (returning it to its pool), spawner link, speech,
        /// script, defeated script and countdown.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            State = true;
            _ActionSet = false;

            if (_Action != null)
            {
                _Action.Return();
                _Action = null;
            }

            InteractiveObject = null;
            Spawner = null;
            Loaded = false;

            _Speech = null;
            _SpeechHandle = Vector2.Zero;

            Script = null;
            DefeatedScript = -1;

            _DeathTimer = 0;

            _DefaultState = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Virtual, so an override also sees the assignments made by Load and Reset.
        /// </summary>
        internal virtual Angle Orientation
        {
            get { return _Orientation; }
            set { _Orientation = value; }
        }

        internal bool HasAction { get { return _Action != null; } }
        /// <summary>
        /// False when there is no action, otherwise the action's own CanInterrupt.
        /// </summary>
        internal bool CanInterruptAction { get { return HasAction && _Action.CanInterrupt; } }

        internal bool HasScript { get { return Script != null; } }
        internal HitPoints Health { get { return _Health; } }

        /// <summary>
        /// True only while a bubble is held and still active.
        /// </summary>
        internal bool Speaking { get { return _Speech != null && _Speech.Active; } }

        internal bool FacePlayer { get { return _FacePlayer; } set { _FacePlayer = value; } }
        #endregion

        #region LoadContent
        /// <summary>
        /// Loads all the charater content
        /// </summary>
        /// <param name="content">The content manager to be used</param>
        internal static void LoadContent(ContentManager content)
        {
            // Delegates to each character family's static content loader.
            RoseAir.LoadContent(content);
            RoseLand.LoadContent(content);
            RoseSpawn.LoadContent(content);
            RoseTurret.LoadContent(content);
            RoseFinalBoss.LoadContent(content);
        }
        #endregion

        #region UpdateColor
        /// <summary>
        /// Sets up the default colour for this character
        /// </summary>
        internal virtual void UpdateColor() { }

        /// <summary>
        /// Tints Visual according to the static ColorGroup; any group not listed leaves the current
        /// colour unchanged. Visual must be non-null.
        /// </summary>
        internal void SetGroupColor ()
        {
            switch (ColorGroup)
            {
                case CharacterColorGroup.Blue:
                    Visual.Color = new Color(0, 180, 255);
                    break;

                case CharacterColorGroup.Orange:
                    Visual.Color = new Color(255, 180, 0);
                    break;

                case CharacterColorGroup.Turquoise:
                    Visual.Color = new Color(0, 255, 255);
                    break;
            }
        }
        #endregion

        #region Interactions
        /// <summary>
        /// Stores the active flag that gates UpdateAI; while false, Update only runs BasicAI.
        /// </summary>
        internal override void SetState(bool state)
        {
            State = state;
        }

        /// <summary>
        /// This function changes the weapon for the character.
        /// </summary>
        internal virtual void SetWeapon(int weaponState) { }
        #endregion

        #region Update
        /// <summary>
        /// Updates the charaters AI and movements.
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            // Reset every frame so the flag reflects only SetAction calls made during this update.
            _ActionSet = false;

            // Dead characters keep updating even out of focus, so a pending death countdown can
            // still expire.
            if (Physical.InFocus || _Health.IsDead)
            {
                // Full AI needs State set, a player present and no script; in every other case
                // only BasicAI runs, which executes any script.
                if (State && engine.Player != null)
                {
                    if (Script == null)
                        UpdateAI(time, engine);
                    else
                        BasicAI(time, engine);
                }
                else
                    BasicAI(time, engine);

                // Runs after the AI so action handling sees actions set this frame; the base
                // version only clears InteractiveObject.
                UpdateAction(time, engine);
                UpdateDeathTimer(time, engine);
            }
            else
            {
                // Leaving focus with Remove set removes the character silently via
                // SetDefeated, with no effects.
                if ((Physical.FocusRules & FocusRules.Remove) != 0)
                {
                    // The spawner is still notified and any defeated script is still queued,
                    // because SetDefeated does both regardless of flags.
                    SetDefeated(engine, CharacterDefeated.None);
                }
            }
        }

        internal override void FinalUpdate(int time, RoseEngine engine)
        {
            // Runs after the other updates so the bubble follows the final Position of the frame.
            RefreshSpeech();
        }

        /// <summary>
        /// Updates the characters functions depending on their death status.
        /// </summary>
        /// <param name="time">The game time</param>
        protected virtual void UpdateDeathTimer(int time, RoseEngine engine)
        {
            // Example: Kill with 300 and updates of 16 each; the 19th update takes it to 300 - 304
            // = -4, which triggers defeat.
            if (_DeathTimer > 0)
            {
                _DeathTimer -= time;

                if (_DeathTimer <= 0)
                {
                    // The timer is now at or below zero, so the check above stops further calls;
                    // SetDefeated's Active guard also makes a repeat call do nothing.
                    SetDefeated(engine, _DefeatFlags);
                }
            }
        }

        /// <summary>
        /// Performs the more basic, but core parts of the character's AI.
        /// 
        /// This can be used by defeated enemies as well, so be careful about
        /// when you may call this method.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="engine"></param>
        protected virtual void BasicAI(int time, RoseEngine engine)
        {
            // Execute returning true means the script has finished; removing it lets the next
            // Update return to UpdateAI.
            if (Script != null)
            {
                if (Script.Execute(time, engine, this))
                {
                    RemoveScript();
                }
            }
        }

        /// <summary>
        /// Update the AI associated with the adventurer type.
        /// </summary>
        /// <param name="time">The gametime</param>
        /// <param name="engine">The game engine</param>
        protected virtual void UpdateAI(int time, RoseEngine engine)
        {
            // The default AI is just the script step; subclasses override this to add behaviour.
            BasicAI(time, engine);
        }
        #endregion

        #region Script
        /// <summary>
        /// Uses vars[0] as an angle in degrees, so vars needs at least one element; blocking is
        /// left untouched here. Returns whether the action id was recognised.
        /// </summary>
        internal virtual bool ExecuteScriptInstruction(int actionID, float[] vars, ref bool blocking)
        {
            SetAction(actionID, Angle.FromDegrees(vars[0]));

            return _ActionSet;
        }
        #endregion

        #region Walking
        /// <summary>
        /// The result follows the PopState bit and floor sensor for the side the angle faces: if
        /// the pop bit is set it returns false; if it is clear with floor present it returns true;
        /// if it is clear with no floor it returns ignoreEdges. Bodies that are not
        /// AdvancedPlatformObject leave both outputs false and return true.
        /// </summary>
        protected bool CanWalk (Angle angle, out bool popped, out bool noFloorFound, bool ignoreEdges = false)
        {
            popped = false;
            noFloorFound = false;

            AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;

            if (physical != null)
            {
                PopState checkPop;
                SensorState checkSensor;

                // Any angle not facing left, including straight up or down, checks the right-hand
                // flags.
                if (angle.FacesLeft())
                {
                    checkPop = PopState.Left;
                    checkSensor = SensorState.LeftFloor;
                }
                else
                {
                    checkPop = PopState.Right;
                    checkSensor = SensorState.RightFloor;
                }

                popped = (physical.PopState & checkPop) != 0;
                noFloorFound = (physical.SensorState & checkSensor) == 0;
            }

            if (!popped)
            {
                if (noFloorFound)
                    return ignoreEdges;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Convenience overload that discards the pop and floor outputs.
        /// </summary>
        protected bool CanWalk(Angle angle, bool ignoreEdges = false)
        {
            bool popped, noFloorFound;

            return CanWalk (angle, out popped, out noFloorFound, ignoreEdges);
        }

        /// <summary>
        /// Checks only the pop bit on the facing side and ignores floor sensors; it works for any
        /// MovingPlatformObject and returns false for other bodies.
        /// </summary>
        protected bool HitsWall(Angle angle)
        {
            PopState checkPop;
            bool popped = false;

            MovingPlatformObject physical = Physical as MovingPlatformObject;

            if (physical != null)
            {
                if (angle.FacesLeft())
                {
                    checkPop = PopState.Left;
                }
                else
                {
                    checkPop = PopState.Right;
                }

                popped = (physical.PopState & checkPop) != 0;
            }

            return popped;
        }
        #endregion

        #region Actions
        internal virtual ActionSequence GetAction(int actionID) { return null; }
        /// <summary>
        /// An unknown id (GetAction returns null) leaves the current action and _ActionSet
        /// untouched. An existing instance is re-targeted, optionally restarting when reset is
        /// true; otherwise a pooled instance is fetched.
        /// </summary>
        internal virtual void SetAction(int actionID, double angle = 0, bool reset = false)
        {
            ActionSequence action = GetAction(actionID);

            if (action != null)
            {
                if (_Action != null)
                {
                    _Action.SetAction(action, (Angle)angle, reset);
                }
                else
                {
                    _Action = ActionInstance.Get(action, angle);
                }

                _ActionSet = true;
            }
        }

        /// <summary>
        /// Returns the instance to its pool and clears the flag, so HasAction becomes false.
        /// </summary>
        internal virtual void ClearAction()
        {
            if (_Action != null)
            {
                _Action.Return();
                _Action = null;
            }

            _ActionSet = false;
        }

        internal virtual void UpdateAction (int time, RoseEngine engine)
        {
            InteractiveObject = null;
        }

        /// <summary>
        /// Returns -1 for an unrecognised name; the base knows no names.
        /// </summary>
        internal virtual int ParseActionName(string action)
        {
            return -1;
        }

        /// <summary>
        /// Resets the script before dropping it; called on finish, Kill, Destroy and Reset.
        /// </summary>
        internal void RemoveScript()
        {
            if (Script != null)
            {
                Script.Reset();
                Script = null;
            }
        }
        #endregion

        #region Collisions
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            // Contact with the player hurts the player only while this character is alive; the
            // angle is taken relative to the player's body.
            if (!_Health.IsDead && obj is RosePlayer)
            {
                HitPlayer(engine, collision.Angle(obj.Physical));
            }
        }

        internal override void UpdateLiquidCollision(LiquidCollisionEvent collision, RoseEngine engine)
        {
            // The base applies the liquid velocity damping before any damage is handled here.
            base.UpdateLiquidCollision(collision, engine);

            switch (collision.Submersion)
            {
                case LiquidSubmersion.Bottom:
                case LiquidSubmersion.Partial:
                    // Acid deals 1 HP on breaking into its shallows. A leaving event carries no
                    // liquid, so leaving is not told apart.
                    if (collision.BrokeSurface && collision.Liquid.Damage == LiquidDamage.KillSubmerged && !_Health.IsDead && _Drowns)
                    {
                        Hit(new HitPoints(1), Angle.Up, engine);
                    }
                    break;

                // Full submersion in Drown or KillSubmerged liquid kills only when Y velocity is
                // zero or positive; Kill with a timer of 1 and NoSound defeats the character on
                // the next update.
                case LiquidSubmersion.Submerged:
                    if (_Drowns && !_Health.IsDead)
                    {
                        bool destroy = false;

                        switch (collision.Liquid.Damage)
                        {
                            case LiquidDamage.Drown:
                            case LiquidDamage.KillSubmerged:
                                destroy = ((MovingPlatformObject)Physical).Velocity.Y >= 0;
                                break;
                        }

                        if (destroy)
                        {
                            Kill(engine, 1, Angle.Zero, CharacterDefeated.NoSound);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Hits are ignored while out of focus. Damage is scaled by difficulty before being
        /// applied, and the red flash is skipped when health equals Invincible.
        /// </summary>
        internal virtual void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            if (Physical.InFocus)
            {
                HitPoints adjusted = RoseDifficulty.AdjustDamageToEnemy(damage);

                _Health.Damage(adjusted);

                if (_Health != HitPoints.Invincible)
                    Visual.Flash(Color.Red, CharHitFlashTime);
            }
        }

        /// <summary>
        /// Defeats the character at once with no effects, bypassing the countdown; if a countdown
        /// is still pending, SetDefeated's Active guard makes its later expiry do nothing.
        /// </summary>
        internal override void Destroy(RoseEngine engine)
        {
            _Health = HitPoints.Dead;
            RemoveScript();

            _DefeatFlags = CharacterDefeated.None;
            SetDefeated(engine, CharacterDefeated.None);
        }

        /// <summary>
        /// Only the first call while Active has any effect. Explode takes precedence over Shatter
        /// if both are set; both create an explosion, differing only in the last argument. The
        /// spawner is notified once and unlinked.
        /// </summary>
        internal virtual void SetDefeated (RoseEngine engine, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            if (Active)
            {
                Active = false;

                if (Visual != null)
                {
                    if ((defeatFlags & CharacterDefeated.Explode) != 0)
                    {
                        engine.EffectsManager.CreateExplosion(ExplosionSize, Physical.Bound.Centre, Visual.Color, true);
                    }
                    else if ((defeatFlags & CharacterDefeated.Shatter) != 0)
                    {
                        engine.EffectsManager.CreateExplosion(ExplosionSize, Physical.Bound.Centre, Visual.Color, false);
                    }
                }

                if (Spawner != null)
                {
                    Spawner.IncrementSpawns();
                    Spawner = null;
                }

                if (DefeatedScript > -1)
                {
                    engine.AddScript(DefeatedScript);
                }
            }
        }

        /// <summary>
        /// Each token is spawned at the bound centre with a random angle between -120 and -60
        /// degrees; a count of zero or less spawns nothing.
        /// </summary>
        protected void DropTokens(RoseEngine engine, int tokens)
        {
            Angle angle;

            for (int i = 0; i < tokens; i++)
            {
                angle = (Angle)RandomNumber.Double(Angle.FromDegrees(-120), Angle.FromDegrees(-60));

                engine.ObjectManager.AddToken(RoseToken.Get(Physical.Bound.Centre, angle, 1, RoseToken.TokenType.Dropped));
            }
        }

        /// <summary>
        /// Health is marked dead immediately, and SetDefeated follows once the countdown expires.
        /// Token flags add up: with _TokensDropped of 3 and both DropTokens and ConvertToToken set,
        /// 4 tokens are spawned. With a deathTimer of zero or less, UpdateDeathTimer never fires.
        /// </summary>
        internal virtual void Kill(RoseEngine engine, int deathTimer, Angle angle, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            _DeathTimer = deathTimer;
            _Health = HitPoints.Dead;
            RemoveScript();

            if ((defeatFlags & CharacterDefeated.DropTokens) != 0)
            {
                DropTokens(engine, _TokensDropped);
            }

            if ((defeatFlags & CharacterDefeated.ConvertToToken) != 0)
            {
                DropTokens(engine, 1);
            }

            _DefeatFlags = defeatFlags;
        }

        /// <summary>
        /// Returns false when dead, when IgnoreProjectiles is set or when out of focus; the base
        /// never asks for the projectile to be destroyed.
        /// </summary>
        internal virtual bool CanProjectileDamage(RoseProjectile.Impact impact, out bool destroyProjectile)
        {
            destroyProjectile = false;

            return !Health.IsDead && !IgnoreProjectiles && Physical.InFocus;
        }

        /// <summary>
        /// Needs positive collision damage and a player whose Pad is non-null.
        /// </summary>
        internal virtual void HitPlayer (RoseEngine engine, Angle angle)
        {
            if (_CollisionDamage.Value > 0 && engine.Player.Pad != null)
                engine.Player.Hit(_CollisionDamage, angle, engine);
        }
        #endregion

        #region Speech

        /// <summary>
        /// Releases any current bubble first, then requests one keyed by levelSpecific, id and
        /// _SubType at Position + _SpeechHandle; the returned bubble is used without a null check.
        /// </summary>
        internal void Talk(RoseEngine engine, bool levelSpecific, int id, bool requireInput = false)
        {
            if (_Speech != null)
            {
                _Speech.Active = false;
                _Speech.InUse = false;
            }

            SpeechInfo info = (requireInput) ? SpeechInfo.Input : SpeechInfo.Normal;

            _Speech = engine.World.Talk(levelSpecific, id, _SubType, info, Position + _SpeechHandle);
            _Speech.InUse = true;
            AnimateSpeech(true);
        }

        /// <summary>
        /// Cancels the bubble when the character is inactive or out of focus. Once the bubble
        /// reports inactive it is released and speech animation stops; otherwise it is moved to
        /// follow the character.
        /// </summary>
        internal void RefreshSpeech()
        {
            if (_Speech != null)
            {
                if (!Active || !Physical.InFocus)
                    _Speech.Cancel();

                if (!_Speech.Active)
                {
                    _Speech.InUse = false;
                    _Speech = null;
                    AnimateSpeech(false);
                }
                else
                {
                    _Speech.Position = Position + _SpeechHandle;
                    AnimateSpeech(true);
                }
            }
        }

        /// <summary>
        /// Keeps the _Speech reference; the next RefreshSpeech releases it once the bubble is
        /// inactive.
        /// </summary>
        internal void CancelSpeech()
        {
            if (_Speech != null)
            {
                _Speech.Cancel();
                AnimateSpeech(false);
            }
        }

        internal virtual void AnimateSpeech(bool talking) { }
        #endregion

        #region Teleport
        /// <summary>
        /// The base completes immediately and reports success.
        /// </summary>
        internal virtual bool Teleport (RoseEngine engine, bool teleportIn, bool vibration = false) { return true; }
        #endregion

        #region Reset
        /// <summary>
        /// Zeroes velocity and liquid state, then restores position, orientation, State and
        /// FacePlayer from the reset point, drops the script and cancels any countdown; health is
        /// not restored here.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();

            MovingPlatformObject physical = Physical as MovingPlatformObject;

            if (physical != null)
            {
                physical.Velocity = Vector2.Zero;
                physical.ResetLiquid();
            }

            SetPosition(_DefaultPosition);
            Orientation = _DefaultOrientation;
            State = _DefaultState;
            _FacePlayer = _DefaultFacePlayer;

            RemoveScript();
            _DeathTimer = 0;
        }

        /// <summary>
        /// Captures the current position, orientation and State; Load calls this after applying the
        /// file values.
        /// </summary>
        internal virtual void SetResetPoint()
        {
            _DefaultPosition = Position;
            _DefaultOrientation = Orientation;
            _DefaultState = State;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Loads a RoseCharacter from a bmax_file.
        /// </summary>
        /// <param name="Stream">The bmax_file</param>
        internal static RoseCharacter Load(BMaxStream Stream)
        {
            // Header read in file order: type int, subtype byte, x and y floats, orientation in
            // degrees, facePlayer and state bools, defeated script int. The type-specific loader
            // then reads its own data from the same stream.
            RoseCharacterType type = (RoseCharacterType)Stream.ReadInt();
            byte subType = Stream.ReadByte();
            float x = Stream.ReadFloat(), y = Stream.ReadFloat();
            Angle orientation = Angle.FromDegrees(Stream.ReadFloat());
            bool facePlayer = Stream.ReadBool();
            bool state = Stream.ReadBool();
            int defeatedScript = Stream.ReadInt();

            RoseCharacter Actor = null;

            switch (type)
            {
                case RoseCharacterType.Player: Actor = RosePlayer.Load(Stream, subType, orientation); break;
                case RoseCharacterType.Tank: Actor = RoseTank.Load(Stream, subType, orientation); break;
                case RoseCharacterType.Vectornaut: Actor = RoseVectornaut.Load(Stream, subType, orientation); break;
                case RoseCharacterType.VectorBoss: Actor = RoseVectorBoss.Load(Stream, subType, orientation); break;
                case RoseCharacterType.Scientist: Actor = RoseScientist.Load(Stream, subType, orientation); break;
                case RoseCharacterType.Geometry: Actor = RoseGeometry.Load(Stream, subType); break;

                // Standard Character Types
                case RoseCharacterType.Asteroid: Actor = RoseAsteroid.Load(Stream, subType, orientation); break;
                case RoseCharacterType.Generator: Actor = RoseGenerator.Load(Stream, orientation); break;
                case RoseCharacterType.Turret: Actor = RoseStandardTurret.Load(Stream, subType, orientation); break;
                case RoseCharacterType.Spawn: Actor = RoseSpawn.Load(Stream, orientation); break;
            }

            // An unknown type gives null.
            if (Actor != null)
            {
                Actor.SetPosition(new Vector2(x, y));
                Actor.Orientation = orientation;

                // Position, orientation and state are applied before SetResetPoint so the reset
                // point matches the file; UpdateColor runs last.
                Actor._FacePlayer = Actor._DefaultFacePlayer = facePlayer;
                Actor.State = state;
                Actor.DefeatedScript = defeatedScript;
                Actor.SetResetPoint();
                Actor.Loaded = true;

                Actor.UpdateColor();
            }

            return Actor;
        }

        /// <summary>
        /// Creates a charater on the fly.
        /// </summary>
        internal static RoseCharacter Create(RoseCharacterType type, byte subType)
        {
            // Builds a character without a stream: subType is cast to each family's own enum, and
            // some families come from pools while others are constructed. No position or reset
            // point is set here.
            RoseCharacter Actor = null;

            switch (type)
            {
                case RoseCharacterType.Player: Actor = new RosePlayer(subType); break;
                case RoseCharacterType.Tank: Actor = RoseTank.Get((RoseTank.TankType)subType, RoseTank.SpeedSetting.Normal, -1, RoseTank.RotateMode.FixedForward); break;
                case RoseCharacterType.Vectornaut: Actor = RoseVectornaut.Get((RoseVectornaut.VectornautType)subType); break;
                case RoseCharacterType.VectorBoss: Actor = new RoseVectorBoss((RoseVectorBoss.VectornautType)subType); break;
                case RoseCharacterType.Scientist: Actor = new RoseScientist(true, subType); break;
                case RoseCharacterType.Geometry: Actor = RoseGeometry.Get((RoseGeometry.GeometryType)subType); break;

                // Standard Character Types
                case RoseCharacterType.Asteroid: Actor = RoseAsteroid.Get((RoseAsteroid.AsteroidType)subType, (Angle)0, RoseAsteroid.AsteroidStability.Stable); break;
                case RoseCharacterType.Generator: Actor = new RoseGenerator(); break;
                case RoseCharacterType.Turret: Actor = new RoseStandardTurret((RoseStandardTurret.TurretType)subType); break;
                case RoseCharacterType.Spawn: Actor = new RoseSpawn(); break;
            }

            if (Actor != null)
            {
                Actor.UpdateColor();
            }

            return Actor;
        }
        #endregion
    }
}
