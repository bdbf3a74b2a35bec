/*
 * Steps a player through the levels of a path, one frame at a time, as a small state machine. From
 * Idle it fetches the next path item and either starts loading it or shows the trial-end screen.
 * Loading waits for the engine and then hands over to gameplay, or goes back to the front end if
 * the load failed. Playing reacts to the gameplay level state by recording scores, moving the path
 * on, returning to the hub or quitting, and it saves at most once per frame. _CurrentPathItem is
 * set by LoadNextLevel and read by every later step, so LoadNextLevel must run before any of them.
 */
using Microsoft.Xna.Framework;
using Rasternauts.Engine;

namespace Rasternauts
{
    /// <summary>
    /// Manages the progress of a player
    /// </summary>
    public class GameProgress : GameStateComponent
    {
        private enum ProgressState
        {
            Idle,
            Loading,
            Playing,
            TrialEnd,
            StoryEnd
        }

        /// <summary>
        /// Milliseconds, because the timer is reduced by ElapsedGameTime.Milliseconds. At 60 frames
        /// a second that is 16 ms per frame, so the countdown lasts about 125 frames.
        /// </summary>
        private const int TrialEndTime = 2000;
        private ProgressState _State;
        private GamePathItem _CurrentPathItem;
        private int _TrialEndTimer;

        public GameProgress(Game game, int update)
            : base(game, update, false)
        {
            Enabled = false;
            _EngineDisplay = EngineDisplay.NoChange;
        }

        public override void Update(GameTime gameTime)
        {
            // _State starts at its default value, Idle, so the first Update that runs fetches and
            // loads a level.
            switch (_State)
            {
                case ProgressState.Idle:
                    LoadNextLevel();
                    break;
                case ProgressState.Loading:
                    ManageLoading();
                    break;
                case ProgressState.TrialEnd:
                    // While the game is still in trial mode the screen waits with no timeout. Once
                    // it has been bought, the bought flag is shown and the countdown runs, then
                    // Idle loads the level again.
                    if (!Rasternauts.XboxManagement.IsTrialMode)
                    {
                        Rasternauts.Gui.TrialEnd.UpdateBought(true);

                        _TrialEndTimer -= gameTime.ElapsedGameTime.Milliseconds;
                        if (_TrialEndTimer <= 0)
                        {
                            _State = ProgressState.Idle;
                        }
                    }
                    break;
                case ProgressState.Playing:
                    // Save switches the game state to Storage, so the cases below only set this
                    // flag and one save is made after the switch.
                    bool save = false;
                    switch (Rasternauts.Gameplay.LevelState)
                    {
                        case LevelState.Complete:
                            // The score is stored on the item that was just played, before
                            // CompleteLevel moves the path on.
                            _CurrentPathItem.SetScore(Rasternauts.Characters.CurrentPlayerCharacter, 
                                                      Rasternauts.Engine.Engine.Score.Time,
                                                      RoseDifficulty.LowestDifficulty);
                            bool endGame = Rasternauts.Path.CompleteLevel(Rasternauts.Engine.Engine.ExitCode);
                            LevelEndMethod endType = Rasternauts.Engine.Engine.LevelEndMethod;

                            // In the extremely unlikely situation where the 
                            // level ends the game but the level doesn't think
                            // it's complete, we need to adjust the checks.
                            if (endType == LevelEndMethod.CompleteGame)
                            {
                                endGame = true;
                            }
                            Rasternauts.Path.UpdateTokens(Rasternauts.Gameplay.CarriedTokens);
                            save = true;

                            if (endGame)
                            {
                                ExitPlay();
                                if (Rasternauts.Path.CurrentStoryHasCredits)
                                {
                                    Rasternauts.SetGameState(GameState.EndCredits);
                                    // No save on this path, because Save would switch the game
                                    // state to Storage right after EndCredits has been set.
                                    save = false;
                                }
                                else
                                {
                                    EnterStoryEnd();
                                    save = true;
                                }
                            }
                            else
                            {
                                LoadNextLevel();
                            }
                            break;

                        case LevelState.ReturnToHub:
                            save = true;
                            // Stepping back comes first, so the path has already moved back when
                            // LoadNextLevel fetches the next item.
                            ReturnToHub();
                            LoadNextLevel();
                            break;

                        case LevelState.Quit:
                            // ExitPlay leaves the state at Idle, so this component loads a level
                            // the next time it updates.
                            ExitPlay();
                            ReturnToHub();
                            Rasternauts.SetGameState(GameState.FrontEnd);
                            save = true;
                            break;
                    }
                    if (save)
                    {
                        Rasternauts.Save();
                    }
                    break;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Called only after a return to hub message
        /// </summary>
        private void ReturnToHub()
        { 
            // Only items flagged ReturnToHub step the progress back. For any other item the path
            // stays where it is.
            if (_CurrentPathItem.ReturnToHub)
            {
                Rasternauts.Path.StepBackProgress(Rasternauts.Characters.CurrentPlayerCharacter);
            }
        }

        internal void ExitPlay()
        {
            _State = ProgressState.Idle;
            Rasternauts.Path.UpdateTokens(Rasternauts.Gameplay.CarriedTokens);
        }

        internal bool HasLevelCompleteMessage()
        {
            return _CurrentPathItem.ReturnToHub;
        }

        private void LoadNextLevel()
        {
            _CurrentPathItem = Rasternauts.Path.GetLevel();

            // check to see if we're in trial mode and the level is non trial - if so show paywall
            if (Rasternauts.XboxManagement.IsTrialMode && _CurrentPathItem.NoTrial)
            {
                EnterTrialEnd();
                return;
            }

            Rasternauts.Engine.LoadGameLevel(_CurrentPathItem);
            // ManageLoading then polls the engine each frame until loading finishes.
            _State = ProgressState.Loading;

            Rasternauts.Gui.SetScreen(Rasternauts.Gui.HudScreen);
            Rasternauts.Gui.HudScreen.FadeHud(false, true);
            Rasternauts.Gui.HudScreen.HideDoorIndicator(true, true);
            Rasternauts.Gui.HudScreen.HideSkipSceneIndicator(true, true);
        }

        private void ManageLoading()
        {
            if (!Rasternauts.Engine.Loading)
            {
                // A load that ends without a level sends the game back to the front end in Idle,
                // not into gameplay.
                if (Rasternauts.Engine.LevelLoaded)
                {
                    Rasternauts.Gameplay.SetupLevel(_CurrentPathItem);
                    Rasternauts.SetGameState(GameState.Gameplay);
                    Rasternauts.Gui.PauseScreen.UpdateMenu(_CurrentPathItem.ReturnToHub, _CurrentPathItem.SkipLevel);
                    _State = ProgressState.Playing;
                }
                else
                {
                    Rasternauts.SetGameState(GameState.FrontEnd);
                    _State = ProgressState.Idle;
                }
            }
        }

        private void EnterTrialEnd()
        {
            // This is reached only from LoadNextLevel, where _State is either Idle or still
            // Playing after a completed level. The screen is told which of the two it was.
            Rasternauts.Gui.TrialEnd.UpdatePlayingState(_State == ProgressState.Playing);
            Rasternauts.Gui.TrialEnd.UpdateBought(false);
            _State = ProgressState.TrialEnd;
            // The timer is reset here, so each trial end gets a full countdown.
            _TrialEndTimer = TrialEndTime;
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.TrialEnd);
        }

        public void RefusePurchase()
        {
            Rasternauts.SetGameState(GameState.FrontEnd); 
            Rasternauts.Save();
            // Idle makes the next Update fetch the same level again, which brings the trial check
            // back.
            _State = ProgressState.Idle;
        }

        private void EnterStoryEnd()
        {
            int storyIndex = Rasternauts.Path.CurrentStory;
            Rasternauts.Gui.StoryEnd.UpdateStory(storyIndex);

            // Only stories 0 and 2 unlock a character. Every other story ends with no unlock.
            switch (storyIndex)
            { 
                case 0: 
                    UnlockCharacter(4);
                    break;
                case 2:
                    UnlockCharacter(6);
                    break;
                default: 
                    break; 
            }
            _State = ProgressState.StoryEnd;
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.StoryEnd);
        }

        public void ExitStoryEnd()
        {
            Rasternauts.SetGameState(GameState.FrontEnd);
            _State = ProgressState.Idle;
        }

        private void UnlockCharacter(int character)
        {
            // Unlock's result and the character index are both passed to the story end screen.
            bool unlocked = Rasternauts.Characters.Unlock(character);
            Rasternauts.Gui.StoryEnd.UnlockCharacter(unlocked, character);
        }
    }
}
