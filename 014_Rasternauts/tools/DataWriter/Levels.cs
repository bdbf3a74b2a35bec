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
            Trial2().Save(Path.Combine(levels, "Trial/Trial 2.lvl"));
            Hub().Save(Path.Combine(levels, "Trial/Hub/Hub.lvl"));
            RoomA().Save(Path.Combine(levels, "Trial/Hub/Room A.lvl"));
            RoomB().Save(Path.Combine(levels, "Trial/Hub/Room B.lvl"));
            Boss().Save(Path.Combine(levels, "Story/World 1/Boss.lvl"));
            Finale().Save(Path.Combine(levels, "Story/Finale.lvl"));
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
        /// A level of one area (40 x 20 unless told) with its floor at 17: a spawn point (object 0,
        /// checkpoint 0) at the left and an exit (object 1) at the right.
        /// </summary>
        private static LevelFile OneRoom(string name, string areaName, string background, out Area area, bool exitLocked = false, float width = 40)
        {
            LevelFile level = new LevelFile(name);
            area = level.AddArea(new Area(areaName, 0, 0, width, 20, 17, background));
            level.Checkpoint(0, area.SpawnPoint(4, 17));
            area.Door(width - 4, 17, true, 0, locked: exitLocked);
            return level;
        }

        /// <summary>
        /// A floor, a spawn point, tokens, a power-up, one Homer and the exit door.
        /// </summary>
        private static LevelFile Trial1()
        {
            LevelFile level = OneRoom("Trial 1", "Start", "Forest", out Area area);
            for (int i = 0; i < 3; i++)
                area.Token(10 + i, 16, i);
            area.Item(26, 16, 1);
            area.AreaToken(14, 16, 3);
            area.Geometry(20, 14, 0);
            return level;
        }

        /// <summary>
        /// Outside: a trigger makes the player say a line (speech 0 of Data/Dialogue/Trial/Trial 2);
        /// a switch opens the locked door to the lab and sets checkpoint 1. Spikes and a puddle
        /// behind the start, a climbing mesh, a moving platform, a laser, a light and an emitter
        /// overhead. Lab: a captive scientist, a vectornaut, a small robot and the exit.
        /// </summary>
        private static LevelFile Trial2()
        {
            LevelFile level = new LevelFile("Trial 2");
            Area outside = level.AddArea(new Area("Outside", 0, 0, 48, 20, 17, "Rain Forest"));
            outside.Spikes(1, 16.5f, 3, 17);
            outside.Liquid(3, 16, 6, 17, 0);
            outside.ClimbingMesh(12, 9, 13, 17);
            int start = outside.SpawnPoint(8, 17);
            int middle = outside.SpawnPoint(30, 17);
            int labDoor = outside.Door(44, 17, false, 1, 1, locked: true);  // to the lab's door 1
            int greeting = level.Script("Greeting",
                LevelFile.Op(Instr.NPC, 13, 0),                 // GetPlayer into slot 0
                LevelFile.Op(Instr.NPC, 80, 0, 0, 0, 0, 0));    // Talk: slot 0, speech 0
            outside.Trigger(15, 14, 2, 6, greeting);                 // centred: 14..16 x 11..17
            int openDoor = level.Script("Open door",
                LevelFile.Op(Instr.Object, 12, 0, 0, labDoor),  // Get area 0's door into slot 0
                LevelFile.Op(Instr.Object, 40, 0, 0));          // State: unlocked
            outside.Switch(32, 17, 0, 1, openDoor, -1, 1);
            outside.MovingPlatform(20, 12, 3, 0.5f, 1, 18, 26);
            outside.Laser(38, 2, 1, 3, 1000, 1000);
            outside.Light(16, 10, 0, 0, true, Color.White);
            outside.Emitter(24, 6, 3, 1, -90);

            Area lab = level.AddArea(new Area("Lab", 0, 0, 40, 20, 17, "Base"));
            int labStart = lab.SpawnPoint(6, 17);
            int labCheckpoint = level.Script("Lab checkpoint", LevelFile.Op(Instr.Checkpoint, 0, 2));
            if (lab.Door(3, 17, false, 0, labDoor, exitScript: labCheckpoint) != 1)
                throw new InvalidDataException("the outside door leads to the lab's object 1");
            lab.Door(36, 17, true, 0);
            lab.Scientist(12, 17, 0);
            lab.Vectornaut(22, 16.25f, 0);
            lab.Tank(28, 17, 0);

            level.Checkpoint(0, start);
            level.Checkpoint(0, middle);
            level.Checkpoint(1, labStart);
            return level;
        }

        /// <summary>
        /// Hub: object 1 is the hub's exit (locked until both rooms are done), objects 2 and 3
        /// lead to its rooms (exit codes 1 and 2); flags 0 and 1 hold the doors' state.
        /// </summary>
        private static LevelFile Hub()
        {
            LevelFile level = OneRoom("Hub", "Hub", "Base Cloud", out Area area, true);
            area.Door(14, 17, true, 1);
            area.Door(24, 17, true, 2);
            level.Flag(0);
            level.Flag(0);
            return level;
        }

        /// <summary>
        /// A spawn zone, a spawn and a generator of the Geometry profile, an asteroid, a black hole
        /// with orbiting tokens and a timed pulsar, all above the floor.
        /// </summary>
        private static LevelFile RoomA()
        {
            LevelFile level = new LevelFile("Room A");
            Area area = level.AddArea(new Area("Asteroid Field", 0, 0, 48, 24, 21, "Space Cloud"));
            int spawn = area.SpawnPoint(4, 21);
            area.Door(44, 21, true, 0);
            area.BlackHole(34, 5, 0, 2, 1);
            area.Pulsar(20, 6, 1, 1, 3000);
            area.Asteroid(26, 6, 2);
            area.Spawner(false, 10, 6, Profile, 4000, 3, 2);
            area.Spawner(true, 40, 8, Profile, 5000, 3, 1);
            area.SpawnZone(8, 2, 32, 12, 4, 5, Profile);
            level.Checkpoint(0, spawn);
            return level;
        }

        /// <summary>
        /// A target: hitting it sets bit 0 of flag 0, whose target runs a script that turns on the
        /// spotlight above it. A second rasternaut stands by; a turret hangs from the ceiling.
        /// </summary>
        private static LevelFile RoomB()
        {
            LevelFile level = OneRoom("Room B", "Range", "Caves", out Area area);
            area.Target(24, 14.5f, -1, 0, 0);                       // above head height
            int light = area.Light(20, 3, 0, 2, false, Color.Yellow);
            int lightsOn = level.Script("Lights on",
                LevelFile.Op(Instr.Object, 12, 0, 0, light),
                LevelFile.Op(Instr.Object, 40, 0, 1),
                LevelFile.Op(Instr.World, 122, 2, 0));          // Sound: Interaction, Switch
            level.Flag(0, 1, lightsOn);
            area.Player(10, 17, 1);
            area.Turret(30, 4, 90);
            return level;
        }

        /// <summary>
        /// The vector boss; beating it ends the level (script 0), and the exit is open anyway. The
        /// arena is 80 wide: the boss lands 10 units from the player on the side of x 40, and first
        /// at x 55.
        /// </summary>
        private static LevelFile Boss()
        {
            LevelFile level = OneRoom("Boss", "Arena", "Caves", out Area area, width: 80);
            int beaten = level.Script("Boss beaten", LevelFile.Op(Instr.Level, 60, 2 | 8, 0, -1)); // End: stop player, destroy enemies
            area.VectorBoss(26, 17, 0, beaten);
            return level;
        }

        /// <summary>
        /// Area 0 "Final Boss" fits the poses RoseBossFist takes from the head (risen at x 64, y -8):
        /// the fists slam onto the floor at 13 and pull back to x 21-107, inside the walls; the
        /// player starts between the opening double slam; the camera, kept above the area's bottom
        /// at 16, shows the eyes. Checkpoint 0 wakes the boss; its defeat runs script 1, which
        /// completes the game; the exit at the far right ends it too. Area 1 is the
        /// section played after the end credits (checkpoint 1, MoonbaseSections.Fire): a spitter
        /// and the exit; its checkpoint fades the screen back in (the level's end faded it out, and
        /// no Gameplay state runs beside the credits to fade in).
        /// </summary>
        private static LevelFile Finale()
        {
            LevelFile level = new LevelFile("Finale");
            Area boss = level.AddArea(new Area("Final Boss", 16, -16, 96, 32, 13, "Space Cloud"));
            int bossStart = boss.SpawnPoint(64, 13);
            boss.Door(108, 13, true, 0);
            int rise = level.Script("Boss rises", LevelFile.Op(Instr.Boss, 40, 1));
            level.Script("Boss defeated", LevelFile.Op(Instr.Level, 61));

            Area fire = level.AddArea(new Area("Fire", 0, 0, 40, 20, 17, "Base"));
            int fireStart = fire.SpawnPoint(4, 17);
            fire.Door(36, 17, true, 0);
            fire.Spitter(20, 16.5f, -90, 1500);
            int fadeIn = level.Script("Fade in", LevelFile.Op(Instr.Event, 201, 0, 1000)); // Fade: FadeIn, 1000 ms

            level.Checkpoint(0, bossStart, reloadScript: rise);
            level.Checkpoint(1, fireStart, reloadScript: fadeIn);
            return level;
        }
    }
}
