using System.Collections.Generic;
using Calranix.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[Collection("GraphicsDevice")]
public class GuiTests
{
	static GraphicsDevice Device;
	readonly GraphicsDeviceFixture _Fixture;

	// The GUI's SpriteBatch, textures and font use the one real GraphicsDevice (under Xvfb), on its thread.
	public GuiTests(GraphicsDeviceFixture fixture)
	{
		_Fixture = fixture;
		Device = fixture.Device;
	}

	// A 1280x720 GUI showing one screen whose panel at (100, 50) holds a menu at (20, 10)
	// with 30-pixel items: "Play" (id 10), a hidden "Load" (id 20) and "Quit" (id 30).
	static CalranixGUI MakeMenuScreen(out Menu menu, out Panel panel)
	{
		var gui = new CalranixGUI(Device, 1280, 720);
		var texture = new Texture2D(Device, 8, 12);
		var white = new Color[8 * 12];
		for (int i = 0; i < white.Length; i++)
			white[i] = Color.White;
		texture.SetData(white);

		var glyphs = new List<Rectangle>();
		var chars = new List<char>();
		var kerning = new List<Vector3>();
		for (char c = ' '; c <= '~'; c++)
		{
			glyphs.Add(new Rectangle(0, 0, 8, 12));
			chars.Add(c);
			kerning.Add(new Vector3(0, 8, 0));
		}
		gui.Skin = new GuiSkin(texture, 2, 2, 2, 2);
		gui.Skin.AddFont("Default", new SpriteFont(texture, glyphs, glyphs, chars, 12, 0, kerning, '?'));

		var screen = new Screen("Main");
		panel = new Panel("Panel", 400, 300, GuiSkinDisplay.Both);
		menu = new Menu("Menu", 20, 10, 300, 200, 30, panel);
		menu.AddItem(new MenuItem("Play", 10));
		menu.AddItem(new MenuItem("Load", 20));
		menu.AddItem(new MenuItem("Quit", 30));
		menu.HideItem(1, true);
		screen.AddPanel(panel, 100, 50);
		screen.CursorDefault = menu;
		gui.AddScreen("Main", screen);
		gui.AddCursor();
		gui.SetScreen("Main");
		return gui;
	}

	// Takes every queued event as (type, source, data), handing each back to its pool.
	static List<(EventType, Gadget, int)> Drain(CalranixGUI gui)
	{
		var events = new List<(EventType, Gadget, int)>();
		while (gui.Events > 0)
		{
			GuiEvent e = gui.PollEvent();
			events.Add((e.EventType, e.Source, e.Data));
			e.Return();
		}
		return events;
	}

	[Fact]
	public void MenuCursorSkipsHiddenItemsAndSelectPostsTheItemId()
	{
		_Fixture.Run(() =>
		{
			var gui = MakeMenuScreen(out Menu menu, out Panel panel);
			GuiCursor cursor = gui.GetCursor(0);
			Assert.Same(menu, cursor.Gadget);
			Assert.Equal(0, cursor.Index);
			Drain(gui);

			cursor.SetDirection(CursorDirection.Down);
			gui.Update(16, true);
			Assert.Equal(2, cursor.Index);
			Assert.Contains((EventType.CursorOver, (Gadget)menu, 30), Drain(gui));

			// At the last visible item the cursor stays put.
			cursor.SetDirection(CursorDirection.Down);
			gui.Update(16, true);
			Assert.Equal(2, cursor.Index);
			Assert.DoesNotContain(Drain(gui), e => e.Item1 == EventType.CursorOver);

			cursor.SetSelect();
			gui.Update(16, true);
			Assert.Contains((EventType.Select, (Gadget)menu, 30), Drain(gui));

			cursor.SetDirection(CursorDirection.Up);
			gui.Update(16, true);
			Assert.Equal(0, cursor.Index);
			cursor.SetSelect();
			gui.Update(16, true);
			Assert.Contains((EventType.Select, (Gadget)menu, 10), Drain(gui));

			// Emptied, as a list with nothing unlocked is, the menu ignores moves and Select.
			menu.ClearItems();
			cursor.SetDirection(CursorDirection.Down);
			gui.Update(16, true);
			cursor.SetSelect();
			gui.Update(16, true);
			Assert.DoesNotContain(Drain(gui), e => e.Item1 == EventType.Select);
		});
	}

	[Fact]
	public void MouseHitTestFindsTheMenuItemUnderThePoint()
	{
		_Fixture.Run(() =>
		{
			var gui = MakeMenuScreen(out Menu menu, out Panel panel);
			// The menu lays its items out when it is first drawn.
			gui.Render();

			// The second visible row is "Quit" (index 2), the hidden item leaving no gap.
			GadgetSelection hit = gui.GetGadgetAtLocation(100 + 20 + 5, 50 + 10 + 35);
			Assert.Same(menu, hit.Gadget);
			Assert.Equal(2, hit.Index);
			Assert.Equal(30, hit.ID);
			Assert.True(hit == new GadgetSelection(menu, 2, 30, 0));

			hit = gui.GetGadgetAtLocation(100 + 20 + 5, 50 + 10 + 5);
			Assert.Equal(0, hit.Index);
			Assert.Equal(10, hit.ID);

			// Inside the panel but below the items, and inside the panel outside the menu: nothing.
			Assert.False(gui.GetGadgetAtLocation(100 + 20 + 5, 50 + 10 + 65).IsGadget);
			Assert.True(gui.GetGadgetAtLocation(100 + 350, 50 + 5) == GadgetSelection.None);

			// A hidden menu is not hit.
			menu.Hidden = true;
			Assert.False(gui.GetGadgetAtLocation(100 + 20 + 5, 50 + 10 + 5).IsGadget);
		});
	}

	[Fact]
	public void LabelsShowTheValuesTheyAreGiven()
	{
		_Fixture.Run(() =>
		{
			var gui = MakeMenuScreen(out Menu menu, out Panel panel);
			var score = new Label<int>("Score", 5, "Score {0}", 0, 250, 200, 20, GuiFormat.Standard, panel);
			var pair = new Label<int, int>("Pair", 1, 2, null, "Default", 200, 250, 100, 20, GuiFormat.Right, panel);
			Assert.Equal("Score 5", score.Text);
			Assert.Equal("12", pair.Text);

			score.SetValue(7);
			pair.SetValues(3, 4);
			gui.Render();
			Assert.Equal("Score 7", score.Text);
			Assert.Equal(7, score.Value);
			Assert.Equal("34", pair.Text);
		});
	}

	[Fact]
	public void FadeRunsToItsEnd()
	{
		_Fixture.Run(() =>
		{
			var gui = MakeMenuScreen(out Menu menu, out Panel panel);
			panel.Hidden = true;

			// Asked every frame, as the splash sequence does: the fade is not restarted.
			int frames = 0;
			do
			{
				panel.SetFade(GadgetFadeType.FadeIn, 100);
				Assert.False(panel.Hidden);
				gui.Update(25, false);
				frames++;
			}
			while (panel.IsFading() && frames < 10);
			Assert.Equal(4, frames);
			Assert.False(panel.Hidden);

			// A child fades with the panel's updates and is hidden at the end of a fade out.
			menu.SetFade(GadgetFadeType.FadeOut, 50);
			gui.Update(25, false);
			Assert.True(menu.IsFading());
			Assert.False(menu.Hidden);
			gui.Update(25, false);
			Assert.False(menu.IsFading());
			Assert.True(menu.Hidden);

			// Cancelling stops a fade where it is.
			panel.SetFade(GadgetFadeType.FadeOut, 100);
			gui.Update(25, false);
			panel.CancelFade();
			gui.Update(200, false);
			Assert.False(panel.IsFading());
			Assert.False(panel.Hidden);
		});
	}
}
