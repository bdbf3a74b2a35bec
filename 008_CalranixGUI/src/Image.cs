/*
 * A gadget that draws one texture, with its area sized to that texture and placed relative to the
 * parent offset. An origin point shifts the area so that the given coordinates mark that point of
 * the texture instead of its top-left corner. Setting Texture flags a refresh, and Refresh then
 * resizes the area to the new texture before deferring to the base gadget.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
    public class Image : Gadget
    {
        private Texture2D _Texture;
        public Texture2D Texture
        {
            get
            {
                return _Texture;
            }
            set
            {
                _Texture = value;
                _Refresh = true;
            }
        }
        private Point _Origin = Point.Zero;
        public Point Origin
        {
            get
            {
                return _Origin;
            }
        }

        public Color Color = Color.White;
        public float Alpha = 1f;
        
        /// <summary>
        /// The texture must be non-null, because its size sets the area.
        /// </summary>
        public Image(string name, Texture2D texture, int x, int y, Gadget parent = null) : base(name, parent)
        {
            _Texture = texture;
            _Area = new Rectangle(x, y, _Texture.Width, _Texture.Height);
        }

        public Image(string name, Texture2D texture, int x, int y, Point origin, Gadget parent = null) : base(name, parent)
        {
            _Texture = texture;
            _Origin = origin;
            _Area = new Rectangle(x - origin.X, y - origin.Y, texture.Width, texture.Height);
        }

        /// <summary>
        /// Keeps the anchor point fixed: with X at 90 and an origin of 10, the anchor is at 100, so
        /// a new origin of 25 moves X to 75.
        /// </summary>
        public void SetOrigin(Point origin)
        {
            _Area = new Rectangle(_Area.X + _Origin.X - origin.X, _Area.Y + _Origin.Y - origin.Y, _Texture.Width, _Texture.Height);

            _Origin = origin;
        }

        /// <summary>
        /// Nothing is drawn while hidden. Otherwise, sprites begin with this gadget's blend and
        /// sampler states.
        /// </summary>
        public override void Render(CalranixGUI gui, int x, int y, float parentFade)
        {
            if (!_Hidden)
            {
                gui.BeginSprites(BlendState, SamplerState);

                // Color.Multiply scales all four channels, alpha included, by the combined parent
                // and own fade.
                Color dispColor = Color.Multiply(Color, parentFade * _FadeValue);

                gui.SpriteBatch.Draw(_Texture, new Vector2(x + _Area.X, y + _Area.Y), dispColor);
            }
        }

        protected override void Refresh(CalranixGUI gui, int x, int y, bool force = false)
        {
            if (_Refresh || force)
            {
                _Area.Width = _Texture.Width;
                _Area.Height = _Texture.Height;

                base.Refresh(gui, x, y, force);
            }
        }
    }
}
