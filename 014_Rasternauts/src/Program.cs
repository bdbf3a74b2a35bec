/*
 * Sets up file logging under the user's personal folder, then creates the game, hooks text input
 * to its window and runs it. Any exception that escapes is logged before being passed on.
 */
using System;

using Calranix.Log;

namespace Rasternauts
{
    static class Program
    {
        private const bool AllowDebug = false;
        private const bool AllowWarn = false;
        private const string LogPath = "/Rasternauts/Logs/";
        private const string LogName = "Rasternauts"; 

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The personal folder is created if it is missing. LogPath begins with a slash and is
            // joined on directly, with no separator added.
            string fullLogPath = string.Format("{0}{1}", Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), LogPath);
            Logger.Initialise(fullLogPath, LogName, AllowDebug, AllowWarn);
            Logger log = new Logger("Main");

            using (Rasternauts game = new Rasternauts())
            {
                try
                {
                    
                    Calranix.TextInput.CalranixTextInput.Initialise(game.Window);
                    game.Run();
                
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Unhandled exception: {0}", e));
                    // Rethrows after logging so the failure still ends the process, and the using
                    // block disposes the game on the way out.
                    throw e;
                }
            }

        }
    }
}
