/*
 * Holds one story built from StoryData together with the sections it is made of, and passes
 * progress, reset, save and load work on to each section. Sections stays null until LoadPath fills
 * it, so LoadPath must run before any method that walks it. Progress is a list of indices: its
 * first element selects the section, and that section handles the remaining entries starting at
 * index 1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using ContentDataTypes;

namespace Rasternauts
{
    public class GamePathStory
    {
        #region Members

        public string Name;
        public string Description;
        private string _Path;
        public List<GamePathItem> Sections;
        public bool Credits;
        public int Character;
        public bool NoTrial;

        #endregion

        public GamePathStory(StoryData storyData)
        {
            Name = storyData.Name;
            _Path = storyData.Path;
            Character = storyData.Character;
            Description = storyData.Description;
            Credits = storyData.Credits;
            NoTrial = storyData.NoTrial;
        }

        public void LoadPath(int characters)
        {
            Sections = GamePath.LoadPath(_Path, characters);
        }

        public void LoadLevelData(ContentManager content)
        {
            foreach (GamePathItem section in Sections)
                section.LoadAllLevelData(content);
        }

        public void Reset()
        {
            foreach (GamePathItem section in Sections)
                section.Reset();

            // After a full reset only the first section is playable; unlocking a world also
            // unlocks its first level.
            if (Sections.Count > 0)
                Sections[0].Unlock();
        }

        /// <summary>
        /// Resets the progress but leaves the unlock state untouched
        /// </summary>
        public void ResetProgress()
        {
            foreach (GamePathItem section in Sections)
                section.ResetProgress();
        }

        /// <summary>
        /// Returns true only when the last section is completed. Example with 3 sections: progress
        /// [2, 4] with section 2 reporting completion becomes [3]; 3 equals Count, so no section is
        /// unlocked and true is returned. If progress[0] is already past the end, nothing changes
        /// and false is returned.
        /// </summary>
        public bool CompleteLevel(List<int> progress, int exitCode)
        {
            bool showCredits = false;

            if (progress[0] < Sections.Count)
            {
                // The section returns true when this exit finishes the whole section; the deeper
                // entries are then dropped, so progress holds only the next section's index.
                if (Sections[progress[0]].CompleteLevel(progress, 1, exitCode))
                {
                    //remove old progress
                    if (progress.Count > 1)
                        progress.RemoveRange(1, progress.Count - 1);

                    //increment progress
                    progress[0]++;

                    //check if we're on the last level
                    if (progress[0] < Sections.Count)
                        Sections[progress[0]].Unlock();
                    else
                        showCredits = true;
                }
            }

            return showCredits;
        }

        /// <summary>
        /// Returns null when progress[0] is past the last section; progress must hold at least one
        /// entry.
        /// </summary>
        public GamePathItem GetLevel(List<int> progress)
        {
            GamePathItem item = null;

            if (progress[0] < Sections.Count)
                item = Sections[progress[0]].GetLevel(progress, 1);

            return item;
        }

        public void Save()
        {
            foreach (GamePathItem section in Sections)
                section.Save();
        }

        /// <summary>
        /// merge is passed unchanged to every section.
        /// </summary>
        public void Load(bool merge)
        {
            foreach (GamePathItem section in Sections)
                section.Load(merge);
        }
    }
}
