/*
 * Builds the exit confirmation screen: a panel holding a prompt and a two-item menu, alongside the
 * shared title, user and controls panels. Menu choices either go back a screen or quit the game.
 */
using System;
using Calranix.GUI;
using AllaLin;

namespace Rasternauts
{
  public class ExitGameScreen : Screen
  {
    public Menu Menu;

    public ExitGameScreen(String name, CalranixGUI gui)
      : base(name)
    {
      // The screen registers itself with the GUI before building, so shared panels can be fetched
      // by name inside Initialise.
      gui.AddScreen(name, this);
      Initialise(gui);
    }

    private void Initialise(CalranixGUI gui)
    {
      // create surround panel
      Panel GameOverPanel = new Panel("Exit Game Menu Panel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.None);
      gui.AddPanel(GameOverPanel);
      // The panel is placed so its bottom sits 75 pixels above the bottom of the title-safe area.
      AddPanel(GameOverPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (GameOverPanel.Area.Height + 75));

      // add title
      AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
      // add some user content
      AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
      // The gamertag and screen name panels are given the same position.
      AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

      // add controls
      Panel controlsPnl = gui.GetPanel("Controls");
      AddPanel(controlsPnl, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlsPnl.Area.Height);

      new Label("", "Are you sure you want to exit the game?", 0, 250, GameOverPanel.Area.Width, 30, GameOverPanel);

      Menu = new Menu("Menu", 0, 0, 400, GameOverPanel.Area.Height, 30, GameOverPanel);
      Menu.MenuFormat = GuiFormat.Centre;

      // Each item carries its MenuOption as a byte. EventHandler casts guiEvent.Data back to
      // MenuOption, so the enum values must stay in step with these items.
      Menu.AddItem(new MenuItem("Return to Game", (byte) MenuOption.Back));
      Menu.AddItem(new MenuItem("Exit Game", (byte)MenuOption.Exit));
      
      // Sets the menu as the screen's default cursor target.
      CursorDefault = Menu;
    }

    public enum MenuOption
    {
      Back,
      Exit
    }

    /// <summary>
    /// A menu Select or MouseSelect either returns to the previous screen or quits. A BackScreen
    /// event from any other source also goes back. Every event is then passed to the base handler.
    /// </summary>
    public override void EventHandler(GuiEvent guiEvent, object game)
    {
      Rasternauts myGame = (Rasternauts)game;
      switch (guiEvent.SourceName)
      {
        case "Menu":
          switch (guiEvent.EventType)
          {
            case EventType.MouseSelect:
            case EventType.Select:
              {
                switch ((MenuOption)guiEvent.Data)
                {
                  case MenuOption.Back:
                    myGame.Gui.BackScreen();
                    break;
                  case MenuOption.Exit:
                    myGame.FrontEnd.QuitGame();
                    break;
                }
                break;
              }
          }
          break;
        default:
          switch (guiEvent.EventType)
          {
            case EventType.BackScreen:
              myGame.Gui.BackScreen();
              break;
          }
          break;
      }
      base.EventHandler(guiEvent, game);
    }
  }
}
