/*
 * Shows a plain description in place of the level details by hiding the character, difficulty and
 * time fields and their pictures. It also sets the world and hub breadcrumb labels.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
  public partial class LevelSelectScreen : Screen
  {
    public void UpdateDescription(string description)
    {
      _Description.Text=description;
      _Description.Hidden=false;
      _LevelCharacter.Hidden=true;
      _LevelDifficulty.Hidden=true;
      _LevelTime.Hidden=true;
      _LevelCharacterPic.Hidden=true;
      _LevelDifficultyPic.Hidden=true;
      _LevelTimePic.Hidden=true;
    }
    public void UpdateBreadcrumbs(string world, string hub)
    {
      _LevelWorld.Text=world;
      _LevelHub.Text=hub;
    }
  }
}
