/*
 * Counts down a pool of enemy spawns taken from a named RoseSpawnProfile, and builds each
 * RoseCharacter from the profile's NPC details for the current difficulty. The constructor fixes
 * the pool size, which Reset restores. Spawn takes one slot per character it creates, and
 * IncrementSpawns gives a slot back. With rolling spawns, each character keeps a reference to this
 * system. Difficulty flags can widen or narrow the pool and scale timer values through
 * AdjustTimeUpdate. An optional pause counter counts returned slots and reports through
 * IsPauseLimitReached once a full pool's worth has come back.
 */
using System;

using AllaLin;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Rasternauts.Engine
{
    internal class RoseSpawnSystem
    {
        private RoseSpawnProfile _SpawnProfile;
        /// <summary>
        /// Number of spawns left from total.
        /// </summary>
        private int _SpawnsRemaining = 0;
        private bool _RollingSpawns;
        private int _DefaultSpawns;
        private DifficultyFlag _DifficultyFlag;
        private bool _UsePauseCounter;
        private int _PauseCounter;

        #region Properties
        internal int SpawnsRemaining { get { return _SpawnsRemaining; } }
        internal bool UseSpawnPause { get { return _SpawnProfile.UseSpawnPause; } }
        #endregion

        internal RoseSpawnSystem(string profileName, int spawns,
            bool rollingSpawns, DifficultyFlag difficultyFlags, bool usePauseCounter)
        {
            _SpawnProfile = RoseSpawnProfile.GetProfile(profileName);
            // A spawns value of 0 means "use the profile's DefaultMaxSpawns", so with a profile
            // default of 5 the pool starts at 5. Both fields get the same value so that Reset can
            // restore it.
            _DefaultSpawns = _SpawnsRemaining = (spawns == 0) ?
                _SpawnProfile.DefaultMaxSpawns : spawns;
            _RollingSpawns = rollingSpawns;
            _DifficultyFlag = difficultyFlags;
            _UsePauseCounter = usePauseCounter;
            // The profile can switch timing adjustment on even when the caller's flags leave it
            // off.
            if (_SpawnProfile.AdjustTiming)
                _DifficultyFlag |= DifficultyFlag.AdjustTiming;
        }

        /// <summary>
        /// Returns null when no slot is left or when RoseCharacter.Create returns null. In either
        /// case the pool is not decremented.
        /// </summary>
        internal RoseCharacter Spawn(DifficultyLevel difficulty, Vector2 position)
        {
            RoseCharacter character;
            // We may not have any spawns left if we're spawning continuously...
            if (HasSpawnsRemaining(difficulty))
            {
                RoseSpawnProfile.NPCDetails details = _SpawnProfile.GetNPCDetails(difficulty);
                character = RoseCharacter.Create(details.NPCType, details.SubType);

                if (character != null)
                {
                    character.SetPosition(position);
                    character.Physical.FocusRules |= (RenraLor.FocusRules.Remove);
                    character.Physical.InFocus = true;

                    // Only rolling spawns give the character a reference back to this system.
                    if (_RollingSpawns)
                        character.Spawner = this;

                    // The slot is consumed only after a character was actually created.
                    _SpawnsRemaining--;

                    // Tanks get the preset cast to TankPreset plus a weapon, and Vectornauts get
                    // the raw preset. Any other character type gets neither.
                    if (character is RoseTank)
                    {
                        ((RoseTank)character).SetPreset((RoseTank.TankPreset)details.Preset);
                        ((RoseTank)character).SetWeapon(details.Weapon);
                    }
                    else if (character is RoseVectornaut)
                        ((RoseVectornaut)character).SetupSpawn(details.Preset);
                }
            }
            else
                character = null;
            return character;
        }

        /// <summary>
        /// Gives one slot back to the pool. When the pause counter is enabled, it also counts the
        /// return.
        /// </summary>
        internal void IncrementSpawns()
        {
            _SpawnsRemaining++;
            if (_UsePauseCounter)
                _PauseCounter++;
        }

        /// <summary>
        /// Reports true once the number of returned slots reaches the starting pool size, then
        /// clears the counter. For example, with a pool of 4, the fourth return reports true and
        /// the count starts again from 0.
        /// </summary>
        internal bool IsPauseLimitReached()
        {
            bool reached;
            if (_UsePauseCounter && _PauseCounter >= _DefaultSpawns)
            {
                reached = true;
                _PauseCounter = 0;
            }
            else
                reached = false;
            return reached;
        }

        /// <summary>
        /// Scales the caller's rate by the profile's first-spawn factor and truncates a fractional
        /// product toward zero.
        /// </summary>
        internal int GetFirstSpawnTime(int spawnRate)
        {
            return (int)(spawnRate * _SpawnProfile.FirstSpawnTime);
        }

        internal int GetDefaultSpawnRate()
        {
            return _SpawnProfile.DefaultSpawnRate;
        }

        private bool HasSpawnsRemaining(DifficultyLevel difficulty)
        {
            bool hasSpawnsLeft;
            // With ChangeMaxSpawns, Easy allows one spawn fewer by needing more than 1 left,
            // Extreme allows one extra spawn by accepting 0, and other levels need at least 1
            // left.
            if ((_DifficultyFlag & DifficultyFlag.ChangeMaxSpawns) != 0)
            {
                // Example with a pool of 3 and ChangeMaxSpawns set: Easy spawns 2, Normal spawns
                // 3, and Extreme spawns 4, which leaves the count at -1.
                switch (difficulty)
                {
                    case DifficultyLevel.Easy:
                        hasSpawnsLeft = _SpawnsRemaining > 1;
                        break;
                    case DifficultyLevel.Extreme:
                        hasSpawnsLeft = _SpawnsRemaining >= 0;
                        break;
                    default:
                        hasSpawnsLeft = _SpawnsRemaining > 0;
                        break;
                }
            }
            else
                hasSpawnsLeft = _SpawnsRemaining > 0;
            return hasSpawnsLeft;
        }

        internal int AdjustTimeUpdate(DifficultyLevel difficulty, int time)
        {
            int newTime;
            // Easy divides by 3 and Normal by 2 after adding 0.5, truncating the result. For
            // example, 10 becomes 3 or 5, and a result of 0 is raised to 1. Extreme multiplies by
            // 1.5 and truncates (10 becomes 15, 3 becomes 4) unless NoExtremeAdjustment is set.
            // Other levels keep the time unchanged.
            if ((_DifficultyFlag & DifficultyFlag.AdjustTiming) != 0)
            {
                switch (difficulty)
                {
                    case DifficultyLevel.Easy:
                        newTime = (int)((time + 0.5f) / 3);
                        if (newTime == 0) newTime = 1;
                        break;
                    case DifficultyLevel.Normal:
                        newTime = (int)((time + 0.5f) / 2);
                        if (newTime == 0) newTime = 1;
                        break;
                    case DifficultyLevel.Extreme:
                        if ((_DifficultyFlag & DifficultyFlag.NoExtremeAdjustment) != 0)
                            newTime = time;
                        else
                            newTime = (int)(time * 1.5f);
                        break;
                    default:
                        newTime = time;
                        break;
                }
            }
            else
                newTime = time;
            return newTime;
        }

        /// <summary>
        /// Restores the pool to its starting size and clears the pause counter, so a fresh cycle
        /// begins.
        /// </summary>
        internal void Reset()
        {
            _SpawnsRemaining = _DefaultSpawns;
            _PauseCounter = 0;
        }

        /// <summary>
        /// The values are bits that combine with |. All covers the first three but not
        /// NoExtremeAdjustment.
        /// </summary>
        [Flags]
        internal enum DifficultyFlag
        {
            None = 0,
            ChangeMaxSpawns = 1,
            AllowNoSpawns = 2,
            AdjustTiming = 4,
            All = ChangeMaxSpawns | AllowNoSpawns | AdjustTiming,
            // See AdjustTimeUpdate to understand what does what
            NoExtremeAdjustment = 8
        }
    }
}
