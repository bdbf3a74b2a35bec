/*
 * Holds the story and level structure loaded through the content manager, along with the player's
 * progress through it in a fixed set of save slots. The constructor loads the story list, then
 * each story's path and level data. The static LoadPath relies on the content manager the
 * constructor stores. SetupGame picks the slot that CurrentStory, GetLevel, CompleteLevel and the
 * other progress calls work on, and each slot's progress is a list of ints that its story
 * interprets. Save and Load handle the slots, each story, and then the shared path-item save data,
 * in that order.
 */
namespace Rasternauts
{
    using System;
	using System.IO;
	using System.Linq;
	using System.Collections.Generic;
	using ContentDataTypes;
    using Microsoft.Xna.Framework.Content;

    public class GamePath
    {
        internal const string LevelPath = "Data/Levels/";

        private const string DescriptionsPath = "Data/Levels/Descriptions.dat";

        /// <summary>
        /// This is static and set by the constructor, so LoadPath fails with a null reference if no
        /// GamePath has been built yet.
        /// </summary>
        private static ContentManager _Content;

        public readonly List<GamePathStory> Stories;

        private const int SaveSlots = 1;

        public GamePathProgress[] Progress;

        private int _CurrentCharacter;
		private int _CurrentSlot;
		
        /// <summary>
        /// True when any slot is in progress. The loop does not stop early, but the result is the
        /// same.
        /// </summary>
        public bool InProgress
        {
            get
            {
                bool result = false;

                foreach (GamePathProgress progress in this.Progress)
                {
                    if (progress.InProgress)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        public bool AnyStoryComplete
        {
            get
            {
                bool result = false;

                foreach (GamePathProgress progress in this.Progress)
                {
                    if (progress.AnyStoryCompleted)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// These read the slot chosen by SetupGame, which is slot 0 until SetupGame runs.
        /// </summary>
        public int CurrentStory
        {
            get
            {
                return this.Progress[this._CurrentSlot].Story;
            }
        }

        public bool CurrentStoryHasCredits
        {
            get
            {
                return this.Stories[this.Progress[this._CurrentSlot].Story].Credits;
            }
        }

		public GamePath(int characters, ContentManager content)
		{
            _Content = content;
            
            this.Stories = this.LoadStories();
            
            foreach (GamePathStory story in this.Stories)
			{
				story.LoadPath(characters);
                story.LoadLevelData(content);
                story.Reset();
			}

			this.Progress = new GamePathProgress[SaveSlots];

			for (int i = 0; i < SaveSlots; i++)
			{
				this.Progress[i] = new GamePathProgress(this.Stories.Count);
			}
		}

        private List<GamePathStory> LoadStories()
        {
            List<GamePathStory> stories = new List<GamePathStory>();
            
            // The asset name is a plain concatenation, giving "Data/Levels/Stories".
            StoryData[] storyData = _Content.Load<StoryData[]>(
                String.Format("{0}{1}", LevelPath, "Stories"));
            
            foreach (StoryData data in storyData)
            {
                stories.Add(new GamePathStory(data));
            }

            return stories;
        }

        public static List<GamePathItem> LoadPath(string path, int characters)
        {
            List<GamePathItem> items = new List<GamePathItem>();

            // For example, a path of "X" loads the asset "Data/Levels/XPath".
            PathData[] data = _Content.Load<PathData[]>(
                String.Format("{0}{1}{2}", LevelPath, path, "Path"));

            foreach (PathData pathData in data)
            {
                GamePathItem pathItem = null;

                // Types are matched after trimming whitespace. Unknown types are skipped, so the
                // list can be shorter than the data.
                switch (pathData.Type.Trim())
                {
                    case "World":
                        pathItem = new GamePathWorld(path, pathData, characters);
                        break;

                    case "Hub":
                        pathItem = new GamePathHub(path, pathData, characters);
                        break;

                    case "Level":
                        pathItem = new GamePathLevel(path, pathData, characters);
                        break;
                }

                if (pathItem != null)
                {
                    items.Add(pathItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Replaces every slot with a fresh one sized to the story count and resets every story.
        /// Load calls this when reading fails.
        /// </summary>
        public void Reset()
        {
            this.Progress = new GamePathProgress[SaveSlots];

            for (int i = 0; i < SaveSlots; i++)
            {
                this.Progress[i] = new GamePathProgress(this.Stories.Count);
            }

            foreach (GamePathStory story in this.Stories)
            {
                story.Reset();
            }
        }

		public void SetupGame(int slot, int character)
		{
			this._CurrentSlot = slot;
			this._CurrentCharacter = character;
		}

        /// <summary>
        /// Clears the current slot and sets its story, then resets progress in every story, not
        /// only the chosen one.
        /// </summary>
        public void ResetProgress(int story)
        {
            this.Progress[this._CurrentSlot].Reset();
            this.Progress[this._CurrentSlot].Story = story;

            foreach(GamePathStory storyI in this.Stories)
            {
                storyI.ResetProgress();
            }
        }

        public void ResetTokens()
        {
            this.Progress[this._CurrentSlot].ResetTokens();
        }

		public void SetProgress(int story, List<int> progress)
		{
            // The list is copied, so later changes to the caller's list do not alter the slot.
            this.Progress[this._CurrentSlot].Progress = 
                new List<int>(progress);

			this.Progress[this._CurrentSlot].Story = story;
		}

		public void StepBackProgress(int slot)
		{
            this.Progress[this._CurrentSlot].StepBackProgress();
		}

        public bool CompleteLevel(int exitCode)
        {
            bool result = false;
            
            List<int> progress = this.Progress[this._CurrentSlot].Progress;
            
            // Empty progress returns false without asking the story. When the story reports
            // completion, the slot marks that story complete before Reset clears it.
            if (progress.Count > 0)
            {
                result = this.Stories[this.Progress[this._CurrentSlot].Story].CompleteLevel(progress, exitCode);

                if (result)
                {
                    this.Progress[this._CurrentSlot].CompleteCurrentStory();
                    this.Progress[this._CurrentSlot].Reset();               
                }
            }

            return result;
        }

        public GamePathItem GetLevel()
        {
            GamePathItem result = null;
            
            List<int> progress = this.Progress[this._CurrentSlot].Progress;

            // An empty list is seeded with 0 in the slot's own list, so a fresh slot starts at
            // path item 0 and keeps that entry.
            if (progress.Count == 0)
            {
                progress.Add(0);
            }

            result = this.Stories[this.Progress[this._CurrentSlot].Story].GetLevel(progress);

            return result;
        }

        public void UpdateTokens(int tokens)
        {
            this.Progress[this._CurrentSlot].Tokens = tokens;
        }

		public int GetTopLevelProgress()
		{
            return this.Progress[this._CurrentSlot].GetTopLevelProgress();
		}

		/// <summary>
		/// The writer receives the slot count, then each slot, then the path-item data. Story Save
		/// takes no writer.
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			writer.Write(this.Progress.Length);

			foreach (GamePathProgress progressI in this.Progress)
			{
				progressI.Save(writer);
			}

			foreach (GamePathStory story in this.Stories)
			{
				story.Save();
			}

			PathItemSaveData.SaveAll(writer);
		}

		public bool Load(BinaryReader reader, byte majorVersion, byte minorVersion, 
            bool merge, bool playing)
		{
			bool result = true;

			int slots = reader.ReadInt32();

			// The slot count must match SaveSlots, or no slots are read and the result is false.
			// Reading stops at the first slot that fails.
			if (slots == this.Progress.Length)
			{
				for (int i = 0; result && i < this.Progress.Length; i++)
				{
					result = result && this.Progress[i].Load(reader, majorVersion, minorVersion, merge, playing);
				}
			}
			else
			{
				result = false;
			}

			// Path-item data is read whatever the slot result was.
			PathItemSaveData.LoadAll(reader);

			if (result)
			{
				foreach (GamePathStory story in this.Stories)
				{
					story.Load(merge);
				}
			}

			// Any failure resets every slot and story to a fresh state before returning false.
			if (!result)
			{
				this.Reset();
			}

			return result;
		}
    }
}
