/*
 * Builds a level from two sources: the raw bytes of a level file read through TitleContainer and,
 * when a compiled dialogue asset exists, a speech script loaded through the content manager. Load
 * runs both steps on a new instance using the same name. Script stays null when no dialogue asset
 * is found.
 */
#region Using Statements
using System.IO;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ContentDataTypes;

#endregion

namespace Rasternauts
{
    /// <summary>
    /// A class to represent one level of the game
    /// </summary>
    public class GameLevel
    {
        #region Constants
        private const string LevelPath = "Data/Levels/";
        private const string DialoguePath = "Data/Dialogue/";
        private const string LevelExtension = ".lvl";
        private const string DialogueExtension = ".dat";
        #endregion

        private byte[] _Data;
        private Calranix.Speech.SpeechScript _Script;

        public byte[] Data { get { return _Data; } }
        public Calranix.Speech.SpeechScript Script { get { return _Script; } }

        public GameLevel()
        {
        }

        public static GameLevel Load(string path, ContentManager content)
        {
            GameLevel level = new GameLevel();
            level.LoadLevel(path);
            level.LoadDialogue(path, content);
            return level;
        }

        /// <summary>
        /// Loads a level file into memory
        /// </summary>
        private void LoadLevel(string path)
        {
            Stream stream = null;
            try
            {
				// For a path of level1 this opens Data/Levels/level1.lvl, and the array is sized
				// to the full stream length.
				stream = TitleContainer.OpenStream(string.Format("{0}{1}{2}", LevelPath, path, LevelExtension));
				
                if (stream != null)
                {
                    int size = (int)stream.Length;
                    _Data = new byte[size];
                    stream.Read(_Data, 0, size);
                }
            }
            finally
            {
                // Runs even when opening or reading throws, so the stream is released before the
                // exception leaves the method.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads a dialogue folder into memory
        /// </summary>
        private void LoadDialogue(string path, ContentManager content)
        {
            string folderPath = string.Format("{0}{1}", DialoguePath, path);
            // The existence check builds a full disk path under the application directory and
            // content root with the .xnb extension. content.Load below takes the asset name
            // relative to the root without an extension, so both must name the same asset.
            string filename = Path.Combine(System.AppContext.BaseDirectory, content.RootDirectory, folderPath + ".xnb");
            if (File.Exists(filename))
            {
                ScriptSpeechData[] speechData = content.Load<ScriptSpeechData[]>(folderPath);
                _Script = new Calranix.Speech.SpeechScript(speechData);
            }
        }
    }
}
