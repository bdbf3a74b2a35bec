/*
 * Builds thirteen credit cards for the end credits, each a panel of centred text labels, and
 * places all of them at one shared spot in the middle of the title safe area, so they overlap.
 * Nothing here steps through the cards. Callers show a card by index with ShowCredit and hide
 * cards with HideCredit or HideAllCredits, so which card is visible depends only on the order of
 * those calls. The array of cards is filled once, in the constructor.
 */
namespace Rasternauts
{
	public class EndCreditsScreen : Calranix.GUI.Screen
	{
		/// <summary>
		/// One panel per credit card, indexed 0 to 12 in the order they are built below; HideCredit
		/// and ShowCredit take this index.
		/// </summary>
		Calranix.GUI.Panel[] _Credits;

		/// <summary>
		/// Constructor for the End Credits Screen
		/// </summary>
		public EndCreditsScreen(string name, Calranix.GUI.CalranixGUI gui) : base(name)
		{
			// The screen is registered with the GUI under its name, and its cards are then built
			// and attached by Initialise.
			gui.AddScreen(name, this);
			Initialise(gui);
		}

		/// <summary>
		/// Construct the End Credits Screen
		/// </summary>
		/// <param name="gui"></param>
		private void Initialise(Calranix.GUI.CalranixGUI gui)
		{
			// Each card spans the full safe-area width, so labels using GuiFormat.Centre are
			// centred on the safe area, not on the whole display.
			int width = gui.TitleSafeArea.Width;
			int height = 300;
			int x = gui.TitleSafeArea.Left;
			// centre is the vertical midpoint inside a card (150 for a 300-pixel card); every
			// label row is placed relative to it in steps of 30, which is the height of one label.
			int centre = height / 2;
			// Puts each card's midpoint on the safe area's midpoint: for a safe area starting at
			// 36 with height 648, y = 36 + 324 - 150 = 210, so the card spans 210 to 510.
			int y = gui.TitleSafeArea.Top + gui.TitleSafeArea.Height / 2 - centre;

			// The size must match the number of cards built below, because HideAllCredits visits
			// every slot and would hit null in an unfilled one.
			_Credits = new Calranix.GUI.Panel[13];

			string heading = "A Game By";
			string value = "Sam Porter";
			// The labels that follow are not kept in variables; each one is given this card as its
			// last argument.
			_Credits[0] = new Calranix.GUI.Panel("", width, height, 0, null);
			// On a two-line card the heading sits at centre - 30 and the value at centre, so the
			// pair (120 to 180) straddles the card's midpoint.
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[0]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[0]);
			// Every card is added at the same x and y, so only their Hidden flags decide which
			// text is seen.
			AddPanel(_Credits[0], x, y);

			// Music
			heading = "Music";
			value = "Jordan Blake";
			_Credits[1] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[1]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[1]);
			AddPanel(_Credits[1], x, y);

			// Sound
			heading = "Sound";
			value = "Courtesy of Freesound.org";
			_Credits[2] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[2]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[2]);
			AddPanel(_Credits[2], x, y);

			// Design, Programming and Graphics
			heading = "Design, Programming and Graphics";
			value = "Sam Porter";
			_Credits[3] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[3]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[3]);
			AddPanel(_Credits[3], x, y);

			// Playtesting
			heading = "Playtesting";
			value = "Alex Morgan";
			string value2 = "Casey Whitfield";
			string value3 = "Robin Hale";
			string value4 = "Drew Fenwick";
			string value5 = "Taylor Brooks";
			string value6 = "The XBLIG Community";
			_Credits[4] = new Calranix.GUI.Panel("", width, height, 0, null);
			// Seven rows run from centre - 90 to centre + 90, which is 60 to 270 inside the card
			// and still within its 300-pixel height.
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 90, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			new Calranix.GUI.Label("", value, 0, centre - 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			new Calranix.GUI.Label("", value2, 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			new Calranix.GUI.Label("", value3, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			new Calranix.GUI.Label("", value4, 0, centre + 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			new Calranix.GUI.Label("", value5, 0, centre + 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			new Calranix.GUI.Label("", value6, 0, centre + 90, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[4]);
			AddPanel(_Credits[4], x, y);

			// Additional PC Testing
			heading = "Additional PC Testing";
			value = "Robin Hale";
			value2 = "Drew Fenwick";
			value3 = "Jamie Cole";
			value4 = "Morgan Ellis";
			value5 = "Riley Shaw";
			value6 = "Quinn Harper";
			_Credits[5] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 90, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			new Calranix.GUI.Label("", value, 0, centre - 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			new Calranix.GUI.Label("", value2, 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			new Calranix.GUI.Label("", value3, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			new Calranix.GUI.Label("", value4, 0, centre + 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			new Calranix.GUI.Label("", value5, 0, centre + 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			new Calranix.GUI.Label("", value6, 0, centre + 90, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[5]);
			AddPanel(_Credits[5], x, y);

			// Video
			heading = "Video";
			value = "Avery Lane";
			_Credits[6] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[6]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[6]);
			AddPanel(_Credits[6], x, y);

			// Development Time
			heading = "Development Time";
			value = "Far, Far Too Long";
			_Credits[7] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[7]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[7]);
			AddPanel(_Credits[7], x, y);

			// Resulting Sanity
			heading = "Resulting Sanity";
			value = "Shot to Pieces";
			_Credits[8] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[8]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[8]);
			AddPanel(_Credits[8], x, y);

			// Lines of Code
			heading = "Lines of Code";
			value = "I'm Not Counting";
			_Credits[9] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[9]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[9]);
			AddPanel(_Credits[9], x, y);

			// Science Team
			heading = "Science Team";
			value = "Alex, Casey, Drew, Jamie, Dana";
			value2 = "Glen, Kim, Hale, Avery, Sam, Max";
			value3 = "Riley, Quinn, Brooks, Sky, Sean & Wes";
			_Credits[10] = new Calranix.GUI.Panel("", width, height, 0, null);
			// Four rows start at centre - 60, which centres the block (90 to 210) on the midpoint.
			// The five-row card below uses the same start, so it extends one row lower.
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[10]);
			new Calranix.GUI.Label("", value, 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[10]);
			new Calranix.GUI.Label("", value2, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[10]);
			new Calranix.GUI.Label("", value3, 0, centre + 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[10]);
			AddPanel(_Credits[10], x, y);

			// Special thanks
			heading = "Special Thanks";
			value = "Casey Whitfield - so much support";
			value2 = "Drew Fenwick - not kicking me out";
			value3 = "The XBLIG Community - making it possible";
			value4 = "And all my family and friends!";
			_Credits[11] = new Calranix.GUI.Panel("", width, height, 0, null);
			new Calranix.GUI.Label("", heading, "Help", 0, centre - 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[11]);
			new Calranix.GUI.Label("", value, 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[11]);
			new Calranix.GUI.Label("", value2, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[11]);
			new Calranix.GUI.Label("", value3, 0, centre + 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[11]);
			new Calranix.GUI.Label("", value4, 0, centre + 60, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[11]);
			AddPanel(_Credits[11], x, y);

			heading = "Keep In Touch";
			value = "www.studio.example";
			_Credits[12] = new Calranix.GUI.Panel("", width, height, 0, null);
			// This heading uses the same overload as the value labels, without the "Help" argument
			// that the other headings pass.
			new Calranix.GUI.Label("", heading, 0, centre - 30, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[12]);
			new Calranix.GUI.Label("", value, 0, centre, width, 30, Calranix.GUI.GuiFormat.Centre, _Credits[12]);
			AddPanel(_Credits[12], x, y);
		}

		/// <summary>
		/// Hide all credit panels
		/// </summary>
		public void HideAllCredits()
		{
			// Hides every card, and relies on each slot having been filled in Initialise.
			foreach (Calranix.GUI.Panel panel in _Credits)
			{
				panel.Hidden = true;
			}
		}

		/// <summary>
		/// Hide a credit panel
		/// </summary>
		/// <param name="credit"></param>
		public void HideCredit(int credit)
		{
			// Out-of-range indices, negatives included, are ignored instead of throwing.
			if (credit >= 0 && credit < _Credits.Length)
			{
				_Credits[credit].Hidden = true;
			}
		}

		/// <summary>
		/// Show a credit panel
		/// </summary>
		/// <param name="credit"></param>
		public void ShowCredit(int credit)
		{
			// Showing a card does not hide any other card, so callers hide the previous one
			// themselves if only one card should be visible.
			if (credit >= 0 && credit < _Credits.Length)
			{
				_Credits[credit].Hidden = false;
			}
		}
	}

}
