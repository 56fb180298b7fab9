/*
 * Drives purchases, ads and rating through the game's own buttons and message boxes.
 * InAppPurchaseAPI.Paid holds the full ids that count as paid, and GameTest clears it before each
 * test; Answer checks the title of the open box and closes it with "ok".
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MELRONIX.Colors;
using Reign;
using UnityEngine;
using Xunit;

/** The shop, ads and rating, through the Reign stand-in. **/
public class ShopTests : GameTest {
	static string Full(string item) {
		return "com.example.colors.garden." + item;
	}

	AdController Ads { get { return UnitySingletonPersistent<AdController>.Instance; } }

	void Answer(string title) {
		Assert.StartsWith(title + ":", MessageBoxManager.Current);
		Do("ok");
	}

	[Fact]
	public void UnpaidPurchasesSayOuchAndChangeNothing() {
		TutorialDone();
		Do("click MenuShop");
		// With nothing paid, every shop item answers "Ouch".
		foreach (var item in new[] { "IapUndos1", "IapUndos2", "IapUndos3", "IapNoads", "IapLevelpack" }) {
			Do("click " + item);
			Answer("Ouch");
		}
		Do("click MenuClose", "click MenuPlay", "click LevelSelectTheme03");
		Answer("Ouch");
		Assert.Equal("Vegetables", player.Theme.name);
		Do("level 1", "click Skip");
		Answer("Ouch");
		Assert.Equal(0, player.LevelIndex);
		var saved = Saved;
		Assert.Equal(20, saved.undos);
		// Unpaid buys leave the saved file as it was.
		Assert.False(saved.noads || saved.levelpack1);
		Assert.Empty(saved.levelInfos);
	}

	[Fact]
	public void PaidItemsAreGrantedAndSaved() {
		TutorialDone();
		foreach (var item in new[] { "undos1", "undos2", "undos3", "removeads", "levelpack1", "skiplevel" }) {
			// Full ids join the bundle id and the item, as IAPController builds them.
			InAppPurchaseAPI.Paid.Add(Full(item));
		}
		Do("click MenuShop");
		foreach (var item in new[] { "IapUndos1", "IapUndos2", "IapUndos3", "IapNoads", "IapLevelpack" }) {
			Do("click " + item);
			Answer("Thanks!");
		}
		var saved = Saved;
		// 20 at start, plus 20, 100 and 1000 from the three undo packs, gives 1140.
		Assert.Equal(20 + 20 + 100 + 1000, saved.undos);
		Assert.True(saved.noads && saved.levelpack1);
		// Once ads are removed, the bottom panel drops to the bottom edge, with no room kept for
		// the banner.
		Assert.Equal(0f, ((RectTransform)player.game.bottomPanel.transform).anchorMin.y);
		Do("click MenuClose", "click MenuPlay");
		Assert.Contains("level pack owned", Status);
		Do("click LevelSelectTheme03");
		Assert.Equal("Exotic", player.Theme.name);
		Do("level 1");
		Assert.False(Ads.IsBannerVisible());
		Do("click Skip");
		Answer("Thanks!");
		// A paid skip moves on and saves level 1 as SKIPPED.
		Assert.Equal(1, player.LevelIndex);
		Assert.Equal(LevelInfo.SKIPPED, Saved.levelInfos[player.Theme.levels[0].id]);
	}

	[Fact]
	public void RestoreAfterInitHandsBackPaidNonConsumables() {
		InAppPurchaseAPI.Paid.Add(Full("removeads"));
		InAppPurchaseAPI.Paid.Add(Full("undos1"));
		// The restore after a restart gives back noads, but the consumable undo pack is not
		// granted again, so undos stay at 20.
		Start();
		Assert.True(Saved.noads);
		Assert.Equal(20, Saved.undos);
	}

	[Fact]
	public void TheBannerShowsInLevelsOnly() {
		TutorialDone();
		Assert.False(Ads.IsBannerVisible());
		Play(1);
		Assert.True(Ads.IsBannerVisible());
		Do("click Menu");
		Assert.False(Ads.IsBannerVisible());
		// Before Initialize there is no banner to hide.
		typeof(AdController).GetField("bannerAd", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		Ads.HideBanner();
		Assert.False(Ads.IsBannerVisible());
	}

	[Fact]
	public void AnInterstitialFollowsAWinAtMostOnceAMinute() {
		// LOG_IAP makes the ad callbacks write to standard error, which is sent to log so the test
		// can read it.
		UserConfig.LOG_IAP = true;
		var log = new StringWriter();
		var stderr = Console.Error;
		Console.SetError(log);
		try {
			TutorialDone();
			int shown = 0, closed = 0;
			Ads.OnInterstitialShown += () => shown++;
			Ads.OnInterstitialClosed += () => closed++;
			Play(1);
			Do(Solution());
			Assert.Equal(1, shown);
			Assert.Equal(1, closed);
			Assert.Contains("InterstitialShown callback", log.ToString());
			Assert.Contains("Instance_OnInterstitialClosed callback", log.ToString());
			Do("click LevelDone");
			// A second win inside a minute shows no interstitial.
			Do(Solution());
			Assert.Equal(1, shown);
			// Waiting 61 seconds passes the minute, so the next win shows one.
			Do("wait 61", "click LevelDone");
			Do(Solution());
			Assert.Equal(2, shown);
			TutorialDone(data => data.noads = true);
			// After the restart a handler is added to the controller that Ads now returns; with
			// noads set, a win shows nothing.
			Ads.OnInterstitialShown += () => shown++;
			Play(2);
			Do(Solution());
			Assert.Equal(2, shown);
		} finally {
			Console.SetError(stderr);
		}
	}

	[Fact]
	public void RatingGivesFiveUndosNowOrAtTheNextStart() {
		Do("click MenuRategame");
		// Saying yes to the rating box sets rated, then the reward box adds 5 undos: 20 becomes
		// 25.
		Answer("Rate Game");
		Assert.True(Saved.rated);
		Answer("Rate reward");
		Assert.Equal(25, Saved.undos);
		Assert.False(Saved.clickedRate);
		// A clickedRate flag saved from an earlier run brings the reward box 0.5 seconds after the
		// next start, adding 5 again.
		Start(data => data.clickedRate = true);
		Do("wait 0.5");
		Answer("Rate reward");
		Assert.Equal(30, Saved.undos);
	}

	[Fact]
	public void ARateLevelAsksToRateThenToLike() {
		// With four levels solved, level 5 is played; its first win asks for a rating and its
		// second asks for a like, which adds no undos.
		TutorialDone(data => {
			foreach (var level in player.Theme.levels.Take(4)) {
				data.levelInfos[level.id] = LevelInfo.SOLVED;
			}
		});
		Play(5);
		Do(Solution());
		Answer("Rate Game");
		Answer("Rate reward");
		Do("click Menu", "click MenuPlay", "level 5", "click Reset");
		Do(Solution());
		Answer("Like on Facebook");
		Assert.True(Saved.liked);
		Assert.Equal(25, Saved.undos);
	}
}
