/*
 * Game state for picking, creating, renaming and deleting profiles, driven by GUI callbacks that
 * first set the target id with SetProfileId. Choosing or creating a profile selects it in
 * GameProfile, calls Rasternauts.Load(false) and sets _TestLoadSuccess. The next Update then
 * returns to the front-end menu, or, if the load did not succeed and a profile is active,
 * deselects the profile and stays on this screen. While a name is being typed, Update copies the
 * text-input buffer into the name screen every frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Calranix.TextInput;

namespace Rasternauts
{
    public class ProfileSelect : GameStateComponent
    {
        private bool _TestLoadSuccess;
        private bool _ProfileNameInput;
        private bool _ProfileCreation;
        private int _CurrentProfileId;

        public ProfileSelect(Game game, int update)
            : base(game, update, false)
        {
            Enabled = false;
            _EngineDisplay = EngineDisplay.Dimmed;
        }

        public override void Enter(int code)
        {
            base.Enter(code);
            Rasternauts.Gui.ClearHistory();
            RefreshProfiles();
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.ProfileSelect);

            // Coming back with EnterCodeBack keeps a pending load check; any other way of entering
            // clears it.
            if (code != EnterCodeBack)
            {
                _TestLoadSuccess = false;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_TestLoadSuccess)
            {
                // With no active profile, as after SetNoProfile, the state leaves whatever the
                // load result was.
                if (Rasternauts.GameStorageState.LastLoadSuccessful || !GameProfile.IsActive)
                {
                    Rasternauts.FrontEnd.GoToMenu(false);
                    Rasternauts.SetPreviousGameState();
                }
                else
                {
                    // Selecting an empty name deselects the failed profile, and the menu's
                    // gamertag display is refreshed to match.
                    GameProfile.SelectProfile("");
                    _TestLoadSuccess = false;
                    Rasternauts.Gui.MainMenuScreen.SetGamertag(GameProfile.IsActive,
                                                                GameProfile.ShortName);
                }
            }

            if (_ProfileNameInput)
            {
                Rasternauts.Gui.ProfileName.UpdateName(Rasternauts, 
                                    CalranixTextInput.GetBuffer());
            }
        }

        private void RefreshProfiles()
        {
            List<string> profiles = GameProfile.GetProfileNames();
            Rasternauts.Gui.ProfileSelect.UpdateMenu(profiles);
        }

        public void SetProfile()
        { 
            if (GameProfile.SelectProfile(_CurrentProfileId))
            {
                Rasternauts.Load(false);
                _TestLoadSuccess = true;
            }
        }

        public void SetNoProfile()
        {
            _CurrentProfileId = -1;
            GameProfile.ClearProfile();
            // Without a profile there is no storage: the choice made for the last profile is
            // forgotten, so the load starts afresh and saves are skipped.
            Rasternauts.GameStorageState.Reset();
            Rasternauts.Load(false);
            _TestLoadSuccess = true;

        }

        public void CreateProfile(string name)
        {
            if (GameProfile.CreateProfile(name))
            {
                // The new profile is taken to be the last index: with 3 profiles after creation,
                // index 2 is selected.
                if (GameProfile.SelectProfile(GameProfile.Profiles - 1))
                {
                    Rasternauts.Load(false);
                    _TestLoadSuccess = true;
                    // Reached only when creation and selection both succeed; otherwise the name
                    // screen stays open.
                    ExitProfileName();
                }
            }
            else
            {
                Rasternauts.Gui.ShowErrorMessage(GameGui.GuiErrorMessage.CreateProfileError);
            }
        }

        public void DeleteProfile()
        {
            // Read before deleting, because after deletion the id can no longer be compared with
            // the current profile.
            bool isCurrent = GameProfile.IsCurrentProfile(_CurrentProfileId);
            bool deleted = GameProfile.DeleteProfile(_CurrentProfileId);
            RefreshProfiles();
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.ProfileSelect);

            // The storage state is reset only when the profile that was in use is removed.
            if (isCurrent)
            {
                Rasternauts.GameStorageState.Reset();
                Rasternauts.Gui.MainMenuScreen.SetGamertag(GameProfile.IsActive,
                                                            GameProfile.ShortName);
            }
            if (!deleted)
            {
                Rasternauts.Gui.ShowErrorMessage(GameGui.GuiErrorMessage.DeleteProfileError);
            }
        }

        public bool ValidateName(string name)
        {
            // Empty names are rejected here, before GameProfile checks the name against the other
            // profiles.
            return name.Length > 0 && GameProfile.ValidateName(_CurrentProfileId, name);
        }

        public void EnterProfileName(bool creation)
        {
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.ProfileName);
            if (creation)
            {
                // A new name is checked against every profile, not the one chosen last.
                _CurrentProfileId = -1;
                Rasternauts.Gui.ProfileName.SetName("");
            }
            else
            {
                Rasternauts.Gui.ProfileName.SetName(GameProfile.GetProfileName(_CurrentProfileId));
            }
            // GUI input stays disabled while the buffer is active; ExitProfileName turns it back
            // on.
            Rasternauts.Gui.DisableInput();
            _ProfileNameInput = true;
            CalranixTextInput.BufferActive = true;
            _ProfileCreation = creation;
        }

        public void ExitProfileName()
        {
            _ProfileNameInput = false;
            CalranixTextInput.BufferActive = false;
            Rasternauts.Gui.EnableInput();
            // After creation the screen is not popped, because the pending load check in Update
            // leaves this state instead.
            if (!_ProfileCreation)
            {
                Rasternauts.Gui.BackScreen();
            }
            Rasternauts.Gui.MainMenuScreen.SetGamertag(GameProfile.IsActive, GameProfile.ShortName);
        }

        public void AcceptProfileName(string name)
        {
            if (_ProfileCreation)
            {
                CreateProfile(name);
                return;
            }

            // On success the list is refreshed before the name screen closes, so the renamed entry
            // is shown.
            if (GameProfile.RenameProfile(_CurrentProfileId, name))
            {
                RefreshProfiles();
                ExitProfileName();
            }
            else
            {
                Rasternauts.Gui.ShowErrorMessage(GameGui.GuiErrorMessage.RenameProfileError);
            }
        }

        public void SetProfileId(int id)
        {
            _CurrentProfileId = id;
        }

        public void GoBack()
        {
            Rasternauts.SetPreviousGameState();
        }
    }
}
