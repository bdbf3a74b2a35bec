/*
 * Keeps a static table of named backgrounds, each a list of tilemaps read from its own file.
 * LoadBackgrounds fills the table by calling Load for a fixed set of names. GetBackground looks
 * one up, and PopulateEngine hands that background's tilemaps to an object manager, shifted by an
 * offset. LoadBackgrounds has to run first, or GetBackground returns null for every name.
 */
using System.Collections.Generic;

using Calranix.BMaxStream;
using Calranix.LanviVio;
using Microsoft.Xna.Framework;

namespace Rasternauts.Engine
{
    /// <summary>
    /// RoseBackground holds the tilemaps loaded from a background file and adds them to the
    /// object manager for rendering a background.
    /// </summary>
    class RoseBackground
    {
        private const string BackgroundsDataFile = "Backgrounds.dat";
        private const string BackgroundExtension = ".bkg";
        /// <summary>
        /// Shared by every instance and keyed by the exact background name; only LoadBackgrounds
        /// fills it.
        /// </summary>
        private static Dictionary<string, RoseBackground> _Backgrounds = new Dictionary<string, RoseBackground>();

        internal int Tilemaps
        {
            get
            {
                return _Tilemaps.Count;
            }
        }

        private List<RoseTilemap> _Tilemaps = new List<RoseTilemap>();

        internal RoseBackground()
        {
        }

        internal static RoseBackground GetBackground(string name)
        {
            RoseBackground result;
            // For a name not in the table, TryGetValue leaves result at its default, so callers
            // get null.
            _Backgrounds.TryGetValue(name, out result);
            return result;
        }

        internal void PopulateEngine(RoseObjectManager objManager, Vector2 offset, float areaBase)
        {
            for (int tilemap = 0; tilemap < Tilemaps; tilemap++)
            {
                RoseTilemap temp = _Tilemaps[tilemap];
                // Reset is called before the offset is added, so the shift lands on whatever
                // position Reset leaves.
                temp.Reset();
                temp.Position += offset;
                objManager.AddTilemap(temp);
            }
        }

        internal static void LoadBackgrounds(string path)
        {
            // Dictionary.Add throws on a key already present, so a second call throws. A name
            // whose file cannot be read is still added, with a null value.
            _Backgrounds.Add("Base Cloud", Load(path, "Base Cloud"));
            _Backgrounds.Add("Base", Load(path, "Base"));
            _Backgrounds.Add("Cave Cloud", Load(path, "Cave Cloud"));
            _Backgrounds.Add("Caves", Load(path, "Caves"));
            _Backgrounds.Add("Forest", Load(path, "Forest"));
            _Backgrounds.Add("Rain Forest", Load(path, "Rain Forest"));
            _Backgrounds.Add("Raster Rain", Load(path, "Raster Rain"));
            _Backgrounds.Add("Space Cloud", Load(path, "Space Cloud"));
        }

        internal static RoseBackground Load(string path, string name)
        {
            // create a new background based on the bmax values read from the background data file
            RoseBackground newBackground = null;
            BMaxStream dataFile = null;
            try
            {
                // The name is appended straight to path, so path must end with a separator; e.g.
                // "Data/" and "Forest" give "Data/Forest.bkg".
                dataFile = BMaxStream.Read(path + name + BackgroundExtension);
                if (dataFile != null)
                {
                    newBackground = new RoseBackground();
                    // File layout is an int count followed by that many tilemaps, each read in
                    // turn from the same stream.
                    int tilemaps = dataFile.ReadInt();
                    for (int t = 0; t < tilemaps; t++)
                    {
                        newBackground._Tilemaps.Add(RoseTilemap.Load(dataFile));
                    }
                }
            }
            finally
            {
                // The finally block closes the stream even when a tilemap read throws; the
                // exception then propagates and no background is returned.
                if (dataFile != null)
                {
                    dataFile.Close();
                }
            }
            return newBackground;
        }
    }
}
