/*
 * Drives one of the boss's two fists as a state machine. The action methods (Slam, Punch, Raise,
 * Retract and the two telegraphs) only set the state, and sometimes snap the position; each Update
 * then steers the velocity toward that state's target until it arrives and switches to a resting
 * state. Every target is a fixed offset from the boss position given at construction, mirrored by
 * hand number 0 or 1, and Y grows downward, since slams move toward larger Y. LoadContent must
 * fill the static texture and bounding areas before any fist is built. Contact hurts players,
 * while projectiles damage the fist only while CanHurt is set.
 */
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace  Rasternauts.Engine
{
    class RoseBossFist : RoseBossPart
    {
        /// <summary>
        /// Raised, Slammed, Retracted and Punched are resting states that Update leaves alone; the
        /// other states move the fist each update.
        /// </summary>
        internal enum FistState
        {
            Raised,

            SingleSlam,
            DoubleSlam,
            Slammed,

            Raising,
            Retracted,

            SinglePunch,
            DoublePunch,
            Punched,

            Retracting,

            TelegraphSlam,
            TelegraphPunch
        }

        const float FistLength = 28;
        const float FistHeight = 8.33f;

        /// <summary>
        /// Vertical slam speed ramps from Min to Max over the drop; Avg is only used to work out
        /// the slam's duration for its horizontal speed.
        /// </summary>
        const float SlamSpeedYMin = 25;
        const float SlamSpeedYMax = 35;
        const float SlamSpeedYAvg = 30;

        /// <summary>
        /// RaiseSpeedX is also the speed of the telegraph approach moves and of retracting.
        /// </summary>
        const float RaiseSpeedX = 15;
        const float RaiseSpeedY = -15;

        const float PunchSpeed = 40;

        /// <summary>
        /// Per-second accelerations for the telegraph recoil, scaled by the update's milliseconds
        /// over 1000.
        /// </summary>
        const float TelegraphXAcceleration = 100;
        const float TelegraphYAcceleration = -40;

        const float FistHealth = 8;

        static Calranix.LanviVio.AnimTexture _Texture;

        /// <summary>
        /// Indexed by hand number: hand 0's box has its handle at bottom-right, hand 1's at
        /// bottom-left.
        /// </summary>
        static RenraLor.BoundingArea[] _BoundArea;

        /// <summary>
        /// 0 or 1; it selects the mirrored offsets and directions, and hand 1's sprite is flipped
        /// horizontally.
        /// </summary>
        int _HandNumber;


        /// <summary>
        /// State targets, fixed at construction relative to the boss. For hand 0, Raised is boss +
        /// (-15, 7) and SingleSlam is boss + (5, 21); hand 1 uses the mirrored X.
        /// </summary>
        Vector2 _RaisedPosition;
        Vector2 _SingleSlamPosition;
        Vector2 _DoubleSlamPosition;
        Vector2 _TelegraphSlamPosition;
        Vector2 _RetractedPosition;
        Vector2 _SinglePunchPosition;
        Vector2 _DoublePunchPosition;
        Vector2 _TelegraphPunchPosition;


        FistState _State;

        internal FistState State { get { return _State; } }

        /// <summary>
        /// Set from outside; while false, projectiles hit the fist without damaging it.
        /// </summary>
        internal bool CanHurt;

        /// <summary>
        /// Cleared at the end of each Update, so at most one projectile can deal damage per update.
        /// </summary>
        bool _HitThisUpdate;

        /// <summary>
        /// False while the fist moves to the telegraph pose, and true during the recoil that
        /// follows.
        /// </summary>
        bool _Telegraphed;

        #region Constructor
        internal RoseBossFist(int handNumber, Vector2 bossPosition)
        {
            Sprite sprite = new Sprite(_Texture, BlendState.Additive, SamplerState.LinearClamp, 0);
            if (handNumber == 1)
                sprite.DefaultSpriteEffects = SpriteEffects.FlipHorizontally;
            sprite.Color = new Color(0, 180, 255);
            sprite.Z = 100;
            _Visual = sprite;
            _Visual.Mode = LanviVioObject.RenderMode.Both;

            _Physical = new MovingPlatformObject(this);
            _Physical.BoundingArea = _BoundArea[handNumber];
            // With gravity off, the fist moves only by the velocity set in the Update helpers.
            _Physical.UseGravity = false;
            _Physical.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Object | CollisionSupport.Report;
            _Physical.PopLock = true;
            _Physical.AlwaysTest = true;
            // The boss moves its fists every frame, however far they are from the camera.
            _Physical.FocusRules = FocusRules.AlwaysInFocus;

            _RaisedPosition = new Vector2(handNumber == 1 ? 15 : -15, 7) + bossPosition;
            _SingleSlamPosition = new Vector2(handNumber == 1 ? -5 : 5, 21) + bossPosition;
            _DoubleSlamPosition = new Vector2(handNumber == 1 ? 3 : -3, 21) + bossPosition;
            _TelegraphSlamPosition = new Vector2(handNumber == 1 ? 5 : -5, 12) + bossPosition;
            _RetractedPosition = new Vector2(handNumber == 1 ? 15 : -15, 19.8f) + bossPosition;
            _SinglePunchPosition = new Vector2(handNumber == 1 ? -4.5f : 4.5f, 19.8f) + bossPosition;
            _DoublePunchPosition = new Vector2(0, 19.8f) + bossPosition;
            _TelegraphPunchPosition = new Vector2(handNumber == 1 ? 9 : -9, 19.8f) + bossPosition;

            Position = _RaisedPosition;
            _HandNumber = handNumber;
            _State = FistState.Raised;
            CanHurt = false;
            _Health = new HitPoints(FistHealth);
            _HitThisUpdate = false;
        }
        #endregion

        #region Load Content
        internal static void LoadContent(ContentManager content)
        {
            _BoundArea = new BoundingArea[2];
            _BoundArea[0] = new BoundingRect(FistLength, FistHeight, BoundingAutoHandle.Bottom | BoundingAutoHandle.Right);
            _BoundArea[1] = new BoundingRect(FistLength, FistHeight, BoundingAutoHandle.Bottom | BoundingAutoHandle.Left);

            _Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Characters/Vectors/Boss Arm"), 1012, 600, false);
            _Texture.SetAllHandles(900, 494);
        }
        #endregion

        #region Update
        /// <summary>
        /// The base update runs first; resting states have no case, so the fist stays put until an
        /// action method changes the state.
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            base.Update(time, engine);

            switch (_State)
            {
                case FistState.SingleSlam:
                    UpdateSlam(engine, _SingleSlamPosition);
                    break;
                case FistState.DoubleSlam:
                    UpdateSlam(engine, _DoubleSlamPosition);
                    break;
                case FistState.TelegraphSlam:
                    UpdateTelegraphSlam(time);
                    break;
                case FistState.Raising:
                    UpdateRaise();
                    break;
                case FistState.SinglePunch:
                    UpdatePunch(engine, _SinglePunchPosition);
                    break;
                case FistState.DoublePunch:
                    UpdatePunch(engine, _DoublePunchPosition);
                    break;
                case FistState.TelegraphPunch:
                    UpdateTelegraphPunch(time);
                    break;
                case FistState.Retracting:
                    UpdateRetract();
                    break;
            }

            _HitThisUpdate = false;
        }

        /// <summary>
        /// Hand 0 single slam: distance = (20, 14), slamTime = 14 / 30 ≈ 0.467, averageSpeedX ≈
        /// 42.9. X speed starts at about 85.7 and falls linearly with X progress to 0, while Y
        /// speed rises from 25 to 35. The formulas assume the slam starts from the raised position.
        /// </summary>
        void UpdateSlam(RoseEngine engine, Vector2 targetPosition)
        {
            if (Position.Y >= targetPosition.Y)
            {
                _State = FistState.Slammed;
                _Physical.Velocity = Vector2.Zero;
                engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 1, Position);
                return;
            }

            // Exact equality holds only on the first update from rest, so the wind-up sound plays
            // once.
            if (Position == _RaisedPosition)
                engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 5);

            Vector2 travelled = Position - _RaisedPosition;
            Vector2 distance = targetPosition - _RaisedPosition;
            float slamTime = distance.Y / SlamSpeedYAvg;
            float averageSpeedX = distance.X / slamTime;

            Vector2 velocity = Vector2.Zero;
            velocity.X = MathHelper.Lerp(averageSpeedX * 2, 0, travelled.X / distance.X);
            velocity.Y = MathHelper.Lerp(SlamSpeedYMin, SlamSpeedYMax, travelled.Y / distance.Y);
            _Physical.Velocity = velocity;
        }

        /// <summary>
        /// First phase: move down at 15 toward the telegraph pose, with X speed timed to arrive
        /// together. For hand 0, distance = (10, 5), travelTime = 5 / 15 ≈ 0.33 and X speed = 30.
        /// Second phase: accelerate back up and outward until above raised height or past retracted
        /// X, then snap to Raised.
        /// </summary>
        void UpdateTelegraphSlam(int time)
        {
            if (!_Telegraphed)
            {
                if (Position.Y >= _TelegraphSlamPosition.Y)
                {
                    _Telegraphed = true;
                }
                else
                {
                    Vector2 velocity = new Vector2(0, RaiseSpeedX);
                    Vector2 distance = _TelegraphSlamPosition - _RaisedPosition;
                    float travelTime = distance.Y / velocity.Y;
                    velocity.X = distance.X / travelTime;
                    _Physical.Velocity = velocity;
                }
            }

            // Not an else, so the recoil starts in the same update that sets the flag.
            if (_Telegraphed)
            {
                // && binds tighter than ||, so each hand's X test pairs with its own hand number.
                if (_Physical.Position.Y <= _RaisedPosition.Y ||
                    (_HandNumber == 0 && Position.X < _RetractedPosition.X || _HandNumber == 1 && Position.X > _RetractedPosition.X))
                {
                    _State = FistState.Raised;
                    _Physical.Velocity = Vector2.Zero;
                    Position = _RaisedPosition;
                    return;
                }

                // At a 16 ms update, hand 0 gains (-1.6, -0.64) of velocity.
                Vector2 acceleration;
                if (_HandNumber == 0)
                    acceleration = new Vector2(-TelegraphXAcceleration, TelegraphYAcceleration) * (time / 1000f);
                else
                    acceleration = new Vector2(TelegraphXAcceleration, TelegraphYAcceleration) * (time / 1000f);

                Physical.Velocity += acceleration;
            }
        }

        /// <summary>
        /// Moves up and outward at 15 on each axis until above raised height or past retracted X,
        /// then snaps exactly onto the raised position.
        /// </summary>
        void UpdateRaise()
        {
            if (_Physical.Position.Y <= _RaisedPosition.Y ||
                (_HandNumber == 0 && Position.X < _RetractedPosition.X || _HandNumber == 1 && Position.X > _RetractedPosition.X))
            {
                _State = FistState.Raised;
                _Physical.Velocity = Vector2.Zero;
                Position = _RaisedPosition;
                return;
            }

            _Physical.Velocity = new Vector2(RaiseSpeedX, RaiseSpeedY);
            if (_HandNumber == 0)
                _Physical.Velocity.X *= -1;
        }

        /// <summary>
        /// Moves inward at 40 until reaching target X: hand 0's single punch covers 19.5 units from
        /// retracted, about 0.49 s. The impact sound plays only when the two fists meet in a double
        /// punch.
        /// </summary>
        void UpdatePunch(RoseEngine engine, Vector2 targetPosition)
        {
            if (_HandNumber == 0 && Position.X >= targetPosition.X || _HandNumber == 1 && Position.X <= targetPosition.X)
            {
                _State = FistState.Punched;
                _Physical.Velocity = Vector2.Zero;

                if (targetPosition == _DoublePunchPosition)
                    engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 1, Position);
            }
            else
            {
                if (Position == _RetractedPosition)
                    engine.World.Audio.PlaySound(RoseSoundCategory.Impact, 5);

                if (_HandNumber == 0)
                    _Physical.Velocity = new Vector2(PunchSpeed, 0);
                else
                    _Physical.Velocity = new Vector2(-PunchSpeed, 0);
            }
        }

        /// <summary>
        /// Hand 0 moves right at 15 to X -9, 6 units or 0.4 s, then accelerates outward at 100 per
        /// second squared until past retracted X, and finally snaps to Retracted.
        /// </summary>
        void UpdateTelegraphPunch(int time)
        {
            if (!_Telegraphed)
            {
                if (_HandNumber == 0 && Position.X >= _TelegraphPunchPosition.X || _HandNumber == 1 && Position.X <= _TelegraphPunchPosition.X)
                {
                    _Telegraphed = true;
                }
                else
                {
                    Vector2 velocity;
                    if (_HandNumber == 0)
                        velocity = new Vector2(RaiseSpeedX, 0);
                    else
                        velocity = new Vector2(-RaiseSpeedX, 0);
                    _Physical.Velocity = velocity;
                }
            }

            if (_Telegraphed)
            {
                if (_HandNumber == 0 && Position.X < _RetractedPosition.X || _HandNumber == 1 && Position.X > _RetractedPosition.X)
                {
                    _State = FistState.Retracted;
                    _Physical.Velocity = Vector2.Zero;
                    Position = _RetractedPosition;
                    return;
                }

                float accelerationX;
                if (_HandNumber == 0)
                    accelerationX = -TelegraphXAcceleration * (time / 1000f);
                else
                    accelerationX = TelegraphXAcceleration * (time / 1000f);

                Physical.Velocity.X += accelerationX;
            }
        }

        /// <summary>
        /// Moves horizontally outward at 15 until at or past retracted X. It ends at once if the
        /// fist is at or above raised height.
        /// </summary>
        void UpdateRetract()
        {
            if (_Physical.Position.Y <= _RaisedPosition.Y ||
                (_HandNumber == 0 && Position.X <= _RetractedPosition.X || _HandNumber == 1 && Position.X >= _RetractedPosition.X))
            {
                _State = FistState.Retracted;
                _Physical.Velocity = Vector2.Zero;
                Position = _RetractedPosition;
                return;
            }

            if (_HandNumber == 0)
                _Physical.Velocity = new Vector2(-RaiseSpeedX, 0);
            else
                _Physical.Velocity = new Vector2(RaiseSpeedX, 0);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Only sets the state; movement starts on the next Update.
        /// </summary>
        internal void Slam(bool both)
        {
            if (both)
                _State = FistState.DoubleSlam;
            else
                _State = FistState.SingleSlam;
        }

        internal void TelegraphSlam()
        {
            _State = FistState.TelegraphSlam;
            _Telegraphed = false;
        }

        /// <summary>
        /// A fist at or beyond retracted X is teleported to the raised position first, so it does
        /// not travel there.
        /// </summary>
        internal void Raise()
        {
            _State = FistState.Raising;

            if (_HandNumber == 0 && Position.X <= _RetractedPosition.X || _HandNumber == 1 && Position.X >= _RetractedPosition.X)
                Position = _RaisedPosition;
        }

        internal void Punch(bool both)
        {
            if (both)
                _State = FistState.DoublePunch;
            else
                _State = FistState.SinglePunch;
        }

        internal void TelegraphPunch()
        {
            _State = FistState.TelegraphPunch;
            _Telegraphed = false;
        }

        /// <summary>
        /// A fist at or above raised height is teleported straight to the retracted position.
        /// </summary>
        internal void Retract()
        {
            _State = FistState.Retracting;

            if (Position.Y <= _RaisedPosition.Y)
                Position = _RetractedPosition;
        }
        #endregion

        #region Collisions
        /// <summary>
        /// Players take 1 point whatever CanHurt says. Only projectiles with an owner interact, and
        /// they register a body-part hit even when the fist takes no damage.
        /// </summary>
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            if (obj is RosePlayer)
            {
                ((RosePlayer)obj).Hit(new HitPoints(1), collision.Angle(obj.Physical), engine);
                return;
            }

            if (obj is RoseProjectile)
            {
                RoseProjectile projectile = obj as RoseProjectile;
                if (projectile.Owner != null)
                {
                    projectile.HitBodyPart(collision.Angle(obj.Physical), engine);

                    if (CanHurt && !_HitThisUpdate && _InvulnerableTime <= 0)
                    {
                        Hit(projectile.Damage, engine);
                        _HitThisUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Dust starts at the bottom edge, at the right side for hand 0 and the left side for hand
        /// 1, and follows the collision normal.
        /// </summary>
        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            base.UpdateTerrainCollision(collision, engine);

            if (collision.IsFloor && RoseTerrain.TerrainVectorHasDust(collision.Floor))
            {
                Color dustColor = RoseTerrain.GetTerrainVectorColor(collision.Floor);
                Vector2 dustPosition = new Vector2(0, Physical.Bound.Bottom);

                if (_HandNumber == 0)
                    dustPosition.X = Physical.Bound.Right;
                else
                    dustPosition.X = Physical.Bound.Left;

                engine.EffectsManager.CreateDust(dustPosition, collision.Normal.Angle(), dustColor);
            }
        }
        #endregion

        #region Health
        /// <summary>
        /// Applies difficulty-adjusted damage, sets 250 of invulnerable time and flashes red.
        /// </summary>
        void Hit(HitPoints damage, RoseEngine engine)
        {
            HitPoints adjustedDamage = RoseDifficulty.AdjustDamageToEnemy(damage);
            _Health.Damage(adjustedDamage);
            _InvulnerableTime = 250;
            Visual.Flash(Color.Red, HitFlashTime);
        }

        /// <summary>
        /// Restores every value set at construction except position-derived targets; ResetHealth
        /// below restores only health.
        /// </summary>
        internal void Reset()
        {
            _Health = new HitPoints(FistHealth);
            Position = _RaisedPosition;
            _State = FistState.Raised;
            _Physical.Velocity = Vector2.Zero;
            CanHurt = false;
            _Telegraphed = false;
        }

        internal void ResetHealth()
        {
            _Health = new HitPoints(FistHealth);
        }
        #endregion
    }
}
