using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Calranix.GUI;
using RenraLor;

namespace Rasternauts
	{
	/// <summary>
	/// Lists the saved profiles by index, followed by the fixed options that use negative ids.
	/// </summary>
	public class ProfileSelectScreen:Screen
		{
		#region MenuOption
		/// <summary>
		/// Negative values so they never clash with profile indices, which start at 0.
		/// </summary>
		private enum MenuOption
			{
			CreateNew = -1,
			NoProfile = -2,
			ExitGame = -3
			}
		#endregion

		#region Fields
		public Menu Menu;

		private bool _ShowExitGame;
		#endregion

		#region Constructor
		public ProfileSelectScreen(string name,CalranixGUI gui):base(name)
			{
			gui.AddScreen(name,this);
			Initialise(gui);
			}

		private void Initialise(CalranixGUI gui)
			{
			Panel Panel;
			Panel controls;

			Panel = new Panel("ProfileSelectPanel",gui.TitleSafeArea.Width,350,GuiSkinDisplay.None_0_0,null);
			gui.AddPanel(Panel);

			AddPanel(Panel,gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - (Panel.Area.Height + 75));
			AddPanel(gui.GetPanel("Title"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Top);
			AddPanel(gui.GetPanel("Gamertag"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - 60);
			AddPanel(gui.GetPanel("ScreenNamePanel"),gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - 60);

			Menu = new Menu("Menu",0,0,400,Panel.Area.Height,30,Panel);
			Menu.MenuFormat = GuiFormat.Alignment;
			controls = gui.GetPanel("Controls");
			AddPanel(controls,gui.TitleSafeArea.Left,gui.TitleSafeArea.Bottom - controls.Area.Height);

			CursorDefault = Menu;
			}
		#endregion

		#region Methods
		public void UpdateMenu(List<string> profiles)
			{
			Menu.ClearItems();
			for (int i = 0;i < profiles.Count;i++)
				{
				string name = profiles[i];
				// Names are cut to 20 characters; a shorter name is used whole.
				int len = Math.Min(20,name.Length);
				string shortName = name.Substring(0,len);
				Menu.AddItem(new MenuItem(shortName,i));
				}

			// Creating a profile is offered only while fewer than 10 exist.
			if (profiles.Count < 10)
				Menu.AddItem(new MenuItem("Create New Profile",(int)MenuOption.CreateNew));
			Menu.AddItem(new MenuItem("Play Without Profile",(int)MenuOption.NoProfile));
			// SetExitGameOption must be called before UpdateMenu to take effect.
			if (_ShowExitGame)
				Menu.AddItem(new MenuItem("Exit Game",(int)MenuOption.ExitGame));
			}

		public void SetExitGameOption(bool show)
			{
			_ShowExitGame = show;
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
						case EventType.MenuItemActivated:
						case EventType.MenuItemSelected:
							switch ((MenuOption)guiEvent.Data)
								{
								case MenuOption.CreateNew:
									rasternauts.ProfileSelect.EnterProfileName(true);
									break;
								case MenuOption.NoProfile:
									rasternauts.ProfileSelect.SetNoProfile();
									break;
								case MenuOption.ExitGame:
									rasternauts.Gui.SetScreen(rasternauts.Gui.ExitGame);
									break;
								// Any non-negative value is a profile index into the list passed
								// to UpdateMenu.
								default:
									rasternauts.ProfileSelect.SetProfileId(guiEvent.Data);
									rasternauts.Gui.SetScreen(rasternauts.Gui.ProfileOptions);
									break;
								}
							break;
						}
					break;
				default:
					switch(guiEvent.EventType)
						{
						case EventType.ControllerB:
							rasternauts.ProfileSelect.GoBack();
							break;
						}
					break;
				}
			base.EventHandler(guiEvent,game);
			}
		#endregion
		}
	}
