/*
 * Reads the written data back and stops at the first fault: animations go through AnimTexture.Load
 * with range checks on frames and anchors, while backgrounds and levels are parsed field by field
 * with BMaxStream. Each read consumes the next value, so the order of reads must match the files'
 * layout exactly. Level reads each area through Area, which dispatches objects and characters by
 * type code through Object and Character and returns the object types so checkpoints can be
 * checked against spawn points. End then requires the stream to be used up, and Check turns any
 * failed condition into an InvalidDataException naming the file and field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Calranix.BMaxStream;
using Calranix.LanviVio;

namespace DataWriter
{
    /// <summary>
    /// Reads the written files back: animations with AnimTexture.Load, levels and backgrounds with
    /// BMaxStream in the order of RoseLevel.Load and the loaders it calls, and every level the
    /// story paths name. Throws on the first fault; prints one line per file.
    /// </summary>
    internal static class Verify
    {
        internal static void All(string root)
        {
            // Written files live under root/Data, but the story paths that list levels are read
            // from root/Content/Data/Levels.
            string data = Path.Combine(root, "Data");
            // Sorting keeps the printed order the same whatever order Directory.GetFiles returns.
            foreach (string file in Directory.GetFiles(Path.Combine(data, "Animations"), "*.anim").OrderBy(f => f))
                Animation(file);
            // Uses the same name list that Levels.WriteAll writes, so a background absent from
            // disk makes File.ReadAllBytes throw.
            foreach (string name in Levels.Backgrounds)
            {
                BMaxStream stream = BMaxStream.Read(File.ReadAllBytes(Path.Combine(data, "Backgrounds", name + ".bkg")));
                // A background must hold only a tilemap count, and that count must be 0; End then
                // rejects anything after it.
                Check(stream.ReadInt() == 0, name + ".bkg: tilemaps");
                End(stream, name + ".bkg");
            }
            // Menu is read by itself because PathLevels yields only the levels that story paths
            // name.
            Level(Path.Combine(data, "Levels", "Menu/Menu.lvl"));
            foreach (string file in PathLevels(Path.Combine(root, "Content", "Data", "Levels")))
                Level(Path.Combine(data, "Levels", file + ".lvl"));
        }

        /// <summary>
        /// The level files of every Level and Hub item, found as GamePath finds them: story
        /// path P → {P}Path.xml; Level → P + Path; Hub → P + Path/ + Path with children in
        /// P + Path/Path.xml; World → children in P + Path/Path.xml.
        /// </summary>
        private static IEnumerable<string> PathLevels(string levels)
        {
            // Each Item in Stories.xml gives a story's path prefix, and Descendants finds Items at
            // any depth.
            XDocument stories = XDocument.Load(Path.Combine(levels, "Stories.xml"));
            foreach (XElement story in stories.Descendants("Item"))
                foreach (string file in PathItems(levels, story.Element("Path").Value))
                    yield return file;
        }

        private static IEnumerable<string> PathItems(string levels, string path)
        {
            // Example: story path "Trial/" opens "Trial/Path.xml"; a Hub item "Hub" yields
            // "Trial/Hub/Hub", then "Trial/Hub/Path.xml" is opened, where a Level "Room A" yields
            // "Trial/Hub/Room A".
            XDocument items = XDocument.Load(Path.Combine(levels, path + "Path.xml"));
            foreach (XElement item in items.Descendants("Item"))
            {
                // Type is trimmed before comparing, but the item's path is used exactly as
                // written.
                string type = item.Element("Type").Value.Trim(), name = item.Element("Path").Value;
                if (type == "Level")
                    yield return path + name;
                if (type == "Hub")
                    yield return path + name + "/" + name;
                // Hubs yield their own level and also recurse, whereas Worlds only recurse.
                if (type == "Hub" || type == "World")
                    foreach (string file in PathItems(levels, path + name + "/"))
                        yield return file;
            }
        }

        private static void Animation(string file)
        {
            AnimTexture anim = AnimTexture.Load(new MemoryStream(File.ReadAllBytes(file)), null);
            int sequences = 0;
            foreach (AnimTextureSprite sprite in anim.Sprites)
            {
                // A default frame must lie in 0..FrameCount-1; for anchors only the upper bound is
                // checked.
                Check(sprite.DefaultFrame >= 0 && sprite.DefaultFrame < anim.FrameCount, file + ": default frame");
                Check(sprite.AnchorSprite < anim.SpriteCount, file + ": anchor");
                foreach (AnimationSequence sequence in sprite.Animations)
                {
                    sequences++;
                    foreach (AnimationFrame key in sequence.Frames)
                    {
                        // Every key must last a positive time and hold at least one frame.
                        Check(key.Time > 0 && key.FrameCount > 0, file + ": key of sequence " + sequence.ID);
                        foreach (AnimationDisplayFrame display in key.Frames)
                            Check(display.Frame >= 0 && display.Frame < anim.FrameCount, file + ": frame of sequence " + sequence.ID);
                    }
                }
            }
            // The sequence count is summed over all sprites.
            Console.WriteLine("{0}: {1} frames, {2} sprites, {3} sequences", Path.GetFileName(file), anim.FrameCount, anim.SpriteCount, sequences);
        }

        private static void Level(string file)
        {
            BMaxStream s = BMaxStream.Read(File.ReadAllBytes(file));
            // The name is kept only for the summary line; the bool after it is skipped.
            string name = s.ReadString();
            s.ReadBool();
            int areas = s.ReadInt();
            // objectTypes[a][i] is the type of object slot i in area a; every area must be read
            // before the checkpoints, which index into these lists.
            List<List<int>> objectTypes = new List<List<int>>();
            for (int a = 0; a < areas; a++)
                objectTypes.Add(Area(s));
            int checkpoints = s.ReadInt();
            Check(checkpoints > 0, file + ": checkpoint 0");
            for (int i = 0; i < checkpoints; i++)
            {
                int area = s.ReadInt(), spawn = s.ReadInt();
                // The && stops early, so the list is indexed only after the area and slot bounds
                // pass; the slot must be a spawn point, type 1003.
                Check(area < areas && spawn < objectTypes[area].Count && objectTypes[area][spawn] == 1003, file + ": checkpoint spawn point");
                // Each checkpoint's other fields, two ints and a bool, are skipped.
                s.ReadInt(); s.ReadInt(); s.ReadBool();
            }
            // Each flag holds one int, then a count of targets, and each target is four fields.
            for (int flags = s.ReadInt(); flags > 0; flags--)
            {
                s.ReadInt();
                for (int targets = s.ReadInt(); targets > 0; targets--)
                {
                    s.ReadInt(); s.ReadBool(); s.ReadInt(); s.ReadInt();
                }
            }
            // Each script is a name, then a list of instructions, then a list of named blocks;
            // everything is skipped and only the count is kept.
            int scripts = s.ReadInt();
            for (int i = 0; i < scripts; i++)
            {
                s.ReadString();
                for (int n = s.ReadInt(); n > 0; n--)
                {
                    s.ReadByte(); s.ReadByte();
                    // The value count is a single byte, so no instruction carries more than 255
                    // floats.
                    for (int v = s.ReadByte(); v > 0; v--) s.ReadFloat();
                }
                for (int n = s.ReadInt(); n > 0; n--)
                {
                    s.ReadString();
                    for (int k = s.ReadInt(); k > 0; k--)
                    {
                        s.ReadString(); s.ReadInt();
                        for (int v = s.ReadByte(); v > 0; v--) s.ReadFloat();
                    }
                }
            }
            End(s, file);
            Console.WriteLine("{0}: \"{1}\", {2} areas ({3} objects), {4} checkpoints, {5} scripts",
                Path.GetFileName(file), name, areas, objectTypes.Sum(o => o.Count), checkpoints, scripts);
        }

        /// <summary>RoseArea.Load; returns the object type of each object slot (tokens as 1005).</summary>
        private static List<int> Area(BMaxStream s)
        {
            // Slot order follows the file: ordinary objects first, then tokens as 1005, so token
            // slots come after every object; characters take no slots.
            List<int> objects = new List<int>();
            s.ReadString();
            Floats(s, 4);
            s.ReadString();
            Floats(s, 2);
            s.ReadByte(); s.ReadColor();
            for (int terrains = s.ReadInt(); terrains > 0; terrains--)
            {
                Floats(s, 4); s.ReadColor();
                for (int n = s.ReadInt(); n > 0; n--)
                {
                    int type = s.ReadByte();
                    s.ReadByte(); s.ReadColor(); s.ReadFloat(); s.ReadByte(); s.ReadInt();
                    // The type is checked only after its shared fields are read; type 3 carries a
                    // counted list of points, each two floats and a byte, while the other types
                    // carry four floats.
                    Check(type <= 5, "terrain type");
                    if (type == 3)
                        for (int v = s.ReadInt(); v > 0; v--) { Floats(s, 2); s.ReadByte(); }
                    else
                        Floats(s, 4);
                    if (type == 1) s.ReadByte();
                    if (type == 4) { s.ReadByte(); s.ReadInt(); s.ReadInt(); }
                }
            }
            // No tilemap reader exists here, so any tilemap count other than 0 fails.
            Check(s.ReadInt() == 0, "tilemaps");
            for (int n = s.ReadInt(); n > 0; n--)
                objects.Add(Object(s));
            for (int n = s.ReadInt(); n > 0; n--)
                Character(s);
            // Tokens: a position and two ints each, each recorded as a 1005 slot.
            for (int n = s.ReadInt(); n > 0; n--)
            {
                Floats(s, 2); s.ReadInt(); s.ReadInt();
                objects.Add(1005);
            }
            for (int n = s.ReadInt(); n > 0; n--)
            {
                Floats(s, 4); s.ReadInt(); s.ReadFloat(); s.ReadString(); s.ReadInt();
                s.ReadBool(); Floats(s, 3); s.ReadBool();
                for (int b = 0; b < 6; b++) s.ReadByte();
                Floats(s, 4);
            }
            // The last section's entries are eight floats each.
            for (int n = s.ReadInt(); n > 0; n--)
                Floats(s, 8);
            return objects;
        }

        private static int Object(BMaxStream s)
        {
            // Every object starts with its type, two floats and an int; the switch then reads the
            // fields that type adds.
            int type = s.ReadInt();
            Floats(s, 2); s.ReadInt();
            switch (type)
            {
                case 1001: s.ReadByte(); break;
                case 1002:
                    Floats(s, 2); s.ReadColor(); s.ReadBool(); s.ReadBool(); s.ReadInt();
                    // These two optional blocks are each preceded by a bool that says whether they
                    // are present.
                    if (s.ReadBool()) { s.ReadInt(); s.ReadInt(); s.ReadInt(); }
                    if (s.ReadBool()) { s.ReadBool(); s.ReadFloat(); s.ReadByte(); s.ReadBool(); Floats(s, 2); s.ReadBool(); }
                    break;
                case 1003: s.ReadFloat(); break;
                case 1004: s.ReadByte(); s.ReadBool(); s.ReadInt(); s.ReadByte(); s.ReadColor(); s.ReadInt(); s.ReadInt(); s.ReadInt(); break;
                case 1005: s.ReadInt(); break;
                case 1006: s.ReadFloat(); s.ReadByte(); s.ReadByte(); s.ReadByte(); s.ReadInt(); s.ReadInt(); s.ReadBool(); s.ReadByte(); break;
                case 1008: s.ReadBool(); s.ReadInt(); s.ReadInt(); Floats(s, 3); s.ReadBool(); s.ReadColor(); break;
                case 1009: s.ReadBool(); s.ReadByte(); s.ReadFloat(); s.ReadInt(); s.ReadInt(); s.ReadInt(); s.ReadColor(); break;
                case 1010: Floats(s, 2); s.ReadBool(); s.ReadInt(); s.ReadInt(); s.ReadInt(); break;
                case 1011: s.ReadByte(); s.ReadColor(); Floats(s, 4); break;
                case 1012: s.ReadByte(); s.ReadBool(); s.ReadByte(); s.ReadByte(); s.ReadByte(); break;
                case 1013: s.ReadByte(); s.ReadBool(); s.ReadInt(); s.ReadInt(); s.ReadInt(); break;
                case 1014:
                    // The second byte is the light type; only type 3 has two more floats at the
                    // end.
                    s.ReadByte(); int lightType = s.ReadByte(); s.ReadBool(); s.ReadBool(); s.ReadByte(); s.ReadColor();
                    s.ReadFloat(); s.ReadByte(); s.ReadInt(); s.ReadBool();
                    if (lightType == 3) Floats(s, 2);
                    break;
                case 1015: s.ReadBool(); s.ReadBool(); s.ReadBool(); s.ReadInt(); s.ReadInt(); s.ReadFloat(); s.ReadInt(); s.ReadInt(); s.ReadByte(); break;
                // An unknown type, including 1007, throws, because its fields could not be skipped
                // and every later read would be misaligned.
                default: throw new InvalidDataException("object type " + type);
            }
            return type;
        }

        private static void Character(BMaxStream s)
        {
            // Characters share a header of type, a byte, three floats, two bools and an int; 9000,
            // 9002 and 9020 add nothing to it.
            int type = s.ReadInt();
            s.ReadByte(); Floats(s, 3); s.ReadBool(); s.ReadBool(); s.ReadInt();
            switch (type)
            {
                case 9000: case 9002: case 9020: break;
                case 9001: for (int i = 0; i < 4; i++) s.ReadByte(); break;
                case 9003: s.ReadByte(); s.ReadBool(); s.ReadBool(); s.ReadByte(); s.ReadByte(); s.ReadByte(); s.ReadInt(); s.ReadByte(); break;
                case 9004: s.ReadBool(); s.ReadBool(); Floats(s, 2); break;
                case 9021: s.ReadByte(); break;
                case 9040: for (int i = 0; i < 7; i++) s.ReadByte(); s.ReadInt(); s.ReadInt(); s.ReadInt(); s.ReadByte(); break;
                case 9050: case 9051:
                    s.ReadInt(); s.ReadBool(); s.ReadFloat(); s.ReadInt(); s.ReadString(); s.ReadInt(); s.ReadInt(); s.ReadInt(); s.ReadBool(); s.ReadFloat();
                    break;
                default: throw new InvalidDataException("character type " + type);
            }
        }

        private static void Floats(BMaxStream s, int count)
        {
            // Reads and discards count floats.
            for (int i = 0; i < count; i++) s.ReadFloat();
        }

        /// <summary>The reader must have used every byte.</summary>
        private static void End(BMaxStream s, string file)
        {
            bool end = false;
            // Only EndOfStreamException counts as the end of the stream; any other exception
            // propagates.
            try { s.ReadByte(); }
            catch (EndOfStreamException) { end = true; }
            Check(end, file + ": bytes left over");
            // The stream is closed only when the check passes, since Check throws before this line
            // otherwise.
            s.Close();
        }

        private static void Check(bool ok, string what)
        {
            // Throws on the first failure, so a run verifies every file only if nothing fails.
            if (!ok) throw new InvalidDataException(what);
        }
    }
}
