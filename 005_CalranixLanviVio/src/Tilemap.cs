/*
 * A grid of optional tiles drawn from the frames of one texture, with optional scrolling and
 * repetition past its edges. UpdateAnimation moves Position by Velocity, wrapped and relative to
 * _DefaultPosition. CalculateRenderArea widens the render area to the camera bound on repeated
 * sides. Render draws only the tiles within the camera's tilemap resolution, wrapping indices
 * where the map repeats.
 */
using System;
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.LanviVio
{
    public class Tilemap : LanviVioObject
    {
        /// <summary>
        /// Indexed [x][y]. A null entry is an empty cell that is skipped when drawing.
        /// </summary>
        private Tile[][] _Tilemap;

        public AnimTexture Texture;
        public Vector2 Scale = Vector2.One;
        public Vector2 Velocity = Vector2.Zero;
        public TilemapRepeat Repeat;
        public bool ExtendVertically;

        private Vector2 _ScrollOffset = Vector2.Zero;
        private Vector2 _Handle;
        private Vector2 _RenderPosition;
        /// <summary>
        /// The base position that the scroll offset is added to. Position is overwritten from it
        /// only while Velocity is non-zero.
        /// </summary>
        protected Vector2 _DefaultPosition;

        /// <summary>
        /// Pixel size of frame 0 after scaling, truncated to an int. All tiles are laid out on this
        /// size whatever frame they show.
        /// </summary>
        public int TileWidth
        {
            get
            {
                return (int)(Texture.FrameRectangle(0).Width * Scale.X);
            }
        }

        public int TileHeight
        {
            get
            {
                return (int)(Texture.FrameRectangle(0).Height * Scale.Y);
            }
        }

        public int MapWidth
        {
            get
            {
                return _Tilemap.Length;
            }
        }

        /// <summary>
        /// Read from the first column, since SetDimensions gives every column the same length.
        /// </summary>
        public int MapHeight
        {
            get
            {
                if (MapWidth > 0)
                {
                    return _Tilemap[0].Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        internal override float Width
        {
            get
            {
                // TileWidth already includes Scale.X.
                return MapWidth * TileWidth;
            }
        }

        internal override float Height
        {
            get
            {
                return MapHeight * TileHeight;
            }
        }

        public override Vector2 Handle
        {
            get
            {
                return _Handle;
            }
            set
            {
                _Handle = value;
            }
        }

        internal override Vector2 RenderPosition
        {
            get
            {
                return _RenderPosition;
            }
        }

        public Tilemap(AnimTexture texture, int width, int height)
        {
            Texture = texture;
            SetDimensions(width, height);
        }

        public Tilemap(AnimTexture texture, int width, int height, BlendState blendState, SamplerState samplerState)
        {
            Texture = texture;
            SetDimensions(width, height);

            _BlendState = blendState;
            _SamplerState = samplerState;
        }

        /// <summary>
        /// Replaces the whole grid, discarding all existing tiles.
        /// </summary>
        public void SetDimensions(int width, int height)
        {
            _Tilemap = new Tile[width][];

            for (int i = 0; i < width; i++)
            {
                _Tilemap[i] = new Tile[height];

                for (int j = 0; j < height; j++)
                {
                    _Tilemap[i][j] = null;
                }
            }
        }

        /// <summary>
        /// Coordinates outside the map are ignored.
        /// </summary>
        public void SetTile(int x, int y, int frame, SpriteEffects flip = SpriteEffects.None)
        {
            if (x >= 0 && x < MapWidth && y >= 0 && y < MapHeight)
            {
                _Tilemap[x][y] = new Tile(frame, flip);
            }
        }

        /// <summary>
        /// Returns -1 for coordinates outside the map and for empty cells.
        /// </summary>
        public int GetTileFrame(int x, int y)
        {
            int tile = -1;

            if (x >= 0 && x < MapWidth && y >= 0 && y < MapHeight)
            {
                Tile tileFrame = _Tilemap[x][y];

                if (tileFrame != null)
                {
                    tile = tileFrame.Frame;
                }
            }

            return tile;
        }

        /// <summary>
        /// The scroll offset grows by Velocity per second and wraps by the map size divided by the
        /// layer projection. A map width of 320 with projection X 2 wraps at 160, so an offset of
        /// 170 becomes 10. The % operator keeps the sign, so negative velocities give negative
        /// offsets.
        /// </summary>
        public override void UpdateAnimation(int timeElapsed, LanviVioWorld world)
        {
            base.UpdateAnimation(timeElapsed, world);

            if (Velocity != Vector2.Zero)
            {
                Vector2 projection = world.GetLayer(Layer).Projection;
                Vector2 mapSize = new Vector2(Width / projection.X, Height / projection.Y);
                float elapsedSeconds = timeElapsed / 1000.0f;

                _ScrollOffset = _ScrollOffset + (Velocity * elapsedSeconds);
                _ScrollOffset.X = _ScrollOffset.X % mapSize.X;
                _ScrollOffset.Y = _ScrollOffset.Y % mapSize.Y;

                Position = _DefaultPosition + _ScrollOffset;
            }
        }

        /// <summary>
        /// Each repeated side stretches the render area to the matching camera edge. Right and
        /// Bottom are measured from X and Y, which may already have been moved.
        /// </summary>
        internal override void CalculateRenderArea(Camera camera, Vector2 position)
        {
            base.CalculateRenderArea(camera, position);

            _RenderPosition = position;

            // Calculate Render Area
            if ((Repeat & TilemapRepeat.Left) != 0)
            {
                _RenderArea.X = camera.Bound.Left;
            }

            if ((Repeat & TilemapRepeat.Right) != 0)
            {
                _RenderArea.Width = camera.Bound.Right - _RenderArea.X;
            }

            if ((Repeat & TilemapRepeat.Top) != 0)
            {
                _RenderArea.Y = camera.Bound.Top;
            }

            if ((Repeat & TilemapRepeat.Bottom) != 0)
            {
                _RenderArea.Height = camera.Bound.Bottom - _RenderArea.Y;
            }
        }

        internal override void Render(Camera camera, Color color)
        {
            if (Texture != null)
            {
                base.Render(camera, color);

                // Visible tile range: the first tile is the floor of minus the render position
                // over the tile size, and the last is the ceiling of that plus the screen's width
                // in tiles, minus one. Render X -50, tile width 32 and resolution 320 give tileX
                // 1.5625, min 1 and max ceil(11.5625) - 1 = 11.
                Vector2 cameraResolution = camera.TilemapResolution;

                // Determine Tilemap Area
                float displayTilesX = cameraResolution.X / TileWidth;
                float displayTilesY = cameraResolution.Y / TileHeight;

                Vector2 relativePosition = _RenderPosition * -1;
                float tileX = relativePosition.X / TileWidth;
                float tileY = relativePosition.Y / TileHeight;

                int minValueX = (int)Math.Floor(tileX);
                int minValueY = (int)Math.Floor(tileY);
                int maxValueX = (int)Math.Ceiling(tileX + displayTilesX) - 1;
                int maxValueY = (int)Math.Ceiling(tileY + displayTilesY) - 1;

                // Limit Regions
                if (minValueX < 0 && (Repeat & TilemapRepeat.Left) != TilemapRepeat.Left)
                {
                    minValueX = 0;
                }

                if (minValueY < 0 && (Repeat & TilemapRepeat.Top) != TilemapRepeat.Top)
                {
                    minValueY = 0;
                }

                if (maxValueX >= MapWidth && (Repeat & TilemapRepeat.Right) != TilemapRepeat.Right)
                {
                    maxValueX = MapWidth - 1;
                }

                if (maxValueY >= MapHeight && (Repeat & TilemapRepeat.Bottom) != TilemapRepeat.Bottom)
                {
                    maxValueY = MapHeight - 1;
                }

                // Render Tiles
                camera.BeginSprites(_BlendState, _SamplerState, ProjectionResolution.Hi);

                for (int j = minValueY; j <= maxValueY; j++)
                {
                    int layer = j;

                    // ExtendVertically repeats the top and bottom rows outward instead of wrapping
                    // the rows.
                    if (ExtendVertically)
                    {
                        if (layer < 0)
                        {
                            layer = 0;
                        }
                        else if (layer >= MapHeight)
                        {
                            layer = MapHeight - 1;
                        }
                    }
                    else
                    {
                        // C# % keeps the dividend's sign, so negative results are shifted up: -1
                        // with height 10 becomes 9.
                        layer = j % MapHeight;

                        if (layer < 0)
                        {
                            layer += MapHeight;
                        }
                    }

                    for (int i = minValueX; i <= maxValueX; i++)
                    {
                        // Columns always wrap, so i = -1 draws the last column.
                        int copy = i % MapWidth;

                        if (copy < 0)
                        {
                            copy += MapWidth;
                        }

                        Tile tile = _Tilemap[copy][layer];

                        if (tile != null && tile.Display)
                        {
                            // Placed by the unwrapped i and j, so repeated copies land outside the
                            // map's own area.
                            Vector2 renderLocation = new Vector2(_RenderPosition.X + (i * TileWidth), _RenderPosition.Y + (j * TileHeight));
                            Texture.Draw(camera.SpriteBatch, renderLocation, tile.Frame, ShadedColor, 0.0f, Scale, tile.Flip);
                        }
                    }
                }
            }
        }
    }
}
