namespace Calranix.GUI
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A GUI Gadget containing a list of menu items.
    /// </summary>
    public class Menu : Gadget
    {
        private List<MenuItem> _Items = new List<MenuItem>();

        // Formatting
        private GuiFormat _ItemFormat = GuiFormat.Left | GuiFormat.Bottom; // How items format.
        /// <summary>
        /// Only the Bottom and Top flags are tested in Refresh. Anything else centres the items
        /// vertically.
        /// </summary>
        private GuiFormat _MenuFormat = GuiFormat.Top; // How the menu as a whole is formatted.

        // Scrolling
        private int _FirstItem = 0;        // The index of the first menu item to be shown.
        private bool _Scrolling = false;   // If the menu is scrolling.

        // Dynamic menu behaviour.
        private bool _AllowSelect = true;  // Can menu items be selected?
        
        // Dynamic (calculated once the draw is refreshed)
        private int _ItemWidth;   // The width of menu items.
        /// <summary>
        /// Used as a divisor in Refresh, so it must not be zero.
        /// </summary>
        private int _ItemHeight;  // The height of menu items.
        private int _ItemsFit;        // The number of items that can fit into the menu.
        private int _ItemsDisplayed;  // The number of items currently being displayed.

        /// <summary>
        /// Vertical offset of the first drawn item, set in Refresh from _MenuFormat.
        /// </summary>
        int _MenuTop; // The location in the menu where the items will be drawn.

        // Item sizes.
        private int _ValueWidth;      // The width of the value on value menu items.
        private int _ValueNameWidth;  // The width of the value's name on value menu items.
        private int _ButtonWidth;     // Width of arrows in value menu items.

        /// <summary>
        /// A list of menu items currently on the menu.
        /// </summary>
        public List<MenuItem> Item
        {
            // This returns the live list, so changes made through it do not set _Refresh.
            get { return _Items; }
        }

        /// <summary>
        /// The number of menu items currently on the menu.
        /// </summary>
        public int Items
        {
            get { return _Items.Count; }
        }

        /// <summary>
        /// The width of the menu items.
        /// </summary>
        public int ItemWidth
        {
            get { return _ItemWidth; }
            set
            {
                _ItemWidth = value;
                // Every layout-affecting setter only flags a refresh. The recalculation happens in
                // the next Render.
                _Refresh = true;
            }
        }

        /// <summary>
        /// The height of the menu items.
        /// </summary>
        public int ItemHeight
        {
            get { return _ItemHeight; }
            set
            {
                _ItemHeight = value;
                _Refresh = true;
            }
        }

        /// <summary>
        /// The width of value's on value menu items.
        /// </summary>
        public int ValueWidth
        {
            get { return _ValueWidth; }
            set
            {
                _ValueWidth = value;
                _Refresh = true;
            }
        }

        /// <summary>
        /// The width of value names.
        /// </summary>
        internal int ValueNameWidth
        {
            get { return _ValueNameWidth; }
        }

        /// <summary>
        /// The width of arrow buttons.
        /// </summary>
        internal int ButtonWidth
        {
            get { return _ButtonWidth; }
        }

        /// <summary>
        /// The behaviour of menu items within the menu.
        /// </summary>
        public GuiFormat ItemFormat
        {
            get { return _ItemFormat; }
            set
            {
                _ItemFormat = value;
                _Refresh = true;
            }
        }

        /// <summary>
        /// Determines how the menu as a wole is formatted if the menu height is not a multiple of the menu items.
        /// </summary>
        public GuiFormat MenuFormat
        {
            get { return _MenuFormat; }
            set
            {
                _MenuFormat = value;
                _Refresh = true;
            }
        }

        /// <summary>
        /// Enables scrolling if the number of items in the menu extends the height of the menu. Off by default.
        /// </summary>
        public bool Scrolling
        {
            get { return _Scrolling; }
            set { _Scrolling = value; }
        }

        /// <summary>
        /// Allow the viewer to select menu items.
        /// </summary>
        public bool AllowSelect
        {
            get { return _AllowSelect; }
            set { _AllowSelect = value; }
        }

        /// <summary>
        /// Time until selected menu items fade from focus to blur.
        /// </summary>
        public int FadeTime
        {
            get { return _FadeTime; }
            // This also restarts the current fade cycle.
            set { _FadeTime = _FadeTimer = value; }
        }
        private int _FadeTime = DefaultFadeTime;  // Time until fade.
        private int _FadeTimer = DefaultFadeTime;  // Current time to fade.

        private const float FadeMinimum = 0.5f;  // Minimum value in which selected items can fade into.
        private const int DefaultFadeTime = 500;  // Default time in which selected items can fade

        /// <summary>
        /// Creates a menu.
        /// </summary>
        /// <param name="name">Name of the menu.</param>
        /// <param name="x">x location of the menu within the GUI.</param>
        /// <param name="y">y location of the menu within the GUI.</param>
        /// <param name="width">Width of the menu.</param>
        /// <param name="height">Height of the menu.</param>
        /// <param name="itemHeight">Height of menu items.</param>
        /// <param name="parent">Parent Gadget</param>
        public Menu(string name, int x, int y, int width, int height, int itemHeight, Gadget parent = null)
            : base(name, parent)
        {
            _Area = new Rectangle(x, y, width, height);

            _ItemWidth = width;
            _ItemHeight = itemHeight;

            AllowMouse = true;
        }

        /// <summary>
        /// Add a menu item.
        /// </summary>
        /// <param name="item">The item to be added to the menu.</param>
        public void AddItem(MenuItem item)
        {
            _Items.Add(item);
            _Refresh = true;
        }

        /// <summary>
        /// Remove a menu item.
        /// </summary>
        /// <param name="item">The item to be removed from the menu.</param>
        public void RemoveItem(MenuItem item)
        {
            _Items.Remove(item);
            _Refresh = true;
        }

        /// <summary>
        /// Removes all the items from the menu.
        /// </summary>
        public void ClearItems()
        {
            _Items.Clear();
            _Refresh = true;
        }

        /// <summary>
        /// Sets which menu item is at the top of the menu.
        /// Note: avoid using this. This function was thrown together and has not bee up-kept.
        /// </summary>
        /// <param name="index">Index of the item to show first.</param>
        public void SetFirstItem(int index)
        {
            // Without scrolling, the first item is always index 0.
            if (!Scrolling || index < 0)
            {
                _FirstItem = 0; return;
            }

            // The index is clamped so a full page still shows. This is computed over all items,
            // hidden ones included.
            int lastEntry = Items - _ItemsDisplayed;
            if (index > lastEntry)
                _FirstItem = lastEntry;
            else _FirstItem = index;
        }

        /// <summary>
        /// Hides or shows a menu item, preventing it from being rendered while hidden.
        /// </summary>
        /// <param name="item">Index of the item.</param>
        /// <param name="hide">Whether the item is hidden.</param>
        public void HideItem(int item, bool hide)
        {
            if (item < 0 || item >= _Items.Count)
                return;

            _Items[item].Hidden = hide;
            _Refresh = true;
        }

        /// <summary>
        /// Counts items that are not hidden.
        /// </summary>
        public int CountVisibleItems()
        {
            int count = 0;

            foreach (MenuItem menuItem in _Items)
            {
                if (!menuItem.Hidden)
                    count ++;
            }

            return count;
        }

        /// <summary>
        /// Returns the index of the first visible item with this ID. It returns 0 when none
        /// matches, which cannot be told apart from a match at index 0.
        /// </summary>
        public int FindIndexWithId(int id)
        {
            int index = 0;
            int i = 0;

            while (i < _Items.Count)
            {
                if (!_Items[i].Hidden && _Items[i].ID == id)
                {
                    index = i;
                    break;
                }
                i ++;
            }

            return index;
        }

        /// <summary>
        /// Updates the selected menu item's time change inbetween focus and blur.
        /// </summary>
        /// <param name="time">Previous frame's time in milliseconds.</param>
        protected internal override void Update(int time)
        {
            // _FadeTimer runs from _FadeTime down to -_FadeTime, then wraps back up by 2 *
            // _FadeTime. Its absolute value makes a triangle wave. For example, with 500: 500,
            // then 0, then -500, then 500 again.
            _FadeTimer -= time;

            if (_FadeTimer < -_FadeTime)
            {
                _FadeTimer += _FadeTime * 2;
            }

            base.Update(time);
        }

        /// <summary>
        /// Restarts the fade from its highest point, so a newly highlighted item starts fully
        /// highlighted.
        /// </summary>
        public void ResetFadeTimer()
        {
            _FadeTimer = _FadeTime;
        }

        /// <summary>
        /// Renders the Menu
        /// </summary>
        /// <param name="gui">The GUI rendering this menu.</param>
        /// <param name="x">The render x location of the GUI.</param>
        /// <param name="y">The render y location of the GUI.</param>
        public override void Render(CalranixGUI gui, int x, int y, float parentFade)
        {
            if (!_Hidden)
            {
                // Make sure everything is up to date.
                Refresh(gui, x, y);

                Rectangle displayArea = new Rectangle(x + _Area.X, y + _Area.Y, _ItemWidth, _ItemHeight);
                int spacing = 0;

                SpriteFont font = GetFont();

                int displayedItems = 0;
                int itemIndex = 0;

                // Begin sprite rendering (for text) for all labels.
                gui.BeginSprites(BlendState, SamplerState);

                // Hidden items are skipped without using up a display slot, so up to
                // _ItemsDisplayed visible items are drawn starting from _FirstItem.
                while (displayedItems < _ItemsDisplayed && (_FirstItem + itemIndex) < Items)
                {
                    if (!_Items[_FirstItem + itemIndex].Hidden)
                    {
                        // Only visible items advance spacing, so hidden items leave no gap.
                        displayArea.Y = y + _Area.Y + _MenuTop + _ItemHeight * spacing; // Run the items along the menu.

                        _Items[_FirstItem + itemIndex].Render(gui, this, displayArea, GetFont(), (GuiColorScheme)_ColorScheme, parentFade * _FadeValue);
                        spacing += 1;
                        displayedItems += 1;
                    }

                    itemIndex += 1;
                }

                // base.Render also begins the sprite render. Conflict! Base is first called at the end.
                base.Render(gui, x, y, parentFade);
            }
        }

        /// <summary>
        /// Returns a text colour between main and highlight, following the fade wave.
        /// </summary>
        internal Color GetFadeColour(GuiColorScheme scheme, ColorElement main, ColorElement highlight)
        {
            // Proportion = 0.5 + |timer| / (2 * |fadeTime|), which ranges from 0.5 to 1.0. With a
            // 500 ms fade and timer at 250, this gives 0.5 + 250/1000 = 0.75.
            float proportion = FadeMinimum + Math.Abs(_FadeTimer) / (Math.Abs(_FadeTime) / FadeMinimum);

            return Color.Lerp(scheme.GetColor(main, ColorType.Text), scheme.GetColor(highlight, ColorType.Text), proportion);
        }

        /// <summary>
        /// Recalculates the area and location of items after calling one or more changes.
        /// </summary>
        /// <param name="gui">The GUI.</param>
        /// <param name="x">Render x location of the GUi.</param>
        /// <param name="y">Render y location of the GUI.</param>
        /// <param name="force">Force refresh even if unnecessary.</param>
        protected override void Refresh(CalranixGUI gui, int x, int y, bool force = false)
        {
            if (_Refresh || force)
            {
                RefreshFont(gui);

                // Calculate Area
                _Area.Width = _ItemWidth;
                // Integer division gives whole items only. A 100 pixel menu with 30 pixel items
                // fits 3.
                _ItemsFit = _Area.Height / _ItemHeight;

                // Calculate how many items will be displayed.
                if (_ItemsFit > Items)
                    _ItemsDisplayed = Items;
                else _ItemsDisplayed = _ItemsFit;

                // Bottom is tested before Top, so when both flags are set the items align to the
                // bottom.
                if ((_MenuFormat & GuiFormat.Bottom) == GuiFormat.Bottom)
                {
                    int itemsDisplayed = Math.Min(CountVisibleItems(), _ItemsDisplayed);
                    // Bottom alignment leaves a gap at the top. For example, 100 - 30 * 3 = 10.
                    _MenuTop = _Area.Height - (_ItemHeight * itemsDisplayed);
                }
                else if ((_MenuFormat & GuiFormat.Top) == GuiFormat.Top)
                {
                    _MenuTop = 0;
                }
                else
                {
                    // Middle
                    int itemsDisplayed = Math.Min(CountVisibleItems(), _ItemsDisplayed);
                    // Centring: with 3 visible items of 30 pixels in 100, this gives 50 - 45 = 5.
                    _MenuTop = _Area.Height / 2 - (_ItemHeight * itemsDisplayed / 2);
                }

                SpriteFont font = GetFont();

                // Value menu items.
                _ButtonWidth = (int)Math.Round(font.MeasureString("<").X);
                int space = (int)Math.Round(font.MeasureString(" ").X);
                // Value names get whatever width is left after the value and one space.
                _ValueNameWidth = _ItemWidth - (_ValueWidth + space);

                // Items are refreshed after the widths above are known, because they read
                // ButtonWidth and ValueNameWidth.
                foreach (MenuItem item in _Items)
                    item.Refresh(this, font);

                base.Refresh(gui, x, y, force);
            }
        }

        /// <summary>
        /// Returns the first item that is not hidden. If all items are hidden, it falls back to the
        /// base gadget's index.
        /// </summary>
        public override int FirstVisibleIndex()
        {
            // The index to return. If no items are visible, defaults to the Menu's FirstVisibleIndex.
            int index = 0;
            bool found = false;

            while (!found && index < Items)
            {
                if (!_Items[index].Hidden)
                    found = true;
                else index ++;
            }

            if (!found)
                index = base.FirstVisibleIndex();

            return index;
        }

        /// <summary>
        /// Sets the cursor highlighting the Gadget.
        /// </summary>
        internal override void SetCursor(GuiCursor cursor)
        {
            base.SetCursor(cursor);

            // Set the menu item as well.
            if (cursor.GadgetIndex >= 0 && cursor.GadgetIndex < Items)
                _Items[cursor.GadgetIndex].SetCursor(cursor);

            ResetFadeTimer();
        }

        /// <summary>
        /// Clears the cursor from the Gadget.
        /// </summary>
        /// <param name="cursor">Cursor to clear.</param>
        internal override void UnsetCursor(GuiCursor cursor)
        {
            base.UnsetCursor(cursor);

            if (cursor.GadgetIndex >= 0 && cursor.GadgetIndex < Items)
                _Items[cursor.GadgetIndex].UnsetCursor(cursor);

            ResetFadeTimer();
        }

        /// <summary>
        /// Sets the mouse highlighting on the Gadget.
        /// </summary>
        internal override void SetMouse(GuiMouse mouse)
        {
            base.SetMouse(mouse);

            if (mouse.GadgetIndex >= 0 && mouse.GadgetIndex < Items)
                _Items[mouse.GadgetIndex].SetMouse();

            ResetFadeTimer();
        }

        /// <summary>
        /// Clears the mouse from the Gadget.
        /// </summary>
        internal override void UnsetMouse(GuiMouse mouse)
        {
            base.UnsetMouse(mouse);

            if (mouse.GadgetIndex >= 0 && mouse.GadgetIndex < Items)
                _Items[mouse.GadgetIndex].UnsetMouse();

            ResetFadeTimer();
        }

        /// <summary>
        /// Updates the navigation based on the cursor's direction.
        /// </summary>
        /// <param name="gui">The GUI.</param>
        /// <param name="cursor">Cursor used to navigate.</param>
        internal override void UpdateCursorNav(CalranixGUI gui, GuiCursor cursor)
        {
            // magnitude starts at the current item and becomes the index the cursor moves to.
            int magnitude = cursor.GadgetIndex;

            // Unselect the current item. If it returns true (value has changed), a refresh will be required.
            if (cursor.GadgetIndex >= 0 && cursor.GadgetIndex < Items)
            {
                _Items[cursor.GadgetIndex].UnsetCursor(cursor);
                if (_Items[cursor.GadgetIndex].UpdateCursorNav(gui, cursor, this))
                    _Refresh = true;
            }

            // Here we determine the direction, and enter it into a magnitude.
            int direction = 0;

            if ((cursor.Direction & CursorDirection.Up) != 0)
                direction = -1;
            else if ((cursor.Direction & CursorDirection.Down) != 0)
                direction = 1;

            // If there is any direction at all...
            if (direction != 0)
            {
                // The search walks past hidden items in one direction. At either end it falls back
                // to the current index and stops, so it does not wrap around.
                magnitude += direction;
                bool found = false;

                // Loop the index until a suitable item is found. Ignore hidden items.
                while (!found)
                {
                    if (magnitude < 0 || magnitude >= Items)
                        magnitude = cursor.GadgetIndex;
                    else
                    {
                        if (_Items[magnitude].Hidden)
                            magnitude += direction;
                        else found = true;
                    }

                    if (found || magnitude == cursor.GadgetIndex)
                        break;
                }
                // This ensures each of the items fade time is reset.
                ResetFadeTimer();
            }

            // If no items are visible we want to show this gadgets first visible index.
            if (magnitude < 0 || magnitude >= Items || _Items[magnitude].Hidden)
                magnitude = FirstVisibleIndex();

            if (magnitude < 0 || magnitude >= Items)
                return;

            _Items[magnitude].SetCursor(cursor);

            // If the cursor in this menu has moved to a new item, post a cursor over event.
            if (cursor.GadgetIndex != magnitude)
            {
                cursor.GadgetIndex = magnitude;
                gui.PostEvent(EventType.CursorOver, this, _Items[magnitude].ID, 0, magnitude);
            }

            // Scroll properly:
            if (magnitude < _FirstItem)
                SetFirstItem(magnitude);
            else if (magnitude >= _FirstItem + _ItemsFit)
                SetFirstItem(_FirstItem + 1);
        }

        /// <summary>
        /// Updates a cursor clicking upon the gadget.
        /// </summary>
        /// <param name="gui">The GUI.</param>
        /// <param name="cursor">Cursor used to navigate.</param>
        /// <param name="button">Button clicked on.</param>
        internal override void UpdateCursorHit(CalranixGUI gui, GuiCursor cursor, CursorButton button)
        {
            // Only Select posts an event, and only when GadgetIndex refers to an item.
            switch (button)
            {
                case CursorButton.Select:
                    if (cursor.GadgetIndex >= 0 && cursor.GadgetIndex < Items)
                        gui.PostEvent(EventType.Select, this, _Items[cursor.GadgetIndex].ID, 0, cursor.GadgetIndex);
                    break;

                default: break;
            }

            base.UpdateCursorHit(gui, cursor, button);
            ResetFadeTimer();
        }

        /// <summary>
        /// Posts a cursor over event to a specific menu item within this menu.
        /// </summary>
        /// <param name="gui">The GUI.</param>
        /// <param name="index">Index of the menu item.</param>
        internal override void PostCursorOverEvent(CalranixGUI gui, int index)
        {
            if (index < 0 || index >= _Items.Count)
                return;

            gui.PostEvent(EventType.CursorOver, this, _Items[index].ID, 0, index);
        }

        /// <summary>
        /// Updates value modification caused by left/right clicks.
        /// </summary>
        /// <param name="gui">The GUI.</param>
        /// <param name="selection">The mouse selection, holding the selected index.</param>
        internal override void UpdateMouseSelect(CalranixGUI gui, GadgetSelection selection)
        {
            int index = selection.Index;
            if (index < 0 || index >= _Items.Count)
                return;

            if (_Items[index].UpdateMouseSelect(gui, selection))
            {
                _Refresh = true;
            }
        }

        internal override GadgetSelection GetGadgetAtLocation(int x, int y)
        {
            // Hit testing mirrors the item layout in Render. x and y are relative to the menu, so
            // the item rectangle starts at 0.
            GadgetSelection selection = base.GetGadgetAtLocation(x, y);

            if (selection.IsThisGadget(this))
            {
                Rectangle area = new Rectangle(0, 0, _ItemWidth, _ItemHeight);
                
                int spacing = 0;
                int displayedItems = 0;
                int itemIndex = _FirstItem;

                int gadgetIndex = 0;
                int gadgetId = 0;
                bool validGadget = false;

                while (displayedItems < _ItemsDisplayed && (itemIndex) < Items)
                {
                    if (!_Items[itemIndex].Hidden)
                    {
                        area.Y = _MenuTop + _ItemHeight * spacing; // Run the items along the menu.

                        if (area.Contains(x, y))
                        {
                            gadgetIndex = _Items[itemIndex].GetSelectionDataAtLocation(this, x);
                            gadgetId = _Items[itemIndex].ID;

                            selection = new GadgetSelection(this, itemIndex, gadgetId, gadgetIndex);
                            validGadget = true;
                            break;
                        }
                        spacing += 1;
                        displayedItems += 1;
                    }
                    itemIndex += 1;
                }

                // A point inside the menu but not on any item counts as no selection.
                if (!validGadget)
                {
                    selection = GadgetSelection.None;
                }
            }

            return selection;
        }
    }
}
