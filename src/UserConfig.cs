using MELRONIX.Colors;

/** Build switches: debug aids, logs and the start state. Static fields, so a test may set them. **/
public static class UserConfig {
	public static bool Debug = false;
	public static bool ShowFPS = false;
	public static bool MUTE_AUDIO = false;
	public static bool UseTestAds = true;
	public static bool UseIapSandbox = true;

	public static bool TUTORIAL_SET_SOLVED = false;
	public static bool TUTORIAL_SKIP_STEP0 = false;
	public static Game.State APP_STARTSTATE = Game.State.MENU;

	public static bool LOG_ADS = false;
	public static bool LOG_IAP = false;
	public static bool LOG_UI = false;
	public static bool LOG_GAME = false;
	public static bool LOG_TILES = false;
	public static bool LOG_TUTORIAL = false;
}
