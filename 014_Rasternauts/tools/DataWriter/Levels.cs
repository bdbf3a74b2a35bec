using System.IO;
using Microsoft.Xna.Framework;

namespace DataWriter
{
    /// <summary>
    /// The menu level, the eight backgrounds and the level of every Level/Hub item that the story
    /// paths (Content/Data/Levels/**/Path.xml) name. Level file = Data/Levels/{story path}{item path}.lvl,
    /// a hub's = {story path}{hub}/{hub}.lvl.
    /// </summary>
    internal static class Levels
    {
        /// <summary>
        /// Spawn profile used by the spawn zone, spawn and generator (an entry of Data/Spawns/Spawns;
        /// an unknown name falls back to the first profile).
        /// </summary>
        private const string Profile = "Geometry";

        internal static readonly string[] Backgrounds =
            { "Base Cloud", "Base", "Cave Cloud", "Caves", "Forest", "Rain Forest", "Raster Rain", "Space Cloud" };

        internal static void WriteAll(string data)
        {
            // Backgrounds: a tilemap count of 0.
            Directory.CreateDirectory(Path.Combine(data, "Backgrounds"));
            foreach (string name in Backgrounds)
                File.WriteAllBytes(Path.Combine(data, "Backgrounds", name + ".bkg"), new byte[4]);

            string levels = Path.Combine(data, "Levels");
            Menu().Save(Path.Combine(levels, "Menu/Menu.lvl"));
            Trial1().Save(Path.Combine(levels, "Trial/Trial 1.lvl"));
        }

        /// <summary>
        /// The front end's backdrop: one area and a spawn point; checkpoint 0 hides the player.
        /// </summary>
        private static LevelFile Menu()
        {
            LevelFile level = new LevelFile("Menu");
            Area area = level.AddArea(new Area("Menu", 0, 0, 40, 20, 17, "Raster Rain"));
            int spawn = area.SpawnPoint(20, 17);
            level.Checkpoint(0, spawn, hidePlayer: true);
            return level;
        }

        /// <summary>
        /// A floor, a spawn point, tokens, a power-up, one Homer and the exit door.
        /// </summary>
        private static LevelFile Trial1()
        {
            LevelFile level = new LevelFile("Trial 1");
            Area area = level.AddArea(new Area("Start", 0, 0, 40, 20, 17, "Forest"));
            int spawn = area.SpawnPoint(4, 17);
            for (int i = 0; i < 3; i++)
                area.Token(10 + i, 16, i);
            area.Item(26, 16, 1);
            area.Door(36, 17, true, 0);
            area.AreaToken(14, 16, 3);
            area.Geometry(20, 14, 0);
            level.Checkpoint(0, spawn);
            return level;
        }
    }
}
