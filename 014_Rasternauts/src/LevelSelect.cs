using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// Level-select menu. It walks down the current story's path tree one menu per level until a
    /// playable item is chosen.
    /// </summary>
    public class LevelSelect : GameStateComponent
    {
        #region Fields
        /// <summary>
        /// This is the stack of path items entered so far. The last entry is the menu now being
        /// shown, and an empty list means story level.
        /// </summary>
        private List<GamePathItem> _GamePaths = new List<GamePathItem>(3);

        // Sequence of indicies representing the level path demonstrated by the
        // last story selection the player made
        public List<int> Level = new List<int>();

        /// <summary>
        /// Tracks the sequence of selected items in order to back up one screen at
        /// at a time.
        /// </summary>
        private Stack<int> _SelectedItems = new Stack<int>(3);
        #endregion

        #region Constructor
        public LevelSelect(Game game, int update)
            : base(game, update, false)
        {
            Enabled = false;
            _BackgroundType = GameEngine.BackgroundType.Title;
            _EngineDisplay = EngineDisplay.Dimmed;
        }
        #endregion

        #region Enter, Update
        public override void Enter(int code)
        {
            base.Enter(code);

            Rasternauts.Gui.SetScreen(Rasternauts.Gui.LevelSelect);

            switch (code)
            {
                // Code 1 is a return, such as from a back press, which restores the previous
                // level. Any other code starts from the story root.
                case (1):
                    // Back button press, therefore back up
                    GoBack();
                    break;

                default:
                    // start afresh
                    
                    // There are no path items. Populate this the level
                    // select menu with the first set of sections.
                    _GamePaths.Clear();
                    Level.Clear();

                    // Clear the sequence of selected items
                    _SelectedItems.Clear();

                    PopulateMenu();

                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        #endregion

        #region Menu Navigation
        public Menu Menu { get { return Rasternauts.Gui.LevelSelect.LevelSelectMenu; } }

        private GamePathItem CurrentPathItem
        {
            get
            {
                if (_GamePaths.Count > 0)
                {
                    return _GamePaths[_GamePaths.Count - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// selectedId -2 means no preselection, so the cursor starts at 0. -1 is the hub's own
        /// entry.
        /// </summary>
        private void PopulateMenu(int selectedId = -2)
        {
            Menu.ClearItems();

            List<GamePathItem> sectionsToAdd;

            if (_GamePaths.Count > 0)
            {
                sectionsToAdd = CurrentPathItem.Sections;

                if (CurrentPathItem is GamePathHub)
                {
                    // A hub also lists itself with id -1 so that it can be played directly.
                    Menu.AddItem(new MenuItem(CurrentPathItem.Name, -1));
                }
            }
            else
            {
                sectionsToAdd = Rasternauts.Path.Stories[Rasternauts.StartGame.Story].Sections;
            }

            // Add each section, unless they are locked and we are not in
            // cheat mode
            for (int i = 0; i < sectionsToAdd.Count; i++)
            {
                bool locked = sectionsToAdd[i].State == GamePathState.Locked && !Rasternauts.CheatMode;

                // Items flagged NoTrial are hidden only while the game runs in trial mode.
                bool trialMode = !sectionsToAdd[i].NoTrial || !Rasternauts.XboxManagement.IsTrialMode;

                if (!locked && trialMode)
                {
                    Menu.AddItem(new MenuItem(sectionsToAdd[i].Name, i));
                }
            }

            // Figure out where the cursor should start off
            int cursorIndex = 0;
            if (selectedId > -2)
            {
                cursorIndex = Menu.FindIndexWithId(selectedId);
            }

            Rasternauts.Gui.SetCursorGadget(Menu, cursorIndex);

            // Update the breadcrumbs to the collapsing miniature level select
            UpdateBreadcrumbs();
        }

        private void UpdateBreadcrumbs()
        {
            // Get the name of each element in the list of game path sections
            // a maximum of two elements
            string firstText = "";
            string secondText = "";

            if (_GamePaths.Count > 0)
            {
                firstText = _GamePaths[0].Name;
            }

            if (_GamePaths.Count > 1)
            {
                secondText = _GamePaths[1].Name;
            }

            Rasternauts.Gui.LevelSelect.UpdateBreadcrumbs(firstText, secondText);
        }
        #endregion

        #region User Interface Navigation
        /// <summary>
        /// id -1 plays the current hub. A valid index descends into it. Out-of-range ids still get
        /// pushed, so GoBack stays in step.
        /// </summary>
        public void SelectItem(int id)
        {
            bool useItem = false;

            if (_GamePaths.Count > 0)
            {
                // Get the item with the given id
                if (id >= 0 && 
                    id < CurrentPathItem.Sections.Count)
                {
                    _GamePaths.Add(CurrentPathItem.Sections[id]);
                    useItem = true;
                }
            }
            else
            {
                if (id >= 0 &&
                    id < Rasternauts.Path.Stories[Rasternauts.StartGame.Story].Sections.Count)
                {
                    // first section
                    _GamePaths.Add(Rasternauts.Path.Stories[Rasternauts.StartGame.Story].Sections[id]);
                    useItem = true;
                }
            }

            if (id >= 0)
            {
                if (useItem)
                {
                    Level.Add(id);
                }
            }

            // Push the index onto the seuqence of selected items
            _SelectedItems.Push(id);

            // See if it is playable
            if ((CurrentPathItem != null && CurrentPathItem.IsPlayable(Rasternauts.DebugMode)) || id == -1)
            {
                // Play the game
                Rasternauts.StartGame.StepForward();
                Rasternauts.SetPreviousGameState(1);
                return;
            }
            else if (useItem)
            {
                // not playable yet, so look at the "next level"
                PopulateMenu();
            }
        }

        /// <summary>
        /// Updates the details of the selected level, if any
        /// </summary>
        public void UpdateLevelDetailsPanel(int id)
        {
            GamePathItem selectedItem = null;

            if (_GamePaths.Count > 0)
            {
                if (id >= 0)
                    selectedItem = CurrentPathItem.Sections[id];
                else
                    selectedItem = CurrentPathItem;
            }
            else
            {
                if (id >= 0)
                    selectedItem = Rasternauts.Path.Stories[Rasternauts.StartGame.Story].Sections[id];
            }

            if (selectedItem != null)
            {
                Rasternauts.Gui.LevelSelect.UpdatePanel(selectedItem.Name, selectedItem.ID);

                int bestCharacter;
                PathItemScore bestScore;

                bool foundBestScore = selectedItem.GetBestScore(out bestCharacter, out bestScore);

                if (foundBestScore && bestScore != null)
                {
                    // The score time is in milliseconds.
                    TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, bestScore.Time);
                    string characterName = Rasternauts.Characters.Characters[bestCharacter].Name;
                    
                    Rasternauts.Gui.LevelSelect.UpdateScores(bestCharacter, 
                        characterName, bestScore.MinDifficulty, timeSpan);
                }
                else
                {
                    // No best score yet, so show the description instead
                    Rasternauts.Gui.LevelSelect.UpdateDescription(selectedItem.Description);

                }
            }
        }

        /// <summary>
        /// Goes back to the previous level of the path
        /// </summary>
        public void GoBack()
        {
            int selectedId;

            if (_SelectedItems.Count > 0)
            {
                selectedId = _SelectedItems.Pop();
            }
            else
            {
                selectedId = -2;
            }

            if (_GamePaths.Count > 0)
            {
                // If the selected item was not 'Back', remove the last item from the path
                if (selectedId > -1)
                {
                    _GamePaths.RemoveAt(_GamePaths.Count - 1);
                    Level.RemoveAt(Level.Count - 1);
                }

                // Take one step back along the game path
                PopulateMenu(selectedId);
            }
            else
            {
                // Return back to the Start Game screen again
                Rasternauts.StartGame.StepBack();
                Rasternauts.SetPreviousGameState(1);
            }
        }
        #endregion
    }
}
