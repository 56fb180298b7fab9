/*
 * Unit tests for single components, each built on a bare GameObject rather than the whole scene.
 * The constructor runs before every test, because xunit makes a new instance for each one, and it
 * resets the static FrameLoop and switches the FPS display off so that no scene objects or
 * settings carry over between tests.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MELRONIX.Colors;
using Newtonsoft.Json.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ComponentTests {
	public ComponentTests() {
		FrameLoop.Reset();
		UserConfig.ShowFPS = false;
	}

	[Fact]
	public void IapIdsJoinTheBundleIdAndSplitStoreIds() {
		var iap = new GameObject("IAP").AddComponent<IAPController>();
		iap.BundleId = "com.example.colors.garden";
		Assert.Equal("com.example.colors.garden.undos1", iap.GetFullIapId("undos1"));
		Assert.Equal("undos1", iap.GetItemIdFromFull("com.example.colors.garden.undos1"));
		// A store id joined with dashes gives the same item id as the dotted form.
		Assert.Equal("removeads", iap.GetItemIdFromFull("com-example-colors-garden-removeads"));
		// A null id gives an empty string, not null, in both directions.
		Assert.Equal(string.Empty, iap.GetFullIapId(null));
		Assert.Equal(string.Empty, iap.GetItemIdFromFull(null));
	}

	[Fact]
	public void PlayerDataRoundTripsThroughItsFile() {
		var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".data");
		// A file that does not exist loads as null instead of throwing.
		Assert.Null(PlayerData.loadPlayerData(path));
		var data = new PlayerData { undos = 7 };
		data.levelInfos["a"] = LevelInfo.SOLVED;
		data.levelInfos["b"] = LevelInfo.SKIPPED;
		data.levelSolutions["a"] = new List<Util.Tuple<int, int>> { new Util.Tuple<int, int>(3, 5) };
		PlayerData.savePlayerData(data, path);
		var back = PlayerData.loadPlayerData(path);
		// The file is deleted before the asserts, so a failing assert still leaves no file behind.
		File.Delete(path);
		Assert.Equal(7, back.undos);
		Assert.Equal(LevelInfo.SOLVED, back.levelInfos["a"]);
		Assert.Equal(LevelInfo.SKIPPED, back.levelInfos["b"]);
		var move = back.levelSolutions["a"].Single();
		Assert.Equal(3, move.first);
		Assert.Equal(5, move.second);
	}

	[Fact]
	public void ThreadSafeStoreCreatesOncePerKey() {
		int created = 0;
		var store = new ThreadSafeStore<string, string>(key => { created++; return key + "!"; });
		Assert.Equal("a!", store.Get("a"));
		Assert.Equal("a!", store.Get("a"));
		Assert.Equal("b!", store.Get("b"));
		// The factory runs once per distinct key: "a", "a", "b" makes 2 calls.
		Assert.Equal(2, created);
		Assert.Throws<ArgumentNullException>(() => new ThreadSafeStore<string, string>(null));
	}

	[Fact]
	public void HudFpsShowsTheRateAndTurnsOffWithoutText() {
		UserConfig.ShowFPS = true;
		var fps = new GameObject("FPS");
		var text = fps.AddComponent<Text>();
		fps.AddComponent<HUDFPS>();
		var bare = new GameObject("Bare").AddComponent<HUDFPS>();
		// Runs 0.6 seconds of frames, enough for HUDFPS to write a rate; the expected "60.00 FPS"
		// is the rate the frame loop gives.
		FrameLoop.Run(0.6f);
		Assert.Equal("60.00 FPS", text.text);
		// A HUDFPS with no Text beside it disables itself.
		Assert.False(bare.enabled);
	}

	[Fact]
	public void AnimationFinishedSetsItsTrigger() {
		var go = new GameObject("Anim");
		var animator = go.AddComponent<Animator>();
		// The AnimationEvent carries nothing; the effect is the "AnimationFinished" bool on the
		// Animator of the same GameObject.
		go.AddComponent<AnimationFinished>().SetAnimationFinishedTrigger(new AnimationEvent());
		Assert.True(animator.GetBool("AnimationFinished"));
	}
}
