using Rasternauts;
using Xunit;

[Collection("Game")]
public class GameStartTests
{
	readonly GameFixture _Fixture;

	public GameStartTests(GameFixture fixture) { _Fixture = fixture; }

	// The splash loads every asset and data file, then the front end shows the title.
	[Fact]
	public void SplashLoadsEverythingAndHandsOverToTheTitle()
	{
		Assert.Equal(GameState.FrontEnd, _Fixture.Game.CurrentGameState);
		Assert.True(_Fixture.Game.LoadAllContent);
		Assert.Equal(_Fixture.Game.Gui.TitleScreen.Name, _Fixture.Game.Gui.ScreenName);
	}
}
