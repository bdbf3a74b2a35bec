/*
 * Plays the end credits as a timed state machine, then drops the player back into the last level
 * before returning to the front end. Enter resets the counters and shows the credits screen. Each
 * Update subtracts elapsed time from one shared timer, alternating a blank gap with a credit held
 * for its own duration. After the last credit the fire checkpoint is loaded with the HUD and
 * controls on. The sequence ends when the engine reports the level complete or a button is
 * pressed, and ExitCredits then returns to the front end and saves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Calranix.GUI;


namespace Rasternauts
{
    public class EndCredits : GameStateComponent
    {
        #region Fields
        /// <summary>
        /// Must equal the length of _CreditDisplayTime, which is indexed by _CurrentCredit from 0
        /// up to TotalCredits - 1.
        /// </summary>
        private const int TotalCredits = 13;
        private const int PreCreditTime = 500; // ms

        private int _Timer;
        private int _CurrentCredit;
        private State _State;

        /// <summary>
        /// Display time in milliseconds for each credit, in the order ShowCredit receives indexes;
        /// it holds 13 entries, one per credit.
        /// </summary>
        int[] _CreditDisplayTime =
        {
            5000, // title

            3000,
            3000,
            3000,
            5000,

            5000,

            3000,
            3000,
            3000,
            3000,

            5000, // more information
            5000, // copyright
            7000  // logo
                          
        };
        #endregion

        #region Enums
        /// <summary>
        /// Checkpoints of the last (moonbase) level that the credits go back to; 0 is the level start.
        /// </summary>
        private enum MoonbaseSections
        {
            Start = 0,
            Fire = 1
        };

        private enum State
        {
            PreCredits,
            Credits,
            PostCreditsStart,
            PostCredits
        };
        #endregion

        #region Constructor
        public EndCredits(Game game, int update)
            : base(game, update, false) 
        {
            Enabled = false;
            _EngineDisplay = EngineDisplay.NoChange;
        }
        #endregion

        #region Enter, Update
        public override void Enter(int code)
        {
            base.Enter(code);

            Rasternauts.Gui.SetScreen(Rasternauts.Gui.EndCredits);
            Rasternauts.Gui.EndCredits.HideAllCredits();
            _CurrentCredit = 0;
            // A zero timer makes the first Update show credit 0 at once, so only the later credits
            // get the blank PreCreditTime gap.
            _Timer = 0;
            _State = State.PreCredits;
        }

        public override void Update(GameTime gameTime)
        {
            if (Rasternauts.Gui.ButtonInput)
            {
                ExitCredits();
            }

            switch (_State)
            {
                case State.PreCredits:
                {
                    // The timer may go below zero; the overshoot is dropped because the timer is
                    // then set to a fixed duration rather than added to. For example, at 16 ms per
                    // frame a 3000 ms credit ends after 188 frames, with the timer at -8.
                    _Timer -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_Timer <= 0)
                    {
                        // Show the next credit
                        Rasternauts.Gui.EndCredits.ShowCredit(_CurrentCredit);
                        _Timer = _CreditDisplayTime[_CurrentCredit];

                        _State = State.Credits;
                    }
                    break;
                }
                case State.Credits:
                {
                    _Timer -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_Timer <= 0)
                    {
                        // hide the current credit, increment the index
                        Rasternauts.Gui.EndCredits.HideCredit(_CurrentCredit);
                        _CurrentCredit++;

                        // With 13 credits, hiding index 12 raises the count to 13 and moves to
                        // PostCreditsStart instead of reading past the end of the array.
                        if (_CurrentCredit < TotalCredits)
                        {
                            _State = State.PreCredits;
                            // A 500 ms blank gap comes before each later credit.
                            _Timer = PreCreditTime;
                        }
                        else
                        {
                            _State = State.PostCreditsStart;
                        }
                    }
                    break;
                }

                // Runs for a single frame: it switches straight to PostCredits, so the checkpoint
                // is loaded only once.
                case State.PostCreditsStart:
                {
                    // load the fire section
                    Rasternauts.Engine.Engine.LoadCheckpoint((int)MoonbaseSections.Fire, true);

                    // show the hud, and hand the player the controls Gameplay gave up on leaving
                    Rasternauts.Gui.SetScreen(Rasternauts.Gui.HudScreen);
                    Rasternauts.Gameplay.ControlPad.Enabled = true;

                    // move to the next state
                    _State = State.PostCredits;
                    break;
                }
                case State.PostCredits:
                {
                    // wait until the level is complete
                    if (Rasternauts.Engine.Engine.State == Engine.RoseEngineState.LevelComplete)
                    {
                        ExitCredits();
                    }
                    break;
                }
            }

            base.Update(gameTime);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Shared by the button skip and the level-complete path; it takes the controls away again,
        /// switches to the front end with code 0 and then saves.
        /// </summary>
        private void ExitCredits()
        {
            Rasternauts.Gameplay.ControlPad.Enabled = false;
            Rasternauts.SetGameState(GameState.FrontEnd, 0);

            // Save
            Rasternauts.Save();
        }
        #endregion
    }
}
