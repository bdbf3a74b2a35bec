using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calranix;
using Calranix.GUI;
using Rasternauts.Engine;

namespace Rasternauts
{
    /// <summary>
    /// Game state component that controls the new game activity screens
    /// </summary>
    public partial class StartGame : GameStateComponent
    {
        #region Saved State
        /// <summary>
        /// The story id to play
        /// </summary>
        public int Story
        {
            get { return _Story; }
        }

        /// <summary>
        /// The character id to play
        /// </summary>
        public int Character
        {
            get { return _Character; }
        }

        /// <summary>
        /// Whether the player is actively playing story mode
        /// </summary>
        public bool Playing
        {
            get { return _Playing; }
            set { _Playing = value; }
        }
        #endregion

        #region Game State
        /// <summary>
        /// Prepare for display
        /// </summary>
        public override void Enter(int code)
        {
            // Playing is cleared before the step runs, so entering this state always begins
            // outside active story play.
            _Playing = false;
            DoCurrentStep();
            base.Enter(code);
        }
        #endregion

        #region Steps
        /// <summary>
        /// Advance to the next step in the start game cycle
        /// </summary>
        public void StepForward()
        {
            // The step we came from is recorded before incrementing, so the previous step is kept.
            _PreviousStep = _CurrentStep;
            _CurrentStep++;
        }

        /// <summary>
        /// Go to the next step in the start game cycle
        /// </summary>
        public void DoNextStep()
        {
            StepForward();
            DoCurrentStep();
        }

        /// <summary>
        /// Go to the previous step in the start game cycle
        /// </summary>
        public void DoPreviousStep()
        {
            // StepBack's body is not in this file, so how far back it goes is not shown here.
            StepBack();
            DoCurrentStep();
        }
        #endregion

        #region User Selection
        /// <summary>
        /// Choose a story and move to the next step
        /// </summary>
        /// <param name="story">the story id</param>
        public void SetStory(int story)
        {
            _Story = story;
            // Choosing a story steps forward and runs the new step at once, so the next selection
            // screen appears.
            DoNextStep();
        }

        /// <summary>
        /// Choose a difficulty level and move to the next step
        /// </summary>
        /// <param name="difficulty">the difficulty id</param>
        public void SetDifficulty(DifficultyLevel difficulty)
        {
            // Difficulty goes to the shared options rather than a field here, so StartGame keeps
            // no difficulty of its own.
            Rasternauts.Options.SetDifficulty(difficulty);
            DoNextStep();
        }

        /// <summary>
        /// Choose a character and advance the step
        /// </summary>
        /// <param name="character">the character id</param>
        public void SetCharacter(int character)
        {
            _Character = character;
            // Unlike SetStory and SetDifficulty, this only advances the step counter and does not
            // run the new step, so the caller must call DoCurrentStep or move on itself.
            StepForward();
        }
        #endregion
    }
}
