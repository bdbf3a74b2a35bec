/*
 * Builds a menu screen for choosing display mode and resolution, and writes the choice to the game
 * settings. PopulateMenu fills a full-screen list and a windowed list, adding each menu value in
 * step, so a selected value index maps straight into its list. RefreshMenu loads the saved
 * settings into the menu and shows only the resolution item that matches the mode. EventHandler
 * switches that item as the mode changes; on the save item it writes the settings and returns to
 * the options menu.
 */
using Calranix.GUI;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Rasternauts;

public class ResolutionSettingsScreen : Screen
{
    public enum MenuOption
    {
        FullScreenResolution,
        WindowedResolution,
        Mode,
        SaveChanges
    }

    /// <summary>
    /// A width and height pair, used both for display text and for matching saved settings.
    /// </summary>
    private struct Resolution(int width, int height)
    {
        public int Width = width;
        public int Height = height;

        /// <summary>
        /// True when the current desktop mode is at least this size in both dimensions; for
        /// example, 1920 x 1080 fails on a 1600 x 900 desktop.
        /// </summary>
        public bool IsSupported()
        {
            return GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width >= Width &&
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height >= Height;
        }

        public override string ToString()
        {
            return string.Format("{0} x {1}", Width, Height);
        }

        public bool IsResolution(int width, int height)
        {
            return Width == width && Height == height;
        }
    }

    private Menu Menu;
    private TextValueMenuItem _FullScreenRes;
    private TextValueMenuItem _WindowedRes;
    private List<Resolution> _FullScreenResolutions;
    private List<Resolution> _WindowedResolutions;

    public ResolutionSettingsScreen(string name, CalranixGUI gui) : base(name)
    {
        gui.AddScreen(name, this);
        Initialise(gui);
    }

    private void Initialise(CalranixGUI gui)
    {
        var panel = new Panel("Resolution Settings Panel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.Border);
        gui.AddPanel(panel);
        AddPanel(panel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (panel.Area.Height + 75));

        AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
        AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

        AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

        // The name "Menu" is the event source that EventHandler matches.
        Menu = new Menu("Menu", 0, 0, 600, 350, 30, panel)
        {
            MenuFormat = GuiFormat.Right,
            ValueWidth = 300,
        };

        // Items are added in MenuOption order because the enum values serve as indices into
        // Menu.Item.
        _FullScreenRes = new TextValueMenuItem("Resolution", (int)MenuOption.FullScreenResolution);
        Menu.AddItem(_FullScreenRes);

        _WindowedRes = new TextValueMenuItem("Resolution", (int)MenuOption.WindowedResolution);
        Menu.AddItem(_WindowedRes);

        // Value 0 is Window and 1 is Full Screen; RefreshMenu and SaveChanges rely on this order.
        var mode = new TextValueMenuItem("Display Mode", (int)MenuOption.Mode);
        mode.Values.Add("Window");
        mode.Values.Add("Full Screen");
        Menu.AddItem(mode);

        Menu.AddItem(new MenuItem("Apply Changes At Next Startup", (int)MenuOption.SaveChanges));

        var controls = gui.GetPanel("Controls");
        AddPanel(controls, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controls.Area.Height);
        CursorDefault = Menu;

        PopulateMenu();
    }

    /// <summary>
    /// Only display modes in the Color surface format are offered; if none qualify, the current
    /// desktop mode is added so the full-screen list has at least one entry.
    /// </summary>
    public void PopulateMenu()
    {
        _FullScreenResolutions = new List<Resolution>();
        foreach (var mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
        {
            if (mode.Format == SurfaceFormat.Color)
            {
                var resolution = new Resolution(mode.Width, mode.Height);
                _FullScreenResolutions.Add(resolution);
                _FullScreenRes.Values.Add(resolution.ToString());
            }
        }
        if (_FullScreenResolutions.Count == 0)
        {
            var resolution = new Resolution(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height);
            _FullScreenResolutions.Add(resolution);
            _FullScreenRes.Values.Add(resolution.ToString());
        }

        // The windowed sizes are a fixed set of three, each kept only if it fits the current
        // desktop.
        _WindowedResolutions = new List<Resolution>(3);
        var resolutions = new List<Resolution>(3)
        {
            new(640, 360),
            new(1280, 720),
            new(1920, 1080),
        };
        foreach (var resolution in resolutions)
        {
            if (resolution.IsSupported())
            {
                _WindowedResolutions.Add(resolution);
                _WindowedRes.Values.Add(resolution.ToString());
            }
        }
    }

    public void RefreshMenu()
    {
        var fullscreen = GameIni.Settings.ReadBool("display.fullscreen");
        DisplayResolutionOption(fullscreen);
        Menu.Item[(int)MenuOption.Mode].SetValue(fullscreen ? 1 : 0);

        var width = GameIni.Settings.ReadInt("display.width");
        var height = GameIni.Settings.ReadInt("display.height");
        var resolutionList = fullscreen ? _FullScreenResolutions : _WindowedResolutions;
        var resolutionItem = fullscreen ? _FullScreenRes : _WindowedRes;
        // Looks for the saved size in the list for the saved mode. With no match, i ends at the
        // list count; when that is not a valid value index, the first entry is selected instead.
        var i = 0;
        for (; i < resolutionList.Count; i++)
        {
            if (resolutionList[i].IsResolution(width, height))
                break;
        }
        if (i < resolutionItem.Values.Count)
            resolutionItem.SetValue(i);
        else
            resolutionItem.SetValue(0);
    }

    private void DisplayResolutionOption(bool fullScreen)
    {
        // The full-screen resolution item shows when fullScreen is true and the windowed one
        // otherwise, so one of the two is visible.
        Menu.HideItem((int)MenuOption.FullScreenResolution, !fullScreen);
        Menu.HideItem((int)MenuOption.WindowedResolution, fullScreen);
    }

    private void SaveChanges(Rasternauts rasternauts)
    {
        // The selected value index of the resolution item picks the entry from the matching list,
        // which relies on the list and the menu values being filled in step.
        var fullScreen = (Menu.Item[(int)MenuOption.Mode].Value > 0);
        Resolution resolution;
        if (fullScreen)
            resolution = _FullScreenResolutions[Menu.Item[(int)MenuOption.FullScreenResolution].Value];
        else
            resolution = _WindowedResolutions[Menu.Item[(int)MenuOption.WindowedResolution].Value];
        GameIni.Settings.WriteValue("display.width", resolution.Width);
        GameIni.Settings.WriteValue("display.height", resolution.Height);
        GameIni.Settings.WriteValue("display.fullscreen", fullScreen);
        GameIni.SaveSettings();
    }

    public override void EventHandler(GuiEvent guiEvent, object game)
    {
        var rasternauts = (Rasternauts)game;
        switch (guiEvent.SourceName)
        {
            case "Menu":
                switch (guiEvent.EventType)
                {
                    case EventType.CursorOver:
                        break;
                    case EventType.MenuItemChanged:
                        var menuSelected = (MenuOption)guiEvent.Data;
                        if (menuSelected == MenuOption.Mode)
                            DisplayResolutionOption(guiEvent.X > 0);
                        break;
                    case EventType.Select:
                    case EventType.MouseSelect:
                        var menuOption = (MenuOption)guiEvent.Data;
                        if (menuOption == MenuOption.SaveChanges)
                        {
                            SaveChanges(rasternauts);
                            rasternauts.Options.ReturnFromSubMenu();
                        }
                        break;
                }
                break;

            default:
                switch (guiEvent.EventType)
                {
                    case EventType.BackScreen:
                        // Backing out from any other source returns to the options menu without
                        // saving.
                        rasternauts.Options.ReturnFromSubMenu();
                        break;
                }
                break;
        }

        // The base handler runs for every event after this screen's own handling.
        base.EventHandler(guiEvent, game);
    }
}
