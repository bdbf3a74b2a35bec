/*
 * Turns spawn tables loaded from content into named profiles that choose which character to spawn
 * by weighted chance at the current difficulty. LoadContent reads every profile once into a static
 * dictionary and keeps the first as the fallback that GetProfile returns for unknown names. Each
 * profile turns its entries into items that hold a character description and one chance per
 * difficulty. It sums those chances per difficulty, so GetNPCDetails can draw a number up to the
 * total and walk the items until the running sum reaches it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Calranix;
using AllaLin;
using Calranix.Pool;
using Calranix.BMaxStream;
using Calranix.LanviVio;

using ContentDataTypes;

namespace Rasternauts.Engine
{
    internal class RoseSpawnProfile
    {
        internal const string ConfigPath = @"Data/Spawns/Spawns";

        /// <summary>
        /// One slot per DifficultyLevel value; the Easy to Extreme values are used directly as
        /// array indices, so they must fall between 0 and 3.
        /// </summary>
        private const int DifficultyLevels = 4;

        /// <summary>
        /// Dynamically calculates the likelihood of a character type spawning, based
        /// on the likelihood of its inclusion and the percentage chance of that entry being
        /// selected from one trial.
        /// </summary>
        public enum SpawnDifficultyRule
        {
            Normal,     // uses percentage chances provided by config file
            MustSpawn,  // char *will always* spawn, REGARDLESS of percentage chance!
            AllowNoSpawn,   // may spawn, OR the NPCType may not be set (i.e. max constraints respected)
        }

        /// <summary>
        /// The character to create: its type, subtype byte, preset, and a weapon that spawn items
        /// always set to 0.
        /// </summary>
        internal struct NPCDetails
        {
            internal RoseCharacterType NPCType;
            internal byte SubType;
            internal int Preset;
            internal int Weapon;

            internal NPCDetails(RoseCharacterType npcType)
            {
                this.NPCType = npcType;
                this.SubType = 0;
                this.Preset = 0;
                this.Weapon = 0;
            }

            internal NPCDetails(RoseCharacterType npcType, byte subType, int preset, int weapon)
            {
                this.NPCType = npcType;
                this.SubType = subType;
                this.Preset = preset;
                this.Weapon = weapon;
            }
        }

        private class SpawnItem
        {
            private readonly int[] _Chances;

            internal readonly NPCDetails NPCDetails;
            
            internal SpawnItem(SpawnItemData data)
            {
                RoseCharacterType cType;
                // The trimmed type name selects the character; an unknown name falls into the
                // default branch and becomes Geometry.
                switch (data.Type.Trim())
                {
                    default:
                    case "Geometry":
                        cType = RoseCharacterType.Geometry;
                        break;
                    case "Asteroid":
                        cType = RoseCharacterType.Asteroid;
                        break;
                    case "Tank":
                        cType = RoseCharacterType.Tank;
                        break;
                    case "Vectornaut":
                        cType = RoseCharacterType.Vectornaut;
                        break;
                }

                byte subType;
                switch (data.Subtype.Trim())
                {
                    case "Vectornaut":
                        subType = 0;
                        break;

                    case "Heavy":
                        subType = 1;
                        break;

                    case "Special":
                        subType = 2;
                        break;

                    case "Bubble":
                        subType = 3;
                        break;

                    // Any other subtype text must be a number from 0 to 255; otherwise byte.Parse
                    // throws and the exception leaves LoadContent.
                    default:
                        subType = byte.Parse(data.Subtype);
                        break;
                }

                this.NPCDetails = new NPCDetails(cType, subType, data.Preset, 0);

                this._Chances = new int[DifficultyLevels];
                this._Chances[(int)DifficultyLevel.Easy] = data.Chances.Easy;
                this._Chances[(int)DifficultyLevel.Normal] = data.Chances.Normal;
                this._Chances[(int)DifficultyLevel.Hard] = data.Chances.Hard;
                this._Chances[(int)DifficultyLevel.Extreme] = data.Chances.Extreme;
            }

            public int GetChance(int difficulty)
            {
                // An out-of-range difficulty counts as a chance of 0 instead of throwing.
                int chance= 0;
                if (difficulty >= 0 && difficulty < this._Chances.Length)
                    chance = this._Chances[difficulty];
                return chance;
            }
        }

        private static Dictionary<string, RoseSpawnProfile> _Profiles = new Dictionary<string, RoseSpawnProfile>();

        private static RoseSpawnProfile _DefaultProfile;

        private string _Name;
        private List<SpawnItem> _SpawnItems;
        /// <summary>
        /// Sum of all item chances for each difficulty, filled in the constructor and used as the
        /// upper bound of the random draw.
        /// </summary>
        private int[] _TotalChances = new int[DifficultyLevels];

        internal float FirstSpawnTime;    // As a percentage of total
        internal int DefaultSpawnRate;
        internal int DefaultMaxSpawns;
        internal bool UseSpawnPause;
        internal bool AdjustTiming;

        internal RoseSpawnProfile(SpawnData data)
        {
            this._Name = data.Name;
            this.DefaultSpawnRate = data.Rate;
            // Stores 100 divided by the configured spawn time, so a spawn time of 4 becomes 25.
            this.FirstSpawnTime = 100.0f / data.SpawnTime;
            this.DefaultMaxSpawns = data.MaxSpawns;
            this.UseSpawnPause = data.SpawnPause;
            this.AdjustTiming = data.AdjustTiming;

            this._SpawnItems = new List<SpawnItem>(data.SpawnItems.Length);
            foreach (SpawnItemData itemData in data.SpawnItems)
            {
                SpawnItem item = new SpawnItem(itemData);
                this._SpawnItems.Add(item);

                for (int j = 0; j < 4; j++)
                    this._TotalChances[j] += item.GetChance(j);
            }
        }

        internal static void LoadContent(ContentManager content)
        {
            SpawnData[] spawnData = content.Load<SpawnData[]>(RoseSpawnProfile.ConfigPath);
            foreach (SpawnData profile in spawnData)
            {
                RoseSpawnProfile spawnProfile = new RoseSpawnProfile(profile);
                // Dictionary.Add throws on a repeated name, so every profile name in the config
                // must be unique.
                _Profiles.Add(spawnProfile._Name, spawnProfile);

                if (_DefaultProfile == null)
                    _DefaultProfile = spawnProfile; 
            }
        }

        internal static RoseSpawnProfile GetProfile(string name)
        {
            RoseSpawnProfile p;
            _Profiles.TryGetValue(name ?? "", out p);

            // Unknown names, and the null of a spawn or generator made on the fly, give the
            // default profile, which is null if none were loaded.
            if (p == null)
                p = _DefaultProfile;

            return p;
        }

        internal NPCDetails GetNPCDetails(DifficultyLevel difficultyLevel)
        {
            // Determine character using percentages
            // randomChance = random number up to TotalChances (inclusive)
            // uptoChance = ongoing total of chances checked to find a match up to randomChance

            // Convert difficultyLevel to DL that is right for the list
            int dLevel = (int)difficultyLevel;
            // A level outside the table is treated as Extreme.
            if (dLevel < 0 || dLevel >= RoseSpawnProfile.DifficultyLevels)
                dLevel = (int)DifficultyLevel.Extreme;

            int index = 0;
            if (this._SpawnItems.Count > 0)
            {
                // Example: item chances of 10, 30 and 60 give a total of 100; a draw of 35 passes
                // 10, reaches 40 at the second item and picks it.
                int randomChance = RandomNumber.Int(1, _TotalChances[dLevel]);
                bool match = false;
                int uptoChance = 0;
                while (!match && index < this._SpawnItems.Count)
                {
                    uptoChance += this._SpawnItems[index].GetChance(dLevel);
                    if (randomChance <= uptoChance)
                        match = true;
                    else
                        ++index;
                }
            }

            // With no items the index stays 0 but fails this check, so the result is a None
            // character.
            if (index >= 0 && index < this._SpawnItems.Count)
                return this._SpawnItems[index].NPCDetails;
            else
                return new NPCDetails(RoseCharacterType.None);
        }
    }
}
