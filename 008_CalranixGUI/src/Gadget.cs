using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	/// <summary>
	/// Base of every widget: an area relative to its parent, visibility and fading, the font and
	/// colour scheme taken from the GUI skin, its child gadgets, and the cursor, mouse and hit-test
	/// protocol used by the GUI.
	/// </summary>
	public class Gadget
	{
		public string			Name;
		public bool				AllowMouse = false;
		public BlendState		BlendState = BlendState.AlphaBlend;
		public SamplerState		SamplerState = SamplerState.LinearClamp;

		protected Rectangle		_Area;
		protected bool			_Hidden = false;
		protected float			_FadeValue = 1f;
		protected bool			_Refresh = true;
		protected string		_Font;
		protected GuiColorScheme _ColorScheme;

		/// <summary>
		/// Cursors (CursorIndex flags) currently on this gadget, and whether the mouse is over it.
		/// </summary>
		protected CursorIndex	_CursorsOn = CursorIndex.None;
		protected bool			_MouseOver = false;

		List<Gadget>			_Children = new List<Gadget>();
		string					_ColorSchemeName;
		/// <summary>
		/// Scheme handed to children, including ones added later; null when the scheme is this
		/// gadget's own.
		/// </summary>
		string					_ChildColorScheme;
		SpriteFont				_SpriteFont;
		/// <summary>
		/// Screen area where this gadget was last rendered, used to place cursors.
		/// </summary>
		Rectangle				_RenderArea;

		GadgetFadeType			_FadeType = GadgetFadeType.None;
		int						_FadeDuration;

		public bool Hidden
		{
			get
			{
				return _Hidden;
			}
			set
			{
				_Hidden = value;
			}
		}

		public string Font
		{
			get
			{
				return _Font;
			}
			set
			{
				_Font = value;
				_Refresh = true;
			}
		}

		public Rectangle Area
		{
			get
			{
				return _Area;
			}
			set
			{
				_Area = value;
				_Refresh = true;
			}
		}

		public Point Position
		{
			get
			{
				return _Area.Location;
			}
			set
			{
				_Area.Location = value;
				_Refresh = true;
			}
		}

		/// <summary>
		/// A gadget given a parent is added to the parent's children, so it is drawn and updated
		/// with it.
		/// </summary>
		public Gadget(string name, Gadget parent = null)
		{
			Name = name;

			if (parent != null)
				parent.AddChild(this);
		}

#region Children
		public void AddChild(Gadget child)
		{
			_Children.Add(child);

			if (_ChildColorScheme != null)
				child.SetColorScheme(_ChildColorScheme, true);
		}

		public void RemoveChild(Gadget child)
		{
			_Children.Remove(child);
		}

		public void ClearChildren()
		{
			_Children.Clear();
		}
#endregion
#region Appearance
		/// <summary>
		/// Sets the skin colour scheme by name; unknown names fall back to the skin's default. With
		/// children set, the scheme also goes to every child, now and added later.
		/// </summary>
		public void SetColorScheme(string name, bool children = false)
		{
			_ColorSchemeName = name;
			_ChildColorScheme = children ? name : null;
			_Refresh = true;

			if (children)
			{
				foreach (Gadget child in _Children)
					child.SetColorScheme(name, true);
			}
		}

		public void ForceRefresh()
		{
			_Refresh = true;
		}

		protected void RefreshFont(CalranixGUI gui)
		{
			_SpriteFont = gui.Skin.GetFont(_Font);
		}

		protected SpriteFont GetFont()
		{
			return _SpriteFont;
		}

		protected Color GetColor(ColorElement element, ColorType type)
		{
			return _ColorScheme.GetColor(element, type);
		}
#endregion
#region Fading
		/// <summary>
		/// Fades in or out over time milliseconds. Asking again for the fade already running, or
		/// for a fade in on a shown gadget, changes nothing unless restart is set, so it can be
		/// called every frame. A fade in on a hidden gadget shows it from nothing; a fade out
		/// hides it at the end. A fade the other way turns back from the current value.
		/// </summary>
		public void SetFade(GadgetFadeType fadeType, int time, bool restart = false)
		{
			switch (fadeType)
			{
				case GadgetFadeType.FadeIn:
					if (!restart && !_Hidden && _FadeType != GadgetFadeType.FadeOut)
						return;

					if (restart || _Hidden)
						_FadeValue = 0f;

					_Hidden = false;
					break;

				case GadgetFadeType.FadeOut:
					if (_Hidden || (!restart && _FadeType == GadgetFadeType.FadeOut))
						return;

					if (restart)
						_FadeValue = 1f;
					break;

				default:
					CancelFade();
					return;
			}

			_FadeType = fadeType;
			_FadeDuration = time;
		}

		public bool IsFading()
		{
			return _FadeType != GadgetFadeType.None;
		}

		/// <summary>
		/// Stops any fade and leaves the gadget fully opaque; the hidden flag is left as it is.
		/// </summary>
		public void CancelFade()
		{
			_FadeType = GadgetFadeType.None;
			_FadeValue = 1f;
		}

		/// <summary>
		/// Advances the fade by time milliseconds, then updates the children.
		/// </summary>
		protected internal virtual void Update(int time)
		{
			if (_FadeType != GadgetFadeType.None)
			{
				float step = _FadeDuration > 0 ? (float)time / _FadeDuration : 1f;

				if (_FadeType == GadgetFadeType.FadeIn)
				{
					_FadeValue += step;

					if (_FadeValue >= 1f)
						CancelFade();
				}
				else
				{
					_FadeValue -= step;

					if (_FadeValue <= 0f)
					{
						CancelFade();
						_Hidden = true;
					}
				}
			}

			foreach (Gadget child in _Children)
				child.Update(time);
		}
#endregion
#region Render
		/// <summary>
		/// Common tail of every gadget's render, called hidden or not. It does not draw the
		/// children; gadgets that hold children draw them with RenderChildren.
		/// </summary>
		public virtual void Render(CalranixGUI gui, int x, int y, float parentFade)
		{
			_RenderArea = new Rectangle(x + _Area.X, y + _Area.Y, _Area.Width, _Area.Height);
		}

		protected void RenderChildren(CalranixGUI gui, int x, int y, float parentFade)
		{
			foreach (Gadget child in _Children)
				child.Render(gui, x, y, parentFade * _FadeValue);
		}

		/// <summary>
		/// Derived gadgets call this only when a refresh is due; it takes the colour scheme from the
		/// skin.
		/// </summary>
		protected virtual void Refresh(CalranixGUI gui, int x, int y, bool force = false)
		{
			_ColorScheme = gui.Skin.GetColorScheme(_ColorSchemeName);
			_Refresh = false;
		}
#endregion
#region Cursor
		public virtual int FirstVisibleIndex()
		{
			return 0;
		}

		internal virtual void SetCursor(GuiCursor cursor)
		{
			_CursorsOn |= cursor.CursorIndex;
		}

		internal virtual void UnsetCursor(GuiCursor cursor)
		{
			_CursorsOn &= ~cursor.CursorIndex;
		}

		internal Rectangle GetCursorArea(GuiCursor cursor)
		{
			return _RenderArea;
		}

		/// <summary>
		/// Hands this frame's cursor input to the gadget: a direction to UpdateCursorNav, each
		/// button pressed to UpdateCursorHit.
		/// </summary>
		internal void UpdateCursor(CalranixGUI gui, GuiCursor cursor)
		{
			if (cursor.Direction != CursorDirection.None)
				UpdateCursorNav(gui, cursor);

			if (cursor.Select)
				UpdateCursorHit(gui, cursor, CursorButton.Select);

			if (cursor.AltSelect)
				UpdateCursorHit(gui, cursor, CursorButton.AltSelect);
		}

		/// <summary>
		/// A plain gadget has nothing to move between; moving to other gadgets is left to the
		/// screen through the CursorMove event.
		/// </summary>
		internal virtual void UpdateCursorNav(CalranixGUI gui, GuiCursor cursor)
		{
		}

		/// <summary>
		/// A plain gadget posts nothing for a button; the gadgets that can be chosen post Select.
		/// </summary>
		internal virtual void UpdateCursorHit(CalranixGUI gui, GuiCursor cursor, CursorButton button)
		{
		}

		internal virtual void PostCursorOverEvent(CalranixGUI gui, int index)
		{
			gui.PostEvent(EventType.CursorOver, this, 0, 0, index);
		}
#endregion
#region Mouse
		internal virtual void SetMouse(GuiMouse mouse)
		{
			_MouseOver = true;
		}

		internal virtual void UnsetMouse(GuiMouse mouse)
		{
			_MouseOver = false;
		}

		internal virtual void UpdateMouseSelect(CalranixGUI gui, GadgetSelection selection)
		{
			gui.PostEvent(EventType.MouseSelect, this, selection.ID, 0, selection.Index);
		}

		/// <summary>
		/// Hit test with x and y relative to this gadget's top-left. Children are tested first,
		/// the last added on top; the gadget itself only counts if it allows the mouse.
		/// </summary>
		internal virtual GadgetSelection GetGadgetAtLocation(int x, int y)
		{
			if (_Hidden)
				return GadgetSelection.None;

			for (int i = _Children.Count - 1; i >= 0; --i)
			{
				Gadget child = _Children[i];
				GadgetSelection selection = child.GetGadgetAtLocation(x - child._Area.X, y - child._Area.Y);

				if (selection.IsGadget)
					return selection;
			}

			if (AllowMouse && x >= 0 && y >= 0 && x < _Area.Width && y < _Area.Height)
				return new GadgetSelection(this, 0, 0, 0);

			return GadgetSelection.None;
		}
#endregion
	}
}
