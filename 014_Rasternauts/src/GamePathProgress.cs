using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Rasternauts
{
	/// <summary>
	/// Tracks the player's current progress through a game path
	/// </summary>
	public class GamePathProgress
	{
		#region Fields


		/// <summary>
		/// The max depth, i.e. the largest number of section levels which
		/// need to be described to represent any position in a game path
		/// </summary>
		private const int ProgressDepth = 3;

		/// <summary>
		/// The list of items identifying the game path so far.
		/// e.g. [0][3][6] would represent the seventh section within the 
		/// fourth sub-section of the 1st section.
		/// </summary>
		public List<int> Progress;

		/// <summary>
		/// The story that the player is currently playing
		/// </summary>
		public int Story;

		/// <summary>
		/// The number of tokens the player has earned in the current
		/// session. Used to decide if a bonus 'secret' level should be
		/// added to the path.
		/// </summary>
		public int Tokens;

		/// <summary>
		/// An array which tracks whether the player has completed each story
		/// or not
		/// </summary>
		public bool[] StoriesCompleted;
		#endregion

		/// <summary>
		/// Whether the game path is currently in progress or not
		/// </summary>
		public bool InProgress { get { return (Progress.Count > 0); } }

		/// <summary>
		/// Whether the player has completed any of the stories yet
		/// </summary>
		public bool AnyStoryCompleted
		{
			// True when at least one entry in StoriesCompleted is set. An empty array (zero
			// stories) gives false.
			get
			{
				bool result = false;

				foreach (bool sc in StoriesCompleted)
					result = result || sc;

				return result;
			}
		}

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public GamePathProgress(int stories)
		{
			// Progress starts out empty, so InProgress is false until a step is added.
			// ProgressDepth only sets the initial capacity and does not limit the depth.
			Progress = new List<int>(ProgressDepth);
			StoriesCompleted = new bool[stories];

			// Initialize story completion flags
			for (int i = 0; i < stories; i++)
			{
				StoriesCompleted[i] = false;
			}

			// Reset this item to its default state
			Reset();
		}
		#endregion

		#region Reset
		/// <summary>
		/// Resetting game path progress
		/// </summary>
		public void Reset()
		{
			// Clearing Progress ends the current path. StoriesCompleted and Story are kept, so
			// completed stories survive a reset.
			Progress.Clear();

			ResetTokens();
		}

		/// <summary>
		/// Resetting the number of tokens
		/// </summary>
		public void ResetTokens()
		{
			Tokens = 0;
		}
		#endregion

		#region Game Path Steps
		/// <summary>
		/// Take one step back along the game path
		/// </summary>
		public void StepBackProgress()
		{
			// The list must not be empty here, because RemoveAt(-1) throws
			// ArgumentOutOfRangeException.
			Progress.RemoveAt(Progress.Count - 1);
		}

		/// <summary>
		/// Finds out which story the player is on
		/// </summary>
		public int GetTopLevelProgress()
		{
			// Progress[0] identifies the story, so an empty path reports story 0.
			if (Progress.Count > 0) return Progress[0];

			return 0;
		}

		/// <summary>
		/// Marks the current story as completed
		/// </summary>
		public void CompleteCurrentStory()
		{
			// Story must lie in 0..StoriesCompleted.Length-1, or this throws.
			StoriesCompleted[Story] = true;
		}
		#endregion

		#region Save & Load
		/// <summary>
		/// Saves this game path progress to the given stream
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			// Write the size of the progress list the progress items
			writer.Write(Progress.Count);
			// The layout is count, items, tokens, story, flag count, flags. Load reads them back
			// in the same order, so both methods must change together.
			foreach (int progressItem in Progress)
			{
				writer.Write(progressItem);
			}

			// Write the number of tokens and the current story
			writer.Write(Tokens);
			writer.Write(Story);

			// Write the number of stories in the array and then
			// write them.
			writer.Write(StoriesCompleted.Length);
			foreach (bool storyCompleted in StoriesCompleted)
			{
				writer.Write(storyCompleted);
			}
		}

		/// <summary>
		/// Restores this game path progress from the given stream
		/// </summary>
		public bool Load(BinaryReader reader, byte majorVersion, byte minorVersion, 
			bool merge, bool playing)
		{
			// Read in the progress data into a temporary array first
			// We don't want to copy it into the progress array unless we need to.
			List<int> progressData = new List<int>(ProgressDepth);
			// The saved count is trusted. A corrupt negative value reads no items, and a large one
			// reads until the stream ends.
			int progressSize = reader.ReadInt32();

			for (int i = 0; i < progressSize; i++)
			{
				progressData.Add(reader.ReadInt32());
			}

			int tokenData = reader.ReadInt32();

			// Read in the story data
			int storyData = 1;
			
			// Figure out how many stories the other player has completed
			// and initialize the array appropriately
			bool[] storyCompletedFlags = new bool[StoriesCompleted.Length];
			for (int i = 0; i < storyCompletedFlags.Length; i++)
				storyCompletedFlags[i] = false;

			// Read in the story completion data, if it is present.
			bool read = false;
			// Version 1.0 holds no story data. Version 1.1 holds one bare flag, stored against
			// story 1, with no story number or count. Versions 1.2 and later, and any other major
			// version, hold the full story block.
			if (majorVersion == 1)
			{
				if (minorVersion == 1)
				{
					// If the current profile has fewer than two stories, this index throws.
					storyCompletedFlags[storyData] = reader.ReadBoolean();
				}
				else if (minorVersion > 1)
				{
					read = true;
				}
			}
			else { read = true; }

			if (read)
			{
				// storyData keeps its default of 1 unless the full block is read. Older saves are
				// therefore assigned story 1.
				storyData = reader.ReadInt32();

				// A saved array may be longer or shorter than the current one. Extra flags are
				// read and dropped so the stream stays aligned, and missing flags stay false.
				int savedStoryArrayLength = reader.ReadInt32();
				for (int i = 0; i < savedStoryArrayLength; i++)
				{
					bool readFlag = reader.ReadBoolean();
			
					// Need to avoid going past the end of the array.
					if (i < storyCompletedFlags.Length)
						storyCompletedFlags[i] = readFlag;

				}
			}

			// Okay, now we need to compare the progress that was restored
			// with our current progress. We don't necessarily have to
			// replace our current progress.

			bool isAhead = false;

			// If we are not merging progress, we are not interested in
			// how much progress the other player has made; we'll always
			// take their progress as our own
			if (!merge)
			{
				isAhead = true;
			}

			// If we are merging but are currently playing a path, we're going
			// to ignore the other player's progress; we don't want to switch
			// between levels on the fly.
			else if (playing)
			{
				isAhead = false;
			}

			// If we are merging and are not currently playing, use the player
			// with the most progress made.
			else
			{
				// This compares the paths depth by depth, like a lexicographic compare. For
				// example, [0][3] against the current [0][2][5] counts as ahead at depth 1. If the
				// saved path is a prefix of ours, or equal to it, it is not ahead and ours is
				// kept.
				for (int i = 0; i < progressData.Count; i++)
				{
					// If the other player has made progress on this level of the
					// game path and we haven't, then the other player is ahead.
					if (i >= Progress.Count || progressData[i] > Progress[i])
					{
						isAhead = true;
						break;
					}
					// If the other player has made less progress on this level
					// of the game path, the other player is definitely behind.
					else if (progressData[i] < Progress[i])
					{
						break;
					}
				}
			}

			if (isAhead)
			{
				// All fields are replaced together, so tokens and story flags come from the same
				// save as the path. Flags are copied element by element into the existing array,
				// which keeps its length.
				Progress = progressData;
				Tokens = tokenData;

				Story = storyData;
				for (int i = 0; i < storyCompletedFlags.Length; i++)
				{
					StoriesCompleted[i] = storyCompletedFlags[i];
				}
			}

			// This always returns true. The stream is consumed whether or not the data is adopted.
			return true;
		}
		#endregion
	}
}
