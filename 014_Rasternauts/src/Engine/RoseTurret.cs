using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Calranix;
using Calranix.LanviVio;
using AllaLin;
using Calranix.Action;
using RenraLor;
using Calranix.Audio;

namespace Rasternauts.Engine
{
    //Immobile, but movable and shooty-shooty-bang.
    internal abstract class RoseTurret : RoseCharacter
    {
        #region Constants

        /// <summary>
        /// CharRadius and BarrelLength are in world units; FireWeapon and FireWarning place the
        /// muzzle BarrelLength out from Position along the firing angle.
        /// </summary>
        protected const float CharRadius = 0.75f; //Gives a character size of 1.5
        protected const float BarrelLength = 1.0416666f;

        //Shared timing constants
        private const Int32 DefaultFireInterval = 1000;
        /// <summary>
        /// A zero duration means each burst is a single tick: the timer resets as soon as it drops
        /// below zero.
        /// </summary>
        private const Int32 DefaultFireDuration = 0;
        /// <summary>
        /// Over the first 500 ms of an interval burst the flame speed ramps from 0 to 1 rather than
        /// starting at full speed.
        /// </summary>
        private const Int32 FlameSlowDownTime = 500;
        private const Int32 FireWarningTime = 1000;

        //Shared rotation speed constants
        protected const Single SlowRotateSpeed = 0.25f;
        /// <summary>
        /// Each step doubles the last, so Slow, Medium, Fast and VeryFast turn 0.25, 0.5, 1 and 2
        /// circles per second.
        /// </summary>
        protected const Single MediumRotateSpeed = SlowRotateSpeed * 2f;
        protected const Single FastRotateSpeed = SlowRotateSpeed * 4f;
        protected const Single VeryFastRotateSpeed = SlowRotateSpeed * 8f;

        //Shared range constants
        protected const Single LongRange = 15f;
        protected const Single MediumRange = 10f;
        protected const Single ShortRange = 5f;
        protected const Single ExtremeRange = 25f;

        #endregion

        #region Enums

        /// <summary>
        /// Each value except Fixed and ThreeSixty becomes a half-arc either side of the
        /// orientation, so FortyFive allows 90 degrees of travel in total.
        /// </summary>
        internal enum AimDirection : int { Fixed = 0, FortyFive = 1, Sixty = 2, Ninety = 3, OneSixty = 4, ThreeSixty = 5 }
        internal enum AimMode : int { None = 0, Fixed = 1, Target = 2, Clockwise = 3, Anticlockwise = 4 }
        internal enum AimRange : int { Short = 0, Medium = 1, Long = 2, Extreme = 3 }
        internal enum AimReaction : int { None = 0, Target = 1 }
        internal enum FireMode : int { Always = 0, Ranged = 1, Targeted = 2 }
        internal enum FireType : int { None = 0, Continuous = 1, Intervals = 2 }
        internal enum RotateSpeed : int { Slow = 0, Medium = 1, Fast = 2, VeryFast = 3, Instant = 4 }

        #endregion

        #region Fields
        #region Aiming Fields

        //Aiming properties
        private Angle[] _AimLimits;
        /// <summary>
        /// Angle per second, applied as _RotateSpeed * (time / 1000); zero or less means turn
        /// instantly.
        /// </summary>
        protected Angle _RotateSpeed;
        /// <summary>
        /// Sweep target that moves steadily in Clockwise or Anticlockwise mode, separate from the
        /// barrel's actual Orientation.
        /// </summary>
        protected Angle _RotateAngle;
        protected Boolean _RotateLock;
        /// <summary>
        /// 1 clockwise, -1 anticlockwise, 0 for no sweep; Update flips it at the aim limits.
        /// </summary>
        protected Int32 _RotateDirection;
        protected AimRange _AimRange = AimRange.Medium;

        protected AimDirection _AimDirection;
        protected AimMode _AimMode;
        protected AimReaction _AimReaction;

        protected FireType _FireType;
        protected FireMode _FireMode;

        /// <summary>
        /// Squared so range checks can compare against squared distances without a square root,
        /// e.g. Medium gives 100.
        /// </summary>
        protected Single _AimRangeSquared;

        #endregion
        #region Firing Fields

        //Firing times
        protected Int32 _FireTimer;
        /// <summary>
        /// Fire timing is in milliseconds: _FireTimer counts down, and while it is negative and no
        /// further below zero than _FireDuration the turret is in its burst.
        /// </summary>
        protected Int32 _FireDuration;
        protected Int32 _FireInterval;
        protected Int32 _FireDefaultTime;
        protected Int32 _FireWarningTime;
        protected Boolean _FireWarning;

        //Weapon used
        protected RoseWeapon _Weapon;

        protected enum ActionType : int { Aim = 1, Fire = 2 }

        #endregion

        //Turret object-value actions
        private static Dictionary<Int32, ActionSequence> _Actions = new Dictionary<Int32, ActionSequence>();

        //Turret action names
        private static Dictionary<String, Int32> _ActionNames;
        #endregion

        #region Constructors

        internal RoseTurret(Angle orientation)
        {
            Physical = new PlatformObject(this);
            Physical.CollisionSupport = CollisionSupport.Object; //Turrets are static by default, but are allowed to be moved.

            //Static turrets - have no movement abilities - most basic turret.
            Orientation = _DefaultOrientation = _RotateAngle = orientation;
            _RotateLock = true; //Consider it locked by default

            // Starts as a fixed turret that never aims or fires; level data or the editor
            // overrides this through SetCharacteristics.
            SetCharacteristics(
                RotateSpeed.Medium,
                AimRange.Medium,
                AimDirection.Fixed,
                AimMode.None,
                AimReaction.None,
                FireType.None,
                FireMode.Always);

            // The arguments go in as (duration, interval, start timer), so the default gives a
            // 0 ms duration, a 1000 ms interval and a 1000 ms start.
            SetFireTiming(DefaultFireDuration, DefaultFireInterval, DefaultFireInterval);

            //Finalise
            SetAction((Int32)ActionType.Aim, 0D, false);
        }

        #endregion

        #region Level-Design Set

        //Splits characteristics so it can be selectively used by a set in Editor or from within levels.
        internal void SetCharacteristics(
            RotateSpeed rotateSpeed,
            AimRange range,
            AimDirection direction,
            AimMode mode,
            AimReaction reaction,
            FireType fireType,
            FireMode fireMode)
        {
            //Default
            _AimRange = range;

            _AimDirection = direction;

            _AimMode = mode;
            _AimReaction = reaction;
            _FireType = fireType;
            _FireMode = fireMode;

            //Set the aiming limits, depending on the aim direction.
            Angle? turretAngle;
            switch (_AimDirection)
            {
                case AimDirection.FortyFive: turretAngle = Angle.FromDegrees(45D); break;
                case AimDirection.Sixty: turretAngle = Angle.FromDegrees(60D); break;
                case AimDirection.Ninety: turretAngle = Angle.Ninety; break;
                case AimDirection.OneSixty: turretAngle = Angle.FromDegrees(160D); break;
                default: turretAngle = null; break;
            }

            // Limits are taken from the current _Orientation, so calling this after the turret has
            // turned moves the arc with it. A null array means no limit.
            _AimLimits = turretAngle == null ? null : new Angle[] { _Orientation - (Angle)turretAngle, _Orientation + (Angle)turretAngle };

            //Rotate Speed
            Single rotateSpeedMod;
            switch (rotateSpeed)
            {
                case RotateSpeed.Slow: rotateSpeedMod = SlowRotateSpeed; break;
                case RotateSpeed.Medium: rotateSpeedMod = MediumRotateSpeed; break;
                case RotateSpeed.Fast: rotateSpeedMod = FastRotateSpeed; break;
                case RotateSpeed.VeryFast: rotateSpeedMod = VeryFastRotateSpeed; break;
                case RotateSpeed.Instant: rotateSpeedMod = 0f; break;
                default: rotateSpeedMod = MediumRotateSpeed; break;
            }
            // Turns the fraction of a circle into an angle per second, e.g. Medium is 0.5 of
            // Circle.
            _RotateSpeed = (Angle)rotateSpeedMod * (Double)Angle.Circle;


            //Range Info
            switch (range)
            {
                case AimRange.Long: _AimRangeSquared = LongRange * LongRange; break;
                case AimRange.Medium: _AimRangeSquared = MediumRange * MediumRange; break;
                case AimRange.Short: _AimRangeSquared = ShortRange * ShortRange; break;
                case AimRange.Extreme: _AimRangeSquared = ExtremeRange * ExtremeRange; break;
            }

            //Aim Mode
            switch (mode)
            {
                // Only the sweep modes set a direction; Target and Fixed aim through actions
                // instead.
                case AimMode.Clockwise: _RotateDirection = 1; break;
                case AimMode.Anticlockwise: _RotateDirection = -1; break;
                default: _RotateDirection = 0; break;
            }
        }

        internal void SetFireTiming(Int32 fireDuration, Int32 fireInterval, Int32 fireDefaultTimer)
        {
            _FireDuration = fireDuration;
            _FireInterval = fireInterval;
            _FireDefaultTime = _FireTimer = fireDefaultTimer;

            // Short intervals warn halfway through, e.g. a 600 ms interval warns at 300 ms. Longer
            // ones always warn 1000 ms before the burst.
            if (_FireInterval <= DefaultFireInterval) _FireWarningTime = _FireInterval / 2;
            else _FireWarningTime = DefaultFireInterval;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Actions must be built before the derived turret loads, and ParseActionName needs
        /// _ActionNames to be filled first.
        /// </summary>
        internal static new void LoadContent(ContentManager content)
        {
            CreateActions();

            RoseStandardTurret.LoadContent(content);
        }

        #endregion

        #region Actions

        internal override Calranix.Action.ActionSequence GetAction(int actionID)
        {
            Calranix.Action.ActionSequence returnValue;
            // Unknown IDs give null rather than throwing.
            _Actions.TryGetValue(actionID, out returnValue);
            return returnValue;
        }

        private static void CreateActions()
        {
            // Cleared first so that loading content more than once does not throw on a duplicate
            // key.
            _Actions.Clear();

            //Aim
            _Actions.Add(
                (int)ActionType.Aim,
                new Calranix.Action.ActionSequence((int)ActionType.Aim, Calranix.Action.ActionMode.Continuous));

            //Fire
            _Actions.Add(
                (int)ActionType.Fire,
                new Calranix.Action.ActionSequence((int)ActionType.Fire, Calranix.Action.ActionMode.Continuous));

            //Create a dictionary of action names, based on the action types created above.
            _ActionNames = EnumExtension.GetNamesDictionary<ActionType>();
        }

        #endregion

        #region Helper Methods

        //Returns true if this rotation angle is within the aiming limit. If there is no aiming limit, this is always true.
        protected Boolean TestAngle(Angle angle)
        {
            Boolean returnValue = true;
            if (_AimLimits != null)
            {
                returnValue = angle.Between(_AimLimits[0], _AimLimits[1]);
            }
            return returnValue;
        }

        #endregion

        #region Enemy AI

        protected override void BasicAI(int time, RoseEngine engine)
        {
            base.BasicAI(time, engine);

            //Set action if the default action has finished.
            if (!_ActionSet)
            {
                if (_Action == null || _Action.CanInterrupt)
                {
                    SetAction((int)ActionType.Aim, 0d, false);
                }
            }
        }

        #endregion

        #region Streams

        //Parses an action name into an action ID. Returns 0 if no recognisable action was supplied.

        internal override int ParseActionName(string action)
        {
            Int32 returnValue;
            // An unknown name leaves the default 0, which matches no ActionType.
            _ActionNames.TryGetValue(action, out returnValue);

            return returnValue;
        }

        #endregion
        #region Script

        //Returns true if the script will be allowed to continue execution, or false if it must stop completely.
        //Any blocking should be done through actions however (since these may terminate unexpectedly.)

        internal override Boolean ExecuteScriptInstruction(int actionID, float[] vars, ref Boolean blocking)
        {
            Boolean returnValue = true;
            switch ((ActionType)actionID)
            {
                case RoseTurret.ActionType.Aim:
                    // vars[0] is read as degrees; the caller must supply at least one value.
                    returnValue = ScriptAim(Angle.FromDegrees(vars[0]), ref blocking);
                    break;
                // Fire uses the current orientation, so a script should Aim first.
                case global::Rasternauts.Engine.RoseTurret.ActionType.Fire:    //Start straight away. We've already targeted the turret with the script (with Aim)
                    SetAction(actionID, _Orientation, false);
                    returnValue = _ActionSet;
                    break;
                default:
                    returnValue = base.ExecuteScriptInstruction(actionID, vars, ref blocking);
                    break;
            }
            return returnValue;
        }

        protected Boolean ScriptAim(Angle angle, ref Boolean blocking)
        {
            // A zero difference, whether the turret is already aimed or the limits clamp it there,
            // leaves the script running without blocking.
            Angle rotate = angle.Difference(_Orientation, _AimLimits);
            if (rotate != Angle.Zero)
            {
                SetAction((Int32)ActionType.Aim, angle, false);
                blocking = true;
            }
            return true;
        }

        #endregion

        #region Update

        internal override void Update(int time, RoseEngine engine)
        {
            //Check for warnings regarding flames
            Int32 oldFireTimer = _FireTimer;
            _FireTimer -= time;

            // True for one update only, when the countdown passes the warning threshold, so the
            // warning effect fires once per cycle.
            _FireWarning = oldFireTimer > _FireWarningTime && _FireTimer <= _FireWarningTime; //Set at the moment the timer crosses _FireWarningTime

            //Check if turret is ready to fire a second time.
            if (_FireTimer < 0 && Math.Abs(_FireTimer) > _FireDuration)
            {
                // The time by which the timer overshot the end of the burst is kept, e.g. if the
                // timer is 50 ms past the end of the burst, the next countdown starts 50 ms short,
                // so the cycle does not drift.
                _FireTimer += _FireDuration + _FireInterval;    //Carry over the overdrawn time.
            }

            //Rotation
            if (_RotateDirection != 0) //If it is not set to fixed, then rotate towards the rotation destination.
            {
                Angle rotation;
                // An instant turret moves a whole circle in one step, so any target is reached at
                // once.
                if ((Single)_RotateSpeed > 0f) rotation = _RotateSpeed * (time / 1000f); //Rotation amount
                else rotation = Angle.Circle; //Instant

                //Check against rotation destination.
                if (_RotateDirection == _RotateAngle.GetRotationalDirection(_Orientation) &&
                    Math.Abs((Single)_RotateAngle.Difference(_Orientation, null)) <= (Single)rotation)
                {
                    _RotateLock = true; //Lock rotation, since we've already aimed
                }

                //Check against aiming limit.
                if (_AimLimits != null)
                {
                    Angle limit;
                    // Distance left to the limit in the current sweep direction.
                    if (_RotateDirection == 1) limit = (Angle)Math.Abs((Single)_RotateAngle.Difference(_AimLimits[1], null));
                    else limit = (Angle)Math.Abs((Single)_RotateAngle.Difference(_AimLimits[0], null));

                    if ((Single)limit < (Single)rotation) //If we rotate past the limit, we need to go the other way.
                    {
                        // Bounce: the amount past the limit is reflected back, e.g. with a limit
                        // of 0.1 and a step of 0.3, the turret moves 0.1 to the limit and then 0.2
                        // back.
                        rotation = limit - (rotation - limit);
                        _RotateDirection -= _RotateDirection * 2; //Flip between 1 and -1.
                    }
                }

                //Apply rotation.
                _RotateAngle += rotation * _RotateDirection;
            }
            base.Update(time, engine);

            UpdateWeapon(time, engine);
        }

        internal override void UpdateAction(int time, RoseEngine engine)
        {
            if (_Action != null)
            {
                _Action.Update(time);
                if (_Action.State == ActionState.Running)
                {
                    switch ((ActionType)_Action.ID)
                    {
                        case RoseTurret.ActionType.Aim:
                            ActionAim(engine, time, _Action.Angle);
                            break;
                        case global::Rasternauts.Engine.RoseTurret.ActionType.Fire:
                            ActionFire(engine, time, _Action.Angle);
                            break;
                    }
                }
            }
            base.UpdateAction(time, engine);
        }

        #endregion

        #region Action Methods

        protected void ActionAim(RoseEngine engine, Int32 time, Angle angle)
        {
            if (_AimDirection != AimDirection.Fixed)
            {
                // Difference is given the limits so the turn stays within the allowed arc.
                Angle turningAngle = angle.Difference(_Orientation, _AimLimits);
                if ((Single)_RotateSpeed > 0f)
                {
                    Angle rotate = _RotateSpeed * (time / 1000f);
                    // The turn is clamped to one frame's rotation in either direction, keeping its
                    // sign.
                    if (turningAngle < Angle.Zero)
                    {
                        rotate *= -1D;
                        if (turningAngle < rotate) turningAngle = rotate;
                    }
                    else if (turningAngle > rotate) turningAngle = rotate;
                }
                Orientation = _Orientation + turningAngle;
            }
            // Only flame weapons fired in interval bursts show a warning. _Weapon must not be null
            // here.
            if (_FireType == FireType.Intervals && _Weapon.IsFlame && _FireWarning)
            {
                FireWarning(engine, _Orientation);
            }
        }

        protected void ActionFire(RoseEngine engine, Int32 time, Angle angle)
        {
            ActionAim(engine, time, angle);
            FireWeapon(engine, _Orientation);
        }

        #endregion
        #region Weapon Methods

        protected void UpdateWeapon(Int32 time, RoseEngine engine)
        {
            if (_Weapon != null && _Action != null)
            {
                // The weapon is told whether the Fire action is current so it can run its own
                // firing state.
                _Weapon.Update(time, _Action.ID == (Int32)ActionType.Fire);
            }
        }

        protected void FireWeapon(RoseEngine engine, Angle angle)
        {
            if (_Weapon != null)
            {
                //Update the flame timing modifier if we're waiting to start firing. _FireTimer will be negative at the time.
                if (_FireTimer < 0 && _FireType == FireType.Intervals)
                {
                    // Time elapsed in the current burst, from 0 up to _FireDuration.
                    Int32 overDrawn = Math.Abs(_FireTimer);
                    if (overDrawn >= 0 && overDrawn < FlameSlowDownTime)
                    {
                        //Slow up to start position. Careful here :)
                        _Weapon.SetFlameSpeedModifier(overDrawn / (Single)FlameSlowDownTime);
                    }
                    else _Weapon.SetFlameSpeedModifier(1f);
                }
                else _Weapon.SetFlameSpeedModifier(1f);

                //Obtain barrel position, then fire this sucker.
                Vector2 position = VectorExtensions.CreateMagnitude(BarrelLength, angle);
                position += this.Position;

                _Weapon.Fire(engine, position, angle, this, false);
            }
        }

        protected void FireWarning(RoseEngine engine, Angle angle)
        {
            Vector2 position = VectorExtensions.CreateMagnitude(BarrelLength, angle);
            position += this.Position;

            // The warning uses the colour of the weapon's firing effect so it matches the coming
            // flame.
            engine.EffectsManager.CreateFlameWarning(position, angle, _Weapon.WeaponFiring.Color);
        }

        #endregion

        #region Hit

        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            //First pass hit stuff into base.
            base.Hit(damage, angle, engine);

            //Check for death
            if (_Health.IsDead)
            {
                //Pass a kill signal to whatever else is managing all the objects.
                Kill(engine, 1, angle, CharacterDefeated.Explode | CharacterDefeated.DropTokens);
            }
        }

        #endregion
        #region Reset

        internal override void Reset()
        {
            base.Reset();

            SetAction((Int32)ActionType.Aim, 0D, false);
            // The timer is restored to its starting value so a reset turret keeps its first-shot
            // delay.
            _FireTimer = this._FireDefaultTime;
        }

        #endregion
    }
}
