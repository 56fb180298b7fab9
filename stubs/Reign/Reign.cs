// Stand-in for the Reign plug-in's platform services: banner and interstitial ads, in-app purchase,
// the native message box and the store page. A plain stand-in with no network and no store: every
// answer comes on a later frame, never inside the call. Purchases answer unpaid and restore nothing,
// unless a test's own call marks an item paid (InAppPurchaseAPI.Paid); the example never does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Reign {
	public enum AdAPIs { MillennialMediaAdvertising, AdMob }
	public enum AdGravity { Bottom }
	public enum WP8_AdMob_AdSize { _320x50 }
	public enum iOS_AdMob_AdSize { _320x50 }
	public enum Android_AdMob_AdSize { _320x50 }
	public enum AdEvents { Ready, FailedToReceive, Clicked }

	public class AdDesc {
		public bool Testing;
		public bool Visible;
		public Action<AdEvents, string> EventCallback;
		public AdAPIs Editor_AdAPI, WP8_AdAPI, BB10_AdAPI, iOS_AdAPI, Android_AdAPI;
		public AdGravity Editor_AdGravity, Editor_MillennialMediaAdvertising_AdGravity, WP8_AdMob_AdGravity,
			BB10_MillennialMediaAdvertising_AdGravity, iOS_AdMob_AdGravity, Android_AdMob_AdGravity;
		public int Editor_AdWidth, Editor_AdHeight;
		public float Editor_GuiAdScale, BB10_GuiAdScale;
		public string Editor_MillennialMediaAdvertising_APID, WP8_AdMob_UnitID, BB10_MillennialMediaAdvertising_APID,
			iOS_AdMob_UnitID, Android_AdMob_UnitID;
		public WP8_AdMob_AdSize WP8_AdMob_AdSize;
		public iOS_AdMob_AdSize iOS_AdMob_AdSize;
		public Android_AdMob_AdSize Android_AdMob_AdSize;
	}

	/** A banner: it shows while Visible; Refresh loads a new one and reports it Ready. **/
	public class Ad {
		internal AdDesc desc;
		public bool Visible { get; set; }

		public void Refresh() {
			FrameLoop.Later(() => desc.EventCallback(AdEvents.Ready, "refreshed"));
		}
	}

	public static class AdManager {
		public static Ad CreateAd(AdDesc desc, Action<bool> createdCallback) {
			FrameLoop.Later(() => createdCallback(true));
			return new Ad { desc = desc, Visible = desc.Visible };
		}
	}

	public enum InterstitialAdAPIs { AdMob }
	public enum InterstitialAdEvents { Cached, Shown, Destroyed, FailedToReceive }

	public class InterstitialAdDesc {
		public InterstitialAdAPIs WP8_AdAPI, iOS_AdAPI, Android_AdAPI;
		public string WP8_AdMob_UnitID, iOS_AdMob_UnitID, Android_AdMob_UnitID;
		public bool Testing;
		public Action<InterstitialAdEvents, string> EventCallback;
	}

	/** A full-screen ad: Cache loads it, Show prints it; with no one to close it, it closes on the
	 * frame after it is shown. **/
	public class InterstitialAd {
		internal InterstitialAdDesc desc;

		void send(InterstitialAdEvents adEvent, Action then = null) {
			FrameLoop.Later(() => {
				desc.EventCallback(adEvent, adEvent.ToString());
				if (then != null) {
					then();
				}
			});
		}

		public void Cache() {
			send(InterstitialAdEvents.Cached);
		}

		public void Show() {
			Console.WriteLine("[interstitial ad shown]");
			send(InterstitialAdEvents.Shown, () => send(InterstitialAdEvents.Destroyed));
		}
	}

	public static class InterstitialAdManager {
		public static InterstitialAd CreateAd(InterstitialAdDesc desc, Action<bool> createdCallback) {
			FrameLoop.Later(() => createdCallback(true));
			return new InterstitialAd { desc = desc };
		}
	}

	public enum InAppPurchaseTypes { NonConsumable, Consumable }
	public enum InAppPurchaseAPIs { MicrosoftStore, BlackBerryWorld, AppleStore, GooglePlay }

	public class InAppPurchaseID {
		public string ID;
		public decimal Price;
		public string CurrencySymbol;
		public InAppPurchaseTypes Type;

		public InAppPurchaseID(string id, decimal price, string currencySymbol, InAppPurchaseTypes type) {
			ID = id;
			Price = price;
			CurrencySymbol = currencySymbol;
			Type = type;
		}
	}

	public class InAppPurchaseInfo {
		public string ID;
	}

	public class InAppPurchaseDesc {
		public bool Testing;
		public InAppPurchaseID[] Editor_InAppIDs, Win8_MicrosoftStore_InAppIDs, WP8_MicrosoftStore_InAppIDs,
			BB10_BlackBerryWorld_InAppIDs, iOS_AppleStore_InAppIDs, Android_GooglePlay_InAppIDs, Android_Amazon_InAppIDs;
		public InAppPurchaseAPIs Win8_InAppPurchaseAPI, WP8_InAppPurchaseAPI, BB10_InAppPurchaseAPI,
			iOS_InAppPurchaseAPI, Android_InAppPurchaseAPI;
		public string iOS_AppleStore_SharedSecretKey, Android_GooglePlay_Base64Key;
	}

	/** The store for the products Init was given. **/
	public class InAppPurchaseAPI {
		/** For a test's own use only: the items (by full id) the store has charged for. Like a store
		 * account it outlives restarts of the game; a consumable's mark is used up by one purchase. **/
		public static readonly HashSet<string> Paid = new HashSet<string>();
		internal InAppPurchaseID[] products;

		public void Buy(string inAppID, Action<string, bool> purchasedCallback) {
			bool succeeded = Paid.Contains(inAppID);
			Console.WriteLine("[store] buy " + inAppID + ": " + (succeeded ? "paid" : "not paid"));
			if (products.Any(p => p.ID == inAppID && p.Type == InAppPurchaseTypes.Consumable)) {
				Paid.Remove(inAppID);
			}
			FrameLoop.Later(() => purchasedCallback(inAppID, succeeded));
		}

		/** Hands back each paid non-consumable. **/
		public void Restore(Action<string, bool> restoreCallback) {
			foreach (var product in products.Where(p => p.Type == InAppPurchaseTypes.NonConsumable && Paid.Contains(p.ID))) {
				FrameLoop.Later(() => restoreCallback(product.ID, true));
			}
		}

		public void GetProductInfo(Action<InAppPurchaseInfo[], bool> productInfoCallback) {
			var infos = products.Select(p => new InAppPurchaseInfo { ID = p.ID }).ToArray();
			FrameLoop.Later(() => productInfoCallback(infos, true));
		}
	}

	public static class InAppPurchaseManager {
		public static InAppPurchaseAPI MainInAppAPI { get; private set; }

		public static void Init(InAppPurchaseDesc desc, Action<bool> createdCallback) {
			MainInAppAPI = new InAppPurchaseAPI { products = desc.Editor_InAppIDs };
			FrameLoop.Later(() => createdCallback(true));
		}
	}

	public enum MessageBoxTypes { Ok, OkCancel }
	public enum MessageBoxResult { Ok, Cancel }

	/** Prints each box and keeps it, with its callback, until the host answers it. **/
	public static class MessageBoxManager {
		class Box {
			public string title;
			public string message;
			public Action<MessageBoxResult> callback;
		}

		static List<Box> open = new List<Box>();

		static MessageBoxManager() {
			FrameLoop.Cleared += () => open.Clear();
		}

		public static void Show(string title, string message) {
			Show(title, message, MessageBoxTypes.Ok, null);
		}

		public static void Show(string title, string message, MessageBoxTypes type, Action<MessageBoxResult> callback) {
			Console.WriteLine("[message box] " + title + ": " + message + (type == MessageBoxTypes.OkCancel ? " [Ok] [Cancel]" : " [Ok]"));
			open.Add(new Box { title = title, message = message, callback = callback });
		}

		/** For the host: the box on top as "title: message", or null when none is open. **/
		public static string Current {
			get { return open.Count == 0 ? null : open.Last().title + ": " + open.Last().message; }
		}

		/** For the host: the user's answer to the box on top. **/
		public static void Answer(MessageBoxResult result) {
			var box = open.Last();
			open.Remove(box);
			if (box.callback != null) {
				box.callback(result);
			}
		}
	}

	public class MarketingDesc {
		public string Android_GooglePlay_BundleID;
	}

	public static class MarketingManager {
		/** Prints which store page would open for a review. **/
		public static void OpenStoreForReview(MarketingDesc desc) {
			Console.WriteLine("[store page] Google Play review page of " + desc.Android_GooglePlay_BundleID);
		}
	}
}
