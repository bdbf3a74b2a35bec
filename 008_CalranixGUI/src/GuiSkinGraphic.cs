/*
 * Slices a skin texture into nine pieces from four border sizes and draws them as a frame: corners
 * at their native size, edges stretched along the sides, and the middle stretched over the inside.
 * The constructor computes the source rectangles once, and Render maps them onto any display area,
 * drawing the border, the centre or both according to the display flags. Render draws through
 * gui.SpriteBatch and does not begin a batch itself.
 */
namespace Calranix.GUI
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A graphic taken from a texture, to be used by a Gui Skin
    /// </summary>
    public class GuiSkinGraphic
    {
        /// <summary>
        /// Indices into _Pieces; each names the slot of one of the nine source rectangles.
        /// </summary>
        private const int Middle      = 0;
        private const int TopLeft     = 1;
        private const int TopRight    = 2;
        private const int BottomLeft  = 3;
        private const int BottomRight = 4;
        private const int Top         = 5;
        private const int Bottom      = 6;
        private const int Left        = 7;
        private const int Right       = 8;

        private Texture2D _Texture;
        private Rectangle[] _Pieces;

        /// <summary>
        /// Initializes the GuiSkinGraphics.
        /// </summary>
        /// <param name="texture">The texture used.</param>
        /// <param name="top">The top boarder's height.</param>
        /// <param name="bottom">The bottom boarder's height.</param>
        /// <param name="left">The left boarder's width.</param>
        /// <param name="right">The right boarder's width</param>
        public GuiSkinGraphic(Texture2D texture, int top, int bottom, int left, int right)
        {
            _Texture = texture;
            _Pieces = new Rectangle[9];

            int width = _Texture.Width;
            int height = _Texture.Height;

            // The centre spans whatever the borders leave. For a 32x32 texture with all borders 4,
            // the centre is 24x24, TopRight is (28, 0, 4, 4) and Middle is (4, 4, 24, 24).
            int centreWidth = width - (left + right);
            int centreHeight = height - (top + bottom);

            _Pieces[TopLeft]     =  new Rectangle(0,            0, left, top);
            _Pieces[TopRight]    =  new Rectangle(width  - right,  0, right, top);
            _Pieces[BottomLeft]  =  new Rectangle(0,           height - bottom, left, bottom);
            _Pieces[BottomRight] =  new Rectangle(width  - right, height - bottom, right, bottom);
            _Pieces[Top]         =  new Rectangle(left,         0, centreWidth, top);
            _Pieces[Bottom]      =  new Rectangle(left,         height - bottom, centreWidth, bottom);
            _Pieces[Left]        =  new Rectangle(0,            top, left, centreHeight);
            _Pieces[Right]       =  new Rectangle(width - right,  top, right, centreHeight);
            _Pieces[Middle]      =  new Rectangle(left,           top, centreWidth, centreHeight);
        }

        /// <summary>
        /// Renders the skin.
        /// </summary>
        /// <param name="gui">The Calranix GUI.</param>
        /// <param name="displayArea">The display area.</param>
        /// <param name="color">The colour.</param>
        /// <param name="skinDisplay">The skin display style.</param>
        public void Render(CalranixGUI gui, Rectangle displayArea, Color color, GuiSkinDisplay skinDisplay)
        {
            // Space left between the side borders of the target, into which Top, Bottom and Middle
            // are stretched; a 100-wide area with 4-pixel side borders gives 92.
            int horizontalSpace = displayArea.Width - (_Pieces[Left].Width + _Pieces[Right].Width);
            int verticalSpace   = displayArea.Height  - (_Pieces[Top ].Height  + _Pieces[Bottom].Height);
            
            // First the border.
            if ((skinDisplay & GuiSkinDisplay.Border) != 0)
            {
                // Border corners
                gui.SpriteBatch.Draw(_Texture, new Vector2(displayArea.X, displayArea.Y),
                    _Pieces[TopLeft],     color);
                // Corners use the position overload, so each keeps its source size; the right and
                // bottom corners are offset by their own size to sit flush with the far edges of
                // the area.
                gui.SpriteBatch.Draw(_Texture, new Vector2(displayArea.X + (displayArea.Width - _Pieces[TopRight].Width), displayArea.Y),
                    _Pieces[TopRight],    color);
                gui.SpriteBatch.Draw(_Texture, new Vector2(displayArea.X, displayArea.Y + (displayArea.Height - _Pieces[BottomLeft].Height)),
                    _Pieces[BottomLeft],  color);
                gui.SpriteBatch.Draw(_Texture, new Vector2(displayArea.X + (displayArea.Width - _Pieces[BottomRight].Width),
                    displayArea.Y + (displayArea.Height - _Pieces[BottomRight].Height)),
                    _Pieces[BottomRight], color);

                // Borders
                gui.SpriteBatch.Draw(_Texture, new Rectangle(displayArea.X + _Pieces[Left].Width, displayArea.Y, horizontalSpace, _Pieces[Top].Height),
                    _Pieces[Top], color);
                // Edges use the destination-rectangle overload, so each piece is stretched along
                // its side while keeping its border thickness; the bottom edge sits its own height
                // above the area's lower edge.
                gui.SpriteBatch.Draw(_Texture, new Rectangle(displayArea.X + _Pieces[Left].Width, displayArea.Y +
                    (displayArea.Height - _Pieces[Bottom].Height), horizontalSpace, _Pieces[Bottom].Height),
                    _Pieces[Bottom], color);
                gui.SpriteBatch.Draw(_Texture, new Rectangle(displayArea.X, displayArea.Y + _Pieces[Top].Height, _Pieces[Left].Width, verticalSpace),
                    _Pieces[Left], color);
                gui.SpriteBatch.Draw(_Texture, new Rectangle(displayArea.X + (displayArea.Width - _Pieces[Right].Width), displayArea.Y +
                    _Pieces[Top].Height, _Pieces[Right].Width, verticalSpace),
                    _Pieces[Right], color);
            }

            // Then the centre.
            if ((skinDisplay & GuiSkinDisplay.Background) != 0)
            {
                // With exactly the Background flag, the middle fills the whole area because no
                // border surrounds it; when Border is also set, the middle fills only the inner
                // space the borders leave.
                if (skinDisplay == GuiSkinDisplay.Background)
                    gui.SpriteBatch.Draw(_Texture, new Rectangle(displayArea.X, displayArea.Y, displayArea.Width, displayArea.Height),
                        _Pieces[Middle], color);
                else
                    gui.SpriteBatch.Draw(_Texture, new Rectangle(displayArea.X + _Pieces[Left].Width,
                        displayArea.Y + _Pieces[Top].Height, horizontalSpace, verticalSpace),
                        _Pieces[Middle], color);
            }
        }
    }
}
