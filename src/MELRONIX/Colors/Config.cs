using UnityEngine;

namespace MELRONIX.Colors {
	public static class Config {
		public static readonly Color MENU_HEADPHONES_FONT_COLOR = new Color32(120, 120, 120, 255);
		public static readonly Color MENU_TITLE_FONT_COLOR = new Color32(74, 128, 44, 255);
		public static readonly Color MENU_LEVELTITLE_FONT_COLOR = new Color32(74, 128, 44, 255);
		public static readonly Color MENU_LEVELBUTTON_SOLVED_FONT_COLOR = new Color32(255, 255, 255, 255);
		public static readonly Color MENU_LEVELBUTTON_UNSOLVED_FONT_COLOR = new Color32(255, 255, 255, 128);

		public const string GAME_RATEGAME_MSG =
			"Do you enjoy Garden Puzzle? Please rate it in the store, and get 5 undos as a thank you!";
		public const string GAME_RATEGAME_REWARD_MSG = "Thank you for rating Garden Puzzle! Here are 5 undos for you.";
		public static readonly Reign.MarketingDesc GAME_MARKETLINKS = new Reign.MarketingDesc {
			Android_GooglePlay_BundleID = "com.example.colors.garden"
		};

		public static readonly string[] GAME_GRATS = { "Well done!", "Great harvest!", "Perfect!", "Excellent!" };

		/** One message for each tutorial popup, shown when the level after it is solved. **/
		public static readonly string[] TUTORIAL_GRATS = {
			"That's how it works!",
			"You swapped!",
			"Left-right and up-down!",
			"What a jump!",
			"All produce collected!",
			"Undo saves the day!",
			"You solved it yourself!"
		};

		/** Indices of the levels of a theme whose win asks the player to rate the game. **/
		public static readonly int[] GAME_RATEGAME_LEVELS = { 4, 9 };
	}
}
