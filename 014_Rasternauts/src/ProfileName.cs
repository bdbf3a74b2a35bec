using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;

using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// Text entry screen for a new profile name. Input arrives as a raw character buffer, not GUI
    /// events.
    /// </summary>
    public class ProfileName : Screen
    {
        private enum MenuOption { Name, Cancel };

        private Label _ProfileName;
        private Label _InvalidName;

        StringBuilder _Name = new StringBuilder();

        public ProfileName( string name, CalranixGUI gui )
            : base( name )
        {
            gui.AddScreen( name, this );

            Initialise( gui );
        }

        private void Initialise( CalranixGUI gui )
        {
            int panelDepth = 350;

            // Layout
            Panel nameListPanel = new Panel( "Profile Name Panel", gui.TitleSafeArea.Width, panelDepth, GuiSkinDisplay.Standard, null );
            gui.AddPanel( nameListPanel );
            AddPanel( nameListPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - ( nameListPanel.Area.Height + 75 ) );

            AddPanel( gui.GetPanel( "Title" ), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top );
            AddPanel( gui.GetPanel( "Gamertag" ), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60 );
            AddPanel( gui.GetPanel( "ScreenNamePanel" ), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60 );

            // List
            new Label( "", "Enter Profile Name", 0, 0, gui.TitleSafeArea.Width, 50, GuiFormat.Center, nameListPanel );
            _ProfileName = new Label( "Profile Name", "_", 0, 50, gui.TitleSafeArea.Width, 50, GuiFormat.Center, nameListPanel );
            _ProfileName.ColorElement = ColorElement.Highlight;
            _InvalidName = new Label( "Invalid", "This profile name is already in use", "Help", 0, 150, gui.TitleSafeArea.Width, 30, GuiFormat.Center, nameListPanel );
            
            Panel controlsHelp = gui.GetPanel( "Controls" );
            AddPanel( controlsHelp, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlsHelp.Area.Height );
        }

        private void GoBack( Rasternauts game )
        {
            game.ProfileSelect.ExitProfileName();
            game.Gui.BackScreen();
        }

        public void UpdateName( Rasternauts game, String buffer )
        {
            // Lowercased before filtering, so names are stored in lower case only.
            buffer = buffer.ToLowerInvariant();

            bool accepted = false;
            bool backed = false;
            bool nameUpdated = false;

            foreach ( char character in buffer )
            {
                // Backspace, then Enter and Esc. Enter and Esc stop processing the rest of the
                // buffer.
                if ( character == (char) 8 )
                {
                    if ( _Name.Length > 0 )
                    {
                        _Name.Remove( _Name.Length - 1, 1 );
                        nameUpdated = true;
                    }
                }
                else if ( character == '\r' )
                {
                    accepted = true;
                    break;
                }
                else if ( character == (char) 27 )
                {
                    backed = true;
                    break;
                }
                else if ( _Name.Length < 20 )
                {
                    if ( Char.IsLetterOrDigit( character ) || character == ' ')
                    {
                        _Name.Append( character );
                        nameUpdated = true;
                    }
                }
            }

            _ProfileName.Text = _Name.ToString() + "_";

            if ( accepted )
            {
                AcceptProfileName( game );
            }
            else if ( backed )
            {
                GoBack( game );
            }
            else if ( nameUpdated && _Name.Length > 0 )
            {
                string nameString = _Name.ToString().Trim();
                _InvalidName.Hidden = game.ProfileSelect.ValidateName( nameString );
            }
        }

        public void SetName( string name )
        {
            _Name.Clear();
            _Name.Append( name );
            _ProfileName.Text = _Name.ToString() + "_";
            _InvalidName.Hidden = true;
        }

        /// <summary>
        /// An invalid name is silently ignored; the screen stays open.
        /// </summary>
        private void AcceptProfileName( Rasternauts game )
        {
            string nameString = _Name.ToString().Trim();
            if ( game.ProfileSelect.ValidateName( nameString ) )
            {
                game.ProfileSelect.AcceptProfileName( nameString );
            }
        }

        public override void EventHandler( GuiEvent guiEvent, object game )
        {
            Rasternauts rasternauts = (Rasternauts) game;
            string source = guiEvent.SourceName;
            EventType evType = guiEvent.EventType;

            if ( evType == EventType.Back )
            {
                GoBack( rasternauts );
            }
            base.EventHandler( guiEvent, game );
        }
    }
}
