/*
 * Raises typed characters on a window with no platform behind it and checks what the text-input
 * buffer keeps. TypingWindow sends each character through GameWindow's internal text-input method,
 * and the test toggles BufferActive around those calls.
 */
using System;
using System.Reflection;
using Calranix.TextInput;
using Microsoft.Xna.Framework;
using Xunit;

public class TextInputTests
{
	// A window with no platform behind it, whose text input the test raises.
	sealed class TypingWindow : GameWindow
	{
		public override bool AllowUserResizing { get; set; }
		public override Point Position { get; set; }
		public override Rectangle ClientBounds => Rectangle.Empty;
		public override DisplayOrientation CurrentOrientation => DisplayOrientation.Default;
		public override IntPtr Handle => IntPtr.Zero;
		public override string ScreenDeviceName => "";
		public override void BeginScreenDeviceChange(bool willBeFullScreen) { }
		public override void EndScreenDeviceChange(string screenDeviceName, int clientWidth, int clientHeight) { }
		protected override void SetSupportedOrientations(DisplayOrientation orientations) { }
		protected override void SetTitle(string title) { }
		// MonoGame raises TextInput from its internal OnTextInput, as the SDL platform does for each key.
		static readonly MethodInfo Raise = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);
		/// <summary>
		/// Each char raises its own event, so a string of n chars raises n events in order.
		/// </summary>
		public void Type(string text) { foreach(char c in text) Raise.Invoke(this, new object[] { new TextInputEventArgs(c) }); }
	}

	[Fact]
	public void ProfileNameBufferHoldsWhatWasTypedWhileActiveOnce()
	{
		var window = new TypingWindow();
		CalranixTextInput.Initialise(window);
		// Typed before BufferActive is set, so it must not appear in the buffer.
		window.Type("x");
		CalranixTextInput.BufferActive = true;
		// Backspace, return and escape arrive as plain characters and are kept as typed, not
		// applied.
		window.Type("ab\b\r\u001b");
		Assert.Equal("ab\b\r\u001b", CalranixTextInput.GetBuffer());
		// The first read empties the buffer, so a second read with nothing typed returns empty.
		Assert.Equal("", CalranixTextInput.GetBuffer());
		CalranixTextInput.BufferActive = false;
		window.Type("c");
		Assert.Equal("", CalranixTextInput.GetBuffer());
	}
}
