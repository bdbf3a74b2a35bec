namespace Calranix.GUI
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// An int value menu item for use in a GUI Menu.
    /// </summary>
    public class IntValueMenuItem : ValueMenuItem
    {
        private int _MinValue;
        private int _MaxValue;

        public override int MinValue
        {
            get { return _MinValue; }
            set { _MinValue = value; }
        }
        
        public override int MaxValue
        {
            get { return _MaxValue; }
            set { _MaxValue = value; }
        }

        /// <summary>
        /// Creates a int value menu item.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="id">Id of the item.</param>
        /// <param name="min">Minimum value of the item.</param>
        /// <param name="max">Maximum value of the item.</param>
        public IntValueMenuItem(string name, int id, int min, int max)
            : base(name, id)
        {
            // Limits are set before SetValue so that the value is judged against this item's
            // range.
            _MinValue = min;
            _MaxValue = max;

            // Starts at the midpoint, which rounds toward zero. For example, min 0 and max 9 give
            // 4. min + max can overflow for large limits.
            SetValue((_MinValue + _MaxValue) / 2);
        }

        /// <summary>
        /// Creates an int value menu item.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="id">Id of the item.</param>
        /// <param name="min">Minimum value of the item.</param>
        /// <param name="max">Maximum value of the item.</param>
        /// <param name="value">Intial value of the item.</param>
        public IntValueMenuItem(string name, int id, int min, int max, int value)
            : base(name, id)
        {
            _MinValue = min;
            _MaxValue = max;

            SetValue(value);
        }

        internal override void Refresh(Menu menu, SpriteFont font)
        {
            // The text is updated from _Value before the base refresh, which lays out the item
            // using that text.
            _ValueText.Text = _Value.ToString();

            base.Refresh(menu, font);
        }
    }
}
