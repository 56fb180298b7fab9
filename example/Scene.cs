// The Unity scene and prefabs of the game, built in code: every public field of Game is set to an
// object with the components and named children the scripts look up. Buttons call
// Game.OnClickedButton with their action; display-only graphics take no raycasts. Textures and
// sprites are blank placeholders named for what they show.
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using MELRONIX.Colors;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/** The clips of the scene's animators, run by the frames as Unity runs them: the menus slide in
 * and out, the tutorial popup and the grats box show, the info screen turns its page. **/
public class Clips : MonoBehaviour {
	/// <summary>
	/// Assigned by Scene right after AddComponent. Update reads every animator through it.
	/// </summary>
	public Game game;
	/// <summary>
	/// Starts at page 1 until an info trigger is seen. Status prints it.
	/// </summary>
	public int infoPage = 1;

	void Update() {
		var menu = game.menuScreen.GetComponent<Animator>();
		// Each frame turns the menu animator's bools into positions. The main menu stays up unless
		// LevelMenu or InGame is set. Player.shown tests exactly these positions.
		place(game.mainMenu, !menu.GetBool("LevelMenu") && !menu.GetBool("InGame"));
		place(game.levelMenu, menu.GetBool("LevelMenu"));
		place(game.popup, game.tutorialPopupScreen.GetComponent<Animator>().GetBool("Show"));
		place(game.gratsBox, game.gameScreen.GetComponent<Animator>().GetBool("Grats"));
		var info = game.infoScreen.GetComponent<Animator>();
		foreach (var page in new[] { 1, 2 }) {
			// A trigger reads as true until it is reset. Resetting it here counts each page change
			// once. If both are set in one frame, page 2 wins because it is checked last.
			if (info.GetBool("content" + page)) {
				info.ResetTrigger("content" + page);
				infoPage = page;
			}
		}
	}

	/// <summary>
	/// Off screen means two screen heights down. That is far enough that the rect never covers the
	/// centre Player.shown tests.
	/// </summary>
	static void place(GameObject go, bool onScreen) {
		((RectTransform)go.transform).anchoredPosition = new Vector2(0f, onScreen ? 0f : -2f * Screen.height);
	}
}

/// <summary>
/// Builds the whole object tree. buttons maps each action to every Button made through button(),
/// and Player's "click" looks actions up there.
/// </summary>
public class Scene {
	public Game game;
	public Clips clips;
	public Dictionary<string, List<Button>> buttons = new Dictionary<string, List<Button>>();

	public Scene() {
		// The EventSystem is made first, so EventSystem.current exists for Player's raycasts.
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var audio = new GameObject("MasterAudio").AddComponent<MasterAudio>();
		audio.musicPlaylists.Add(new MasterAudio.Playlist { playlistName = "playlist" });
		new GameObject("PlaylistController").AddComponent<PlaylistController>();
		game = new GameObject("Game").AddComponent<Game>();
		clips = new GameObject("Clips").AddComponent<Clips>();
		// Linked at once, before any frame can run Clips.Update.
		clips.game = game;

		var canvas = new GameObject("Canvas");
		game.canvas = canvas.AddComponent<Canvas>();
		build(canvas.transform);
	}

	/// <summary>
	/// Anchors are fractions of the parent's rect. The defaults fill the parent.
	/// </summary>
	static GameObject make(string name, Transform parent, float x0 = 0f, float y0 = 0f, float x1 = 1f, float y1 = 1f) {
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		var rect = (RectTransform)go.transform;
		rect.anchorMin = new Vector2(x0, y0);
		rect.anchorMax = new Vector2(x1, y1);
		return go;
	}

	/** A display-only graphic. **/
	static T show<T>(GameObject go) where T : Graphic, new() {
		var graphic = go.AddComponent<T>();
		// With raycasts off, a touch passes through to the handler beneath, so handlerAt never
		// stops on a display-only graphic.
		graphic.raycastTarget = false;
		return graphic;
	}

	static Text label(string name, Transform parent, float x0 = 0f, float y0 = 0f, float x1 = 1f, float y1 = 1f) {
		return show<Text>(make(name, parent, x0, y0, x1, y1));
	}

	/** A full-size background that takes the touches meant for what lies under it. **/
	static GameObject screen(string name, Transform parent, float x0 = 0f, float y0 = 0f, float x1 = 1f, float y1 = 1f) {
		var go = make(name, parent, x0, y0, x1, y1);
		// The Image keeps raycasts on, so a raycast hits this background. handlerAt climbs from it
		// without finding a handler, and touchable fails for any button it covers.
		go.AddComponent<Image>();
		return go;
	}

	Button button(string action, Transform parent, float x0, float y0, float x1, float y1, string name = null) {
		// The object name defaults to the action, and the Image makes it a raycast hit.
		var go = make(name ?? action, parent, x0, y0, x1, y1);
		go.AddComponent<Image>();
		var button = go.AddComponent<Button>();
		button.onClick.AddListener(() => game.OnClickedButton(action));
		// Lists allow several buttons for one action; click touches the first reachable one.
		if (!buttons.ContainsKey(action)) {
			buttons[action] = new List<Button>();
		}
		buttons[action].Add(button);
		return button;
	}

	/** A hint box: a panel and a text, found by those names. **/
	static GameObject hintbox(string name, Transform parent) {
		// The Text child's alpha is what Player.board tests before printing a hint.
		var box = make(name, parent, 0.3f, 0.45f, 0.7f, 0.55f);
		show<Image>(make("Panel", box.transform));
		label("Text", box.transform);
		return box;
	}

	/** Seven highlighter slots, one for each row a board can have, bottom row last. **/
	static GameObject slots(string name, Transform parent, float x0, float x1) {
		var panel = make(name, parent, x0, 0f, x1, 1f);
		for (int i = 0; i < 7; i++) {
			var slot = make("Highlighter" + i, panel.transform);
			show<Image>(slot);
			slot.AddComponent<Animator>();
		}
		return panel;
	}

	static Texture[] textures(IEnumerable<string> names) {
		// Each texture carries only a name, which Player.board reads back as the plate icon.
		return names.Select(name => new Texture { name = name }).ToArray();
	}

	void build(Transform canvas) {
		// Icons "rXsY": colour row X with Y steps left, ten for each of seven rows.
		game.numberSprites = textures(Enumerable.Range(0, 70).Select(i => "r" + i / 10 + "s" + i % 10));
		// Status prints the sprite name the settings buttons end up with.
		game.soundSprites = new[] { "off", "half", "full" }.Select(name => new Sprite { name = name }).ToArray();
		game.handTextures = textures(new[] { "hand" });
		game.illustrationTextures = textures(Enumerable.Range(1, 7).Select(i => "illustration" + i));

		// The board, drawn first, under the menus.
		var gameScreen = game.gameScreen = make("GameScreen", canvas);
		gameScreen.AddComponent<Animator>();
		var top = game.topPanel = make("TopPanel", gameScreen.transform);
		show<RawImage>(top);
		game.menuButton = button("Menu", top.transform, 0f, 0.1f, 0.3f, 0.9f);
		game.undoButton = button("Undo", top.transform, 0.35f, 0.1f, 0.65f, 0.9f);
		game.undoButton.gameObject.AddComponent<Animator>();
		label("Count", game.undoButton.transform);
		game.resetButton = button("Reset", top.transform, 0.7f, 0.1f, 1f, 0.9f);
		game.resetButton.gameObject.AddComponent<Animator>();
		game.topPalette = make("TopPalette", gameScreen.transform);
		game.leftPanel = slots("LeftPanel", gameScreen.transform, 0f, 0.05f);
		game.rightPanel = slots("RightPanel", gameScreen.transform, 0.95f, 1f);
		game.tilesPanel = make("TilesPanel", gameScreen.transform);
		game.highlighterLeft = slots("HighlighterLeft", game.tilesPanel.transform, 0f, 0.02f);
		game.highlighterRight = slots("HighlighterRight", game.tilesPanel.transform, 0.98f, 1f);
		var bottom = game.bottomPanel = make("BottomPanel", gameScreen.transform);
		show<RawImage>(bottom);
		game.levelPrevButton = button("LevelPrev", bottom.transform, 0f, 0.1f, 0.2f, 0.9f).gameObject;
		// An EventTrigger and no Button, so the palette button reacts to press and release but is
		// never clicked.
		game.showButton = make("ShowButton", bottom.transform, 0.25f, 0.1f, 0.5f, 0.9f);
		game.showButton.AddComponent<Image>();
		game.showButton.AddComponent<EventTrigger>();
		game.skipButton = button("Skip", bottom.transform, 0.55f, 0.1f, 0.75f, 0.9f);
		game.levelNextButton = button("LevelNext", bottom.transform, 0.8f, 0.1f, 1f, 0.9f).gameObject;
		game.levelPrevButton.tag = game.levelNextButton.tag = "Debug";
		game.bottomPalette = make("BottomPalette", gameScreen.transform);
		foreach (var palette in new[] { game.topPalette, game.bottomPalette }) {
			// The palette images are disabled. Player.board reads only the Show bool of the top
			// palette's animator.
			show<Image>(palette).enabled = false;
			palette.AddComponent<Animator>();
		}
		game.adPanel = make("AdPanel", gameScreen.transform);
		game.tilesCurtain = make("TilesCurtain", gameScreen.transform);
		// GratsBox is a screen, so it blocks touches to the plates beneath. Its GratsText is the
		// only Text Status finds inside it.
		game.gratsBox = screen("GratsBox", gameScreen.transform, 0.1f, 0.35f, 0.9f, 0.65f);
		label("GratsText", game.gratsBox.transform, 0f, 0.5f, 1f, 1f);
		button("LevelDone", game.gratsBox.transform, 0.3f, 0.1f, 0.7f, 0.4f);
		game.hand = make("Hand", gameScreen.transform, 0.45f, 0.45f, 0.55f, 0.55f);
		show<RawImage>(make("Image", game.hand.transform));
		game.hintbox = hintbox("Hintbox", gameScreen.transform);
		game.undoHintbox = hintbox("UndoHintbox", gameScreen.transform);
		game.menuHintbox = hintbox("MenuHintbox", gameScreen.transform);
		game.restartHintbox = hintbox("RestartHintbox", gameScreen.transform);
		game.showHintbox = hintbox("ShowHintbox", gameScreen.transform);
		game.skipHintbox = hintbox("SkipHintbox", gameScreen.transform);
		game.infobox = make("Infobox", gameScreen.transform);
		label("Text", game.infobox.transform);

		// The menus, moved in and out as the menu animator's clips would.
		var menuScreen = game.menuScreen = make("MenuScreen", canvas);
		menuScreen.AddComponent<Animator>();
		game.introScreen = make("IntroScreen", menuScreen.transform);
		// As a screen, the main menu blocks every button of the board while it is in place.
		var main = game.mainMenu = screen("MainMenu", menuScreen.transform);
		game.titleButton = make("Title", main.transform, 0.1f, 0.8f, 0.9f, 0.95f);
		label("Text", game.titleButton.transform);
		game.headphonesText = label("HeadphonesText", main.transform, 0.1f, 0.05f, 0.9f, 0.1f);
		string[] mainActions = { "MenuPlay", "MenuHelp", "MenuSettings", "MenuShop", "MenuInfo", "MenuShare", "MenuRategame", "MenuLeaderboard" };
		for (int i = 0; i < mainActions.Length; i++) {
			// Stacks buttons downwards 0.075 apart with a 0.01 gap: i = 0 spans y 0.625..0.69 and
			// i = 1 spans 0.55..0.615.
			button(mainActions[i], main.transform, 0.2f, 0.7f - 0.075f * (i + 1), 0.8f, 0.7f - 0.075f * i - 0.01f);
		}
		game.curtain = make("Curtain", main.transform);

		var levelMenu = game.levelMenu = screen("LevelMenu", menuScreen.transform);
		game.themeText = label("ThemeText", levelMenu.transform, 0.1f, 0.85f, 0.9f, 0.95f);
		var themeButtons = make("ThemeButtons", levelMenu.transform, 0f, 0.75f, 1f, 0.83f);
		for (int i = 0; i < 4; i++) {
			// Actions LevelSelectTheme00 to 03, on objects named Theme00Button to Theme03Button,
			// each with an IconHolder/Image child.
			var theme = button("LevelSelectTheme0" + i, themeButtons.transform, i * 0.25f, 0f, i * 0.25f + 0.22f, 1f, "Theme0" + i + "Button");
			show<Image>(make("Image", make("IconHolder", theme.transform).transform));
		}
		game.levelpack1Button = make("Levelpack1Button", levelMenu.transform, 0.75f, 0.7f, 0.97f, 0.74f);
		label("Text", game.levelpack1Button.transform).text = "Level pack";
		// Starts inactive. Status reports "level pack owned" only when it is active.
		game.levelpack1Button.SetActive(false);
		game.themeSlider = make("ThemeSlider", levelMenu.transform, 0.1f, 0.65f, 0.9f, 0.69f).AddComponent<Slider>();
		game.themeSlider.gameObject.AddComponent<Image>();
		// Theme values 0..2, as the slider command expects.
		game.themeSlider.maxValue = 2f;
		game.themeSlider.onValueChanged.AddListener(value => game.OnSliderChanged(game.themeSlider));
		game.levelSelectScroller = make("LevelSelectScroller", levelMenu.transform, 0.05f, 0.15f, 0.95f, 0.62f);
		game.levelSelectGrids = make("LevelSelectGrids", game.levelSelectScroller.transform);
		game.levelSelectGrids.AddComponent<HorizontalLayoutGroup>();
		// The grids are the ScrollSnap content, whose anchorMin Status turns back into a page
		// number.
		game.levelSelectScroller.AddComponent<ScrollSnap>().content = (RectTransform)game.levelSelectGrids.transform;
		game.levelMenuBackButton = button("LevelSelectBack", levelMenu.transform, 0.05f, 0.02f, 0.35f, 0.1f);

		// The tutorial popup, over the board.
		game.tutorialPopupScreen = make("TutorialPopupScreen", canvas);
		game.tutorialPopupScreen.AddComponent<Animator>();
		// Status reads the "Text" child by that exact name.
		game.popup = screen("Popup", game.tutorialPopupScreen.transform, 0.1f, 0.25f, 0.9f, 0.75f);
		label("Text", game.popup.transform, 0f, 0.6f, 1f, 1f);
		show<RawImage>(make("IllustrationImage", make("Image", game.popup.transform, 0.3f, 0.25f, 0.7f, 0.55f).transform));
		button("TutorialOk", game.popup.transform, 0.3f, 0.05f, 0.7f, 0.2f);

		// The overlay screens: info, settings, shop and share.
		var overlay = game.overlayMenu = screen("OverlayMenu", canvas);
		game.infoScreen = make("InfoScreen", overlay.transform);
		game.infoScreen.AddComponent<Animator>();
		// The Content1/VersionText path must match the Find in Status.
		label("VersionText", make("Content1", game.infoScreen.transform).transform, 0.1f, 0.5f, 0.9f, 0.6f);
		button("MenuInfoPrev", game.infoScreen.transform, 0.05f, 0.2f, 0.45f, 0.3f);
		button("MenuInfoNext", game.infoScreen.transform, 0.55f, 0.2f, 0.95f, 0.3f);
		game.settingsScreen = make("SettingsScreen", overlay.transform);
		game.settingsSoundButton = button("MenuSound", game.settingsScreen.transform, 0.2f, 0.6f, 0.8f, 0.7f).GetComponent<Image>();
		game.settingsMusicButton = button("MenuMusic", game.settingsScreen.transform, 0.2f, 0.45f, 0.8f, 0.55f).GetComponent<Image>();
		button("MenuResetgame", game.settingsScreen.transform, 0.2f, 0.3f, 0.8f, 0.4f);
		game.iapScreen = make("IapScreen", overlay.transform);
		string[] shop = { "IapUndos1", "IapUndos2", "IapUndos3", "IapNoads", "IapLevelpack" };
		var undoTexts = new List<Text>();
		for (int i = 0; i < shop.Length; i++) {
			// Rows 0.12 apart with a 0.02 gap: i = 0 spans y 0.63..0.73. Only the first three
			// labels become the undo texts.
			var item = button(shop[i], game.iapScreen.transform, 0.2f, 0.75f - 0.12f * (i + 1), 0.8f, 0.75f - 0.12f * i - 0.02f);
			undoTexts.Add(label("Text", item.transform));
		}
		game.undos1Text = undoTexts[0];
		game.undos2Text = undoTexts[1];
		game.undos3Text = undoTexts[2];
		game.shareScreen = make("ShareScreen", overlay.transform);
		string[] share = { "MenuTwitter", "MenuFacebook", "MenuEmail", "MenuSMS", "MenuRate" };
		for (int i = 0; i < share.Length; i++) {
			button(share[i], game.shareScreen.transform, 0.2f, 0.75f - 0.12f * (i + 1), 0.8f, 0.75f - 0.12f * i - 0.02f);
		}
		game.overlayMenuCloseButton = button("MenuClose", overlay.transform, 0.8f, 0.9f, 0.98f, 0.98f);

		// Status finds this label by the name "FPS" under the canvas and prints it only while it
		// is active.
		var fps = label("FPS", canvas, 0f, 0.97f, 0.2f, 1f).gameObject;
		fps.tag = "Debug";
		fps.AddComponent<HUDFPS>();

		buildPrefabs();
	}

	void buildPrefabs() {
		// A plate: its own image takes the touches, its children only show.
		var tile = game.tilePrefab = new GameObject("Tile");
		tile.AddComponent<Image>().color = Color.clear;
		tile.AddComponent<Animator>();
		tile.AddComponent<EventTrigger>();
		foreach (var name in new[] { "Panel", "PanelWrong", "Shadow" }) {
			show<Image>(make(name, tile.transform));
		}
		label("DebugText", tile.transform);
		var icons = make("IconHolder", tile.transform);
		// Player.board reads the texture name of IconHolder/Icon.
		show<RawImage>(make("Icon", icons.transform));
		show<RawImage>(make("IconOld", icons.transform));

		var showTile = game.showTilePrefab = new GameObject("ShowTile");
		show<Image>(showTile);
		showTile.AddComponent<Animator>();
		game.tileBgPrefab = new GameObject("TileBg");
		show<Image>(game.tileBgPrefab);

		game.levelSelectGridPrefab = new GameObject("LevelSelectGrid");
		make("LevelSelectButtons", game.levelSelectGridPrefab.transform);
		var levelButton = game.levelSelectButtonPrefab = new GameObject("LevelSelectButton");
		levelButton.AddComponent<Image>();
		// This listener is not registered in buttons, so "click" cannot reach level buttons.
		// Player's "level" command finds them by LevelSelectButton.index instead.
		levelButton.AddComponent<Button>().onClick.AddListener(() => game.OnClickedButton("LevelSelectButton"));
		levelButton.AddComponent<LevelSelectButton>();
		label("Text", levelButton.transform);

		// Each prefab is handed to FrameLoop.MakeAsset only after all its children exist.
		foreach (var prefab in new[] { tile, showTile, game.tileBgPrefab, game.levelSelectGridPrefab, levelButton }) {
			FrameLoop.MakeAsset(prefab);
		}
	}
}
