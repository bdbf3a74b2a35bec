using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace DataWriter
{
    /// <summary>
    /// One record of a level file, written in the order its reader reads it.
    /// </summary>
    internal delegate void Record(BMaxWriter w);

    /// <summary>
    /// A level as RoseLevel.Load reads it: name, use-targets flag, areas, checkpoints, flags, scripts.
    /// Positions are world units (48 px), y downwards; doors, characters and spawn points stand on
    /// their bottom centre.
    /// </summary>
    internal class LevelFile
    {
        internal readonly List<Area> Areas = new List<Area>();
        internal readonly List<Record> Checkpoints = new List<Record>();
        internal readonly List<Record> Flags = new List<Record>();
        internal readonly List<Record> Scripts = new List<Record>();
        private readonly string _Name;

        internal LevelFile(string name)
        {
            _Name = name;
        }

        internal Area AddArea(Area area)
        {
            Areas.Add(area);
            return area;
        }

        internal int Checkpoint(int area, int spawnPoint, int setScript = -1, int reloadScript = -1, bool hidePlayer = false)
        {
            Checkpoints.Add(w => { w.Int(area); w.Int(spawnPoint); w.Int(setScript); w.Int(reloadScript); w.Bool(hidePlayer); });
            return Checkpoints.Count - 1;
        }

        /// <summary>
        /// A flag (a bit field) with one target: when every bit of target is set, onScript runs.
        /// </summary>
        internal int Flag(int state, int target, int onScript)
        {
            Flags.Add(w => { w.Int(state); w.Int(1); w.Int(target); w.Bool(false); w.Int(onScript); w.Int(-1); });
            return Flags.Count - 1;
        }

        /// <summary>A flag with no targets (hub doors keep their state in flags 0 and 1).</summary>
        internal int Flag(int state)
        {
            Flags.Add(w => { w.Int(state); w.Int(0); });
            return Flags.Count - 1;
        }

        internal int Script(string name, params Record[] instructions)
        {
            Scripts.Add(w =>
            {
                w.String(name);
                Write(w, new List<Record>(instructions));
                w.Int(0); // character scripts
            });
            return Scripts.Count - 1;
        }

        /// <summary>
        /// A script instruction: RoseScriptInstruction type and id bytes, then its float arguments.
        /// </summary>
        internal static Record Op(Instr type, int id, params float[] vars)
        {
            return w =>
            {
                w.Byte((int)type); w.Byte(id); w.Byte(vars.Length);
                foreach (float v in vars) w.Float(v);
            };
        }

        internal void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                BMaxWriter w = new BMaxWriter(stream);
                w.String(_Name);
                w.Bool(false);          // levels end by their doors or scripts, not by freeing every scientist
                w.Int(Areas.Count);
                foreach (Area area in Areas) area.Write(w);
                Write(w, Checkpoints);
                Write(w, Flags);
                Write(w, Scripts);
                w.Flush();
            }
        }

        internal static void Write(BMaxWriter w, List<Record> records)
        {
            w.Int(records.Count);
            foreach (Record r in records) r(w);
        }
    }

    internal enum Instr { Script, Engine, Level, Checkpoint, Flag, Area, Object, NPC, Camera, Game, Boss, World, Event, Liquid }

    /// <summary>
    /// An area as RoseArea.Load reads it, with one terrain covering the whole area. Add methods
    /// return the index that checkpoints and scripts use.
    /// </summary>
    internal class Area
    {
        internal static readonly Color TerrainColor = new Color(0, 200, 255);
        internal static readonly Color WaterColor = new Color(0, 90, 255);

        internal readonly List<Record> Terrain = new List<Record>();
        internal readonly List<Record> Objects = new List<Record>();
        internal readonly List<Record> NPCs = new List<Record>();
        internal readonly List<Record> Tokens = new List<Record>();
        internal readonly List<Record> SpawnZones = new List<Record>();
        private readonly string _Name;
        private readonly float _Left, _Top, _Width, _Height;
        private readonly string _Background;

        /// <summary>
        /// The area spans left..left+width and top..top+height, with a floor from floorY to the
        /// bottom and walls one unit thick at both ends.
        /// </summary>
        internal Area(string name, float left, float top, float width, float height, float floorY, string background = "")
        {
            _Name = name;
            _Left = left; _Top = top; _Width = width; _Height = height;
            _Background = background;
            Block(left, floorY, left + width, top + height);
            Block(left, top, left + 1, floorY);
            Block(left + width - 1, top, left + width, floorY);
        }

        internal void Write(BMaxWriter w)
        {
            w.String(_Name);
            w.Float(_Left); w.Float(_Top); w.Float(_Width); w.Float(_Height);
            w.String(_Background);
            w.Float(0); w.Float(0);
            w.Byte(15);                 // CameraBoundary.All
            w.Color(Color.White);       // ambient light
            w.Int(1);                   // one terrain
            w.Float(_Left); w.Float(_Top); w.Float(_Width); w.Float(_Height);
            w.Color(TerrainColor);
            LevelFile.Write(w, Terrain);
            w.Int(0);                   // tilemaps
            LevelFile.Write(w, Objects);
            LevelFile.Write(w, NPCs);
            LevelFile.Write(w, Tokens);
            LevelFile.Write(w, SpawnZones);
            w.Int(0);                   // focus areas
        }

        #region Terrain (world coordinates; stored relative to the terrain, which starts at the area's corner)

        // Terrain object header: type (0 Surface, 1 Block, 2 Mesh, 3 Poly, 4 Liquid, 5 Spikes),
        // collision (0 Full), colour, fill intensity, vector z, texture type, then the corners.
        private void TerrainObject(int type, Color color, int z, int texture, float x1, float y1, float x2, float y2, Record extra)
        {
            Terrain.Add(w =>
            {
                w.Byte(type); w.Byte(0); w.Color(color); w.Float(0.5f); w.Byte(z); w.Int(texture);
                w.Float(x1 - _Left); w.Float(y1 - _Top); w.Float(x2 - _Left); w.Float(y2 - _Top);
                extra?.Invoke(w);
            });
        }

        internal void Block(float x1, float y1, float x2, float y2)
        {
            TerrainObject(1, TerrainColor, 0, 0, x1, y1, x2, y2, w => w.Byte(15)); // all lines shown
        }

        internal void ClimbingMesh(float x1, float y1, float x2, float y2)
        {
            TerrainObject(2, TerrainColor, 0, 101, x1, y1, x2, y2, null); // texture Mesh
        }

        internal void Liquid(float x1, float y1, float x2, float y2, int damage)
        {
            // Damage 0 None, 1 Drown, 2 KillSubmerged, 3 Deadly; then liquid id 0 (keeps its own
            // top) and light id -1.
            TerrainObject(4, WaterColor, 5, 0, x1, y1, x2, y2, w => { w.Byte(damage); w.Int(0); w.Int(-1); });
        }

        internal void Spikes(float x1, float y1, float x2, float y2)
        {
            TerrainObject(5, Color.Red, 5, 301, x1, y1, x2, y2, null); // texture Spike Up
        }

        #endregion

        #region Objects (each: int type, float x, float y, int layer 0, then its own fields)

        private int Object(int type, float x, float y, Record fields)
        {
            Objects.Add(w => { w.Int(type); w.Float(x); w.Float(y); w.Int(0); fields(w); });
            return Objects.Count - 1;
        }

        /// <summary>PowerUp 0 Shield, 1 Speed, 2 Power, 3 Bubble, 4 Pop.</summary>
        internal int Item(float x, float y, int powerUp)
        {
            return Object(1001, x, y, w => w.Byte(powerUp));
        }

        /// <summary>A floor-only platform moving along x between minX and maxX.</summary>
        internal int MovingPlatform(float x, float y, float width, float height, float speed, float minX, float maxX)
        {
            return Object(1002, x, y, w =>
            {
                w.Float(width); w.Float(height); w.Color(TerrainColor);
                w.Bool(true); w.Bool(true); w.Int(0);   // collision, floor only, no texture
                w.Bool(false);                          // no collapse
                w.Bool(true);                           // moves:
                w.Bool(true); w.Float(speed); w.Byte(0); w.Bool(true); w.Float(minX); w.Float(maxX); w.Bool(false);
            });
        }

        internal int SpawnPoint(float x, float y, float angle = 0)
        {
            return Object(1003, x, y, w => w.Float(angle));
        }

        /// <summary>Type 0 Pass, 1 Interactive, 2 Level, 3 Checkpoint; use 0 Used, 1 Once, 2 Always.</summary>
        internal int Switch(float x, float y, int type, int use, int onScript, int offScript = -1, int checkpoint = -1)
        {
            return Object(1004, x, y, w =>
            {
                w.Byte(type); w.Bool(false); w.Int(0); w.Byte(use); w.Color(new Color(255, 40, 40));
                w.Int(onScript); w.Int(offScript); w.Int(checkpoint);
            });
        }

        internal int Token(float x, float y, int frame)
        {
            return Object(1005, x, y, w => w.Int(frame));
        }

        /// <summary>
        /// An exit (type 1, info = exit code) or a door to another area (type 0, info = area,
        /// target = door object there). Light 0 Red, 1 Green, 2 Raster.
        /// </summary>
        internal int Door(float x, float y, bool exit, int info, int target = 0, bool locked = false, int enterScript = -1, int exitScript = -1)
        {
            return Object(1006, x, y, w =>
            {
                w.Float(0); w.Byte(exit ? 1 : 0); w.Byte(info); w.Byte(target);
                w.Int(enterScript); w.Int(exitScript); w.Bool(locked); w.Byte(locked ? 0 : 1);
            });
        }

        internal int Spitter(float x, float y, float angle, int spitTime)
        {
            return Object(1008, x, y, w =>
            {
                w.Bool(true); w.Int(spitTime); w.Int(0); w.Float(angle); w.Float(6); w.Float(0.5f); w.Bool(true);
                w.Color(new Color(255, 120, 0));
            });
        }

        /// <summary>A laser along axis (0 X, 1 Y), on and off for the given milliseconds.</summary>
        internal int Laser(float x, float y, int axis, float length, int onTime, int offTime)
        {
            return Object(1009, x, y, w =>
            {
                w.Bool(true); w.Byte(axis); w.Float(length); w.Int(onTime); w.Int(offTime); w.Int(0); w.Color(Color.Red);
            });
        }

        internal int Trigger(float x, float y, float width, float height, int onScript, int offScript = -1)
        {
            return Object(1010, x, y, w =>
            {
                w.Float(width); w.Float(height); w.Bool(false); w.Int(0); w.Int(onScript); w.Int(offScript);
            });
        }

        /// <summary>EmitterType 0 Explosion .. 5 Sun .. 10 FlameWarning.</summary>
        internal int Emitter(float x, float y, int type, float size, float angle)
        {
            return Object(1011, x, y, w =>
            {
                w.Byte(type); w.Color(new Color(255, 180, 0)); w.Float(size); w.Float(angle); w.Float(0.5f); w.Float(2);
            });
        }

        /// <summary>Type 0 LargeWeak, 1 SmallStrong; orbit type 0 Asteroids, 1 Tokens, 2 Mixed.</summary>
        internal int BlackHole(float x, float y, int type, int orbitCount, int orbitType)
        {
            return Object(1012, x, y, w => { w.Byte(type); w.Bool(true); w.Byte(orbitCount); w.Byte(orbitType); w.Byte(0); });
        }

        /// <summary>Type 0 Shoot, 1 Timed.</summary>
        internal int Pulsar(float x, float y, int type, int strength, int pulseRate)
        {
            return Object(1013, x, y, w => { w.Byte(type); w.Bool(true); w.Int(strength); w.Int(pulseRate); w.Int(0); });
        }

        /// <summary>Graphics 0 Vector, 1 Raster; type 0 Point, 1 Lamp, 2 Spotlight (3 Scaled is not written here).</summary>
        internal int Light(float x, float y, int graphics, int type, bool state, Color color, float angle = 90)
        {
            // The third field of a light is an int the reader skips, not a layer.
            return Object(1014, x, y, w =>
            {
                w.Byte(graphics); w.Byte(type); w.Bool(state); w.Bool(false); w.Byte(1); w.Color(color);
                w.Float(angle); w.Byte(0); w.Int(0); w.Bool(true);
            });
        }

        /// <summary>A still target that runs script and sets flagBit of flag when hit.</summary>
        internal int Target(float x, float y, int script, int flag, int flagBit)
        {
            return Object(1015, x, y, w =>
            {
                w.Bool(true); w.Bool(false); w.Bool(true); w.Int((int)x - 2); w.Int((int)x + 2); w.Float(1);
                w.Int(script); w.Int(flag); w.Byte(flagBit);
            });
        }

        /// <summary>An area token (these are added after the objects, in the same list).</summary>
        internal void AreaToken(float x, float y, int frame)
        {
            Tokens.Add(w => { w.Float(x); w.Float(y); w.Int(0); w.Int(frame); });
        }

        #endregion

        #region Characters (header: int type, byte subtype, float x, y, orientation, bool face player, bool active, int defeated script)

        private int NPC(int type, int subType, float x, float y, float orientation, int defeatedScript, Record fields, bool active = true)
        {
            NPCs.Add(w =>
            {
                w.Int(type); w.Byte(subType); w.Float(x); w.Float(y); w.Float(orientation);
                w.Bool(false); w.Bool(active); w.Int(defeatedScript);
                fields?.Invoke(w);
            });
            return NPCs.Count - 1;
        }

        /// <summary>A player character standing as an inactive NPC; subType = character index.</summary>
        internal int Player(float x, float y, int character)
        {
            return NPC(9000, character, x, y, 180, -1, null, false);
        }

        /// <summary>Behaviour Stand, alertness Alert, reaction Stand, attack Fireball.</summary>
        internal int Vectornaut(float x, float y, int subType)
        {
            return NPC(9001, subType, x, y, 180, -1, w => { w.Byte(0); w.Byte(0); w.Byte(0); w.Byte(1); });
        }

        internal int VectorBoss(float x, float y, int subType, int defeatedScript)
        {
            return NPC(9002, subType, x, y, 180, defeatedScript, null);
        }

        /// <summary>
        /// A small robot (subtype 0) at normal speed, moving and keeping to its floor, aiming at
        /// and shooting the player at intervals with vector weapon 0, its barrel rotating.
        /// </summary>
        internal int Tank(float x, float y, int subType)
        {
            return NPC(9003, subType, x, y, 180, -1, w =>
            {
                w.Byte(1); w.Bool(true); w.Bool(false); w.Byte(0); w.Byte(1); w.Byte(2); w.Int(0); w.Byte(2);
            });
        }

        /// <summary>A captive scientist (rescued when the player touches it).</summary>
        internal int Scientist(float x, float y, int subType)
        {
            return NPC(9004, subType, x, y, 180, -1, w => { w.Bool(false); w.Bool(false); w.Float(x); w.Float(x); });
        }

        /// <summary>SubType 0 Homer, 1 Buzzer, 2 Brute, 3 Invincible, 4 Shard, 5 Ricochet.</summary>
        internal int Geometry(float x, float y, int subType)
        {
            return NPC(9020, subType, x, y, 0, -1, null);
        }

        internal int Asteroid(float x, float y, int subType)
        {
            return NPC(9021, subType, x, y, 45, -1, w => w.Byte(0));
        }

        /// <summary>A destructible turret (subtype 0) firing vector weapon 0 every 2-3 s.</summary>
        internal int Turret(float x, float y, float orientation)
        {
            return NPC(9040, 0, x, y, orientation, -1, w =>
            {
                for (int i = 0; i < 7; i++) w.Byte(0);
                w.Int(2000); w.Int(3000); w.Int(0); w.Byte(0);
            });
        }

        /// <summary>
        /// Spawn (9050) or generator (9051): random type, no angle, one at a time from profile,
        /// every rate ms, total spawns; the last float is the speed (spawn) or y scale (generator).
        /// </summary>
        internal int Spawner(bool generator, float x, float y, string profile, int rate, int spawns, float last)
        {
            return NPC(generator ? 9051 : 9050, 0, x, y, 0, -1, w =>
            {
                w.Int(0); w.Bool(false); w.Float(0); w.Int(1); w.String(profile); w.Int(rate); w.Int(rate);
                w.Int(spawns); w.Bool(false); w.Float(last);
            });
        }

        #endregion

        /// <summary>
        /// A spawn zone over x, y, w, h: spawns enemies of profile anywhere in it, every rate
        /// seconds, while the player is within 20 units.
        /// </summary>
        internal void SpawnZone(float x, float y, float width, float height, int spawns, float rate, string profile)
        {
            SpawnZones.Add(w =>
            {
                w.Float(x); w.Float(y); w.Float(width); w.Float(height);
                w.Int(spawns); w.Float(rate); w.String(profile);
                w.Int(0);                               // no camping limit
                w.Bool(true); w.Float(0); w.Float(0);   // random direction
                w.Float(1); w.Bool(false);              // speed, converge (ignored)
                w.Byte(0);                              // spawn anywhere
                w.Byte(0); w.Byte(0); w.Byte(0); w.Byte(0); w.Byte(0);
                w.Float(20); w.Float(20); w.Float(20); w.Float(20);
            });
        }
    }
}
