/*
 * Holds the game's settings file, named "Settings". On first use it is built with default entries
 * for display, profile and audio options, then loaded from or saved to the file.
 */
namespace Rasternauts
{
	public static class GameIni
	{
		const string IniFilename = "Settings";

		public static IniFile Settings;

		public static bool LoadSettings()
		{
			// Settings stays null until the first load or save, and either call fills in the
			// defaults before using it.
			if (Settings == null)
			{
				Initialise();
			}
			return Settings.Load();
		}

		public static bool SaveSettings()
		{
			if (Settings == null)
			{
				Initialise();
			}
			return Settings.Save();
		}

		private static void Initialise()
		{
			Settings = new IniFile(IniFilename);

			Settings.AddSetting("display.width", "0", true);
			Settings.AddSetting("display.height", "0", true);
			Settings.AddSetting("display.fullscreen", "true", true);

			Settings.AddSetting("display.lowquality", "false", false);
			Settings.AddSetting("display.maxlighting", "true", false);

			Settings.AddSetting("display.forcerendertotexture", "false", false);

			Settings.AddSetting("profile.current", "", true);
			Settings.AddSetting("profile.autosignin", "false", true);

			Settings.AddSetting("audio.music", "8", true);
			Settings.AddSetting("audio.sfx", "8", true);
		}
	}
}
