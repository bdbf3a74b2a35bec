/*
 * Screen shown at the end of a story, with a title, a message and an optional line announcing an
 * unlocked character. UpdateStory and UnlockCharacter change that text; until they are called, the
 * labels hold the Frank trial text and the unlock line is hidden. Both the Quit item and the back
 * action leave through GameProgress.ExitStoryEnd.
 */
using System;
using Calranix.GUI;
using RenraLor;
using Calranix;

namespace Rasternauts
	{
	public class StoryEndScreen:Screen
		{
		#region Constants
		private const string TrialFrankTitle = @"Congratulations on helping Frank out!";
		private const string TrialFrankMessage = @"Having fought through three waves of Vector terror, Frank and his colleagues have been teleported on to a new adventure. But where - we cannot say!";
		private const string StoryArnorTitle = @"So that's how Arnor got his gun!";
		private const string StoryArnorMessage = @"And all it took was an accident with a teleporter, a doctor with an unusual take on reconstructive surgery, a series of frantic races against time, and an awful lot of killing.";
		private const string FrankUnlocked = @"Frank is now available for use in the main story.";
		private const string MikoUnlocked = @"Miko is now available for use in the main story.";
		#endregion

		#region Fields
		public enum MenuOption { Quit };

		#region GUI Screen Layout
		private Menu Menu;

		private Label StoryEndMethod;
		private Label StoryEndMessage;
		private Label CharacterUnlocked;
		#endregion
		#endregion

		#region Constructor/Initialise
		public StoryEndScreen(string name,CalranixGUI gui):base(name)
			{
			gui.AddScreen(name,this);
			Initialise(gui);
			}

		private void Initialise(CalranixGUI gui)
			{
			Panel StoryEndPanel;
			Panel controls;

			// A 350-high panel placed 75 pixels above the title-safe bottom, the same layout as
			// the profile and story select screens.
			StoryEndPanel = new Panel("Story End Panel",gui.TitleSafeArea.Width,350,GuiSkinDisplay.None,null);
			gui.AddPanel(StoryEndPanel);

			AddPanel(StoryEndPanel,gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - (StoryEndPanel.Area.Height + 75));
			AddPanel(gui.GetPanel("Title"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Top);
			AddPanel(gui.GetPanel("Gamertag"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - 60);
			AddPanel(gui.GetPanel("ScreenNamePanel"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - 60);

			StoryEndMethod = new Label("",TrialFrankTitle,0,0,StoryEndPanel.Area.Width,30,GuiFormat.Centre,StoryEndPanel);
			// The title takes the top 30 pixels and the message the 220 below, so a long message
			// wraps within rows 30 to 250 of the panel.
			StoryEndMessage = new Label("",TrialFrankMessage,0,30,StoryEndPanel.Area.Width,220,GuiFormat.Multiline | GuiFormat.Centre,StoryEndPanel);
			StoryEndMessage.ColorElement = ColorElement.Item;

			Menu = new Menu("Menu",0,0,400,StoryEndPanel.Area.Height,30,StoryEndPanel);
			Menu.MenuFormat = GuiFormat.Centre;
			Menu.AddItem(new MenuItem("Quit to Menu",(int)MenuOption.Quit));
			// The unlock line sits at y 280, below the message area.
			CharacterUnlocked = new Label("",FrankUnlocked,0,280,StoryEndPanel.Area.Width,30,GuiFormat.Centre,StoryEndPanel);
			CharacterUnlocked.ColorElement = ColorElement.Item;
			CharacterUnlocked.Hidden = true;

			CursorDefault = Menu;
			controls = gui.GetPanel("Controls");
			AddPanel(controls,gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - controls.Area.Height);
			}
		#endregion

		#region Methods
		public void UpdateStory(int story)
			{
			// Only stories 0 and 2 have texts; any other number leaves whatever the labels last
			// showed.
			switch (story)
				{
				case 0:
					StoryEndMethod.Text = TrialFrankTitle;
					StoryEndMessage.Text = TrialFrankMessage;
					break;
				case 2:
					StoryEndMethod.Text = StoryArnorTitle;
					StoryEndMessage.Text = StoryArnorMessage;
					break;
				}
			}

		public void UnlockCharacter(bool unlock,int character)
			{
			if (unlock)
				{
				// These numbers match the Characters enum: 4 is Frank and 6 is Miko. With unlock
				// true and any other character, the label keeps its previous text and visibility.
				switch (character)
					{
					case 4:
						CharacterUnlocked.Text = FrankUnlocked;
						CharacterUnlocked.Hidden = false;
						break;
					case 6:
						CharacterUnlocked.Text = MikoUnlocked;
						CharacterUnlocked.Hidden = false;
						break;
					}
				}
			else
				CharacterUnlocked.Hidden = true;
			}
		#endregion

		#region Screen Implementation
		public override void EventHandler(GuiEvent guiEvent,object game)
			{
			Rasternauts rasternauts = (Rasternauts)game;

			switch (guiEvent.SourceName)
				{
				case "Menu":
					switch(guiEvent.EventType)
						{
						case EventType.Select:
						case EventType.MouseSelect:
							MenuOption choice = (MenuOption)guiEvent.Data;
							if (choice == MenuOption.Quit)
								rasternauts.GameProgress.ExitStoryEnd();
							break;
						}
					break;
				default:
					switch(guiEvent.EventType)
						{
						case EventType.BackScreen:
							rasternauts.GameProgress.ExitStoryEnd();							
							break;
						}
					break;
				}
			base.EventHandler(guiEvent,game);
			}
		#endregion
		}
	}
