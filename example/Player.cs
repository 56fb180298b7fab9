// What the Unity player does for the game: holds the scene, runs the frames, turns typed commands
// into touches, keys and clicks, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MELRONIX.Colors;
using Reign;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives one Game through its Scene. Do turns a command into synthetic touches: press and release
/// send pointer events straight to whatever handlerAt finds under the point. Status reads Game's
/// private fields by reflection and the positions of the scene's objects to describe the screen.
/// </summary>
public class Player {
	/// <summary>
	/// Do returns this text for "help" and for any unknown word; Main prints it and skips the
	/// status when the answer equals it.
	/// </summary>
	public const string Help = @"commands:
  click ACTION     touch the button of that action (Menu, Undo, Reset, Skip, LevelDone, MenuPlay, ...)
  level N          swipe to level N in the level menu and touch it
  tap ROW COL      touch a plate (rows count from the bottom, row 0; columns from the left)
  down ROW COL     press a plate;  up ROW COL  release it
  hold / release   press and release the palette button (shows the order of the row colours)
  slider N         drag the theme slider to theme N (0..2)
  escape           the back key
  ok / cancel      answer the open message box
  pause / resume   the app goes to the background and comes back
  wait SECONDS     let time pass
  help, quit
A plate shows its icon: rXsY is the colour of row X with Y swaps left; '!' marks a plate that
ran out of swaps outside its row, [ ] the plates a tutorial step points at.";

	public Scene scene;
	public Game game;
	/// <summary>
	/// The handler taken by the last press and not yet released. A "down" with no "up" leaves it
	/// set across commands, and the later release goes to it even if the point has moved.
	/// </summary>
	GameObject pressed;

	/** Clears the world, builds the scene with the player file in that folder, and starts the game. **/
	public Player(string dataFolder) {
		// Reset comes before anything is built, so the new Scene starts from an empty world.
		FrameLoop.Reset();
		// Set before the Scene and Game exist, because the player file is looked up under this
		// folder (see DataFile).
		Application.persistentDataPath = dataFolder;
		scene = new Scene();
		game = scene.game;
		// One second of frames runs before Main prints the first status, so the game's start-up
		// has happened by then.
		FrameLoop.Run(1f);
	}

	public string DataFile { get { return Application.persistentDataPath + "/playerInfo.data"; } }
	/// <summary>
	/// Reads a non-public instance field of Game by name. If the name is wrong, GetField returns
	/// null and the call throws NullReferenceException; if T is wrong, the cast throws
	/// InvalidCastException.
	/// </summary>
	public T Field<T>(string name) {
		return (T)typeof(Game).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
	}
	public string State { get { return Field<Game.State>("currState").ToString(); } }
	public PlayerData Data { get { return Field<PlayerData>("data"); } }
	public Theme Theme { get { return Field<Theme>("theme"); } }
	/// <summary>
	/// TryGetValue leaves id null when the current theme has no entry. FindIndex then usually gives
	/// -1, which Status prints as level 0. An id that matches the third level gives 2, printed as
	/// level 3.
	/// </summary>
	public int LevelIndex {
		get {
			string id;
			Data.currLevelUuids.TryGetValue(Theme.id, out id);
			return Array.FindIndex(Theme.levels, l => l.id == id);
		}
	}

	/// <summary>
	/// A menu counts as shown when it is active and its screen rect covers the screen centre. Clips
	/// parks hidden menus two screen heights down: with height 600 the menu sits at y -1200, far
	/// from the centre at y 300.
	/// </summary>
	static bool shown(GameObject go) {
		return go.activeInHierarchy && ((RectTransform)go.transform).ScreenRect().Contains(new Vector2(Screen.width / 2, Screen.height / 2));
	}

	/** The object that takes a touch at the point: the first button, trigger or slider up from the
	 * topmost graphic there. **/
	static GameObject handlerAt(Vector2 point) {
		// RaycastAll fills hits with hits[0] as the topmost graphic. Scene turns raycasts off on
		// display-only graphics, so that graphic is a button, a plate or a background screen.
		var hits = new List<RaycastResult>();
		EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = point }, hits);
		// Walks up the parents, using Unity's object truthiness, until one has a handler. A hit on
		// a background screen climbs through objects with no handler and returns null, which is
		// how covering screens block touches.
		for (var t = hits.Count > 0 ? hits[0].gameObject.transform : null; t; t = t.parent) {
			if (t.GetComponent<Button>() || t.GetComponent<EventTrigger>() || t.GetComponent<Slider>()) {
				return t.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The screen-space centre of the object's rect, the point every click and hold aims at.
	/// </summary>
	static Vector2 centre(GameObject go) {
		return ((RectTransform)go.transform).ScreenRect().center;
	}

	/** True when the object is on the screen and nothing covers its centre. **/
	static bool touchable(GameObject go) {
		var point = centre(go);
		// The bounds test comes first. Then the raycast must resolve to the object itself: a
		// button under the overlay's Image resolves to null, not to the button.
		return point.x >= 0 && point.y >= 0 && point.x < Screen.width && point.y < Screen.height && handlerAt(point) == go;
	}

	/// <summary>
	/// Buttons get nothing on press. Only an EventTrigger, on plates and the palette button, gets
	/// OnPointerDown here.
	/// </summary>
	void press(Vector2 point) {
		Input.SetTouch(TouchPhase.Began, point);
		pressed = handlerAt(point);
		var trigger = pressed ? pressed.GetComponent<EventTrigger>() : null;
		if (trigger) {
			trigger.OnPointerDown(new PointerEventData(EventSystem.current) { position = point });
		}
		// The step keeps the Began touch in a separate step of the frame loop from the Ended touch
		// that release sets.
		FrameLoop.Step();
	}

	/** The release goes to what was pressed; a button is clicked when the release is still on it. **/
	void release(Vector2 point) {
		Input.SetTouch(TouchPhase.Ended, point);
		// Falls back to the object under the point when nothing was pressed, so a bare "up" still
		// releases something. pressed is cleared before any handler runs.
		var target = pressed ? pressed : handlerAt(point);
		pressed = null;
		var data = new PointerEventData(EventSystem.current) { position = point };
		var trigger = target ? target.GetComponent<EventTrigger>() : null;
		var button = target ? target.GetComponent<Button>() : null;
		if (trigger) {
			trigger.OnPointerUp(data);
		}
		// The click fires only when the release point still resolves to the pressed button, so a
		// press that is covered before it is released does not click.
		if (button && handlerAt(point) == target) {
			button.OnPointerClick(data);
		}
		FrameLoop.Step();
	}

	/// <summary>
	/// Both halves use the same point, so the click rule in release holds unless something changed
	/// under it in between.
	/// </summary>
	void tap(Vector2 point) {
		press(point);
		release(point);
	}

	Vector2 cell(string row, string col) {
		var board = ((RectTransform)game.tilesPanel.transform).ScreenRect();
		int grid = Field<int>("grid");
		// Gives the centre of a cell, with rows counted from the bottom. For example, with a board
		// at x 100, y 50, size 600 and grid 6, row 0 col 2 gives (100 + 2.5·100, 50 + 0.5·100) =
		// (350, 100). A non-numeric or missing argument throws, and Main prints the error.
		return new Vector2(board.x + (int.Parse(col) + 0.5f) * board.width / grid, board.y + (int.Parse(row) + 0.5f) * board.height / grid);
	}

	/** Runs one typed command and lets 1.5 s pass; returns what to tell the user, if anything. **/
	public string Do(string line) {
		// RemoveEmptyEntries drops empty words from repeated spaces. A blank line returns null,
		// and Main prints no status for it.
		var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return null;
		}
		var args = words.Skip(1).ToArray();
		// Touch commands are refused while a message box is open. ok, cancel, pause, resume, wait
		// and unknown words still get through.
		bool touch = new[] { "click", "level", "tap", "down", "up", "hold", "release", "slider", "escape" }.Contains(words[0]);
		if (touch && MessageBoxManager.Current != null) {
			return "a message box is open: answer it with ok or cancel";
		}
		switch (words[0]) {
			case "click": {
				List<Button> candidates;
				// Only a single argument naming a registered action is accepted. Of the buttons
				// sharing that action, the first touchable one is used, so a covered or off-screen
				// button gives the error.
				var button = args.Length == 1 && scene.buttons.TryGetValue(args[0], out candidates) ? candidates.FirstOrDefault(b => touchable(b.gameObject)) : null;
				if (!button) {
					return "no " + string.Join(" ", args) + " button on the screen";
				}
				tap(centre(button.gameObject));
				break;
			}
			case "level": {
				// Converts to a zero-based index and pages the menu at nine levels per page. For
				// example, level 12 gives index 11 and page 1. scrollTo clamps the page to the
				// pages there are.
				int index = int.Parse(args[0]) - 1;
				var button = UnityEngine.Object.FindObjectsOfType<LevelSelectButton>().FirstOrDefault(b => b.index == index);
				if (!button || !shown(game.levelMenu)) {
					return "no level " + args[0] + " in the level menu on the screen";
				}
				game.levelSelectScroller.GetComponent<ScrollSnap>().scrollTo(index / 9);
				tap(centre(button.gameObject));
				break;
			}
			case "tap":
			case "down":
			case "up": {
				// With no board (grid 0), cell would divide by zero, so a point left of and below
				// the screen is used instead.
				var point = Field<int>("grid") == 0 ? new Vector2(-1f, -1f) : cell(args[0], args[1]);
				// Accepts a point with a handler, or any point while an earlier "down" is still
				// held, so an "up" after moving still releases.
				if (!(handlerAt(point) ?? pressed)) {
					return "no plate there on the screen";
				}
				// tap runs both halves, down only the press, and up only the release.
				if (words[0] != "up") {
					press(point);
				}
				if (words[0] != "down") {
					release(point);
				}
				break;
			}
			case "hold":
			case "release":
				if (!touchable(game.showButton)) {
					return "the palette button is not on the screen";
				}
				// The palette button has an EventTrigger but no Button, so hold calls only
				// OnPointerDown and release only OnPointerUp. Nothing is clicked, and hold leaves
				// pressed set until release.
				if (words[0] == "hold") {
					press(centre(game.showButton));
				} else {
					release(centre(game.showButton));
				}
				break;
			case "slider":
				if (!touchable(game.themeSlider.gameObject)) {
					return "the theme slider is not on the screen";
				}
				// Setting value fires onValueChanged, which Scene wires to Game.OnSliderChanged.
				// Unity clamps the value to the slider's 0..2 range.
				game.themeSlider.value = float.Parse(args[0]);
				break;
			case "escape":
				Input.SetKeyUp(KeyCode.Escape);
				FrameLoop.Step();
				break;
			case "ok":
			case "cancel":
				if (MessageBoxManager.Current == null) {
					return "no message box is open";
				}
				MessageBoxManager.Answer(words[0] == "ok" ? MessageBoxResult.Ok : MessageBoxResult.Cancel);
				break;
			case "pause":
			case "resume":
				FrameLoop.Pause(words[0] == "pause");
				break;
			case "wait":
				// Runs the given seconds and returns at once, without the extra 1.5 s the other
				// commands add.
				FrameLoop.Run(float.Parse(args[0]));
				return null;
			default:
				return Help;
		}
		// Every other command that got this far runs 1.5 s more frames, so tweens and
		// animator-driven moves have run before Main reads Status.
		FrameLoop.Run(1.5f);
		return null;
	}

	/** What the screen shows. **/
	public string Status() {
		var s = new StringBuilder();
		// Both menus are tested by position before the game screen, which stays active underneath
		// them, is tested by activeSelf.
		string where = shown(game.mainMenu) ? "main menu" : shown(game.levelMenu) ? "level menu" : game.gameScreen.activeSelf ? "game" : "blank";
		// Reading Instance creates an AdController object when none exists, so printing the banner
		// state can add an object to the scene.
		s.AppendFormat("screen: {0} (state {1}) | theme {2}, level {3} | undos {4} | banner {5}\n", where, State, Theme.name,
			LevelIndex + 1, Data.undos, UnitySingletonPersistent<AdController>.Instance.IsBannerVisible() ? "shown" : "hidden");
		if (where == "level menu") {
			var grids = (RectTransform)game.levelSelectGrids.transform;
			// scrollTo sets anchorMin.x to minus the page, so 1 - x is the one-based page. Page
			// index 1 has x = -1 and prints as page 2.
			s.AppendFormat("{0}: page {1} of {2}{3}\n  levels:", game.themeText.text, 1 - (int)grids.anchorMin.x,
				game.levelSelectScroller.GetComponent<ScrollSnap>().screens, game.levelpack1Button.activeSelf ? " | level pack owned" : "");
			foreach (var button in UnityEngine.Object.FindObjectsOfType<LevelSelectButton>()) {
				var text = button.GetComponentInChildren<Text>().text;
				// A button whose Image alpha is below 1 is printed in parentheses, as locked.
				s.Append(button.GetComponent<Image>().color.a < 1f ? " (" + text + ")" : " " + text);
			}
			s.Append("   (n) = locked\n");
		}
		if (where == "game") {
			board(s);
		}
		var popupAnimator = game.tutorialPopupScreen.GetComponent<Animator>();
		// Newlines are flattened so the popup stays on one output line. The bracketed word is the
		// action to click.
		if (game.tutorialPopupScreen.activeInHierarchy && popupAnimator.GetBool("Show")) {
			s.AppendLine("popup: " + game.popup.transform.Find("Text").GetComponent<Text>().text.Replace("\n", " ") + "   [TutorialOk]");
		}
		if (where == "game" && game.gameScreen.GetComponent<Animator>().GetBool("Grats")) {
			s.AppendLine("grats: " + game.gratsBox.GetComponentInChildren<Text>().text + "   [LevelDone]");
		}
		var overlay = (RectTransform)game.overlayMenu.transform;
		// The overlay counts as open once it is active and less than half a screen off to the
		// left. With width 800 the limit is x > -400. The first active child screen decides, and
		// share is the fallback.
		if (game.overlayMenu.activeSelf && overlay.anchoredPosition.x > -Screen.width / 2) {
			if (game.infoScreen.activeSelf) {
				s.AppendFormat("overlay: info, page {0} ({1})\n", scene.clips.infoPage, game.infoScreen.transform.Find("Content1/VersionText").GetComponent<Text>().text);
			} else if (game.settingsScreen.activeSelf) {
				s.AppendFormat("overlay: settings | sound {0} | music {1}\n", game.settingsSoundButton.sprite.name, game.settingsMusicButton.sprite.name);
			} else if (game.iapScreen.activeSelf) {
				s.AppendFormat("overlay: shop | {0} | {1} | {2} | no ads | level pack\n", game.undos1Text.text, game.undos2Text.text, game.undos3Text.text);
			} else {
				s.AppendLine("overlay: share");
			}
		}
		if (MessageBoxManager.Current != null) {
			s.AppendLine("message box: " + MessageBoxManager.Current + "   [ok/cancel]");
		}
		if (game.canvas.transform.Find("FPS").gameObject.activeSelf) {
			s.AppendLine("fps: " + game.canvas.transform.Find("FPS").GetComponent<Text>().text);
		}
		return s.ToString();
	}

	void board(StringBuilder s) {
		// Plates are found by their EventTrigger, and only active ones count. Show tiles are
		// included even when inactive and are matched by the "ShowTile " name prefix.
		var tiles = game.tilesPanel.GetComponentsInChildren<EventTrigger>().Select(t => (RectTransform)t.transform).ToList();
		var shows = game.tilesPanel.GetComponentsInChildren<Animator>(true).Where(a => a.name.StartsWith("ShowTile ")).ToList();
		int grid = Field<int>("grid");
		// When any show tile is shadowed, a tutorial step is pointing, and the plates whose show
		// tile is not shadowed are bracketed.
		bool pointing = shows.Any(a => a.GetBool("ShowShadowed"));
		// Printed top row first, so the text matches the screen with row 0 at the bottom.
		for (int row = grid - 1; row >= 0; row--) {
			s.AppendFormat("  row {0}:", row);
			for (int col = 0; col < grid; col++) {
				// Rounding anchorMin × grid recovers the cell, even while a plate is between
				// cells. For example, grid 5 with anchors (0.4, 0.2) gives col 2, row 1. First
				// throws when no plate rounds to the cell.
				var tile = tiles.First(t => (int)Math.Round(t.anchorMin.x * grid) == col && (int)Math.Round(t.anchorMin.y * grid) == row);
				string icon = tile.Find("IconHolder/Icon").GetComponent<RawImage>().texture.name;
				// icon[1] is the colour row digit of an "rXsY" name. "r3s0" standing in row 1
				// becomes "r3s0!".
				if (icon.EndsWith("s0") && icon[1] - '0' != row) {
					icon += "!";
				}
				// Show tiles are numbered row-major: grid 5, row 1, col 2 is "ShowTile 7".
				bool lit = pointing && !shows.First(a => a.name == "ShowTile " + (row * grid + col)).GetBool("ShowShadowed");
				// Unlit plates get a space on each side, so the columns line up with bracketed
				// ones.
				s.Append(lit ? " [" + icon + "]" : "  " + icon + " ");
			}
			s.AppendLine();
		}
		if (game.topPalette.GetComponent<Animator>().GetBool("Show")) {
			s.AppendLine("palette: each row's colour shown over the board, r" + (grid - 1) + " at the top to r0 at the bottom");
		}
		foreach (var box in new[] { game.hintbox, game.undoHintbox, game.menuHintbox, game.restartHintbox, game.showHintbox, game.skipHintbox }) {
			var text = box.transform.Find("Text").GetComponent<Text>();
			// A hint whose text alpha is 0.5 or less is not printed.
			if (box.activeSelf && text.color.a > 0.5f) {
				s.AppendLine("hint: " + text.text);
			}
		}
	}
}
