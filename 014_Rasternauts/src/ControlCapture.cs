using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Rasternauts
{
	public static class ControlCapture
	{
		/// <summary>
		/// Starts true so a key still held when capture begins is not taken as the binding.
		/// </summary>
		private static bool _WaitForFlush = true;

		/// <summary>
		/// This reads a key code, and returns true or false based on if a key was ready to read or not
		/// </summary>
		/// <param name="key">The key that was read</param>
		/// <returns>True if a key was read, otherwise False</returns>
		public static bool ReadKey(out Keys key)
		{
			bool retValue = false;
			key = Keys.Escape;

			KeyboardState kbState = Keyboard.GetState();
			Keys[] keys = kbState.GetPressedKeys();
			bool keyPressed = (keys.Length > 0);
			// After a capture, nothing more is read until every key is released, so one press
			// yields only one binding.
			if (_WaitForFlush)
			{
				_WaitForFlush = keyPressed;
			}
			else
			{
				if (keyPressed)
				{
					// When several keys are down, the first in the pressed list is taken.
					key = keys[0];
					retValue = true;
					_WaitForFlush = true;
				}
			}

			return retValue;
		}

		/// <summary>
		/// This reads a control code, and returns true or false based on if a key was ready to read or not
		/// </summary>
		/// <param name="key">The key that was read</param>
		/// <returns>True if a key was read, otherwise False</returns>
		public static bool ReadControl(out System.Enum control)
		{
			bool retValue = false;
			control = Keys.Escape;

			KeyboardState kbState = Keyboard.GetState();
			Keys[] keys = kbState.GetPressedKeys();
			bool keyPressed = (keys.Length > 0);

			bool mousePressed;
			Calranix.Pad.MouseButton mouseButton = GetPressedMouseButton(out mousePressed);

			if (_WaitForFlush)
			{
				// Waits until both keyboard and mouse are released.
				_WaitForFlush = keyPressed ? true : mousePressed;
			}
			else
			{
				// Keys win over mouse buttons when both are pressed in the same frame.
				if (keyPressed)
				{
					control = keys[0];
					retValue = true;
					_WaitForFlush = true;
				}
				else if (mousePressed)
				{
					control = mouseButton;
					retValue = true;
					_WaitForFlush = true;
				}
			}

			return retValue;
		}

		public static Calranix.Pad.MouseButton GetPressedMouseButton(out bool mousePressed)
		{
			MouseState state = Mouse.GetState();
			Calranix.Pad.MouseButton pressedButton = Calranix.Pad.MouseButton.Left;
			// Checked in order Left, Middle, Right, X1, X2; the first pressed one wins. Left is
			// returned when nothing is pressed, so check mousePressed.
			mousePressed = true;

			if (state.LeftButton == ButtonState.Pressed)
			{
				pressedButton = Calranix.Pad.MouseButton.Left;
			}
			else if (state.MiddleButton == ButtonState.Pressed)
			{
				pressedButton = Calranix.Pad.MouseButton.Middle;
			}
			else if (state.RightButton == ButtonState.Pressed)
			{
				pressedButton = Calranix.Pad.MouseButton.Right;
			}
			else if (state.XButton1 == ButtonState.Pressed)
			{
				pressedButton = Calranix.Pad.MouseButton.XButton1;
			}
			else if (state.XButton2 == ButtonState.Pressed)
			{
				pressedButton = Calranix.Pad.MouseButton.XButton2;
			}
			else
			{
				mousePressed = false;
			}
			return pressedButton;
		}

		public static string GetKeyName(Keys key)
		{
			string keyName;
			switch (key)
			{
				// Number row keys show as plain digits rather than their enum names.
				case Keys.D0: keyName = "0"; break;
				case Keys.D1: keyName = "1"; break;
				case Keys.D2: keyName = "2"; break;
				case Keys.D3: keyName = "3"; break;
				case Keys.D4: keyName = "4"; break;
				case Keys.D5: keyName = "5"; break;
				case Keys.D6: keyName = "6"; break;
				case Keys.D7: keyName = "7"; break;
				case Keys.D8: keyName = "8"; break;
				case Keys.D9: keyName = "9"; break;
				default: keyName = key.ToString(); break;
			}
			return keyName;
		}

		public static string GetControlName(System.Enum control)
		{
			string controlName = string.Empty;
			if (control is Keys)
			{
				controlName = GetKeyName((Keys)control);
			}
			else if (control is Calranix.Pad.MouseButton)
			{
				Calranix.Pad.MouseButton mouseButton = (Calranix.Pad.MouseButton)control;
				switch (mouseButton)
				{
					case Calranix.Pad.MouseButton.Left: controlName = "Left Mouse"; break;
					case Calranix.Pad.MouseButton.Middle: controlName = "Middle Mouse"; break;
					case Calranix.Pad.MouseButton.Right: controlName = "Right Mouse"; break;
					case Calranix.Pad.MouseButton.XButton1: controlName = "X1 Mouse"; break;
					case Calranix.Pad.MouseButton.XButton2: controlName = "X2 Mouse"; break;
				}
			}
			else
			{
				controlName = control.ToString();
			}
			return controlName;
		}
	}
}
