/*
 * Screen for picking a story, with a menu and a details card showing the highlighted story's name,
 * description and thumbnail. RefreshStories fills the menu from a list of GamePathStory entries
 * and keeps that list for later previews. Moving the cursor updates the card, and selecting passes
 * the index to the StartGame flow. LoadContent must run before the screen is built, because the
 * card's image starts on the first thumbnail.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Calranix.GUI;
using RenraLor;
using Calranix;

namespace Rasternauts
	{
	public class StorySelectScreen:Screen
		{
		#region Constants
		private const string GfxPath = @"Levels/";
		#endregion

		#region Static Fields
		/// <summary>
		/// Shared by all instances and indexed by story position: 0 Trial, 1 Story, 2 Arnor.
		/// </summary>
		private static Texture2D[] _Thumbnails;
		#endregion

		#region Fields
		private List<GamePathStory> _Stories;

		public Menu StoryMenu;
		private Panel _DetailsPanel;
		private Label _StoryName;
		private Label _Description;
		private Image _Thumbnail;
		#endregion

		#region Constructor
		public StorySelectScreen(string name,CalranixGUI gui):base(name)
			{
			gui.AddScreen(name,this);
			Initialise(gui);
			}

		private void Initialise(CalranixGUI gui)
			{
			Panel storyPanel;
			Panel controls;

			storyPanel = new Panel("StorySelectPanel",gui.TitleSafeArea.Width,350,GuiSkinDisplay.None,null);
			gui.AddPanel(storyPanel);

			AddPanel(storyPanel,gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - (storyPanel.Area.Height + 75));
			AddPanel(gui.GetPanel("Title"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Top);
			AddPanel(gui.GetPanel("Gamertag"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - 60);
			AddPanel(gui.GetPanel("ScreenNamePanel"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - 60);

			StoryMenu = new Menu("StoryMenu",0,0,400,storyPanel.Area.Height,30,storyPanel);
			StoryMenu.MenuFormat = GuiFormat.Centre;

			//Story Details
			_DetailsPanel = new Panel("Story Details",storyPanel.Area.Width - 555,0,555,storyPanel.Area.Height,GuiSkinDisplay.Border,storyPanel);
			_DetailsPanel.SetColorScheme("ID Card",true);
			_StoryName = new Label("","","Badge",15,15,_DetailsPanel.Area.Width - 30,30,GuiFormat.Centre,_DetailsPanel);
			_Description = new Label("","","SPEECH",15,70,_DetailsPanel.Area.Width - 30,125,GuiFormat.Multiline | GuiFormat.Centre,_DetailsPanel);
			_Thumbnail = new Image("",_Thumbnails[0],15,200,_DetailsPanel);

			_Description.ColorElement = ColorElement.Item;

			controls = gui.GetPanel("Controls");
			AddPanel(controls,gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - controls.Area.Height);
			}
		#endregion

		#region EasyContent Methods
		public static void LoadContent(ContentManager content,string path)
			{
			// The path prefix is joined with the Levels folder, e.g. path "Content/" loads
			// "Content/Levels/Story/Trial".
			_Thumbnails = new Texture2D[3];
			_Thumbnails[0] = content.Load<Texture2D>(path + GfxPath + @"Story/Trial");
			_Thumbnails[1] = content.Load<Texture2D>(path + GfxPath + @"Story/Story");
			_Thumbnails[2] = content.Load<Texture2D>(path + GfxPath + @"Story/Arnor");
			}
		#endregion

		#region Methods
		public void RefreshStories(GuiCursor cursor,List<GamePathStory> stories,int story,bool trialMode)
			{
			// Each menu item's data is its index in stories, which the Select and cursor events
			// pass back to SetStory and UpdatePanel.
			StoryMenu.ClearItems();
			for (int i = 0;i < stories.Count;i++)
				{
				StoryMenu.AddItem(new MenuItem(stories[i].Name,i));
				// In trial mode, stories flagged NoTrial stay in the list but are hidden, so item
				// indices still match list positions.
				if (trialMode && stories[i].NoTrial)
					StoryMenu.HideItem(i,true);
				}
			// The cursor is placed on the given story. UpdatePanel then shows that same story once
			// the list is stored.
			cursor.SetGadget(StoryMenu,story);

			_Stories = stories;
			UpdatePanel(story);
			}

		public void UpdatePanel(int story)
			{
			// Out-of-range indices, such as a negative value, leave the card unchanged.
			if (story >= 0 && story < _Stories.Count)
				{
				GamePathStory pathStory = _Stories[story];

				_StoryName.Text = pathStory.Name;
				_Description.Text = pathStory.Description;
				_Thumbnail.Texture = _Thumbnails[story];
				}
			}
		#endregion

		#region Screen Implementation
		public override void EventHandler(GuiEvent guiEvent,object game)
			{
			Rasternauts rasternauts = (Rasternauts)game;

			switch (guiEvent.SourceName)
				{
				case "StoryMenu":
					switch (guiEvent.EventType)
						{
						case EventType.Select:
						case EventType.MouseSelect:
							rasternauts.StartGame.SetStory(guiEvent.Data);
							break;
						// Hovering or moving the cursor only refreshes the card; only a selection
						// commits the choice.
						case EventType.CursorOver:
						case EventType.MouseEnter:
							UpdatePanel(guiEvent.Data);
							break;
						}
					break;
				default:
					switch(guiEvent.EventType)
						{
						case EventType.BackScreen:
							// Back steps the start-game flow back rather than closing this screen
							// directly.
							rasternauts.StartGame.DoPreviousStep();
							break;
						}
					break;
				}
			base.EventHandler(guiEvent,game);
			}
		#endregion
		}
	}
