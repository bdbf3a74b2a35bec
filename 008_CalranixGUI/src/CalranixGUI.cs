/*
 * Maps a fixed design resolution onto the real viewport and runs a GUI on top of it. It tracks up
 * to four cursors plus a mouse, named screens with a back-history, named panels that can be opened
 * as dialogs, and a queue of GuiEvents. Update runs the current screen and the open dialogs, polls
 * the mouse, picks mouse or cursor mode, then lets either the mouse or each cursor act on gadgets.
 * Render draws the screen, then the dialogs in the order they were opened, then the mouse pointer
 * or the cursors, and closes any sprite batch that BeginSprites opened. Changing screen pushes
 * history, posts a SetScreen event and resets the cursors' gadgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calranix.Log;

namespace Calranix.GUI
{
    [Flags]
    public enum GuiFormat
    {
        /// <summary>
        /// Centre has value zero, so it is what remains when no alignment bit is set and cannot be
        /// tested for as a bit of its own.
        /// </summary>
        Centre = 0x0,
        Left = 0x1,
        Right = 0x2,
        Top = 0x4,
        Bottom = 0x8,
        Multiline = 0x10,

        Standard = Left | Top
    }

    [Flags]
    public enum GuiSkinDisplay
    {
        None             = 0,
        Border           = 1,
        Background       = 2,

        /// <summary>
        /// Both is the combination Border | Background.
        /// </summary>
        Both             = 3
    }

    public enum ColorElement
    {
        Main,
        Cursor,
        Heading,
        Item,
        Selected,
        Highlighted
    }

    public enum ColorType
    {
        Background,
        Text
    }

    [Flags]
    public enum CursorIndex
    {
        None = 0x0,
        One = 0x1,
        Two = 0x2,
        Three = 0x4,
        Four = 0x8
    }

    public enum CursorButton
    {
        Select,
        AltSelect
    }

    [Flags]
    public enum CursorDirection
    {
        None    = 0,
        Up      = 1,
        Down    = 2,
        Left    = 4,
        Right   = 8
    }

    public enum MouseCursorStyle
    {
        Normal,
        MouseOver,
        MouseDown
    }

    public enum EventType
    {
        SetScreen,
        BackScreen,
        Select,
        CursorOver,
        MenuItemChanged,
        Advance,
        CursorMove,
        MouseEnter,
        MouseSelect
    }

    public enum GadgetState
    {
        Idle,
        Busy
    }

    public enum GadgetFadeType
    {
        None,
        FadeIn,
        FadeOut
    }

    public class CalranixGUI
    {
        /// <summary>
        /// Matches the four single-bit CursorIndex values AddCursor can hand out.
        /// </summary>
        private const int MaxCursors = 4;

        private static Logger _Logger = new Logger("CalranixGUI");

        public GuiSkin Skin;
        private GraphicsDevice _GraphicsDevice;

        /// <summary>
        /// _Resolution is the virtual size after widening to the viewport's aspect ratio,
        /// _BaseResolution is the requested design size, and _Origin is the offset that centres the
        /// design area inside the virtual area.
        /// </summary>
        private Vector2 _Resolution;
        private Vector2 _BaseResolution;
        private Point _Origin;
        private Matrix _SpriteProjection;
        private Rectangle _TitleSafeArea;
        private Vector2 _ScreenConversionScale;
        private SpriteBatch _SpriteBatch;
        /// <summary>
        /// Records whether Begin has been called without a matching End, so BeginSprites never
        /// nests batches and EndSprites never ends an unopened one.
        /// </summary>
        private bool _SpriteBatchActive = false;
        private BlendState _LastBlendState;
        private SamplerState _LastSamplerState;

        public float Width
        {
            get { return _Resolution.X; }
        }

        public float Height
        {
            get { return _Resolution.Y; }
        }

        public Vector2 Resolution
        {
            get { return _Resolution; }
        }

        public Vector2 BaseResolution
        {
            get { return _BaseResolution; }
        }

        public Rectangle TitleSafeArea
        {
            get { return _TitleSafeArea; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return _SpriteBatch; }
        }

        public bool Hidden = false;

        private List<GuiCursor> _Cursors = new List<GuiCursor>();

        public int Cursors
        {
            get { return _Cursors.Count; }
        }

        public bool AutoCursorOnNewScreen = true;

        private Dictionary<string, Screen> _Screens = new Dictionary<string, Screen>();

        public int Screens { get { return _Screens.Count; } }

        private Dictionary<string, Panel> _Panels = new Dictionary<string, Panel>();

        public int Panels { get { return _Panels.Count; } }

        private List<Panel> _Dialogs = new List<Panel>();

        public int OpenDialogs { get { return _Dialogs.Count; } }

        private Screen _CurrentScreen;

        public Screen CurrentScreen {  get { return _CurrentScreen; } }

        private Stack<Screen> _History = new Stack<Screen>();
        public int History { get { return _History.Count; } }

        private Queue<GuiEvent> _Events = new Queue<GuiEvent>();
        public int Events { get { return _Events.Count; } }

        internal Point Origin { get { return _Origin; } }

        private bool _MouseMode = false;

        public bool MouseMode { get { return _MouseMode; } }

        private GuiMouse _Mouse;
        public GuiMouse Mouse { get { return _Mouse; } }

        /// <summary>
        /// With the viewport's own size as the design size, the scale is 1 and the origin is zero;
        /// the title-safe area is copied from the viewport.
        /// </summary>
        public CalranixGUI(GraphicsDevice graphics)
        {
            _GraphicsDevice = graphics;

            _Mouse = new GuiMouse(CursorIndex.One);

            SetResolution(_GraphicsDevice.Viewport.Width, _GraphicsDevice.Viewport.Height);
            _TitleSafeArea = graphics.Viewport.TitleSafeArea;
        }

        public CalranixGUI(GraphicsDevice graphics, float width, float height)
        {
            _GraphicsDevice = graphics;

            _Mouse = new GuiMouse(CursorIndex.One);

            // SetResolution must run before SetTitleSafeBuffer, which reads _BaseResolution; a
            // buffer of 0 makes the safe area the whole design area.
            SetResolution(width, height);
            SetTitleSafeBuffer(0);
        }

        /// <summary>
        /// Example: design 1280x720 on a 1920x1200 viewport gives ratios 1.78 and 1.6, so the
        /// virtual size becomes 1280x800, the origin (0,40), both multipliers 1.5, and the mouse
        /// lock area (0,60) sized 1920x1080.
        /// </summary>
        public void SetResolution(float width, float height)
        {
            _Resolution = new Vector2(width, height);

            _BaseResolution = new Vector2(width, height);

            float screenWidth = _GraphicsDevice.Viewport.Width;
            float screenHeight = _GraphicsDevice.Viewport.Height;

            float screenRatio = _BaseResolution.X / _BaseResolution.Y;
            float curRatio = screenWidth / screenHeight;

            // A wider viewport keeps the design height and extends the width, otherwise the width
            // is kept and the height extended; either way both multipliers come out equal, so
            // aspect is preserved and the whole design area fits.
            if (curRatio >= screenRatio)
                _Resolution = new Vector2(_BaseResolution.Y * curRatio, _BaseResolution.Y);
            else
                _Resolution = new Vector2(_BaseResolution.X, _BaseResolution.X / curRatio);


            _Origin = new Point((int)((_Resolution.X - _BaseResolution.X) / 2), (int)((_Resolution.Y - _BaseResolution.Y) / 2));

            float xMultiplier = screenWidth / _Resolution.X;
            float yMultiplier = screenHeight / _Resolution.Y;

            _SpriteProjection = Matrix.CreateScale(xMultiplier, yMultiplier, 1);

            // The SpriteBatch is created here, so both constructors rely on their SetResolution
            // call before anything can render.
            _SpriteBatch = new SpriteBatch(_GraphicsDevice);

            _ScreenConversionScale = new Vector2(1 / xMultiplier, 1 / yMultiplier);

            // The lock position and area are in real viewport pixels; the area is the design
            // region mapped back to the viewport, leaving out the margins added by the aspect
            // correction.
            Mouse.SetLockPosition((int)(screenWidth / 2f), (int)(screenHeight / 2f));

            Vector2 lockOrigin = new Vector2(_Origin.X * xMultiplier, _Origin.Y * yMultiplier);
            Bound bound = new Bound(lockOrigin, screenWidth - (lockOrigin.X * 2), screenHeight - (lockOrigin.Y * 2));
            Mouse.SetLockArea(bound);
        }

        /// <summary>
        /// The rectangle is in design coordinates from the design area's top-left, not the virtual
        /// one; for example, a buffer of 20 on 1280x720 gives (20,20,1240,680).
        /// </summary>
        public void SetTitleSafeBuffer(int top, int bottom, int left, int right)
        {
            _TitleSafeArea.X = left;
            _TitleSafeArea.Y = top;

            _TitleSafeArea.Width = (int)_BaseResolution.X - (left + right);
            _TitleSafeArea.Height = (int)_BaseResolution.Y - (top + bottom);
        }

        public void SetTitleSafeBuffer(int buffer)
        {
            SetTitleSafeBuffer(buffer, buffer, buffer, buffer);
        }

        /// <summary>
        /// Turns a viewport pixel into design coordinates by undoing the projection scale, then the
        /// origin offset; with the earlier example, (960,600) becomes (640,400) and then (640,360).
        /// Pixels in the margins come out negative or beyond the design size.
        /// </summary>
        public Point ConvertScreenCoordinates(int x, int y)
        {
            int newX = (int)Math.Round(x * _ScreenConversionScale.X);
            int newY = (int)Math.Round(y * _ScreenConversionScale.Y);

            newX -= _Origin.X;
            newY -= _Origin.Y;

            return new Point(newX, newY);
        }

        /// <summary>
        /// Only the device changes; the resolution, projection and SpriteBatch stay as they were
        /// until SetResolution is called again.
        /// </summary>
        public void SetGraphicsDevice(GraphicsDevice graphicsDevice)
        {
            _GraphicsDevice = graphicsDevice;
        }

#region Cursors
        /// <summary>
        /// The new cursor's index is the bit 1 &lt;&lt; count, so the first gets One and the fourth
        /// Four; once four exist this returns null.
        /// </summary>
        public GuiCursor AddCursor()
        {
            GuiCursor newCursor = null;

            if (Cursors < MaxCursors)
            {
                newCursor = new GuiCursor((CursorIndex)(1 << Cursors));
                _Cursors.Add(newCursor);
            }

            return newCursor;
        }

        /// <summary>
        /// The List indexer throws for an index outside the cursors added so far.
        /// </summary>
        public GuiCursor GetCursor(int index)
        {
            return _Cursors[index];
        }

        /// <summary>
        /// Any value that is not a single cursor bit, such as None or a combination, leaves
        /// cursorIndex at 0 and so returns the first cursor when one exists; a cursor not yet added
        /// gives null.
        /// </summary>
        public GuiCursor GetCursor(CursorIndex index)
        {
            int cursorIndex = 0;
            switch (index)
            {
                case CursorIndex.One: cursorIndex = 0; break;
                case CursorIndex.Two: cursorIndex = 1; break;
                case CursorIndex.Three: cursorIndex = 2; break;
                case CursorIndex.Four: cursorIndex = 3; break;
            }

            if (cursorIndex >= 0 && cursorIndex < _Cursors.Count)
            {
                return _Cursors[cursorIndex];
            }

            return null;
        }

        public void ClearCursorInput()
        {
            for (int i = 0; i < Cursors; i++)
                _Cursors[i].Flush();
        }

        public void ClearCursorGadgets()
        {
            for (int i = 0; i < Cursors; i++)
                _Cursors[i].ClearGadget();
        }

        public void SetCursorGadget(GuiCursor cursor, Gadget gadget)
        {
            cursor.SetGadget(gadget);

            if (gadget != null)
            {
                gadget.PostCursorOverEvent(this, cursor.Index);
            }
        }

        /// <summary>
        /// The index is applied after SetGadget and only for a non-null gadget; a null gadget
        /// clears the cursor without posting an event.
        /// </summary>
        public void SetCursorGadget(GuiCursor cursor, Gadget gadget, int index)
        {
            cursor.SetGadget(gadget);

            if (gadget != null)
            {
                cursor.SetGadgetIndex(index);
                gadget.PostCursorOverEvent(this, cursor.Index);
            }
        }
#endregion
#region Mouse Mode
        /// <summary>
        /// True when any cursor reports input and false with no cursors; after the first true, the
        /// || stops reading the remaining cursors' Input.
        /// </summary>
        private bool CursorInput()
        {
            bool input = false;

            foreach (GuiCursor c in _Cursors)
            {
                input = input || c.Input;
            }

            return input;
        }

        /// <summary>
        /// The mode flips to mouse only when the mouse has input and no cursor does, and back only
        /// when a cursor has input and the mouse does not; when both or neither have input the mode
        /// stays. Example: not in mouse mode, mouse input true, cursor input false gives doCheck
        /// false and so mouse mode.
        /// </summary>
        private void DetectMouseMode()
        {
            bool doCheck = !_MouseMode;

            if (doCheck)
            {
                doCheck = CursorInput() || !_Mouse.Input;

                if (!doCheck)
                {
                    _MouseMode = true;
                }
            }
            else
            {
                doCheck = _Mouse.Input || !CursorInput();

                if (!doCheck)
                {
                    _MouseMode = false;
                }
            }
        }

        /// <summary>
        /// The value set here can be changed again by DetectMouseMode on the next Update.
        /// </summary>
        public void SetMouseMode(bool mouseMode)
        {
            _MouseMode = mouseMode;
        }
#endregion
#region Screens
        /// <summary>
        /// Dictionary.Add throws on a duplicate name.
        /// </summary>
        public void AddScreen(string name, Screen screen)
        {
            _Screens.Add(name, screen);
        }

        /// <summary>
        /// An unknown name gives null, which SetScreen(string) then ignores.
        /// </summary>
        public Screen GetScreen(string name)
        {
            Screen s = null;
            _Screens.TryGetValue(name, out s);
            return s;
        }

        public void SetScreen(string name)
        {
            SetScreen(GetScreen(name));
        }

        /// <summary>
        /// The outgoing screen is pushed even when it is null, as on the first call, so BackScreen
        /// can return to no screen, after which Render and Update skip the screen. The SetScreen
        /// event is queued before AutoPositionCursor adds its CursorOver events.
        /// </summary>
        public void SetScreen(Screen screen)
        {
            if (screen != null && screen != _CurrentScreen)
            {
                _History.Push(_CurrentScreen);
                _CurrentScreen = screen;
                PostEvent(EventType.SetScreen, null, 0, 0, 0);
                ClearCursorGadgets();
                AutoPositionCursor();
            }
        }

        /// <summary>
        /// The screen being left is not pushed, so going back only shrinks the history.
        /// </summary>
        public void BackScreen()
        {
            if (History > 0)
            {
                _CurrentScreen = _History.Pop();
                PostEvent(EventType.SetScreen, null, 0, 0, 0);
                ClearCursorGadgets();
                AutoPositionCursor();
            }
        }

        public void ClearScreenHistory()
        {
            _History.Clear();
        }
#endregion
#region Cursor Positioning
        /// <summary>
        /// Every cursor moves to the screen's CursorDefault, and each posts its own CursorOver
        /// event. When AutoCursorOnNewScreen is false, the cursors keep the empty gadgets that
        /// ClearCursorGadgets left them.
        /// </summary>
        private void AutoPositionCursor()
        {
            if (_CurrentScreen != null && AutoCursorOnNewScreen && _CurrentScreen.CursorDefault != null)
            {
                for (int i = 0; i < Cursors; i++)
                {
                    _Cursors[i].SetGadget(_CurrentScreen.CursorDefault);

                    if (_CurrentScreen.CursorDefault != null)
                        _CurrentScreen.CursorDefault.PostCursorOverEvent(this, _Cursors[i].Index);
                }
            }
        }
#endregion
#region Panels/Dialogs
        /// <summary>
        /// Panels are keyed by their Name, and a duplicate name throws.
        /// </summary>
        public void AddPanel(Panel panel)
        {
            _Panels.Add(panel.Name, panel);
        }

        public Panel GetPanel(string name)
        {
            Panel p = null;
            _Panels.TryGetValue(name, out p);

            return p;
        }

        public void OpenDialog(string name)
        {
            Panel p = GetPanel(name);

            if (p != null)
                TryOpenDialog(p);
        }

        /// <summary>
        /// Only a panel already registered through AddPanel can be opened; Values.Contains scans
        /// every panel.
        /// </summary>
        public void OpenDialog(Panel dialog)
        {
            if (_Panels.Values.Contains(dialog))
            {
                TryOpenDialog(dialog);
            }
        }

        /// <summary>
        /// Keeps each panel in the list at most once; list order is the order in which dialogs are
        /// rendered and updated.
        /// </summary>
        private void TryOpenDialog(Panel dialog)
        {
            if (!_Dialogs.Contains(dialog))
            {
                _Dialogs.Add(dialog);
            }
        }

        /// <summary>
        /// Does nothing when the panel is not open.
        /// </summary>
        public void CloseDialog(Panel dialog)
        {
            _Dialogs.Remove(dialog);
        }

        public void CloseAllDialogs()
        {
            _Dialogs.Clear();
        }
#endregion
#region Draw
        /// <summary>
        /// Nothing is drawn when Hidden is set or no screen is current. Positions are offset by the
        /// origin so the design area sits centred in the virtual area.
        /// </summary>
        public void Render()
        {
            if (!Hidden && _CurrentScreen != null)
            {
                _CurrentScreen.Render(this, _Origin.X, _Origin.Y);

                foreach (Panel p in _Dialogs)
                    p.Render(this, _Origin.X, _Origin.Y, 1f);

                // The mouse pointer replaces the cursors only when mouse mode is on and the screen
                // allows the mouse; the mouse position is in design coordinates, so the origin is
                // added.
                if (_MouseMode && _CurrentScreen.AllowMouse)
                {
                    Point mousePos = _Mouse.Position;
                    Vector2 pos = new Vector2(mousePos.X + _Origin.X, mousePos.Y + _Origin.Y);

                    Skin.RenderMouseCursor(this, _Mouse.CursorStyle, pos);
                }
                else
                {
                    foreach (GuiCursor c in _Cursors)
                        c.Render(this);
                }

                // Flushes whatever batch the screen, dialog and cursor drawing left open.
                EndSprites();
            }
        }

        /// <summary>
        /// A batch already open with the same states is reused; different states, compared by
        /// reference, end it and begin a new one; with none open, one is begun. Every batch uses
        /// the projection scale, so drawing is in virtual-resolution units.
        /// </summary>
        public void BeginSprites(BlendState blendState, SamplerState samplerState)
        {
            bool restart = false;
            bool start = false;

            if (_SpriteBatchActive)
            {
                if (blendState != _LastBlendState || samplerState != _LastSamplerState)
                {
                    restart = true;
                    start = true;
                }
            }
            else
            {
                start = true;
            }

            if (restart)
            {
                _SpriteBatch.End();
            }

            if (start)
            {
                _SpriteBatch.Begin(SpriteSortMode.Deferred, blendState, samplerState, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, _SpriteProjection);
                _SpriteBatchActive = true;
                _LastBlendState = blendState;
                _LastSamplerState = samplerState;
            }
        }

        public void EndSprites()
        {
            if (_SpriteBatchActive)
            {
                _SpriteBatch.End();
            }

            _SpriteBatchActive = false;
        }
#endregion
#region Update
        /// <summary>
        /// The screen and dialogs update and the mouse mode is detected even when the game is
        /// inactive; only gadget interaction waits for gameActive. When the screen disallows the
        /// mouse, the cursors update even in mouse mode.
        /// </summary>
        public void Update(int time, bool gameActive)
        {
            if (_CurrentScreen != null)
            {
                _CurrentScreen.Update(time);
            }

            foreach (Panel p in _Dialogs)
            {
                p.Update(time);
            }

            _Mouse.Poll(this);

            DetectMouseMode();

            if (gameActive)
            {//Gadgets only execute if the window is active
                if (_MouseMode && _CurrentScreen != null && _CurrentScreen.AllowMouse)
                {
                    _Mouse.Update(this);
                }
                else
                {
                    foreach (GuiCursor c in _Cursors)
                        c.Update(this);
                }
            }
        }

        /// <summary>
        /// The coordinates go straight to the screen, and the result is GadgetSelection.None when
        /// there is no screen.
        /// </summary>
        internal GadgetSelection GetGadgetAtLocation(int x, int y)
        {
            if (_CurrentScreen != null)
            {
                return _CurrentScreen.GetGadgetAtLocation(x, y);
            }

            return GadgetSelection.None;
        }
#endregion
#region Event
        public void PostEvent(EventType eventType, Gadget source, int data, int x, int y)
        {
            _Events.Enqueue(GuiEvent.Get(eventType, source, data, x, y));
        }

        /// <summary>
        /// Events come out in the order they were posted, and the result is null when the queue is
        /// empty.
        /// </summary>
        public GuiEvent PollEvent()
        {
            GuiEvent e = null;

            if (Events > 0)
            {
                e = _Events.Dequeue();
            }

            return e;
        }

        /// <summary>
        /// Each queued event is passed back through Return before the queue is emptied, matching
        /// the GuiEvent.Get used in PostEvent.
        /// </summary>
        public void ClearEvents()
        {
            foreach (GuiEvent e in _Events)
                e.Return();

            _Events.Clear();
        }
#endregion
    }
}
