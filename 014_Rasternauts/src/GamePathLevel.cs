using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ContentDataTypes;

namespace Rasternauts
{
    /// <summary>
    /// Game play path item representing a level
    /// </summary>
    public class GamePathLevel : GamePathItem
    {
        //Names
        private const string LevelFile = "Level {0}";

        /// <summary>
        /// Create a new GamePathLevel from a data definition
        /// </summary>
        /// <param name="path">Path to find the files for the item</param>
        /// <param name="data">Item data from content</param>
        /// <param name="characters">Codes for characters linked to level</param>
        public GamePathLevel(string path, PathData data, int characters) :
            base(path, data, characters, false, true)
        {
            //Nothing else
        }

        /// <summary>
        /// Load the level and calculate play area, plus all base class data
        /// </summary>
        /// <param name="content">XNA content loader</param>
        public override void LoadAllLevelData(ContentManager content)
        {
            //Load the level and calculate play area
            LoadLevel(content);
            // Runs after LoadLevel, so the level is already loaded by the time the base class data
            // loads.
            base.LoadAllLevelData(content);
        }
    }
}
