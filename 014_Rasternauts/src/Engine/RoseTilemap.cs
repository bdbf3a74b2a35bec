/*
 * Builds tilemap layers from a binary stream and draws them with one of 19 shared tile sheets,
 * loaded once into a static array before any map is constructed. Load reads size, position, depth,
 * sheet index and the tile grid, then appearance and scrolling settings, and turns on pixel
 * snapping. UpdateControls lets a map that uses sheet 16 act as a control prompt: the frame placed
 * at tile (0,0) selects an action, and tile (1,0) is rewritten with a frame chosen from the pad's
 * current control method and button layout. Reset moves a map back to the position it was built
 * with.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using Calranix.Pool;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Calranix.Action;

namespace Rasternauts.Engine
{
    internal partial class RoseTilemap : Tilemap
    {
        /// <summary>
        /// Cell sizes in pixels passed to AnimTexture for each sheet; SignY is also the divisor in
        /// UnitsHeight.
        /// </summary>
        private const int SmallTile = 64;
        private const int LargeTile = 128;
        private const int SmallRaster = 96;
        private const int SignY = 48;

        /// <summary>
        /// Frames that UpdateControls writes to tile (1,0). ControlNone, 19, also sets the length
        /// of the sheet array.
        /// </summary>
        private const int ControlA = 1;
        private const int ControlB = 3;
        private const int ControlX = 5;
        private const int ControlLeftStick = 7;
        private const int ControlShoulders = 9;
        private const int ControlXB = 16;
        private const int ControlRB = 17;
        private const int ControlLB = 18;
        private const int ControlNone = 19;

        /// <summary>
        /// Frames read from tile (0,0) that select what UpdateControls shows; ControlTexture is the
        /// sheet index that enables it.
        /// </summary>
        private const int ControlJump = 0;
        private const int ControlRun = 2;
        private const int ControlShoot = 4;
        private const int ControlClimb = 6;
        private const int ControlAim = 8;
        private const int ControlTexture = 16;

        private const string Path = "Tilemaps/";

        /// <summary>
        /// Shared by every map and indexed by the texture number read in Load, so valid numbers are
        /// 0 to 18.
        /// </summary>
        private static AnimTexture[] _Texture;

        private Vector2 _Offset = Vector2.Zero; // How far away the centre is from the camera - used for detail positioning
        private Vector2 _WorldSize = Vector2.Zero;
        private int _TextureNo;
        internal BackgroundDetail _RequiredDetail;
        /// <summary>
        /// Map height in pixels divided by 48; for example, 10 rows of 96-pixel tiles give 960 / 48
        /// = 20.
        /// </summary>
        internal float UnitsHeight { get { return (float)MapHeight * TileHeight / RoseTilemap.SignY; } }
        
        /// <summary>
        /// Records the starting position for Reset and picks the shared sheet, so LoadContent must
        /// have run and texture must be within 0 to 18.
        /// </summary>
        public RoseTilemap(Vector2 position, int width, int height, int texture) : base(null, width, height)            
        {
            Position = _DefaultPosition = position;
            _TextureNo = texture;
            Texture = _Texture[texture];
        }

        internal static void LoadContent(ContentManager _Content)
        {
            // The array has ControlNone (19) slots. Slots 17 and 18 are filled through the
            // ControlRB and ControlLB constants, so every index from 0 to 18 holds a sheet.
            _Texture = new AnimTexture[ControlNone];
            _Texture[0] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Forest"), SmallTile, SmallTile);
            _Texture[1] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Base"), SmallTile, SmallTile);
            _Texture[2] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Cloud"), LargeTile, LargeTile);
            _Texture[3] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Soil BG"), SmallRaster, SmallRaster);
            _Texture[4] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Panel"), SmallRaster, SmallRaster);
            _Texture[5] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Rain"), LargeTile, LargeTile);
            _Texture[6] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Raster Rain"), SmallRaster, SmallRaster);
            _Texture[7] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Rusty Panel"), SmallRaster, SmallRaster);
            _Texture[8] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Railing"), SmallRaster, SmallRaster);
            _Texture[9] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Lamp Post"), SmallRaster, SmallRaster);
            _Texture[10] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Equipment"), SmallRaster, SmallRaster);
            _Texture[11] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Pipes"), SmallRaster, SmallRaster);
            _Texture[12] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Droplet"), SmallTile, SmallTile);
            _Texture[13] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Star"), SmallTile, SmallTile);
            _Texture[14] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Comms"), SmallRaster, SmallRaster);
            _Texture[15] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Signs"), SmallRaster, SignY);
            _Texture[16] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Whiteboard"), SmallRaster, SmallRaster);
            _Texture[ControlRB] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Jotter"), LargeTile, LargeTile);
            _Texture[ControlLB] = new AnimTexture(_Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Tilemaps/Pixel Plateau"), SmallRaster, SmallRaster);

            // Ensure no snapping in case we change the pixel depth - saves having to alter the tileset...
            for (int i = 0; i < _Texture.Length; i++) _Texture[i].HandleFlipping = false; 
        }
        internal void UpdateControls(RosePad pad)
        {
            if (_TextureNo == ControlTexture)
            {
                // The rule frame at (0,0) chooses the prompt. A frame that is none of the five
                // rules goes to the default branch, which writes tile (1,0)'s current frame back
                // unchanged.
                int ruleFrame = GetTileFrame(0, 0);
                int ttFrame = 0;

                if (pad.Controls == RosePad.ControlMethod.Joypad)
                {
                    switch (ruleFrame)
                    {
                        case ControlJump:
                            ttFrame = ControlA; // Jump
                            break;
                        // Run shows the face button not used for shooting: under twin aiming,
                        // X-to-shoot gives frame 3 and B-to-shoot gives frame 5. Under shoulder
                        // aiming it shows the shoulder opposite the aiming one. A shoulder setting
                        // outside these three cases leaves frame 0.
                        case ControlRun:
                            switch (pad.ShoulderButtons)
                            {
                                case RosePad.ShoulderButtonSystem.TwinAiming:
                                    switch (pad.FaceButtons)
                                    {
                                        case RosePad.FaceButtonSystem.XToShoot:
                                            ttFrame = ControlB;
                                            break;
                                        case RosePad.FaceButtonSystem.BToShoot:
                                            ttFrame = ControlX;
                                            break;
                                        default:
                                            ttFrame = ControlXB;
                                            break;
                                    }
                                    break;
                                case RosePad.ShoulderButtonSystem.LeftAim:
                                    ttFrame = ControlRB;
                                    break;
                                case RosePad.ShoulderButtonSystem.RightAim:
                                    ttFrame = ControlLB;
                                    break;
                            }

                            break;
                        // Shoot maps X-to-shoot to frame 5, B-to-shoot to frame 3, and any other
                        // face layout to frame 16.
                        case ControlShoot:
                            switch (pad.FaceButtons)
                            {
                                case RosePad.FaceButtonSystem.XToShoot:
                                    ttFrame = ControlX; // Shoot
                                    break;
                                case RosePad.FaceButtonSystem.BToShoot:
                                    ttFrame = ControlB; // Shoot
                                    break;
                                default:
                                    ttFrame = ControlXB; // Shoot
                                    break;
                            }
                            break;
                        case ControlClimb:
                            ttFrame = ControlLeftStick; // Climb or Air Move                            
                            break;
                        // Aim shows the aiming shoulder itself, left aim giving 18 and right aim
                        // 17, or frame 9 for any other setting.
                        case ControlAim:
                            switch(pad.ShoulderButtons)
                            {
                                case RosePad.ShoulderButtonSystem.LeftAim:
                                    ttFrame = ControlLB;
                                    break;
                                case RosePad.ShoulderButtonSystem.RightAim:
                                    ttFrame = ControlRB;
                                    break;
                                default:
                                    ttFrame = ControlShoulders;
                                    break;
                            }
                            break;

                        default:
                            ttFrame = GetTileFrame(1, 0);
                            break;
                    }
                }
                else
                {
                    // For any control method other than Joypad, all five rules show frame 19.
                    switch (ruleFrame)
                    {
                        case ControlJump:
                        case ControlRun:
                        case ControlShoot:
                        case ControlClimb:
                        case ControlAim:
                            ttFrame = ControlNone;
                            break;
                        default:
                            ttFrame = GetTileFrame(1, 0);
                            break;
                    }
                }
                SetTile(1, 0, ttFrame);
            }
        }
        internal void Reset()
        {
            // Restores the position given to the constructor, undoing any movement applied since.
            Position = _DefaultPosition;
        }
        internal static RoseTilemap Load(BMaxStream stream)
        {
            // The read order is the file format: width, height, x, y, z, layer, sheet, tile grid,
            // repeat, vertical extension, colour, blend, scale, velocity and detail level.
            int width = stream.ReadInt();
            int height = stream.ReadInt();

            float positionX = stream.ReadFloat();
            float positionY = stream.ReadFloat();

            float z = stream.ReadFloat();
            int layer = stream.ReadInt();

            byte texture = stream.ReadByte();

            RoseTilemap ts = new RoseTilemap(new Vector2(positionX, positionY), width, height, texture);

            // Z is stored as a float but truncated to an int, so 2.9 becomes 2.
            ts.Z = (int)z;
            ts.Layer = layer;

            // Tiles are stored column by column, with x outer and y inner. A negative tile number
            // has no flip byte after it and leaves the cell unset; otherwise the next byte is read
            // as the SpriteEffects value.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    int tile = stream.ReadInt();
                    if (tile >= 0)
                    {
                        SpriteEffects effect = (SpriteEffects)(stream.ReadByte());
                        ts.SetTile(x, y, tile, effect);
                    }
                }

            ts.Repeat = (TilemapRepeat)stream.ReadByte();
            ts.ExtendVertically = stream.ReadBool();
            ts.Color = stream.ReadColor();
            int blendState = stream.ReadByte();
            // Zero selects alpha blending and any other value selects additive.
            if(blendState == 0) ts.BlendState = BlendState.AlphaBlend;
            else ts.BlendState = BlendState.Additive;

            float scaleX = stream.ReadFloat();
            float scaleY = stream.ReadFloat();
            ts.Scale = new Vector2(scaleX, scaleY);

            float velocityX = stream.ReadFloat();
            float velocityY = stream.ReadFloat();
            ts.Velocity = new Vector2(velocityX, velocityY);

            // Kept in _RequiredDetail for use outside Load.
            BackgroundDetail detailLevel = (BackgroundDetail)stream.ReadByte();
            ts._RequiredDetail = detailLevel;
            ts.ForcePixelSnap = true;

            return ts;
        }
    } // End of Class
} // End of Namespace
