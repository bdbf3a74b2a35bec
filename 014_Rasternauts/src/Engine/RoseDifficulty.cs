/*
 * Keeps the game difficulty as shared static state and turns it into gameplay adjustments: damage
 * dealt to enemies, how many tokens are scattered or lost, and cannon fire timing. Setting
 * Difficulty also tracks the lowest level chosen, by the enum's order, since the last
 * ResetLowestDifficulty call. The internal methods read the current difficulty on every call, so a
 * change takes effect at once.
 */
using System;
using Calranix;

namespace Rasternauts.Engine
{
    public abstract class RoseDifficulty
    {
        #region Static Fields
        private static DifficultyLevel _Difficulty = DifficultyLevel.Normal;
        /// <summary>
        /// This only ever moves down through the Difficulty setter, and ResetLowestDifficulty moves
        /// it back to the current level.
        /// </summary>
        private static DifficultyLevel _LowestDifficulty = DifficultyLevel.Normal;
        #endregion Static Fields

        #region Static Properties

        public static DifficultyLevel Difficulty
        {
            get
            {
                return _Difficulty;
            }
            set
            {
                _Difficulty = value;
                
                // Update lowest difficulty chosen by the player
                if (value < _LowestDifficulty)
                {
                    _LowestDifficulty = value;
                }
            }
        }

        public static DifficultyLevel LowestDifficulty
        {
            get
            {
                return _LowestDifficulty;
            }
        }
        #endregion Static Properties

        #region Static Methods
        public static void ResetLowestDifficulty()
        {
            // From here on, tracking starts again from the current level, so only a later drop
            // below it is recorded.
            _LowestDifficulty = _Difficulty;
        }

        public static String GetDifficultyName(DifficultyLevel difficulty)
        {
            switch (difficulty)
            {
                case DifficultyLevel.Easy:
                    return "Easy";
                case DifficultyLevel.Normal:
                    return "Normal";
                case DifficultyLevel.Hard:
                    return "Hard";
                case DifficultyLevel.Extreme:
                    return "Extreme";
                // Any value outside the four named levels is reported as "Normal".
                default:
                    // Should never happen
                    return "Normal";
            }
        }

        internal static HitPoints AdjustDamageToEnemy(HitPoints initialDamage)
        {
            // Hard, Extreme and any other value leave the damage unchanged.
            switch (_Difficulty)
            {
                case DifficultyLevel.Easy:
                    // 50% more damage
                    return initialDamage * 1.50f;
                case DifficultyLevel.Normal:
                    // 25% more damage
                    return initialDamage * 1.25f;
                default:
                    return initialDamage;
            }
        }

        internal static void CalculateTokenLoss(int tokens, out int scattered, out int lost)
        {
            switch (_Difficulty)
            {
                case DifficultyLevel.Easy:
                    lost = 0;

                    // Until 5: no token loss, then third block
                    if (tokens <= 5)
                    {
                        scattered = tokens;
                    }
                    else
                    {
                        // Integer division truncates. For example, 11 tokens gives 5 + 6 / 3 = 7
                        // scattered and none lost.
                        scattered = 5 + (tokens - 5) / 3;
                    }
                    break;
                case DifficultyLevel.Normal:
                    lost = 0;
                    scattered = tokens;
                    break;
                case DifficultyLevel.Extreme:

                    // Scattered: until 50, then every other
                    if (tokens > 50)
                    {
                        // For example, 60 tokens gives (60 - 50) / 2 = 5 scattered and 55 lost.
                        // With 50 or fewer, all tokens are lost.
                        scattered = ((tokens - 50) / 2);
                    }
                    else
                    {
                        scattered = 0;
                    }

                    // Lost
                    lost = tokens - scattered;
                    break;
                // This branch covers Hard and any unlisted value. For example, 9 tokens gives 4
                // scattered and 5 lost, while 5 or fewer are all scattered.
                default:
                    // Scattered: lose nothing if < 5 tokens, half if more than 5
                    if (tokens > 5)
                    {
                        scattered = tokens / 2;
                    }
                    else
                    {
                        scattered = tokens;
                    }

                    // Lost
                    lost = tokens - scattered;
                    break;
            }
        }

        internal static int AdjustFireTime(int time)
        {
            switch (_Difficulty)
            {
                case DifficultyLevel.Easy:
                    // Make sure cannons fire at least once
                    int slowerTime = (int)((time + 0.5f) * 0.75);
                    return slowerTime == 0 ? 1 : slowerTime;
                case DifficultyLevel.Extreme: // 50% longer time value

                    // The cast truncates, so a time of 5 becomes 7. Normal and Hard leave the time
                    // unchanged.
                    return (int)((time) * 1.5f);
                default:
                    return time;
            }
        }
        #endregion Static Methods
    }
}
