using System.Text;
using Microsoft.Xna.Framework;

namespace Calranix.TextInput
{
    /// <summary>
    /// Collects the characters typed into the game window, including backspace (8), Enter ('\r')
    /// and Escape (27), while the buffer is active. GetBuffer hands over what was typed since the
    /// last call.
    /// </summary>
    public static class CalranixTextInput
    {
        private static readonly StringBuilder _Buffer = new StringBuilder();
        private static bool _BufferActive;

        /// <summary>
        /// Characters are kept only while this is set; setting it either way drops anything
        /// typed before.
        /// </summary>
        public static bool BufferActive
        {
            get { return _BufferActive; }
            set
            {
                _BufferActive = value;
                _Buffer.Clear();
            }
        }

        public static void Initialise(GameWindow window)
        {
            window.TextInput += OnTextInput;
        }

        public static string GetBuffer()
        {
            string text = _Buffer.ToString();
            _Buffer.Clear();
            return text;
        }

        private static void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (_BufferActive)
            {
                _Buffer.Append(e.Character);
            }
        }
    }
}
