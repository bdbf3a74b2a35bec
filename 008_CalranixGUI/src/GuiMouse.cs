/*
 * Tracks one mouse for the GUI. Each frame, Poll reads hardware state into two buttons and a
 * position in GUI coordinates. Update then uses that position to pick the gadget under the
 * pointer, set the cursor style, post MouseEnter events and move focus. Poll must run before
 * Update, because Update works from the position and button state that Poll stored. While locked,
 * the hardware pointer is pinned to a lock point, and its per-frame offset moves a virtual
 * position limited by a lock area.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AllaLin;

namespace Calranix.GUI
{
    public class GuiMouse
    {
        /// <summary>
        /// These values index _Buttons: Select is slot 0 (left button) and AltSelect is slot 1
        /// (right button).
        /// </summary>
        public enum Button
        {
            Select = 0,
            AltSelect
        }

        private Point _Position;
        private MouseButton[] _Buttons;

        private GadgetSelection _FocusGadget;

        /// <summary>
        /// Both flags are cleared at the start of every Poll, so they describe only the latest
        /// frame.
        /// </summary>
        private bool _ButtonInput;
        private bool _MouseMoved;

        private MouseCursorStyle _CursorStyle;
        private CursorIndex _LinkedCursor;

        /// <summary>
        /// While locked, _MousePosition is a virtual screen position driven by hardware offsets
        /// from _MouseLockPosition and limited by _LockArea. Unlocked, it mirrors the hardware
        /// position.
        /// </summary>
        private Point _MouseLockPosition;
        private Point _MousePosition;
        private Bound _LockArea;
        private bool _Locked;

        public Point Position
        {
            get
            {
                return _Position;
            }
        }
        /// <summary>
        /// True when the last Poll saw either pointer movement in GUI coordinates or input on any
        /// button.
        /// </summary>
        public bool Input
        {
            get
            {
                return _MouseMoved || _ButtonInput;
            }
        }
        public bool MouseMoved
        {
            get
            {
                return _MouseMoved;
            }
        }
        public bool ButtonInput
        {
            get
            {
                return _ButtonInput;
            }
        }
        internal MouseCursorStyle CursorStyle
        {
            get
            {
                return _CursorStyle;
            }
        }
        internal int GadgetIndex
        {
            get
            {
                return _FocusGadget.Index;
            }
        }

        /// <summary>
        /// The buttons are created in the slot order the Button enum expects. The initial positions
        /// come straight from the hardware, so _Position stays unconverted until the first Poll.
        /// </summary>
        public GuiMouse(CursorIndex linkedCursor)
        {
            _Buttons = new MouseButton[2];
            _Buttons[0] = new MouseButton(MouseButton.Button.Left);
            _Buttons[1] = new MouseButton(MouseButton.Button.Right);

            MouseState mouseState = Mouse.GetState();
            _Position = new Point(mouseState.X, mouseState.Y);
            _MousePosition = new Point(mouseState.X, mouseState.Y);
            _Locked = false;

            _FocusGadget = GadgetSelection.None;

            _CursorStyle = MouseCursorStyle.Normal;

            _LinkedCursor = linkedCursor;
        }

        internal void SetLockPosition(int x, int y)
        {
            _MouseLockPosition = new Point(x, y);
        }

        internal void SetLockArea(Bound lockArea)
        {
            _LockArea = lockArea;
        }

        /// <summary>
        /// A state change first moves the hardware pointer to the virtual position, so on unlock
        /// the visible pointer reappears where the virtual one was. On lock, with the pointer at
        /// (100,50) and the lock point at (400,300), the virtual position becomes (400,300). The
        /// next Poll reads an offset of (-300,-250), recentres the pointer and puts the virtual
        /// position back at (100,50).
        /// </summary>
        public void SetMouseLock(bool mouseLock)
        {
            if (mouseLock != _Locked)
            {
                Mouse.SetPosition(_MousePosition.X, _MousePosition.Y);

                _Locked = mouseLock;

                if (mouseLock)
                {
                    _MousePosition = _MouseLockPosition;
                }
            }
        }

        internal void Poll(CalranixGUI gui)
        {
            _MouseMoved = false;
            _ButtonInput = false;

            MouseState mouseState = Mouse.GetState();
            foreach (MouseButton button in _Buttons)
            {
                button.Poll(mouseState);

                if (button.Input)
                {
                    _ButtonInput = true;
                }
            }

            Point oldPosition = _Position;

            // The offset from the lock point is this frame's movement. Recentring the hardware
            // pointer lets the next frame measure afresh, and the moved point goes through
            // _LockArea.LimitPoint before being truncated to whole pixels.
            if (_Locked)
            {
                Point difference = new Point(mouseState.X - _MouseLockPosition.X, mouseState.Y - _MouseLockPosition.Y);
                
                Mouse.SetPosition(_MouseLockPosition.X, _MouseLockPosition.Y);
                
                Vector2 mouseMove = new Vector2(_MousePosition.X + difference.X, _MousePosition.Y + difference.Y);
                mouseMove = _LockArea.LimitPoint(mouseMove);

                _MousePosition.X = (int)mouseMove.X;
                _MousePosition.Y = (int)mouseMove.Y;
            }
            else
            {
                _MousePosition = new Point(mouseState.X, mouseState.Y);
            }

            // Movement is judged after conversion, so a hardware move that converts to the same
            // GUI point does not set MouseMoved.
            _Position = gui.ConvertScreenCoordinates(_MousePosition.X, _MousePosition.Y);

            if (_Position != oldPosition)
            {
                _MouseMoved = true;
            }
        }

        /// <summary>
        /// Uses the position and Select button state stored by the latest Poll.
        /// </summary>
        internal void Update(CalranixGUI gui)
        {
            GadgetSelection newSelection = gui.GetGadgetAtLocation(_Position.X, _Position.Y);

            MouseButton button = _Buttons[(int)Button.Select];

            // Over no gadget, the style resets only when the button is up, so a held button keeps
            // its last style.
            if (newSelection.IsGadget == false)
            {
                if (button.Down == false)
                {
                    _CursorStyle = MouseCursorStyle.Normal;
                }
            }
            else
            {
                // Still over the focused gadget: a release here is what triggers the gadget's
                // select handling.
                if (newSelection == _FocusGadget)
                {
                    if (button.Released)
                    {
                        newSelection.Gadget.UpdateMouseSelect(gui, newSelection);
                    }

                    if (button.Down)
                    {
                        _CursorStyle = MouseCursorStyle.MouseDown;
                    }
                    else
                    {
                        _CursorStyle = MouseCursorStyle.MouseOver;
                    }
                }
                else
                {
                    // Entering a different gadget with the button down counts only when Hit is
                    // true. With the button down and Hit false, no MouseEnter is posted and the
                    // style stays as it was.
                    if (button.Down)
                    {
                        if (button.Hit)
                        {
                            gui.PostEvent(EventType.MouseEnter, newSelection.Gadget, newSelection.ID, 0, 0);
                            _CursorStyle = MouseCursorStyle.MouseDown;
                        }
                    }
                    else
                    {
                        gui.PostEvent(EventType.MouseEnter, newSelection.Gadget, newSelection.ID, 0, 0);
                        _CursorStyle = MouseCursorStyle.MouseOver;
                    }
                }
            }
            
            // Focus moves unless the button is down with Hit false, so a held button dragged
            // across gadgets keeps focus where it was. The old gadget is unset before the new one
            // is set, and the helpers skip null gadgets.
            if ((button.Down && button.Hit == false) == false && newSelection != _FocusGadget)
            {
                UnsetMouseOnGadget(_FocusGadget.Gadget);

                _FocusGadget = newSelection;

                SetMouseOnGadget(_FocusGadget.Gadget);
            }

            GuiCursor linkedCursor = gui.GetCursor(_LinkedCursor);

            // When the linked cursor already sits on the focused gadget, only its index is synced
            // to the mouse's. A cursor on another gadget is left alone.
            if (linkedCursor.Gadget == _FocusGadget.Gadget && linkedCursor.GadgetIndex != _FocusGadget.Index)
            {
                linkedCursor.SetGadget(_FocusGadget.Gadget, _FocusGadget.Index);
            }
        }

        private void SetMouseOnGadget(Gadget gadget)
        {
            if (gadget != null)
            {
                gadget.SetMouse(this);
            }
        }

        private void UnsetMouseOnGadget(Gadget gadget)
        {
            if (gadget != null)
            {
                gadget.UnsetMouse(this);
            }
        }

        /// <summary>
        /// Delegates to each button; the mouse's own flags wait for the next Poll to reset them.
        /// </summary>
        public void Flush()
        {
            foreach (MouseButton button in _Buttons)
            {
                button.Flush();
            }
        }
    }
}
