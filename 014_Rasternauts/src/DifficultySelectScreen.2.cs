/*
 * Moves the cursor to the difficulty menu entry at the given index, then updates the panel for
 * that difficulty.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using AllaLin;
using Calranix.LanviVio;

namespace Rasternauts
{
  public partial class DifficultySelectScreen : Screen
  {
    public void RefreshDifficulty(GuiCursor cursor, int difficulty)
    {
      cursor.SetGadget(DifficultyMenu, difficulty);
      UpdatePanel(difficulty);
    }
  }
}
