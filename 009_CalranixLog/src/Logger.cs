/*
 * Writes named, level-tagged, timestamped lines to one daily log file that every Logger instance
 * shares. Initialise must run first: it sets the static folder, the date-stamped file name and
 * which levels are enabled, while each instance holds only its name. Debug and Warn are filtered
 * by those flags, Error always writes, and all three go through WriteMessage, which appends to the
 * file under one shared lock.
 */
using System;
using System.IO;

namespace Calranix.Log
{
    public class Logger
    {
        /// <summary>
        /// Base file name, then the date as yyyy-MM-dd.
        /// </summary>
        private const string FilenameTemplate = "{0}-{1}.log";
        private const string MessageTemplate = "{0}: {1}";
        private const string DebugTemplate = "DEBUG: {0}: {1}";
        private const string WarnTemplate = "WARN: {0}: {1}";
        private const string ErrorTemplate = "ERROR: {0}: {1}";

        private static bool _AllowDebug = false;

        private static bool _AllowWarn = false;

        /// <summary>
        /// Set when the file already existed at Initialise, so the first write of this run adds a
        /// blank line to separate it from earlier runs.
        /// </summary>
        private static bool _AddNewLine = false;

        private static object _WriteLock = new Object();

        private static string _Path;

        private static string _Filename;

        private static string _FullPath;

        private string _Name;

        public Logger(string name)
        {

            _Name = name;
        }

        public static void Initialise(string path, string filename, bool allowDebug, bool allowWarn)
        {

            _Path = path;
            // The date is computed only here, so the file name stays the same until Initialise
            // runs again.
            string date = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            _Filename = String.Format(FilenameTemplate, filename, date);
            // Path and file name are joined with no separator, so path must end with a directory
            // separator.
            _FullPath = String.Format("{0}{1}", _Path, _Filename);
            _AllowDebug = allowDebug;
            _AllowWarn = allowWarn;

            StreamWriter sw = null;

            try
            {
                if (!Directory.Exists(_Path))
                {
                    Directory.CreateDirectory(_Path);
                }

                _AddNewLine = File.Exists(_FullPath);

            }
            catch (IOException)
            {

            }
            catch (UnauthorizedAccessException)
            {

            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }

        }

        public void Debug(string message)
        {

            if (_AllowDebug)
            {
                string formattedMessage = String.Format(DebugTemplate, _Name, message);
                WriteMessage(formattedMessage);

            }

        }

        public void Warn(string message)
        {

            if (_AllowWarn)
            {
                string formattedMessage = String.Format(WarnTemplate, _Name, message);
                WriteMessage(formattedMessage);
            }

        }

        public void Error(string message)
        {

            string formattedMessage = String.Format(ErrorTemplate, _Name, message);
            WriteMessage(formattedMessage);

        }


        private static void WriteMessage(string message)
        {

            // Time of day to the millisecond, placed before the level tag, e.g. "14:03:07.125:
            // ERROR: Db: timeout".
            string timeFormat = "{0}";
            string time = String.Format(timeFormat, DateTime.Now.ToString("HH:mm:ss.fff"));
            string formattedMessage = String.Format(MessageTemplate, time, message);

            // Serialises appends across threads, together with the check-and-clear of _AddNewLine.
            lock (_WriteLock)
            {
                StreamWriter sw = null;
                try
                {

                    // Opens the file for each message, creating it if it is absent; the finally
                    // block closes it.
                    sw = File.AppendText(_FullPath);

                    if (_AddNewLine)
                    {
                        sw.WriteLine();
                        _AddNewLine = false;
                    }

                    sw.WriteLine(formattedMessage);

                }
                catch (IOException)
                {

                }
                catch (UnauthorizedAccessException)
                {

                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                }



            }



        }
    }
}
