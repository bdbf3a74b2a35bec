/*
 * Collects one frame of directional and select input for a cursor and passes it on during Update.
 * If the cursor is attached to a gadget, the gadget handles the input; otherwise a select posts an
 * Advance event. Movement is always posted as a CursorMove event. SetDirection, SetSelect and
 * SetAltSelect record input; Update reads it and then calls Flush, so each input lasts one Update.
 * Attaching goes through SetGadget, which keeps the gadget's cursor registration in step with the
 * cursor's own reference.
 */
using System;
using Microsoft.Xna.Framework;

namespace Calranix.GUI
{
	public class GuiCursor
	{
		bool 			_Input = false;
		CursorDirection _Direction = CursorDirection.None;
		bool 			_Select = false;
		bool 			_AltSelect = false;
		Gadget 			_Gadget = null;
		/// <summary>
		/// Slot position inside the attached gadget; read by the gadget through Index.
		/// </summary>
		internal int	GadgetIndex = 0;
		internal CursorIndex	CursorIndex;
		/// <summary>
		/// Zero-based number from 0 to 3, sent with cursor events and used to choose the cursor
		/// skin when rendering.
		/// </summary>
		int				CursorNumber;

		public bool Input
		{
			get
			{
				return _Input;
			}
		}

		public bool Select
		{
			get
			{
				return _Select;
			}
		}

		public bool AltSelect
		{
			get
			{
				return _AltSelect;
			}
		}

		public CursorDirection Direction
		{
			get
			{
				return _Direction;
			}
		}

		public int Index
		{
			get
			{
				return GadgetIndex;
			}
		}

		public Gadget Gadget
		{
			get
			{
				return _Gadget;
			}
		}

		public GuiCursor(CursorIndex cursorIndex)
		{
			CursorIndex = cursorIndex;
			switch (CursorIndex)
			{
				case CursorIndex.One:
					CursorNumber = 0;
					break;
				case CursorIndex.Two:
					CursorNumber = 1;
					break;
				case CursorIndex.Three:
					CursorNumber = 2;
					break;
				case CursorIndex.Four:
					CursorNumber = 3;
					break;
				default:
					CursorNumber = 0;
					break;
			}
		}

		public void SetDirection(CursorDirection direction)
		{
			_Direction = direction;
			_Input = true;
		}


		public void SetSelect()
		{
			_Select = true;
			_Input = true;
		}


		public void SetAltSelect()
		{
			_AltSelect = true;
			_Input = true;
		}


		public void Flush()
		{
			_Direction = CursorDirection.None;
			_Select = false;
			_AltSelect = false;
			_Input = false;
		}


		public void SetGadget(Gadget gadget)
		{
			if (gadget != null)
			{
				// A null gadget is ignored, so the cursor stays where it was.
				SetGadget(gadget, gadget.FirstVisibleIndex());
			}
		}


		public void SetGadget(Gadget gadget, int index)
		{
			if (gadget != null)
			{
				// Detaches from the previous gadget before registering with the new one, so only
				// one gadget holds this cursor.
				ClearGadget();
				_Gadget = gadget;
				GadgetIndex = index;
				_Gadget.SetCursor(this);
			}
		}


		public void ClearGadget()
		{
			if (_Gadget != null)
			{
				_Gadget.UnsetCursor(this);
				_Gadget = null;
			}
		}


		public void SetGadgetIndex(int index)
		{
			if (_Gadget != null)
			{
				// Unregistering and re-registering around the index change lets the gadget see the
				// new index.
				_Gadget.UnsetCursor(this);
				GadgetIndex = index;
				_Gadget.SetCursor(this);
			}
		}


		internal void Update(CalranixGUI gui)
		{
			if (_Gadget != null)
			{
				_Gadget.UpdateCursor(gui, this);
			}
			else 
			{
				if (_Select)
				{
					gui.PostEvent(EventType.Advance, null, 0, 0, 0);
				}
			}

			// gui.PostEvent should only expect x / y to be -1 / 0 / 1
			if (_Direction != CursorDirection.None)
			{
				int x = 0;
				int y = 0;
				// Up and Down are combined so that both together cancel out. Up gives -1, and Down
				// then adds 1. For example, Up|Right gives x=1, y=-1.
				if ((_Direction & CursorDirection.Up) != 0)
					y = -1;
				if ((_Direction & CursorDirection.Down) != 0)
					y++;
				if ((_Direction & CursorDirection.Left) != 0)
					x = -1;
				if ((_Direction & CursorDirection.Right) != 0)
					x++;

				gui.PostEvent(EventType.CursorMove, _Gadget, CursorNumber, x, y);
			}

			// Clears this frame's input, so a direction or select is acted on only once.
			Flush();
		}


		internal void Render(CalranixGUI gui)
		{
			if (_Gadget != null)
			{
				Rectangle area = _Gadget.GetCursorArea(this);
				gui.Skin.RenderCursor(gui, CursorNumber, area);
			}
		}		
	}
}
