/*
 * Scenario tests that drive menus, levels, overlays and settings through commands such as "click",
 * "level", "escape" and "hold", then check player.State, the Status text and the saved file. Each
 * test gets a new folder and starts at the main menu; Start reopens the game on the same folder,
 * so saved values can be checked after a restart. Unless a test calls TutorialDone, the tutorial
 * is still pending.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using MELRONIX.Colors;
using Reign;
using UnityEngine;
using Xunit;

/** One test for each thing the game does, through the example's scene as a user drives it. **/
public class GameTests : GameTest {
	[Fact]
	public void StartLoadsThemesAndShowsTheMainMenu() {
		Assert.Equal("MENU", player.State);
		Assert.StartsWith("screen: main menu", Status);
		Assert.Equal("Vegetables", player.Theme.name);
		// A new player starts with 20 undos and both volumes at full.
		Assert.Equal(20, Saved.undos);
		Assert.Equal(1f, MasterAudio.MasterVolumeLevel);
		Assert.Equal(1f, MasterAudio.PlaylistMasterVolume);
		Assert.Contains(MasterAudio.OnlyPlaylistController.currentSongName, player.Theme.songs);
		Assert.False(UnitySingletonPersistent<AdController>.Instance.IsBannerVisible());
		InAppPurchaseInfo[] products = null;
		var iap = UnitySingletonPersistent<IAPController>.Instance;
		// Product info arrives through an event, so the handler must be attached before the
		// request, and products stays null until FrameLoop.Step runs a frame.
		iap.OnProductInfoSuccess += infos => products = infos;
		iap.GetProductInfo();
		FrameLoop.Step();
		Assert.Contains("com.example.colors.garden.levelpack1", products.Select(p => p.ID));
	}

	[Fact]
	public void LevelMenuPagesLocksThemesAndThePack() {
		// Marking the first nine levels solved unlocks levels 1 to 10; the Status line puts locked
		// levels in parentheses, so 11 and 12 stay closed.
		TutorialDone(data => {
			foreach (var level in player.Theme.levels.Take(9)) {
				data.levelInfos[level.id] = LevelInfo.SOLVED;
			}
		});
		Do("click MenuPlay");
		Assert.Contains("Vegetables: page 2 of 2", Status);
		Assert.Contains(" 10 (11) (12)", Status);
		// Picking a locked level does nothing, so the level menu stays open.
		Do("level 11");
		Assert.Equal("MENULEVEL", player.State);
		Do("level 10");
		// LevelIndex counts from 0, so level 10 is index 9.
		Assert.Equal(9, player.LevelIndex);
		Do("click Menu", "click MenuPlay", "click LevelSelectTheme01");
		Assert.Equal("Fruits", player.Theme.name);
		// The slider picks a theme by index: 0 Vegetables, 1 Fruits, 2 Berries.
		Do("slider 2");
		Assert.Equal("Berries", player.Theme.name);
		Assert.Contains("Berries: page 1 of 2", Status);
		Do("click LevelSelectTheme03");
		Assert.Equal("Berries", player.Theme.name);
		// Theme03 is locked without the level pack; the theme stays Berries and a message box
		// whose title begins with "Ouch" opens.
		Assert.StartsWith("Ouch", MessageBoxManager.Current);
	}

	[Fact]
	public void UndoCostsOneAndPutsThePlatesBack() {
		TutorialDone();
		Play(1);
		var before = Board;
		// Solution gives taps in pairs, one pair per swap, so taking 2 makes exactly one move.
		Do(Solution().Take(2).ToArray());
		Assert.NotEqual(before, Board);
		Do("click Undo");
		Assert.Equal(before, Board);
		// Undo spends one of the 20 undos and saves the 19 to the file.
		Assert.Equal(19, Saved.undos);
	}

	[Fact]
	public void ResetStartsTheLevelAgain() {
		TutorialDone();
		Play(1);
		var before = Board;
		Do(Solution().Take(2).ToArray());
		Do("click Reset");
		Assert.Equal(before, Board);
		// Reset costs nothing: the count is still 20.
		Assert.Equal(20, player.Data.undos);
	}

	[Fact]
	public void SkipIsFreeOnASolvedLevelAndBoughtOtherwise() {
		TutorialDone();
		Play(1);
		// Skipping an unsolved level without paying shows a box and stays on index 0; "ok" closes
		// it.
		Do("click Skip");
		Assert.Equal(0, player.LevelIndex);
		Do("ok");
		Do(Solution());
		// After level 1 is solved, Skip moves on to index 1 for free.
		Do("click Menu", "click MenuPlay", "level 1", "click Skip");
		Assert.Equal(1, player.LevelIndex);
		Assert.Equal(20, player.Data.undos);
	}

	[Fact]
	public void NextAfterAWinAndDebugLevelButtons() {
		UserConfig.Debug = true;
		TutorialDone();
		Play(1);
		Do(Solution());
		Do("click LevelDone");
		Assert.Equal(1, player.LevelIndex);
		// LevelDone saves the next level's id as the current level of this theme.
		Assert.Equal(player.Theme.levels[1].id, Saved.currLevelUuids[player.Theme.id]);
		Do("click LevelNext", "click LevelNext");
		Assert.Equal(3, player.LevelIndex);
		Do("click LevelPrev");
		Assert.Equal(2, player.LevelIndex);
	}

	[Fact]
	public void HoldingThePaletteShowsTheRowColours() {
		TutorialDone();
		Play(1);
		Do("hold");
		Assert.True(player.game.topPalette.GetComponent<Animator>().GetBool("Show"));
		Assert.Contains("palette:", Status);
		Do("release");
		Assert.DoesNotContain("palette:", Status);
	}

	[Fact]
	public void OverlayScreensOpenAndClose() {
		Do("click MenuInfo");
		Assert.Contains("overlay: info, page 1 (Version 2.0)", Status);
		Do("click MenuInfoNext");
		Assert.Contains("overlay: info, page 2", Status);
		Do("click MenuInfoPrev", "click MenuClose");
		Assert.DoesNotContain("overlay", Status);
		Do("click MenuSettings");
		Assert.Contains("overlay: settings | sound full | music full", Status);
		Do("click MenuClose", "click MenuShop");
		Assert.Contains("overlay: shop | +20 undos | +100 undos | +1000 undos", Status);
		Do("click MenuClose", "click MenuShare");
		Assert.Contains("overlay: share", Status);
		Do("click MenuClose");
		Assert.Equal("MENU", player.State);
		Assert.StartsWith("screen: main menu", Status);
	}

	[Fact]
	public void VolumesCycleAndAreSaved() {
		// Each click moves full → off → half → full: one Sound click gives 0, two Music clicks
		// give 0.5.
		Do("click MenuSettings", "click MenuSound", "click MenuMusic", "click MenuMusic");
		Assert.Equal(0f, MasterAudio.MasterVolumeLevel);
		Assert.Equal(0.5f, MasterAudio.PlaylistMasterVolume);
		Assert.Contains("sound off | music half", Status);
		// After the restart the volumes come back from the saved file.
		Start();
		Assert.Equal(0f, MasterAudio.MasterVolumeLevel);
		Assert.Equal(0.5f, MasterAudio.PlaylistMasterVolume);
		// From off and half, one click each gives half and full.
		Do("click MenuSettings", "click MenuSound", "click MenuMusic");
		Assert.Contains("sound half | music full", Status);
		Assert.Equal(1f, Saved.musicVolume);
	}

	[Fact]
	public void ResetProgressForgetsLevelsButKeepsPlayable() {
		TutorialDone(data => data.undos = 50);
		Play(1);
		Do(Solution());
		Do("click LevelDone", "click Menu", "click MenuSettings", "click MenuResetgame", "click MenuClose", "click MenuPlay");
		// Reset progress clears every level result, so only level 1 is open again, while the 50
		// undos stay.
		Assert.Contains("levels: 1 (2)", Status);
		Assert.Empty(Saved.levelInfos);
		Assert.Equal(50, Saved.undos);
		var first = player.Theme.levels[0].tiles;
		Do("level 1");
		// The reopened level starts from the theme's first-level data, with no moves kept.
		Assert.Equal(first.Select(t => t.steps), Tiles.Select(t => t.steps));
		// A reset in another theme, then the tutorial left through Menu: the first theme still plays.
		Do("click Menu", "click MenuPlay", "click LevelSelectTheme01", "click LevelSelectBack", "click MenuSettings", "click MenuResetgame",
			"click MenuClose", "click MenuHelp", "click Menu", "click MenuPlay", "level 1");
		Assert.Equal("GAME", player.State);
	}

	[Fact]
	public void BackKeyInEachState() {
		// The first MenuPlay opens the tutorial; escape leaves it and stores TUTOR_STEPS.Length,
		// so the next MenuPlay goes to the level menu.
		Do("click MenuPlay", "escape");
		Assert.Equal("MENU", player.State);
		Assert.Equal(Tutorial.TUTOR_STEPS.Length, player.Data.tutorialCurrStep);
		Do("click MenuPlay", "escape");
		Assert.Equal("MENU", player.State);
		Do("click MenuPlay", "level 1", "escape");
		Assert.Equal("MENU", player.State);
		Do("click MenuSettings", "escape");
		Assert.Equal("MENU", player.State);
		// With 0 undos, Undo opens the shop overlay inside the game.
		Start(data => data.undos = 0);
		Do("click MenuPlay", "level 1", "click Undo");
		Assert.Equal("GAMEOVERLAY", player.State);
		Do("escape");
		Assert.Equal("GAME", player.State);
		Do("escape");
		Assert.Equal("MENU", player.State);
		// Escape on the main menu asks before quitting: cancel keeps running, ok sets
		// QuitRequested.
		Do("escape", "cancel");
		Assert.False(FrameLoop.QuitRequested);
		Do("escape", "ok");
		Assert.True(FrameLoop.QuitRequested);
	}

	[Fact]
	public void TheFpsCounterShowsOnlyWhenSwitchedOn() {
		Assert.DoesNotContain("fps:", Status);
		UserConfig.ShowFPS = true;
		Start();
		// Starting again with ShowFPS on adds the fps line at 60.00.
		Assert.Contains("fps: 60.00 FPS", Status);
	}

	[Fact]
	public void ResumeReleasesAHeldPress() {
		TutorialDone();
		Play(1);
		var tile = Tiles.First(t => t.steps > 0);
		// A press held while the game pauses is released on resume: isPointerDown clears and the
		// tile's Animator gets PointerUp.
		Do("down " + tile.row + " " + tile.col, "pause", "resume");
		Assert.False(player.Field<bool>("isPointerDown"));
		Assert.True(tile.button.GetComponent<Animator>().GetBool("PointerUp"));
		// The same holds for the palette: resume hides it.
		Do("hold", "pause", "resume");
		Assert.False(player.game.topPalette.GetComponent<Animator>().GetBool("Show"));
	}
}
