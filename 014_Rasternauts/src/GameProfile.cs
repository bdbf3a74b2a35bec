using System;
using System.Collections.Generic;
using System.IO;
using Calranix.Log;

namespace Rasternauts
{
	/// <summary>
	/// This class exposes a simple interface that wraps the saves folder.
	/// </summary>
	public static class GameProfile
	{
		private static Logger _Logger = new Logger("GameProfile");

		/// <summary>
		/// Folder of where the game saves are stored...if you change this it will orphan
		/// saves on people's computers...was never meant to be changed unless complete
		/// overhaul of how saving is done is desired.
		/// </summary>
		private const string GamePath = "/Rasternauts/Saves/";

		/// <summary>
		/// Names for new profiles, the "{0}" is replaced with an integer that describes
		/// how many profiles there are. Example profile names: "profile one", "profile two"...
		/// </summary>
		private const string ProfileNameTemplate = "profile {0}";

		/// <summary>
		/// Used for a cheat...folder name cannot contain "/" so it's limitations are important
		/// in the naming process...if you want to change this name please choose one that's
		/// not going to overwrite a user's progress.
		/// </summary>
		private const string CheatProfileName = "Gimme What I Bought";

		/// <summary>
		/// Limit placed on the number of save files to prevent cluttering of profile area.
		/// </summary>
		public const int ProfileLimit = 10;

		/// <summary>
		/// This is the max length of the profile name to be displayed to player.
		/// </summary>
		public const int ProfileNameSize = 20;

		/// <summary>
		/// This is the full path for the profile. This should be kept static for
		/// the lifetime of the app. This will be of the form:
		/// My Documents/Rasternauts/Saves/profile x
		/// 
		/// For Example:
		/// My Documents/Rasternauts/Saves/profile x/game.sav
		/// </summary>
		private static string _ProfilePath;

		/// <summary>
		/// This is the full name of the profile...this name is a directory!
		/// </summary>
		private static string _ProfileName;

		/// <summary>
		/// This is the shorter version of the profile name that's displayed in places.
		/// </summary>
		private static string _ProfileShortName;

		/// <summary>
		/// Used to prevent profiles from being created before Initialise is called.
		/// </summary>
		private static bool _Initialised = false;

		/// <summary>
		/// Indicates that a profile has been activated
		/// </summary>
		private static bool _Active;

		/// <summary>
		/// A list of the profiles names.
		/// </summary>
		private static List<string> _ProfileNames;

		/// <summary>
		/// This is the full path for the profile. This should be kept static for
		/// the lifetime of the app. This will be of the form:
		/// My Documents/Rasternauts/Saves/profile x
		/// 
		/// For Example:
		/// My Documents/Rasternauts/Saves/profile x/game.sav
		/// </summary>
		public static string Path
		{
			get
			{
				return GameProfile._ProfilePath;
			}
		}

		/// <summary>
		/// This is the full name of the profile...this name is a directory!
		/// </summary>
		public static string Name
		{
			get
			{
				return GameProfile._ProfileName;
			}
		}

		/// <summary>
		/// This is the shorter version of the profile name that's displayed in places.
		/// </summary>
		public static string ShortName
		{
			get
			{
				return GameProfile._ProfileShortName;
			}
		}

		/// <summary>
		/// Indicates that a profile has been activated.
		/// </summary>
		public static bool IsActive
		{
			get
			{
				return GameProfile._Active;
			}
		}

		/// <summary>
		/// Indicates if the current profile is the cheat profile.
		/// </summary>
		public static bool IsCheatProfile
		{
			get
			{
				// This needs a prior SelectProfile or ClearProfile, since _ProfileName starts out
				// null.
				return GameProfile._ProfileName.Equals(GameProfile.CheatProfileName,
					System.StringComparison.InvariantCultureIgnoreCase);
			}
		}

		/// <summary>
		/// A count of profiles, useful during initialisation.
		/// </summary>
		public static int Profiles
		{
			get
			{
				return GameProfile._ProfileNames.Count;
			}
		}

		/// <summary>
		/// This function initialises the profile list. Needs to be called before
		/// profiles can be accessed.
		/// </summary>
		public static void Initialise()
		{
			string savesPath = string.Format("{0}{1}",
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create), GameProfile.GamePath);

			// The list is rebuilt from disk on every call, including after a delete.
			GameProfile._ProfileNames = new List<string>(GameProfile.ProfileLimit);

			if(GameProfile.CheckOrCreateSavesFolder(savesPath))
			{
				try
				{
					string[] profiles = System.IO.Directory.GetDirectories(savesPath);
					// Only the first 10 folders (ProfileLimit) are listed; any extra profile
					// folders stay on disk but are not shown.
					int profilesFound = System.Math.Min(GameProfile.ProfileLimit, profiles.Length);

					for (int i = 0; i < profilesFound; i++)
					{
						GameProfile._ProfileNames.Add((System.IO.Path.GetFileName(profiles[i])));
					}

					// This stays false if listing fails, and CreateProfile then refuses to create
					// profiles.
					_Initialised = true;
				}
				catch (System.UnauthorizedAccessException exception)
				{
					Calranix.Log.Logger logger = new Logger("Game Profile");
					logger.Error(string.Format("Unable to initialise the list of profile names: {0}",exception));
				}
			}
		}

		/// <summary>
		/// Used to check on the existence of the saves folder installed on the user's machine and create it if needed.
		/// </summary>
		/// <param name="path">the location of the profiles folder.</param>
		/// <returns>true if the saves folder has been checked or created, otherwise false</returns>
        private static bool CheckOrCreateSavesFolder(string path)
        {
            bool success = false;
            if (System.IO.Directory.Exists(path))
            {
                success = true;
            }
            else
            {
                Calranix.Log.Logger logger = new Logger("Game Profile");

                try
                {
                    System.IO.Directory.CreateDirectory(path);
                    success = true;
                }
                catch (System.IO.IOException exception)
                {
                    logger.Error(string.Format("Cannot create the saves folder: {0}", exception));
                }
                catch (System.UnauthorizedAccessException exception)
                {
                    logger.Error(string.Format("Cannot create the saves folder: {0}", exception));
                }
            }

            return success;
        }

		/// <summary>
		/// Clears the Profile deactivating it's use.
		/// </summary>
		public static void ClearProfile()
		{
			GameProfile._Active = false;
			GameProfile._ProfileName = "";
			GameProfile._ProfilePath = "";
			GameProfile._ProfileShortName = "";
		}

		/// <summary>
		/// Activates a profile given it's actual folder name...if given a bad name,
		/// no profile will be active afterwards.
		/// </summary>
		/// <param name="name">The full name of the profile to be activated.</param>
		public static bool SelectProfile(string name)
		{
			string path;

			if (string.IsNullOrEmpty(name))
			{
				GameProfile._Active = false;
				GameProfile._ProfileName = "";
				GameProfile._ProfilePath = "";
			}
			else
			{
				// The profile name will be checked for extra spaces
				// before checking if the profile exists.
				// This generally fixes the problem about saves.
				name = name.Trim();
				path = GameProfile.BuildPath(name);

				if (System.IO.Directory.Exists(path))
				{
					GameProfile._ProfilePath = path;
					GameProfile._ProfileName = name;
					GameProfile._Active = true;
				}
				else
				{
					GameProfile._Active = false;
					GameProfile._ProfileName = "";
					GameProfile._ProfilePath = "";
				}
			}
			
			// The result is written even on failure, so an empty name is stored when no profile
			// could be selected.
			GameIni.Settings.WriteValue("profile.current", GameProfile._ProfileName);

			// The display name is the first 20 characters, or the whole name if it is shorter.
			int length = System.Math.Min(GameProfile.ProfileNameSize, GameProfile._ProfileName.Length);
			GameProfile._ProfileShortName = GameProfile._ProfileName.Substring(0, length);
			return GameProfile._Active;
		}

		/// <summary>
		/// Activates a profile from it's index in the profiles list.
		/// </summary>
		/// <param name="index">The index for the profile collection.</param>
		public static bool SelectProfile(int index)
		{
			string selectName = GetProfileName(index);
			return GameProfile.SelectProfile(selectName);
		}

		/// <summary>
		/// Creates a new profile folder to store game progress in.
		/// </summary>
		/// <param name="name">The name for the profile.</param>
		public static bool CreateProfile(string name)
		{
			bool success = false;

			// The limit uses the in-memory count, which Initialise caps at 10.
			if (GameProfile._ProfileNames.Count < GameProfile.ProfileLimit && _Initialised)
			{
				string path = GameProfile.BuildPath(name);

				if (!System.IO.Directory.Exists(path))
				{
					Calranix.Log.Logger logger = new Logger("Game Profile");

					try
					{
						System.IO.Directory.CreateDirectory(path);
						success = true;
						// The list is updated only after the folder exists, so the list and the
						// disk stay in step.
						GameProfile._ProfileNames.Add(name);
					}
					catch (System.IO.IOException exception)
					{
						logger.Error(string.Format("Cannot create the profile: {0}", exception));
					}
					catch (System.UnauthorizedAccessException exception)
					{
						logger.Error(string.Format("Cannot create the profile: {0}", exception));
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Renames a profile
		/// </summary>
		/// <param name="index">the index of the profile</param>
		/// <param name="name">the new name</param>
		/// <returns>returns true if successful, otherwise false</returns>
		public static bool RenameProfile(int index,string name)
		{
			string oldName = GameProfile.GetProfileName(index);

			// An unchanged name returns true without touching the disk.
			if (oldName == name)
			{
				return true;
			}

			string resultFrom = GameProfile.BuildPath(oldName);
			string resultTo = GameProfile.BuildPath(name);

			bool success = false;

			if (System.IO.Directory.Exists(resultFrom))
			{
				try
				{
					System.IO.Directory.Move(resultFrom, resultTo);
					GameProfile._ProfileNames[index] = name;

					// The active profile is reselected by index so its stored path and name follow
					// the renamed folder.
					if (GameProfile.IsActive && oldName == GameProfile._ProfileName)
					{
						GameProfile.SelectProfile(index);
					}

					success = true;
				}
				catch (System.IO.IOException exception)
				{
					_Logger.Error(string.Format("Failed to rename profile: {0}",exception));
				}
				catch (UnauthorizedAccessException exception)
				{
					_Logger.Error(string.Format("Failed to rename profile: {0}", exception));
				}
			}

			return success;
		}

		/// <summary>
		/// Builds a profile path based on the given name.
		/// </summary>
		/// <param name="name">the name of the profile</param>
		/// <returns>the computed profile path</returns>
		private static string BuildPath(string name)
		{
			// The result is the Personal folder plus "/Rasternauts/Saves/" plus the name. An empty
			// name gives the saves folder itself.
			return string.Format("{0}{1}{2}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create), GameProfile.GamePath, name);
		}

		/// <summary>
		/// Returns the list of profile names, which are used for display
		/// when text rendering and texture atlases don't work that well.
		/// </summary>
		/// <returns>the list of profile names</returns>
		public static List<string> GetProfileNames()
		{
			return GameProfile._ProfileNames;
		}

		/// <summary>
		/// Returns a specific profile name.
		/// </summary>
		/// <returns>the profile name, or an empty string for a bad index</returns>
		public static string GetProfileName(int index)
		{
			if (index >= 0 && index < GameProfile._ProfileNames.Count)
			{
				return GameProfile._ProfileNames[index];
			}

			return string.Empty;
		}

		/// <summary>
		/// Deletes the profile at the given index.
		/// </summary>
		/// <param name="index">the index of the profile to delete</param>
		/// <returns>returns true if successful, otherwise false</returns>
		public static bool DeleteProfile(int index)
		{
			string profileName = GetProfileName(index);
			string path = GameProfile.BuildPath(profileName);

			bool success = false;

			if (!string.IsNullOrEmpty(profileName) && System.IO.Directory.Exists(path))
			{
				try
				{
					System.IO.Directory.Delete(path, true);
					success = true;

					// If the deleted profile was the active one, nothing stays active.
					if(profileName == GameProfile._ProfileName)
					{
						GameProfile.ClearProfile();
					}
				}
				catch (System.IO.IOException exception)
				{
					_Logger.Error(string.Format("Unable to delete profile: {0}", exception));
				}
				catch (System.UnauthorizedAccessException exception)
				{
					_Logger.Error(string.Format("Unable to delete profile: {0}", exception));
				}
			}

			if (success)
			{
				// The list is reread from disk so the indexes shift to match the remaining
				// folders.
				GameProfile.Initialise();
			}

			return success;
		}

		/// <summary>
		/// This given a profile's name, checks if the name already exists.
		/// </summary>
		/// <param name="name">the proposed name of a new profile</param>
		/// <returns>true if the profile has been found</returns>
		public static bool ProfileExists(string name)
		{
			// This is an exact, case-sensitive match against the listed folder names.
			return GameProfile._ProfileNames.Contains(name);
		}

		/// <summary>
		/// Validates the name given for the profile to check it's
		/// unique or it's the same name as the current name (or a name change).
		/// </summary>
		/// <param name="index">the index of the profile to verify</param>
		/// <param name="name">the proposed name for the profile</param>
		/// <returns>true if the name can be used</returns>
		public static bool ValidateName(int index,string name)
		{
			string currentName = GameProfile.GetProfileName(index);
			// Keeping a profile's own name is always allowed.
			return currentName == name || !GameProfile.ProfileExists(name);
		}

		/// <summary>
		/// This uses a profile name checks if the current profile is the active one.
		/// </summary>
		/// <param name="index">the index of the profile to check</param>
		/// <returns>true if the profile is active</returns>
		public static bool IsCurrentProfile(int index)
		{
			return GameProfile.GetProfileName(index) == GameProfile._ProfileName;
		}

		/// <summary>
		/// This method is for opening a file in the current profile storage for writing.
		/// </summary>
		/// <param name="filename">name of the file to be opened, example: game.sav</param>
		/// <param name="writer">the file ready for writing</param>
		/// <returns>returns true for a good response, otherwise false if returns bad</returns>
		public static bool OpenForWriting(string filename, out BinaryWriter writer)
		{
			bool success = false;
			writer = null;

			string resultPath = string.Format("{0}/{1}",
				GameProfile._ProfilePath, filename);

			try
			{
				// The profile folder is recreated if it has gone missing, so a save can still be
				// written.
				if (!Directory.Exists(GameProfile._ProfilePath))
				{
					Directory.CreateDirectory(GameProfile._ProfilePath);
				}

				writer = new BinaryWriter(File.Create(resultPath));
				success = true;
			}
			catch (UnauthorizedAccessException exception)
			{
				_Logger.Error(string.Format("The file at {0} could not be opened for writing: {1}",
					resultPath,exception));
				success = false;
			}

			return success;
		}

		/// <summary>
		/// This method checks the current profile folder for the existence of a file given it's name.
		/// </summary>
		/// <param name="filename">name of the file to be opened, example: game.sav</param>
		/// <returns>true or false of file's existence</returns>
		public static bool FileExists(string filename)
		{
			string resultPath = string.Format("{0}/{1}",
				GameProfile._ProfilePath, filename);
			return System.IO.File.Exists(resultPath);
		}

		/// <summary>
		/// This method is for opening a file in the current profile storage for reading from.
		/// </summary>
		/// <param name="filename">name of the file to be opened, example: game.sav</param>
		/// <param name="reader">the file ready for reading</param>
		public static void OpenForReading(string filename, out BinaryReader reader)
		{
			reader = null;

			string resultPath = string.Format("{0}/{1}",
				GameProfile._ProfilePath, filename);

			try
			{
				// Only access errors are caught here; other IO exceptions reach the caller, and
				// the reader stays null on a caught failure.
				reader = new BinaryReader(File.OpenRead(resultPath));
			}
			catch (UnauthorizedAccessException exception)
			{
				reader = null;
				_Logger.Error(string.Format("The file at {0} could not be opened for writing: {1}",
					resultPath, exception));
			}
		}
	}
}
