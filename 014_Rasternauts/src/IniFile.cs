/*
 * Keeps a named set of string settings with defaults, and reads and writes them as name = value
 * lines in a file under the user's Personal folder. Settings must first be registered with
 * AddSetting; reads, writes and save-flag changes on an unknown name are ignored, and reads then
 * return empty, 0 or false. Load copies values from the file into registered settings, and Save
 * writes every registered setting back through IniSetting.Save. Converting between strings and
 * numbers is left to IniSetting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calranix.Strings;
using Calranix.Log;

namespace Rasternauts
{
    public class IniFile
    {
        private static Logger _Logger = new Logger("IniFile");

        private const string IniPath = @"/Rasternauts/Settings/";
        private const string IniExtension = ".ini";

        private string _Directory;
        private string _FullPath;
        private Dictionary<string, IniSetting> _Settings;

        public IniFile(string filename)
        {
            // The Personal folder is created if it does not exist. The filename "video" ends up as
            // {Personal}/Rasternauts/Settings/video.ini.
            _Directory = string.Format("{0}{1}", Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), IniPath);
            _FullPath = string.Format("{0}{1}{2}", _Directory, filename, IniExtension);
            _Settings = new Dictionary<string, IniSetting>();
        }

        public void AddSetting(string name, string defaultValue, bool save = true)
        {
            // A duplicate name keeps its first registration, including the original default and
            // save flag.
            if (!_Settings.ContainsKey(name))
            {
                _Settings.Add(name, new IniSetting(name, defaultValue, save));
            }
        }

        public string ReadString(string name)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                return setting.ReadString();
            }
            return string.Empty;
        }

        public int ReadInt(string name)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                return setting.ReadInt();
            }
            return 0;
        }

        public float ReadFloat(string name)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                return setting.ReadFloat();
            }
            return 0.0f;
        }

        public bool ReadBool(string name)
        {
            IniSetting setting;
            return _Settings.TryGetValue(name, out setting) ? setting.ReadBool() : false;
        }

        public void WriteValue(string name, string value)
        { 
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                setting.WriteValue(value);
            }
        }

        public void WriteValue(string name, int value)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                setting.WriteValue(value);
            }
        }

        public void WriteValue(string name, float value)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                setting.WriteValue(value);
            }
        }

        public void WriteValue(string name, bool value)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                setting.WriteValue(value);
            }
        }

        /// <summary>
        /// These ask a registered setting for its default, not its current value, and return the
        /// same empty, 0 or false fallbacks for unknown names.
        /// </summary>
        public string ReadDefaultString(string name)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                return setting.ReadDefaultString();
            }
            return string.Empty;
        }

        public int ReadDefaultInt(string name)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                return setting.ReadDefaultInt();
            }
            return 0;
        }

        public float ReadDefaultFloat(string name)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                return setting.ReadDefaultFloat();
            }
            return 0.0f;
        }

        public bool ReadDefaultBool(string name)
        {
            IniSetting setting;
            return _Settings.TryGetValue(name, out setting) ? setting.ReadDefaultBool() : false;
        }

        /// <summary>
        /// Private, so only Load can mark a setting to be written out.
        /// </summary>
        private void SetSave(string name, bool save)
        {
            IniSetting setting;
            if (_Settings.TryGetValue(name, out setting))
            {
                setting.SetSave(save);
            }
        }

        /// <summary>
        /// Asks each registered setting to reset itself; no file is touched.
        /// </summary>
        public void Reset()
        {
            foreach(IniSetting setting in _Settings.Values)
            {
                setting.Reset();
            }
        }

        /// <summary>
        /// Returns false when the file is missing or an IOException occurs. It returns true once
        /// the whole file has been read, even if no line matched a setting.
        /// </summary>
        public bool Load()
        {
            bool success = false;
            StreamReader reader = null;
            if (File.Exists(_FullPath))
            {
                try
                {
                    reader = new StreamReader(_FullPath);
                    if (reader != null)
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Length == 0) { continue; }

                            // each line is formatted as {setting name} = {value}
                            string[] words = line.Split("=");
                            // "Volume = 0.8" splits into "Volume " and " 0.8". A line with two "="
                            // signs gives three parts and is skipped, as is a line with none.
                            if (words.Length == 2)
                            {
                                // Names are lowercased before lookup, so only settings registered
                                // under lowercase names can be set from the file.
                                string settingName = words[0].Trim().ToLowerInvariant();
                                string settingValue = words[1].Trim();
                                if (settingName != string.Empty && settingValue != string.Empty)
                                {
                                    // Lines naming unregistered settings change nothing, because
                                    // WriteValue and SetSave ignore unknown names.
                                    WriteValue(settingName, settingValue);

                                    // consider anything that could be read from the file to be
                                    // worth saving
                                    SetSave(settingName, true);
                                }
                            }
                        }
                        success = true;
                    }
                }
                catch (IOException e)
                {
                    _Logger.Error(string.Format("Could not read ini file: {0}", e));
                }
                finally 
                {
                    if (reader != null) { reader.Close(); }
                }
            }
            return success;
        }

        /// <summary>
        /// Creates the settings directory if needed and overwrites the whole file. Only IO and
        /// access-denied errors are caught and logged; other exception types reach the caller.
        /// </summary>
        public bool Save()
        {
            bool success = false;
            StreamWriter writer = null;

            try
            {
                if (!Directory.Exists(_Directory))
                {
                    Directory.CreateDirectory(_Directory);
                }
                writer = new StreamWriter(_FullPath);


                if (writer != null)
                {
                    foreach (IniSetting setting in _Settings.Values)
                    {
                        setting.Save(writer);
                    }
                    success = true;
                }
            }
            catch (IOException e)
            {
                _Logger.Error(string.Format("Could not save the ini file: {0}", e));
            }
            catch (UnauthorizedAccessException e)
            {
                _Logger.Error(string.Format("Could not save the ini file: {0}", e));
            }
            finally
            {
                if (writer != null) { writer.Close(); }
            }
            return success;
        }
    }
}
