using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Rasternauts;
using Rasternauts.Engine;
using Xunit;

// Profiles and options as the front end runs them: typed names, the screens' menus picked through
// the GUI cursor, and the storage state writing and reading the profile's files.
[Collection("Game")]
public class ProfileOptionsTests
{
	readonly GameFixture _Fixture;
	global::Rasternauts.Rasternauts Game { get { return _Fixture.Game; } }

	public ProfileOptionsTests(GameFixture fixture) { _Fixture = fixture; }

	// Keys typed into the game window, as the SDL platform hands them to MonoGame.
	static readonly MethodInfo TextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);

	void Type(string text)
	{
		foreach (char c in text)
			TextInput.Invoke(Game.Window, new object[] { new TextInputEventArgs(c) });
	}

	// Picks a menu item of the current screen with the GUI cursor; its screen handles the event.
	void Pick(int index)
	{
		_Fixture.Run(() => { Game.Gui.Cursor.SetGadgetIndex(index); Game.Gui.Cursor.SetSelect(); });
		_Fixture.Frames(2);
	}

	void ToProfileSelect()
	{
		_Fixture.Run(() =>
		{
			Game.SetActivePlayer(PlayerIndex.One);
			Game.SetGameState(GameState.ProfileSelect);
		});
	}

	// Escape on the main menu: the title again, as the game stood when the fixture started.
	void BackToTheTitle()
	{
		_Fixture.Run(() => Game.ReturnToTitle());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 100));
	}

	bool BackAtTheMenu()
	{
		return _Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd && Game.Gui.ScreenName == Game.Gui.MainMenuScreen.Name, 300);
	}

	// A name typed on the name screen makes the profile and signs in; its characters, progress and
	// options are written to its files and read back when it is loaded again.
	[Fact]
	public void NewProfileIsSavedAndLoadsBack()
	{
		ToProfileSelect();
		_Fixture.Run(() =>
		{
			Game.ProfileSelect.EnterProfileName(true);
			Type("Saved One\r");
		});
		Assert.True(BackAtTheMenu());
		Assert.True(GameProfile.IsActive);
		Assert.Equal("saved one", GameProfile.Name);

		_Fixture.Run(() =>
		{
			Assert.True(Game.Characters[4].Locked);
			Game.Characters.Unlock(4);
			Game.Options.SetDifficulty(DifficultyLevel.Hard);
			Game.Save();
		});
		Assert.True(_Fixture.FramesUntil(() => File.Exists(GameProfile.Path + "/Options.sav"), 300));
		_Fixture.Run(() =>
		{
			Game.Characters.Reset();
			Game.Options.SetDifficulty(DifficultyLevel.Normal);
		});

		ToProfileSelect();
		Pick(GameProfile.GetProfileNames().IndexOf("saved one"));
		Pick(0);
		Assert.True(BackAtTheMenu());
		Assert.True(Game.GameStorageState.LastLoadSuccessful);
		Assert.False(Game.Characters[4].Locked);
		Assert.Equal(DifficultyLevel.Hard, RoseDifficulty.Difficulty);
		Assert.True(File.Exists(GameProfile.Path + "/Saved Characters.sav"));
		Assert.True(File.Exists(GameProfile.Path + "/Saved Progress.sav"));

		// A file written again holds only the new, shorter data.
		Assert.True(GameProfile.OpenForWriting("Saved Progress.sav", out BinaryWriter writer));
		writer.Write((byte)1);
		writer.Close();
		Assert.Equal(1, new FileInfo(GameProfile.Path + "/Saved Progress.sav").Length);
		BackToTheTitle();
	}

	// The volume set on the audio screen and the window size applied on the resolution screen are
	// written to Settings.ini, and the next start's load reads them back.
	[Fact]
	public void VolumeAndResolutionAreWrittenAndReadAtTheNextStart()
	{
		_Fixture.Run(() => Game.SetGameState(GameState.Options));
		Pick((int)OptionsScreen.MenuOption.AudioSettings);
		_Fixture.Run(() =>
		{
			Game.Gui.Cursor.SetGadgetIndex(0);
			Game.Gui.Cursor.SetDirection(Calranix.GUI.CursorDirection.Left);
		});
		_Fixture.Frames(2);
		int sfx, music;
		Game.Gui.AudioSettings.GetValues(out sfx, out music);
		Assert.Equal(sfx, GameIni.Settings.ReadInt("audio.sfx"));

		_Fixture.Run(() => Game.Options.ReturnFromSubMenu());
		Pick((int)OptionsScreen.MenuOption.VisualSettings);
		Pick((int)VisualSettingsScreen.MenuOption.Resolution);
		_Fixture.Run(() =>
		{
			Game.Gui.Cursor.SetGadgetIndex((int)ResolutionSettingsScreen.MenuOption.Mode);
			Game.Gui.Cursor.SetDirection(Calranix.GUI.CursorDirection.Left);
		});
		_Fixture.Frames(2);
		Pick((int)ResolutionSettingsScreen.MenuOption.SaveChanges);
		Assert.Equal("Visual Settings", Game.Gui.ScreenName);

		_Fixture.Run(() =>
		{
			int width = GameIni.Settings.ReadInt("display.width");
			GameIni.Settings.Reset();
			Assert.True(GameIni.LoadSettings());
			Assert.False(GameIni.Settings.ReadBool("display.fullscreen"));
			Assert.NotEqual(0, width);
			Assert.Equal(width, GameIni.Settings.ReadInt("display.width"));
			Assert.Equal(sfx, GameIni.Settings.ReadInt("audio.sfx"));
			Game.Options.GoBack();
		});
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 100));
		BackToTheTitle();
	}

	// A new name already in use is refused even when that profile was the one chosen last; so is an
	// empty name, and Enter leaves the name screen open.
	[Fact]
	public void NewNameInUseOrEmptyIsRefused()
	{
		ToProfileSelect();
		_Fixture.Run(() => GameProfile.CreateProfile("taken"));
		_Fixture.Run(() =>
		{
			Game.ProfileSelect.SetProfileId(GameProfile.GetProfileNames().IndexOf("taken"));
			Game.ProfileSelect.EnterProfileName(true);
			Assert.False(Game.ProfileSelect.ValidateName("taken"));
			Assert.False(Game.ProfileSelect.ValidateName(""));
			Type("taken\r");
		});
		_Fixture.Frames(2);
		Assert.Equal(Game.Gui.ProfileName.Name, Game.Gui.ScreenName);
		_Fixture.Run(() => Type("\u001b"));
		_Fixture.Frames(2);
		Assert.Equal(Game.Gui.ProfileSelect.Name, Game.Gui.ScreenName);
		_Fixture.Run(() => Game.ProfileSelect.GoBack());
		BackToTheTitle();
	}

	// Delete, confirmed with Yes, takes the profile's folder away and its name out of the list.
	[Fact]
	public void DeletedProfileIsGoneFromTheList()
	{
		ToProfileSelect();
		_Fixture.Run(() => Game.ProfileSelect.CreateProfile("doomed"));
		Assert.True(BackAtTheMenu());
		string folder = GameProfile.Path;
		Assert.True(Directory.Exists(folder));

		ToProfileSelect();
		Pick(GameProfile.GetProfileNames().IndexOf("doomed"));
		Pick(2);
		Assert.Equal(Game.Gui.ProfileDelete.Name, Game.Gui.ScreenName);
		Pick(1);
		Assert.Equal(Game.Gui.ProfileSelect.Name, Game.Gui.ScreenName);
		Assert.DoesNotContain("doomed", GameProfile.GetProfileNames());
		Assert.False(Directory.Exists(folder));
		Assert.False(GameProfile.IsActive);

		// A folder named with capitals is selected by its listed name, and an index that names no
		// profile deletes nothing (not the saves folder).
		string kept = Path.Combine(Path.GetDirectoryName(folder), "Kept");
		Directory.CreateDirectory(kept);
		GameProfile.Initialise();
		Assert.True(GameProfile.SelectProfile(GameProfile.GetProfileNames().IndexOf("Kept")));
		Assert.Equal("Kept", GameProfile.Name);
		Assert.False(GameProfile.DeleteProfile(-1));
		Assert.True(Directory.Exists(kept));
		Assert.True(GameProfile.DeleteProfile(GameProfile.GetProfileNames().IndexOf("Kept")));

		_Fixture.Run(() => Game.ProfileSelect.GoBack());
		Assert.True(_Fixture.FramesUntil(() => Game.CurrentGameState == GameState.FrontEnd, 100));
		BackToTheTitle();
	}
}
