/*
 * Holds weapon firing tables for two groups, loaded once from content, and the live firing state
 * of one weapon. LoadContent must run before any RoseWeapon is built, because the constructor and
 * every property index the static table by group, type and upgrade level. Each frame, Update
 * counts down the fire and kick timers and refills the shot count while the trigger is up. Fire
 * reads the current level's firing data, scales it by the active modifier and spawns one
 * projectile per bullet. It then plays the weapon sound and restarts the timers. Token totals
 * choose the upgrade level, which is clamped between a minimum fixed at construction and the
 * highest defined level.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using AllaLin;

using ContentDataTypes;

namespace Rasternauts.Engine
{
    // Internal weapon types
    //
    class RoseWeapon
    {
        internal const string GraphicsPath = "Weapons/";
        internal const string VectorConfigPath = @"Data/Weapons/Vector Weapons";
        internal const string RasterConfigPath = @"Data/Weapons/Raster Weapons";
        internal const int TokensPerLevel = 10;

        // Bullets start as random positions squashed across the end of the weapon.
        //
        internal const float MaxMuzzleVariance = 0.1f;

        // Wepon kick back
        //
        private const int MaxKickTime = 100;

        // Flame weapon modifier
        // smaller number == bullets are shorter
        //
        private const float MinFlameSpeedModifier = 0.1f;

        /// <summary>
        /// How many shots before the weapon reaches its max speed
        /// </summary>
        private const int FlameSlowDownShots = 10;

        /// <summary>
        /// The first index is the weapon group cast to int: LoadContent fills slot 0 from the
        /// vector config and slot 1 from the raster config. The second index is the weapon type.
        /// </summary>
        private static RoseWeaponType[][] _WeaponTypes;

        // Current firing characteristics for this weapon
        //
        private int _Type;
        private WeaponGroup _Group;

        /// <summary>
        /// _AmmoLevel is set together with _UpgradeLevel in SetUpgradeLevel and adds to the
        /// ricochet, shrapnel and pierce counts. Reset leaves it unchanged.
        /// </summary>
        private int _UpgradeLevel;
        private int _AmmoLevel;
        /// <summary>
        /// This is the lowest level this weapon can drop to; it is set once in the constructor.
        /// </summary>
        private int _MinimumUpgrade;

        /// <summary>
        /// _FireTimer counts down by the time passed to Update, and Fire only shoots once it
        /// reaches 0 or less. A negative _ShotsReady means unlimited shots, because Fire only
        /// decrements it while it is positive. A _ShotsReady of 0 blocks firing until Update
        /// refills it.
        /// </summary>
        private int _FireTimer;
        private int _ShotsReady;
        private int _KickTimer;

        public bool AlwaysFocusBullets;
        public bool ForceFlameSpark;

        internal RoseWeaponModifier Modifier;
        private RoseWeaponModifier _DefaultModifier;

        // Upgrade level, as defined in the weapon's xml definition
        //
        internal int UpgradeLevel
        {
            get { return this._UpgradeLevel; }
        }

        // Highest usable level, as defined in the weapon's xml definition
        //
        internal int MaxLevel
        {
            // A type with a single level gives 0.
            get { return RoseWeapon._WeaponTypes[(int)this._Group][this._Type].Levels - 1; }
        }

        // Weapon type, key for the weapon's xml definition
        //
        internal int Type
        {
            get { return this._Type; }
        }

        internal RoseWeaponFiring WeaponFiring
        {
            get { return RoseWeapon._WeaponTypes[(int)this._Group][this._Type][this._UpgradeLevel]; }
        }

        internal int ShotsReady
        {
            get { return this._ShotsReady; }
        }

        internal bool Kicking
        {
            get { return this._KickTimer > 0; }
        }

        internal bool IsFlame
        {
            get { return this.Modifier != null && this.Modifier.Behaviour == RoseProjectile.Behaviour.Flame; }
        }

        /// <summary>
        /// This is applied only in unlimited-shot mode, when _ShotsReady is negative.
        /// </summary>
        private float _FlameSpeedModifier = 1f;

        /// <summary>
        /// SetType calls Reset while _MinimumUpgrade is still 0, so SetUpgradeLevel then clamps the
        /// requested level to 0..MaxLevel. That result becomes the permanent minimum.
        /// </summary>
        internal RoseWeapon(WeaponGroup group, int type, int upgradeLevel = 0)
        {
            this._Group = group;
            this.SetType(type);
            this.SetUpgradeLevel(upgradeLevel);
            this._MinimumUpgrade = this._UpgradeLevel;

            this.Modifier = this._DefaultModifier = RoseWeaponModifier.GetModifier(RoseWeapon._WeaponTypes[(int)this._Group][this._Type].WeaponMod);
        }

        internal void SetType(int type)
        {
            // An out-of-range type falls back to type 0 instead of throwing.
            if (type >= 0 && type < RoseWeapon._WeaponTypes[(int)this._Group].Length)
            {
                this._Type = type;
            }
            else
            {
                this._Type = 0;
            }

            this.Modifier = this._DefaultModifier = RoseWeaponModifier.GetModifier(RoseWeapon._WeaponTypes[(int)this._Group][this._Type].WeaponMod);

            // Changing type reapplies the level, shot count and default modifier, because the new
            // type's table may differ.
            this.Reset();
        }

        internal static void LoadContent(ContentManager content)
        {
            WeaponData[] data = content.Load<WeaponData[]>(RoseWeapon.VectorConfigPath);
            WeaponData[] rasterData = content.Load<WeaponData[]>(RoseWeapon.RasterConfigPath);

            RoseWeapon._WeaponTypes = new RoseWeaponType[2][];

            RoseWeapon._WeaponTypes[0] = new RoseWeaponType[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                RoseWeapon._WeaponTypes[0][i] = RoseWeaponType.Load(data[i]);
            }

            RoseWeapon._WeaponTypes[1] = new RoseWeaponType[rasterData.Length];
            for (int i = 0; i < rasterData.Length; i++)
            {
                RoseWeapon._WeaponTypes[1][i] = RoseWeaponType.Load(rasterData[i]);
            }

            // The modifier and projectile content load after the weapon tables.
            Engine.RoseWeaponModifier.LoadContent(content);
            Engine.RoseProjectile.LoadContent(content);
        }

        #region Overloads
        /// <summary>
        /// While the trigger is released, the shot count refills to the level's FireLimit. Holding
        /// fire with a FireLimit of 5 allows 5 shots, then nothing until release.
        /// </summary>
        internal void Update(int time, bool firing)
        {
            if (!firing)
            {
                this._ShotsReady = this.WeaponFiring.FireLimit;
            }

            if (this._FireTimer > 0)
            {
                this._FireTimer -= time;
            }

            if (this._KickTimer > 0)
            {
                this._KickTimer -= time;
            }
        }

        internal void SetFlameSpeedModifier(float modifier)
        {
            // A requested 0.05 is raised to 0.1, so flame bullets never stop entirely.
            this._FlameSpeedModifier = Math.Max(modifier, RoseWeapon.MinFlameSpeedModifier);
        }

        /// <summary>
        /// Fire the weapon
        /// </summary>
        /// <param name="engine">Current game engine</param>
        /// <param name="muzzlePosition">Muzzle position in the world</param>
        /// <param name="angle">Direction of the bullets</param>
        /// <param name="owner">Who fired weapon</param>
        /// <returns>Flag for if the weapon fired or not</returns>
        internal bool Fire(RoseEngine engine, Vector2 muzzlePosition, Angle angle, RoseCharacter owner, bool gravity = false)
        {
            bool fired = false;
            if (this._FireTimer <= 0 && this._ShotsReady != 0)
            {
                fired = true;

                Vector2 start;
                Vector2 addition;
                float randomMuzzleVariance;
                // Only raster weapons jitter the muzzle, by up to 0.1 either way; vector bullets
                // always start on the muzzle line.
                if (this._Group == WeaponGroup.Raster)
                {
                    randomMuzzleVariance = RandomNumber.Float(-RoseWeapon.MaxMuzzleVariance, RoseWeapon.MaxMuzzleVariance);
                }
                else
                {
                    randomMuzzleVariance = 0f;
                }

                // With several bullets, the first starts SpacingStart (plus jitter) toward angle +
                // Up, and each next one steps Spacing toward angle + Down. This lines them up
                // across the muzzle.
                if (this.WeaponFiring.Bullets > 1)
                {
                    start = muzzlePosition + VectorExtensions.CreateMagnitude(this.WeaponFiring.SpacingStart + randomMuzzleVariance, angle + Angle.Up);
                    addition = VectorExtensions.CreateMagnitude(this.WeaponFiring.Spacing, angle + Angle.Down);
                }
                else
                {
                    start = muzzlePosition + VectorExtensions.CreateMagnitude(randomMuzzleVariance, angle + Angle.Up);
                    addition = Vector2.Zero;
                }

                for (int i = 0; i < this.WeaponFiring.Bullets; i++)
                {
                    Vector2 pos = start + addition * i;
                    // Each bullet's angle spans from -Spread in SpreadIncrement steps. With Spread
                    // 10, an increment of 10 and 3 bullets, the offsets are -10, 0 and +10.
                    Angle ang = angle - this.WeaponFiring.Spread + (this.WeaponFiring.SpreadIncrement * i);
                    float speed = this.WeaponFiring.Speed;
                    float length = this.WeaponFiring.Length;
                    float radius = this.WeaponFiring.Radius;
                    HitPoints damage = this.WeaponFiring.Damage;
                    RoseProjectile.Impact impact = RoseProjectile.Impact.None;
                    RoseProjectile.Behaviour behaviour = RoseProjectile.Behaviour.None;

                    // Modify values based on the weapon modifier
                    //
                    if (this.Modifier != null)
                    {
                        speed *= this.Modifier.Speed;
                        length *= this.Modifier.Length;
                        radius *= this.Modifier.Radius;
                        damage *= this.Modifier.Damage;
                        impact = this.Modifier.Impact;
                        behaviour = this.Modifier.Behaviour;

                        // In unlimited mode the flame speed factor applies. With 0 < _ShotsReady <
                        // 10, speed scales by _ShotsReady / 10, so 4 shots left gives 0.4. At 10
                        // or more, speed is unchanged.
                        if (behaviour == RoseProjectile.Behaviour.Flame)
                        {
                            // Unlimited shoting mode
                            //
                            if (this._ShotsReady < 0)
                            {
                                speed *= this._FlameSpeedModifier;
                            }
                            else if (this._ShotsReady > 0 && this._ShotsReady < RoseWeapon.FlameSlowDownShots)
                            {
                                speed *= (this._ShotsReady / (float)RoseWeapon.FlameSlowDownShots);
                            }
                        }
                    }

                    RoseProjectile bullet = RoseProjectile.Get(this._Group,
                        pos, ang, speed,
                        length, radius, damage,
                        behaviour, owner);

                    // A null from RoseProjectile.Get skips only this bullet; the sound and timers
                    // below still run.
                    if (bullet != null)
                    {
                        ((RenraLor.MovingPlatformObject)bullet.Physical).UseGravity = gravity;

                        // The impact count grows with ammo level. At ammo level 2, ricochet and
                        // pierce get 3 and shrapnel gets 4. Other impacts are left unset.
                        switch (impact)
                        {
                            case RoseProjectile.Impact.Ricochet:
                                bullet.SetImpact(impact, 1 + this._AmmoLevel);
                                break;
                            case RoseProjectile.Impact.Shrapnel:
                                bullet.SetImpact(impact, 2 + this._AmmoLevel);
                                break;
                            case RoseProjectile.Impact.Pierce:
                                bullet.SetImpact(impact, 1 + this._AmmoLevel);
                                break;
                        }

                        bullet.Color = this.WeaponFiring.Color;

                        if (this.AlwaysFocusBullets)
                        {
                            bullet.Physical.FocusRules = RenraLor.FocusRules.AlwaysInFocus;
                        }

                        if (this.ForceFlameSpark)
                        {
                            bullet.FlameSpark = true;
                        }

                        engine.ObjectManager.AddProjectile(bullet);
                    }
                }

                // Sound the pew pew pew
                //
                int sfx = RoseWeapon._WeaponTypes[(int)this._Group][this._Type].SfxId;
                // The sound plays once per shot, however many bullets it has.
                engine.World.Audio.PlaySound(RoseSoundCategory.Weapon, sfx, muzzlePosition);

                // The kick lasts as long as the fire delay, but never more than 100. A FireRate of
                // 250 gives a kick of 100.
                this._FireTimer = this.WeaponFiring.FireRate;

                if (this._ShotsReady > 0)
                {
                    this._ShotsReady--;
                }

                // Cap kickback
                //
                this._KickTimer = Math.Min(this.WeaponFiring.FireRate, RoseWeapon.MaxKickTime);
            }

            return fired;
        }

        internal void SetUpgradeLevel(int level)
        {
            // The level is clamped with the minimum first, then MaxLevel. With a minimum of 1 and
            // a max of 4, 7 becomes 4 and 0 becomes 1. If the minimum exceeds MaxLevel, MaxLevel
            // wins.
            this._AmmoLevel = this._UpgradeLevel = Math.Min(Math.Max(level, this._MinimumUpgrade), this.MaxLevel);
            this._ShotsReady = this.WeaponFiring.FireLimit;
        }

        /// <summary>
        /// Searches down from MaxLevel for the first level whose Tokens cost is no more than the
        /// given tokens. Level 0 is taken without checking. With costs 0, 10, 20 and 30, 15 tokens
        /// gives level 1.
        /// </summary>
        internal void CalculateUpgradeLevel(int tokens)
        {
            bool foundMatch = false;
            int level = this.MaxLevel;

            while (!foundMatch && level > 0)
            {
                if (_WeaponTypes[(int)this._Group][this._Type][level].Tokens <= tokens)
                {
                    foundMatch = true;
                }
                else
                {
                    level--;
                }
            }

            this.SetUpgradeLevel(level);
        }

        /// <summary>
        /// Returns to the minimum level, refills shots, restores the type's default modifier and
        /// clears the kick and flame factors. _FireTimer and _AmmoLevel are left as they are.
        /// </summary>
        internal void Reset()
        {
            this._UpgradeLevel = Math.Min(this._MinimumUpgrade, this.MaxLevel);
            this._ShotsReady = this.WeaponFiring.FireLimit;
            this.Modifier = this._DefaultModifier;
            this._KickTimer = 0;
            this._FlameSpeedModifier = 1f;
        }
        #endregion
    }

    /// <summary>
    /// For the firing statistics of the weapon
    /// </summary>
    class RoseWeaponType
    {
        private RoseWeaponFiring[] _Firing;

        internal readonly int WeaponMod;
        internal readonly int SfxId;

        internal RoseWeaponFiring this[int i]
        {
            get { return this._Firing[i]; }
        }

        internal int Levels
        {
            get { return _Firing.Length; }
        }

        /// <summary>
        /// Only sizes the per-level array; Load fills it with one RoseWeaponFiring per entry in
        /// data.Levels.
        /// </summary>
        internal RoseWeaponType(WeaponData data)
        {
            this._Firing = new RoseWeaponFiring[data.Levels.Length];
            this.SfxId = data.Sfx;
            this.WeaponMod = data.WeaponMod;
        }

        internal static RoseWeaponType Load(WeaponData data)
        {
            RoseWeaponType result = new RoseWeaponType(data);
            for (int i = 0; i < data.Levels.Length; i++)
            {
                result._Firing[i] = new RoseWeaponFiring(data.Levels[i]);
            }
            return result;
        }
    }
}
