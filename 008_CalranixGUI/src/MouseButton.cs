/*
 * Tracks one mouse button across frames and turns the raw pressed state into Down, Hit (just
 * pressed) and Released (just let go). Poll must be called once per frame. Flush throws away the
 * current press, and the button stays silent until it has been let go.
 */
using Microsoft.Xna.Framework.Input;

namespace Calranix.GUI
{
	internal class MouseButton
	{
		internal enum Button
		{
			Left,
			Middle,
			Right,
			X1,
			X2

		}
		bool	_Input;
		bool	_Released;
		bool 	_Hit;
		bool	_Down;
		Button	_Button;
		bool	_Flush;

		public bool Input
		{
			get
			{
				return _Input;
			}
		}

		public bool Released
		{
			get
			{
				return _Released;
			}
		}

		public bool Hit
		{
			get
			{
				return _Hit;
			}
		}

		public bool Down
		{
			get
			{
				return _Down;
			}
		}

		internal MouseButton(Button button)
		{
			_Button = button;
			_Input = false;
			_Released = false;
			_Hit = false;
			_Down = false;
			_Flush = false;
		}

		/// <summary>
		/// The previous Down is used to preset Hit and Released, which the current state then
		/// corrects. Up to down gives Hit; down to down gives neither; down to up gives Released.
		/// While flushed, a held button is cleared again on each Poll, so its eventual release
		/// reports no Released. The first Poll that sees the button up lifts the flush.
		/// </summary>
		internal void Poll(MouseState mouseState)
		{
			_Input = false;
			_Hit = !_Down;
			_Released = _Down;

			_Down = GetMouseButtonDown(mouseState);
			if (_Down)
			{
				_Released = false;
				_Input = true;
			}
			else
			{
				_Hit = false;
			}

			if (_Flush)
			{
				if (_Input)
				{
					Flush();
				}
				else
				{
					_Flush = false;
				}
			}
		}

		internal void Flush()
		{
			_Input = false;
			_Released = false;
			_Hit = false;
			_Down = false;
			_Flush = true;
		}

		internal bool GetMouseButtonDown(MouseState mouseState)
		{
			bool down = false;

			switch (_Button)
			{
			case Button.Left:
				down = mouseState.LeftButton == ButtonState.Pressed;
				break;

			case Button.Middle:
				down = mouseState.MiddleButton == ButtonState.Pressed;
				break;

			case Button.Right:
				down = mouseState.RightButton == ButtonState.Pressed;
				break;

			case Button.X1:
				down = mouseState.XButton1 == ButtonState.Pressed;
				break;

			case Button.X2:
				down = mouseState.XButton2 == ButtonState.Pressed;
				break;
			}

			return down;
		}
	}
}
