/*
 * Runs one eye of a boss as a small state machine (Normal, Vulnerable, Hurt, Dead) that picks the
 * lid animation and colours. The eye has two visuals. _Eye is the lid sprite, which UpdatePosition
 * places relative to a position the caller supplies. _Visual holds the eyeball sprite and a fire
 * emitter, which Update keeps one unit from the lid toward the player. While Vulnerable, the eye
 * fires at the player on a timer and is the only state in which projectiles damage it. When its
 * health runs out it raises NewlyHurt for the caller to read instead of changing state itself.
 * LoadContent must run before any eye is constructed.
 */
using System;
using Calranix;
using Calranix.LanviVio;
using RenraLor;
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts.Engine
{
    internal class RoseBossEye : RoseBossPart
    {
        /// <summary>
        /// Values start at 1 and are cast to int as animation ids for the lid sprite.
        /// </summary>
        internal enum EyeAnim
        {
            Open = 1,
            Angry,
            Bruised,
            Blink,
            Hurt,
            BruiseBlink
        }

        internal enum EyeState
        {
            Normal = 0,
            Vulnerable,
            Hurt,
            Dead,
        }

        /// <summary>
        /// 15/16 = 0.9375, the radius of the shared bounding circle made in LoadContent.
        /// </summary>
        private const float EyeRadius = 15f / 16f;
        private const float EmitterRadius = 0.703125f;

        /// <summary>
        /// UpdatePosition adds (_XOffset, EyeYOffset) to the given position; EyeballOffset is how
        /// far the eyeball sits from the lid centre toward the player.
        /// </summary>
        private const float EyeYOffset = 10.5f;
        private const float EyeballOffset = 1f;

        private const int EyeHealth = 15;
        /// <summary>
        /// Time between fireballs while Vulnerable, counted down by Update's time argument in the
        /// same units.
        /// </summary>
        private const int FireballTime = 2000;
        private const float FireballSpeed = 10f;
        private const float FireballLength = 6f;
        private const float FireballRadius = 6f;

        /// <summary>
        /// These are shared by all eyes and null until LoadContent runs. The constructor reads all
        /// three, so every eye uses the same BoundingCircle instance.
        /// </summary>
        private static AnimTexture _Texture;
        private static AnimTexture _EyeTexture;
        private static BoundingCircle _BoundArea;

        private EyeState _State;

        private Composite<Sprite> _Eye;
        private float _XOffset;

        /// <summary>
        /// Countdown to the next fireball; it is only decremented while Vulnerable.
        /// </summary>
        private int _Timer;

        /// <summary>
        /// Set by Hit when health runs out and cleared by SetVulnerable; the eye never acts on it
        /// itself.
        /// </summary>
        private bool _NewlyHurt;

        #region Properties

        internal bool NewlyHurt { get { return _NewlyHurt; } }

        internal Sprite Eye { get { return _Eye[0]; } }
        /// <summary>
        /// Both properties depend on the order in which the constructor adds children to _Visual:
        /// index 0 is the eyeball sprite and index 1 the emitter.
        /// </summary>
        internal Sprite Eyeball { get { return (Sprite)((Composite<LanviVioObject>)_Visual)[0]; } }
        internal Emitter Emitter { get { return (Emitter)((Composite<LanviVioObject>)_Visual)[1]; } }

        #endregion

        internal RoseBossEye(float xOffset)
            : base()
        {
            _Physical = new MovingPlatformObject(this);
            _Physical.BoundingArea = _BoundArea;
            _Physical.CollisionSupport = CollisionSupport.Object;
            _Physical.UseGravity = false;

            Color color = new Color(0, 180, 255);

            Composite<LanviVioObject> composite = new Composite<LanviVioObject>(2);
            composite.AddObject(new Sprite(_Texture, 0));
            composite.AddObject(RoseParticle.CreateEmitter(Vector2.Zero,
                EmitterType.Sun, ParticleType.Fire, 1f, Angle.Zero, color * 0.5f, EmitterRadius));

            composite.Color = color;
            composite.Z = 120;
            _Visual = composite;

            _Visual.Mode = LanviVioObject.RenderMode.Object;

            _Eye = new CompositeSprite(_EyeTexture, Microsoft.Xna.Framework.Graphics.BlendState.Additive, Microsoft.Xna.Framework.Graphics.SamplerState.LinearWrap);

            // An eye on the positive x side has its lid rotated 180 degrees; eyes at zero or
            // negative offset keep the default orientation.
            if (xOffset > 0f)
                Eye.Orientation = Angle.FromDegrees(180d);

            Eye.SetAnimation((int)EyeAnim.Open, false, 0);
            _Eye.Mode = LanviVioObject.RenderMode.Object;

            _XOffset = xOffset;

            _State = EyeState.Normal;
            // Health starts at 15 hit points; Hit scales incoming damage by difficulty.
            _Health = new HitPoints(EyeHealth);
        }

        internal static void LoadContent(ContentManager content)
        {
            _BoundArea = new BoundingCircle(EyeRadius);

            _Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Characters/Vectors/Generator"), 128, 128, false);
            _Texture.SetAllHandles(64f, 64f);

            _EyeTexture = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/boss eye.anim"),
                content.Load<Texture2D>("Graphics/Characters/Vectors/Boss Eye"));
        }

        internal void SetState(EyeState state)
        {
            _State = state;
            SetColor();
        }

        internal void SetVulnerable()
        {
            // A dead eye keeps its state and timer, but NewlyHurt is cleared either way, so this
            // call consumes the death signal.
            if (!_Health.IsDead)
            {
                SetState(EyeState.Vulnerable);
                // A full reset means the first fireball comes one whole FireballTime after the eye
                // becomes vulnerable.
                _Timer = FireballTime;
            }

            _NewlyHurt = false;
        }

        internal void SetNormal()
        {
            // Hurt is read from the base class: an eye flagged hurt goes to Dead instead of back
            // to Normal.
            if (!Hurt)
                SetState(EyeState.Normal);
            else
                SetState(EyeState.Dead);
        }

        internal void SetHurt()
        {
            SetState(EyeState.Hurt);
        }

        internal void ResetHealth()
        {
            _Health = new HitPoints(EyeHealth);
        }

        internal void UpdatePosition(Vector2 position)
        {
            _Eye.Position = position + new Vector2(_XOffset, EyeYOffset);
        }

        private void UpdateEyeballPosition(RoseEngine engine)
        {
            // The eyeball is placed exactly EyeballOffset (1 unit) from the lid centre on the line
            // to the player's bound centre, using the lid position from the last UpdatePosition.
            Angle angle = _Eye.Position.AngleAToB(engine.Player.Physical.Bound.Centre);
            Vector2 vector = VectorExtensions.CreateMagnitude(EyeballOffset, angle);

            Position = _Eye.Position + vector;
        }

        internal void SetColor()
        {
            // Hurt has no case, so entering Hurt keeps the previous colours; Dead only darkens the
            // lid and leaves the eyeball and emitter colours as they were.
            switch (_State)
            {
                case EyeState.Normal:
                    Emitter.Color = Eyeball.Color = new Color(0, 180, 255);
                    _Eye.Color = new Color(0, 180, 255);
                    break;

                case EyeState.Vulnerable:
                    // Vulnerable turns the eyeball and emitter orange while the lid stays blue;
                    // fireballs copy this eyeball colour, and the death explosion uses the same
                    // orange.
                    Emitter.Color = Eyeball.Color = new Color(255, 180, 0);
                    _Eye.Color = new Color(0, 180, 255);
                    break;

                case EyeState.Dead:
                    _Eye.Color = new Color(0, 60, 120);
                    break;
            }
        }

        internal void Blink()
        {
            // Any state other than Dead uses the normal blink. The blink is only started here;
            // UpdateAnimation stops reapplying the state animation until it ends.
            if (_State != EyeState.Dead)
                Eye.SetAnimation((int)EyeAnim.Blink, false, 0);
            else
                Eye.SetAnimation((int)EyeAnim.BruiseBlink, false, 0);
        }

        internal override void Update(int time, RoseEngine engine)
        {
            // The base update runs first, then the lid animation and eyeball placement, and the
            // fireball timer last.
            base.Update(time, engine);

            UpdateAnimation();
            UpdateEyeballPosition(engine);

            if (_State == EyeState.Vulnerable)
            {
                // Example: with a time of 16 per call, the 2000 countdown fires on the 125th call;
                // any overshoot below zero is lost when the timer is reset to 2000.
                _Timer -= time;
                if (_Timer <= 0)
                {
                    Angle angle = _Eye.Position.AngleAToB(engine.Player.Physical.Bound.Centre);
                    RoseProjectile p = RoseProjectile.Get(WeaponGroup.Vector, _Eye.Position, angle, FireballSpeed,
                        FireballLength, FireballRadius, new HitPoints(1f), RoseProjectile.Behaviour.None, null);
                    // Get can return null; then no shot is fired, but the timer is still reset, so
                    // the next try comes a full interval later.
                    if (p != null)
                    {
                        ((MovingPlatformObject)p.Physical).UseGravity = false;
                        // Fireballs fly straight without gravity, vanish on contact and take the
                        // eyeball's current colour.
                        p.DestroyOnContact = true;
                        p.Color = Eyeball.Color;
                        p.FlameSpark = true;

                        engine.ObjectManager.AddProjectile(p);
                        engine.World.Audio.PlaySound(RoseSoundCategory.Weapon, 4, _Eye.Position); // Fireball
                    }

                    _Timer = FireballTime;
                }
            }
        }

        private void UpdateAnimation()
        {
            // update stays true unless a blink is running; in that case the state animation is not
            // reapplied, so the blink can finish.
            bool update = true;

            if (Eye.AnimationRunning)
            {
                if (Eye.AnimationId == (int)EyeAnim.Blink)
                {
                    // During frames 1 to 5 of a blink the eyeball is hidden and the emitter
                    // paused; on frame 0 and after frame 5 both are shown again.
                    if (Eye.AnimationFrame >= 1 && Eye.AnimationFrame <= 5)
                        Eyeball.Hidden = Emitter.Paused = true;
                    else
                        Eyeball.Hidden = Emitter.Paused = false;

                    update = false;
                }
                else if (Eye.AnimationId == (int)EyeAnim.BruiseBlink)
                {
                    // A bruised blink keeps the eyeball hidden for its whole run.
                    Eyeball.Hidden = Emitter.Paused = true;
                    update = false;
                }
            }

            if (update)
            {
                // This runs on every update when no blink is playing, so the animation and eyeball
                // visibility follow _State; Hurt and Dead hide the eyeball and pause the emitter.
                switch (_State)
                {
                    case EyeState.Normal:
                        Eye.SetAnimation((int)EyeAnim.Open, false, 0);
                        Eyeball.Hidden = Emitter.Paused = false;
                        break;

                    case EyeState.Vulnerable:
                        Eye.SetAnimation((int)EyeAnim.Angry, false, 0);
                        Eyeball.Hidden = Emitter.Paused = false;
                        break;

                    case EyeState.Dead:
                        Eye.SetAnimation((int)EyeAnim.Bruised, false, 0);
                        Eyeball.Hidden = Emitter.Paused = true;
                        break;

                    case EyeState.Hurt:
                        Eye.SetAnimation((int)EyeAnim.Hurt, false, 0);
                        Eyeball.Hidden = Emitter.Paused = true;
                        break;
                }
            }
        }

        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            // Only projectiles can hurt the eye, and only while it is Vulnerable; in every other
            // state this handler has no effect.
            if (_State == EyeState.Vulnerable && obj is RoseProjectile)
            {
                RoseProjectile projectile = obj as RoseProjectile;
                // Projectiles without an owner are ignored entirely.
                if (projectile.Owner != null)
                {
                    // The projectile reacts to the hit even inside the invulnerability window;
                    // only the damage is skipped then.
                    projectile.HitBodyPart(collision.Angle(obj.Physical), engine);

                    if (_InvulnerableTime <= 0)
                        Hit(projectile.Damage, engine);
                }
            }
        }

        private void Hit(HitPoints damage, RoseEngine engine)
        {
            // Damage is scaled by the current difficulty before it is taken from the eye's hit
            // points.
            HitPoints adjustedDamage = RoseDifficulty.AdjustDamageToEnemy(damage);
            _Health.Damage(adjustedDamage);

            // This opens a 250-unit window during which UpdateObjectCollision deals no further
            // damage.
            _InvulnerableTime = 250;
            Visual.Flash(Color.Red, HitFlashTime);

            // Death does not change _State here; NewlyHurt is raised for the caller to act on.
            if (_Health.IsDead)
            {
                _NewlyHurt = true;
                engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Medium, Physical.Bound.Centre, new Color(255, 180, 0), true);
            }
        }

        internal void Reset()
        {
            // Restores the state, health and open lid and unpauses the emitter; _NewlyHurt and
            // _Timer keep their values.
            SetState(EyeState.Normal);
            _Health = new HitPoints(EyeHealth);

            Eye.SetAnimation((int)EyeAnim.Open, false, 0);
            Eye.DefaultFrame = 0;

            Composite<LanviVioObject> composite = (Composite<LanviVioObject>)_Visual;
            Emitter emitter = (Emitter)composite[1];
            emitter.Paused = false;
        }

        /// <summary>
        /// _Eye is a separate visual from _Visual, so it is added to the world here.
        /// </summary>
        internal override void AddToWorld(RoseWorld world)
        {
            base.AddToWorld(world);
            world.AddVisual(_Eye);
        }
    }
}
