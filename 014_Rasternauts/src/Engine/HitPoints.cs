/*
 * Holds a health amount in scaled units, where each whole hit point counts as ten, plus an
 * invincible flag that blocks both damage and death. Values change in place by boosting, damaging
 * or scaling, and are compared by stored value only.
 */
using System;
namespace Rasternauts.Engine
{
    internal struct HitPoints
    {
        public const Single HitPointValue = 10;
        private Single _Value;
        private Boolean _Invincible;

        /// <summary>
        /// Stores 10 with the flag set, and because equality ignores the flag it compares equal to
        /// new HitPoints(1).
        /// </summary>
        public static HitPoints Invincible { get { return new HitPoints(1){_Invincible = true}; } }
        public static HitPoints Dead { get { return new HitPoints(0); } }
        public static HitPoints None { get { return HitPoints.Dead; } }
        public static HitPoints HP { get { return new HitPoints(HitPointValue); } }
        
        public Boolean IsDead { get { return _Value <= 0 && !_Invincible; } }
        public Single Value { get{ return _Value; } }

        public HitPoints(Single hitPoints)
        {
            // Input is in whole hit points, so new HitPoints(3) stores 30 and HP stores 100.
            _Value = HitPointValue * hitPoints;
            _Invincible = false;
        }

        public void Boost(HitPoints boost, HitPoints maxHealth)
        {
            if (boost.Value > 0)
            {
                _Value +=  boost.Value;
                // Clamps to the maximum's stored value: 90 plus a boost of 30 against a max of 100
                // gives 100.
                if (_Value > maxHealth.Value)
                    _Value = maxHealth.Value; 
            }
        }

        public void Boost(HitPoints boost)
        {
            if (boost.Value < 0)
                _Value += boost.Value;
        }

        public void Damage(HitPoints damage)
        {
            if (damage.Value > 0 && !_Invincible)
                _Value -= damage.Value;
        }

        public Single ProportionalToMax(Single maxHitPoints)
        {
            // The maximum is given in whole hit points and is scaled here, so a value of 50 with a
            // max of 10 gives 50 / 100 = 0.5.
            return _Value / (maxHitPoints * HitPointValue);
        }
                
        public static HitPoints operator*(HitPoints health, double factor)
        {
            if (health.Value > 0)
                return new HitPoints(0) { _Value = (Single)(health._Value * factor) };
            return health;
        }

        public static Boolean operator==(HitPoints hp1, HitPoints hp2)
        {
            return hp1.Value == hp2.Value;
        }

        public static Boolean operator!=(HitPoints hp1, HitPoints hp2)
        {
            return hp1.Value != hp2.Value;
        }

        public override bool Equals(object obj)
        {
            return this == (HitPoints)obj;
        }

        public override int GetHashCode()
        {
            return (Int32)Value;
        }
    }
}
