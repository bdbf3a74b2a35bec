/*
 * Builds level terrain that pairs each collision object with a drawn vector shape, kept in two
 * vector maps: index 0 at foreground depth and index 1 at background depth. Load reads the bounds,
 * colour and objects from a stream, clips block and polygon edges against an area, and passes each
 * object to AddObject. AddObject registers collision unless the type is None and stores the new
 * shape in the object's Extra. LoadContent must fill the shared texture table before any object is
 * added, and BuildWorld hands the terrain and both maps to the world.
 */
using System;
using System.Collections.Generic;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts.Engine
{
    internal class RoseTerrain : Terrain
    {
        #region Constants (15)

        /// <summary>
        /// Line widths in pixels for the vector outlines; BlockGap is multiplied by the line width
        /// to get the dash gap, so a width-1 block gets a gap of 5.25.
        /// </summary>
        private const float SurfaceWidth = 1;
        private const float BlockWidth = 1;
        private const float FloorOnlyWidth = 1;
        private const float BlockGap = 5.25f;
        private const float MeshWidth = 1;

        /// <summary>
        /// Default fill intensity; a value above 1 also makes a rectangle ignore foreground
        /// ambience.
        /// </summary>
        private const float TerrainFillIntensity = 0.5F;

        /// <summary>
        /// Line width used when a raster texture supplies its own line texture id.
        /// </summary>
        private const float RasterWidth = 3;

        /// <summary>
        /// Grid cell size passed to BuildGrid, both across and down, after loading.
        /// </summary>
        private const int CellSize = 5;

        private const int ForegroundZ = -60;
        private const int BackgroundZ = 60;

        /// <summary>
        /// Depths used when a caller passes a negative Z: liquids and spikes get 5, other shapes
        /// get 0.
        /// </summary>
        private const byte LiquidZ = 5;
        private const byte TerrainZ = 0;

        #region Raster

        private const string Path = "Terrain/";

        /// <summary>
        /// Texture ids at or above this value are raster textures, drawn with alpha-blended lines
        /// and reported as having no dust.
        /// </summary>
        private const int RasterTexture = 1000;
        /// <summary>
        /// Subtracted from a raster rectangle's pixel height when that height is an exact multiple
        /// of its texture's height.
        /// </summary>
        private const float RasterTextureHeightAdjustment = 0.25f;

        #endregion

        #endregion

        #region Enums (2)

        /// <summary>
        /// The declared order gives Full 0, FloorOnly 1 and None 2, which is how Load casts the
        /// stored byte; None keeps an object out of collision and puts it on the foreground map.
        /// </summary>
        internal enum CollisionType
        {
            Full, FloorOnly, None
        }

        /// <summary>
        /// These values are the keys of the texture table, and Load casts a stored integer straight
        /// to this type, so existing numbers must not change.
        /// </summary>
        internal enum TextureType
        {
            None = 0,

            Mesh = 101,
            Ladder,

            SpikeUp = 301,
            SpikeDown,
            SpikeLeft,
            SpikeRight,

            #region Raster

            RasterDirtWall = 1001,
            RasterStairDown,
            RasterStairUp,
            RasterFloor,

            RasterGirder = 1011,
            RasterBricks,

            RasterCrate = 1021,

            RasterSoil = 1031,

            RasterMesh = 1101,
            RasterLadder,

            RasterSpikes = 1301,

            RasterLift = 1401,
            RasterDoor = 1402,
            RasterMetal = 1403,

            #endregion
        }

        #endregion

        #region Fields (3)

        /// <summary>
        /// There are exactly two maps: index 0 is the foreground layer at Z -60 and index 1 is the
        /// background layer at Z 60.
        /// </summary>
        private VectorMap[] _VectorMap;

        /// <summary>
        /// Shared by all instances; LoadContent must fill it before any rectangle or polygon is
        /// added, because GetPolyTexture reads it for each one.
        /// </summary>
        private static Dictionary<Int32, Texture2D> _Textures;

        /// <summary>
        /// Liquid objects read by Load, kept here so Update, Reset and GetLiquid can reach them
        /// without scanning all terrain.
        /// </summary>
        private List<RoseLiquid> _Liquids;
        
        #endregion

        #region Constructors (1)

        public RoseTerrain(Single width, Single height)
            : base(width, height)
        {
            // The maps are sized from the bound set by the base constructor and are resized again
            // whenever Bound is assigned.
            CreateVectorMaps();
            _Liquids = new List<RoseLiquid>();
        }

        #endregion

        #region Properties (3)

        /// <summary>
        /// Setting the bound resizes and moves both maps and rebuilds every collision object's
        /// shape, so it costs more once objects exist.
        /// </summary>
        internal new Bound Bound { get { return base.Bound;  } set { base.Bound = value; RefreshVectorMaps(); } }

        /// <summary>
        /// Reads from the foreground map and writes to both maps, keeping the two layers in one
        /// colour.
        /// </summary>
        internal Color Color { get { return _VectorMap[0].Color; } set { _VectorMap[0].Color = value; _VectorMap[1].Color = value; } }

        internal int VectorObjects { get { return _VectorMap[0].Objects + _VectorMap[1].Objects; } }
        
        #endregion

        #region Events

        internal static void LoadContent(ContentManager _Content)
        {
            // Replaces the table on each call, so only the textures listed here can be found by
            // id.
            _Textures = new Dictionary<Int32, Texture2D>(20);
            _Textures[(Int32)TextureType.Mesh] = _Content.Load<Texture2D>("Graphics/Terrain/Mesh");
            _Textures[(Int32)TextureType.Ladder] = _Content.Load<Texture2D>("Graphics/Terrain/Ladder");
            _Textures[(Int32)TextureType.SpikeUp] = _Content.Load<Texture2D>("Graphics/Terrain/Spike Up");
            _Textures[(Int32)TextureType.SpikeDown] = _Content.Load<Texture2D>("Graphics/Terrain/Spike Down");
            _Textures[(Int32)TextureType.SpikeLeft] = _Content.Load<Texture2D>("Graphics/Terrain/Spike Left");
            _Textures[(Int32)TextureType.SpikeRight] = _Content.Load<Texture2D>("Graphics/Terrain/Spike Right");

            #region Raster

            _Textures[(Int32)TextureType.RasterDirtWall] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Dirt Wall");
            _Textures[(Int32)TextureType.RasterStairDown] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Stair Down");
            _Textures[(Int32)TextureType.RasterStairUp] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Stair Up");
            _Textures[(Int32)TextureType.RasterFloor] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Floor");

            _Textures[(Int32)TextureType.RasterGirder] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Girder");
            _Textures[(Int32)TextureType.RasterBricks] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Brick");

            _Textures[(Int32)TextureType.RasterCrate] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Crate");

            _Textures[(Int32)TextureType.RasterSoil] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Soil");

            _Textures[(Int32)TextureType.RasterMesh] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Mesh");
            _Textures[(Int32)TextureType.RasterLadder] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Ladder");

            _Textures[(Int32)TextureType.RasterSpikes] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Spikes");

            _Textures[(Int32)TextureType.RasterLift] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Lift");
            _Textures[(Int32)TextureType.RasterDoor] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Door");
            _Textures[(Int32)TextureType.RasterMetal] = _Content.Load<Texture2D>("Graphics/Terrain/Raster/Metal");

            #endregion
        }

        #endregion

        #region Methods (13)

        private void CreateVectorMaps()
        {
            // Each terrain unit is 48 pixels, so a bound 10 units wide gives a 480-pixel map.
            _VectorMap = new VectorMap[] { new VectorMap(Bound.Width * 48, Bound.Height * 48),
                new VectorMap(Bound.Width * 48, Bound.Height * 48) };

            _VectorMap[0].Z = ForegroundZ;
            _VectorMap[0].Position = Bound.Location;
            _VectorMap[0].IgnoreForegroundAmbience = true;

            _VectorMap[1].Z = BackgroundZ;
            _VectorMap[1].Position = Bound.Location;
            _VectorMap[1].IgnoreForegroundAmbience = true;
        }

        private void RefreshVectorMaps()
        {
            // Both maps are emptied first, because every shape is rebuilt from the collision
            // objects below.
            for (Int32 i = 0; i < 2; i++)
            {
                _VectorMap[i].Dimensions = new Vector2(Bound.Width, Bound.Height) * 48;
                _VectorMap[i].Position = Bound.Location;
                _VectorMap[i].ClearObjects();
            }     

            for (Int32 i = 0; i < base.Objects; i++)
            {
                // Every object in the collision list needs a shape in Extra for these casts; only
                // the colour and depth are carried into the rebuild, and the other arguments take
                // their defaults.
                var color = ((VectorObject)_Objects[i].Extra).Color;
                var zed = ((VectorObject)_Objects[i].Extra).Z;
                _Objects[i].Extra = null; // remove the link for the old extra so we don't remove the reference

                AddTerrainVectors(_Objects[i], color, zed);
            }
        }
        
        private void AddTerrainVectors(TerrainObject terrain, Color color, Int32 z = -1, Single intensity = TerrainFillIntensity,
            TextureType textureType = TextureType.None, CollisionType collisionType = CollisionType.Full)
        {
            // The collision type picks the layer first: None goes to foreground map 0 and anything
            // else to background map 1, and some rectangle types override this below.
            Int32 vectorMap;

            if (collisionType == CollisionType.None)
                vectorMap = 0;
            else
                vectorMap = 1;

            float pixel = 48;

            // Raster textures (id 1000 and up) draw alpha-blended lines, which also marks the
            // shape as having no dust.
            bool alphaBlend = (Int32)textureType >= RasterTexture;
                        
            if (terrain is TerrainSurface)
            {
                TerrainSurface surface = (TerrainSurface)terrain;
                // A surface becomes a single line in pixels; Extra keeps the link later used for
                // colour, removal and rebuilds.
                VectorLine line = _VectorMap[vectorMap].AddLine(surface.Line.Start * pixel, surface.Line.End * pixel, SurfaceWidth);
                line.Color = color;
                line.AlphaBlendLines = alphaBlend;
                terrain.Extra = line;

                if (z < 0)
                    z = TerrainZ;
            }
            else
            {
                float lineWidth = 1;
                Texture2D texture;
                Single gap;

                if (terrain is TerrainRect)
                {
                    // Rectangles start dashed with the block gap; liquids and spikes reset the gap
                    // to 0 for a solid line.
                    gap = BlockGap;

                    if (terrain is TerrainClimbingMesh)
                    {
                        lineWidth = MeshWidth;

                        // Climbing meshes always use the background map, whatever the collision
                        // type.
                        vectorMap = 1;

                        if (z < 0)
                            z = TerrainZ;
                    }
                    else if (terrain is TerrainBlock)
                    {
                        // Both widths are currently 1, so floor-only blocks look the same as full
                        // ones unless the constants change.
                        lineWidth = terrain.Floor ? FloorOnlyWidth : BlockWidth;

                        if (z < 0)
                            z = TerrainZ;
                    }
                    else if (terrain is TerrainLiquid)
                    {
                        lineWidth = MeshWidth;
                        // Liquids, like spikes, always go on the foreground map with no dash gap.
                        vectorMap = 0;
                        gap = 0;

                        if (z < 0)
                            z = LiquidZ;
                    }
                    else if (terrain is TerrainSpikes)
                    {
                        // Spikes draw no outline unless the texture switch below sets a width.
                        lineWidth = 0;
                        vectorMap = 0;
                        gap = 0;

                        if (z < 0)
                            z = LiquidZ;
                    }

                    Int32 lineTexture = 0;

                    // A raster texture found in the table sets both width and gap to 0, so its
                    // rectangle is drawn by texture alone; the switch below can then restore a
                    // width of 3 with a line texture id.
                    GetPolyTexture(textureType, out texture, ref lineWidth, ref gap);

                    // Raster
                    switch (textureType)
                    {
                        case TextureType.RasterMesh:
                            lineWidth = RasterWidth;
                            lineTexture = 2;
                            break;
                        case TextureType.RasterCrate:
                        case TextureType.RasterMetal:
                            lineWidth = RasterWidth;
                            lineTexture = 3;
                            break;
                        default:
                            break;
                    }

                    float height = terrain.Bound.Height * pixel;
                    // For example, a block 2 units tall is 96 pixels; with a 48-pixel texture, 96
                    // % 48 is 0, so the height becomes 95.75.
                    if ((Int32)textureType >= RasterTexture && texture != null && height % texture.Height == 0)
                        height -= RasterTextureHeightAdjustment;

                    // The dash gap is scaled by the line width: 5.25 × 1 for a plain block, and 0
                    // once a raster texture has set the gap to 0.
                    VectorRect rect = _VectorMap[vectorMap].AddRectangle(terrain.Bound.Location * pixel, terrain.Bound.Width * pixel,
                        height, lineWidth, true, gap * lineWidth);

                    if (terrain is TerrainBlock)
                    {
                        // Each side is drawn only if its ShowLines bit is set;
                        // CreateAdjustedTerrainBlock clears the bits for sides on the area edge.
                        TerrainRect.ShowLines lines = ((TerrainBlock)terrain).Lines;
                        bool top = (lines & TerrainRect.ShowLines.Top) != 0;
                        bool bottom = (lines & TerrainRect.ShowLines.Bottom) != 0;
                        bool left = (lines & TerrainRect.ShowLines.Left) != 0;
                        bool right = (lines & TerrainRect.ShowLines.Right) != 0;
                        rect.SetLineVisibility(top, bottom, left, right);
                    }
                    // For some reason, this lines up Rasternauts liquids with their rendered tops
                    else if (terrain is TerrainLiquid)
                        rect.SetLineVisibility(true, false, false, false);
                    
                    rect.FillColorIntensity = intensity;
                    // An intensity above 1 also takes the rectangle out of foreground ambience.
                    rect.IgnoreForegroundAmbience = intensity > 1;
                    rect.Color = color;
                    // Z is narrowed to a byte here, so it is expected to lie between 0 and 255.
                    rect.Z = (Byte)z;
                    rect.LineTextureId = lineTexture;
                    rect.AlphaBlendLines = alphaBlend;
                    if (texture != null)
                        rect.Texture = texture;

                    terrain.Extra = rect;
                }
                else if (terrain is TerrainPoly)
                {
                    TerrainPoly poly = (TerrainPoly)terrain;

                    // The vertices are copied into pixel space, and each keeps its hide-line
                    // flags.
                    PolyVertex[] verts = new PolyVertex[poly.Vertices];

                    for (Int32 i = 0; i < verts.Length; i++)
                        verts[i] = new PolyVertex(poly.Verts[i].X * pixel, poly.Verts[i].Y * pixel, poly.Verts[i].Line);

                    lineWidth = terrain.Floor ? FloorOnlyWidth : BlockWidth;

                    gap = BlockGap;

                    GetPolyTexture(textureType, out texture, ref lineWidth, ref gap);

                    Int32 lineTexture = 0;

                    // Raster
                    if (textureType == TextureType.RasterSoil)
                    {
                        // Soil polygons get a 3-pixel line with line texture id 1, even after
                        // GetPolyTexture has set the width to 0.
                        lineWidth = RasterWidth;
                        lineTexture = 1;
                    }

                    VectorPoly vector = _VectorMap[vectorMap].AddPoly(verts, lineWidth, true, gap * lineWidth);
                    vector.Color = color;
                    vector.FillColorIntensity = intensity;
                    vector.LineTextureId = lineTexture;
                    vector.AlphaBlendLines = alphaBlend;

                    if (z < 0)
                        vector.Z = TerrainZ;
                    else
                        vector.Z = (byte)z;

                    if (texture != null)
                        vector.Texture = texture;

                    terrain.Extra = vector;
                }
            }
        }

        internal static void GetPolyTexture(TextureType textureType, out Texture2D texture, ref Single lineWidth, ref Single gap)
        {
            // A missing id leaves the texture null, and lineWidth and gap keep the caller's
            // values; only raster ids above 1000 that have a loaded texture set them to 0.
            _Textures.TryGetValue((Int32)textureType, out texture);
            if (texture != null && (Int32)textureType > RasterTexture)
                lineWidth = gap = 0;
        }

        internal static Color GetTerrainVectorColor(TerrainObject terrain)
        {
            // White is returned when the object has no shape yet.
            Color color = Color.White;
            if (terrain.Extra != null)
                color = ((VectorObject)terrain.Extra).Color;
            return color;
        }

        private void RemoveTerrainVectors(TerrainObject terrain)
        {
            if (terrain.Extra != null)
            {
                // The shape may be on either map, so removal is asked of both.
                _VectorMap[0].RemoveObject((VectorObject)terrain.Extra);
                _VectorMap[1].RemoveObject((VectorObject)terrain.Extra);
            }
        }

        internal static bool TerrainVectorHasDust(TerrainObject terrain)
        {
            VectorObject vector = terrain.Extra as VectorObject;
            // Only shapes with non-blended lines, meaning non-raster textures, report dust;
            // objects without a shape report none.
            return vector != null && !vector.AlphaBlendLines;
        }

        public void AddObject(TerrainObject obj, Color color, Int32 Z = -1, Single intensity = TerrainFillIntensity,
            TextureType texture = TextureType.None, CollisionType collisionType = CollisionType.Full)
        {
            // Objects with collision None are only drawn and are never added to the base list, so
            // RefreshVectorMaps and base collision never see them.
            if (collisionType != CollisionType.None)
                AddObject(obj);

            AddTerrainVectors(obj, color, Z, intensity, texture, collisionType);
        }

        public override void RemoveObject(TerrainObject obj)
        {
            base.RemoveObject(obj);
            RemoveTerrainVectors(obj);
        }

        public override void Clear()
        {
            base.Clear();
            // The refresh afterwards empties both maps and re-adds shapes for whatever objects the
            // base list still holds.
            RefreshVectorMaps();
        }

        public static TerrainObject CreateAdjustedTerrainBlock(Bound area, Vector2 topLeft, Vector2 bottomRight, Boolean floorOnly, TerrainRect.ShowLines lines)
        {
            Bound block = new Bound(topLeft, bottomRight);

            // A side on or past the area edge loses its line: with an area top of 0 and a block
            // top of 0, the Top bit is cleared.
            if (block.Top <= area.Top)
                lines &= ~TerrainRect.ShowLines.Top;

            if (block.Bottom >= area.Bottom)
                lines &= ~TerrainRect.ShowLines.Bottom;

            if (block.Left <= area.Left)
                lines &= ~TerrainRect.ShowLines.Left;

            if (block.Right >= area.Right)
                lines &= ~TerrainRect.ShowLines.Right;

            return new TerrainBlock(topLeft, bottomRight, floorOnly, lines);
        }

        public static TerrainObject CreateAdjustedTerrainPoly(Bound area, PolyVertex[] verts, Boolean floorOnly)
        {
            for (Int32 i = 0; i < verts.Length; i++)
            {
                // Each edge runs from one vertex to the next, and the last vertex wraps to index
                // 0, so with 4 vertices, i = 3 pairs vertex 3 with vertex 0.
                Int32 first = i;
                Int32 last = i + 1;
                if (last >= verts.Length)
                    last = 0;

                // An edge is hidden when neither end lies strictly inside the area, and the flags
                // are written into the caller's array.
                if (!area.ContainsExclusive(verts[first]) && !area.ContainsExclusive(verts[last]))
                {
                    verts[first].Line |= PolyHideLine.Start;
                    verts[last].Line |= PolyHideLine.End;
                }
            }

            return new TerrainPoly(verts, floorOnly);
        }

        internal RoseLiquid GetLiquid(Int32 liquidId)
        {
            RoseLiquid liquid = null;

            // A linear search that returns the first liquid with the id, or null if none matches.
            foreach(RoseLiquid l in _Liquids)
            {
                if(l.Id == liquidId)
                {
                    liquid = l;
                    break;
                }
            }

            return liquid;
        }
        #endregion
#region ToolWorld
       
        internal void BuildWorld(RoseWorld world)
        {
            world.AddTerrain(this);
            world.AddVisual(_VectorMap[0]);
            world.AddVisual(_VectorMap[1]);
        }
#endregion

        #region Update

        internal void Update(Int32 time, RoseEngine engine)
        {
            foreach (RoseLiquid liquid in _Liquids)
            {
                // Each liquid receives the terrain's location along with the elapsed time.
                liquid.Update(time, Bound.Location, engine);
            }
        }

        internal void Reset()
        {
            foreach (RoseLiquid liquid in _Liquids)
            {
                liquid.Reset();
            }
        }
        
        #endregion

        #region Load
        internal static RoseTerrain Load(Calranix.BMaxStream.BMaxStream stream, Bound area)
        {
            // The stream holds the bound as x, y, width and height floats, then the terrain
            // colour, the object count and each object.
            float x = stream.ReadFloat();
            float y = stream.ReadFloat();
            float width = stream.ReadFloat();
            float height = stream.ReadFloat();
            RoseTerrain terrain = new RoseTerrain(width, height);
            // Setting Bound here, before any object exists, only resizes and positions the maps.
            terrain.Bound = new Bound(x, y, width, height);
            // The area is offset by the terrain origin before it clips block lines and polygon
            // edges and is passed to liquids.
            area.Location -= terrain.Bound.Location;

            terrain.Color = stream.ReadColor(); // terrain color
            int objects = stream.ReadInt(); // number of terrain objects

            // read in objects
            for (int i = 0; i < objects; i++)
            {
                // Each object record starts with type, collision type, colour, fill intensity,
                // depth and texture id, in that order.
                TerrainType type = (TerrainType)stream.ReadByte();
                RoseTerrain.CollisionType collisionType = (RoseTerrain.CollisionType)stream.ReadByte();
                bool floorOnly = collisionType == RoseTerrain.CollisionType.FloorOnly;
                Color color = stream.ReadColor();
                float colorIntensity = stream.ReadFloat();
                // Because this depth is a byte it is never negative, so loaded objects never use
                // the per-type default depths.
                byte vectorZ = stream.ReadByte();
                TextureType textureType = (TextureType)stream.ReadInt();

                TerrainObject obj = null;

                switch (type)
                {
                    case TerrainType.Poly: // polygon
                        int verts = stream.ReadInt();// read in the number of verts
                        PolyVertex[] v = new PolyVertex[verts]; // create an array for the verts
                        for (int p = 0; p < verts; p++) // read in each vert
                        {
                            float vx = stream.ReadFloat();
                            float vy = stream.ReadFloat();
                            // Each vertex is x, y and a byte of hide-line flags, to which
                            // CreateAdjustedTerrainPoly may add more.
                            PolyHideLine line = (PolyHideLine)stream.ReadByte();
                            v[p] = new PolyVertex(vx, vy, line);
                        }
                        obj = CreateAdjustedTerrainPoly(area, v, floorOnly); // create the polygon
                        break;
                    default:
                        // Every non-polygon type reads two corner points; blocks then read a line
                        // byte and liquids a damage byte before their own data.
                        float x1 = stream.ReadFloat();
                        float y1 = stream.ReadFloat();
                        float x2 = stream.ReadFloat();
                        float y2 = stream.ReadFloat();

                        Vector2 start = new Vector2(x1, y1);
                        Vector2 end = new Vector2(x2, y2);
                        switch (type)
                        {
                            case TerrainType.Surface:
                                obj = new TerrainSurface(start, end, floorOnly);
                                break;
                            case TerrainType.Block:
                                TerrainRect.ShowLines lines = (TerrainRect.ShowLines)stream.ReadByte();
                                obj = CreateAdjustedTerrainBlock(area, start, end, floorOnly, lines);
                                break;
                            case TerrainType.Mesh:
                                obj = new TerrainClimbingMesh(start, end, floorOnly);
                                break;
                            case TerrainType.Liquid:
                                LiquidDamage liquidType = (LiquidDamage)stream.ReadByte();
                                obj = RoseLiquid.Load(start, end, liquidType, area.Location.Y, stream);
                                terrain._Liquids.Add((RoseLiquid)obj);
                                break;
                            case TerrainType.Spikes:
                                Angle angle;
                                // The spike direction comes from the texture id: SpikeDown,
                                // SpikeLeft and SpikeRight pick those directions, and any other
                                // texture, raster ones included, gives Up.
                                switch(textureType)
                                {
                                    default:
                                        angle = Angle.Up;
                                        break;
                                    case TextureType.SpikeDown:
                                        angle = Angle.Down;
                                        break;
                                    case TextureType.SpikeLeft:
                                        angle = Angle.Left;
                                        break;
                                    case TextureType.SpikeRight:
                                        angle = Angle.Right;
                                        break;
                                }
                                obj = new TerrainSpikes(start, end, floorOnly, angle);
                                break;
                            default:
                                break;
                        }
                        
                        break;
                }

                terrain.AddObject(obj, color, vectorZ, colorIntensity, textureType, collisionType);
            }
            // The grid is built after every object has been added, with cells of 5 in each
            // direction.
            terrain.BuildGrid(CellSize, CellSize);
            // Reset then returns every liquid to its starting state before the terrain is
            // returned.
            terrain.Reset();

            return terrain;
        }

        #endregion
    }
}
