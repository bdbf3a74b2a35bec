using System.Reflection;
using Calranix.GUI;
using Microsoft.Xna.Framework.Graphics;
using Rasternauts;
using Xunit;

[Collection("GraphicsDevice")]
public class FrontEndTests
{
	readonly GraphicsDeviceFixture _Fixture;

	public FrontEndTests(GraphicsDeviceFixture fixture) { _Fixture = fixture; }

	// The credits screen turns its page as the cursor moves down its menu: the GUI's CursorOver
	// event, handed to the screen as GameGui does, shows the page of the item under the cursor.
	[Fact]
	public void CreditsPageFollowsTheCursor()
	{
		_Fixture.Run(() =>
		{
			var gui = new CalranixGUI(_Fixture.Device, 1280, 720);
			gui.Skin = new GuiSkin(new Texture2D(_Fixture.Device, 8, 8), 2, 2, 2, 2);
			// The shared panels GameGui and MainMenuScreen register before the credits screen is built.
			foreach (string name in new[] { "Title", "Gamertag", "ScreenNamePanel", "Controls" })
				gui.AddPanel(new Panel(name, 100, 30, GuiSkinDisplay.None));
			GuiCursor cursor = gui.AddCursor();
			var credits = new CreditsScreen("Credits", gui);
			var pages = (Panel[])typeof(CreditsScreen).GetField("_Pages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(credits);

			gui.SetScreen(credits);
			Dispatch(gui, credits);
			Assert.False(pages[0].Hidden);
			Assert.True(pages[1].Hidden);

			cursor.SetDirection(CursorDirection.Down);
			gui.Update(16, true);
			Dispatch(gui, credits);
			Assert.True(pages[0].Hidden);
			Assert.False(pages[1].Hidden);
		});
	}

	static void Dispatch(CalranixGUI gui, Screen screen)
	{
		for (GuiEvent e = gui.PollEvent(); e != null; e = gui.PollEvent())
		{
			screen.EventHandler(e, null);
			e.Return();
		}
	}
}
