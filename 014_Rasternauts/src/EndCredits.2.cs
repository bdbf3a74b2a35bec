/*
 * On entry it shows the end credits screen with every credit hidden, and resets the credit index,
 * timer and state to pre-credits. Leaving switches to the front end and then saves.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;
using Calranix.Pad;
using Calranix.Action;
using Calranix.Speech;
using Rasternauts.Engine;
using Rasternauts.Speech;
using Rasternauts.Action;

namespace Rasternauts
{
  public partial class EndCredits : GameStateComponent
  {
    public override void Enter(int code)
    {
      base.Enter(code);
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.EndCredits);
      Rasternauts.Gui.EndCredits.HideAllCredits();
      _CurrentCredit = 0;
      _Timer = 0;
      _State = State.PreCredits;
    }

    private void ExitCredits()
    {
      Rasternauts.SetGameState(GameState.FrontEnd, 0, false);
      Rasternauts.Save();
    }
  }
}
