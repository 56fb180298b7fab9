using UnityEngine;
using Reign;

public class IAPController : UnitySingletonPersistent<IAPController>
{
	/// <summary>
	/// Static, so the state is shared by every instance of the singleton.
	/// </summary>
	static bool initialized = false;
	
	public delegate void PurchasedItemCallback(string itemId);
	public event PurchasedItemCallback OnPurchaseItemSuccess;
	public event PurchasedItemCallback OnPurchaseItemFailed;

	public delegate void RestoreItemCallback(string itemId);
	public event RestoreItemCallback OnRestoreItemSuccess;
	public event RestoreItemCallback OnRestoreItemFailed;

	public delegate void ProductInfoCallback(InAppPurchaseInfo[] productInfos);
	public event ProductInfoCallback OnProductInfoSuccess;
	public event ProductInfoCallback OnProductInfoFailed;

	public delegate void InitializeCallback();
	public event InitializeCallback OnInitializeSuccess;
	
	/// <summary>
	/// Only gates the init success message; other logging follows UserConfig.LOG_IAP.
	/// </summary>
	public bool log = false;

	#region Public API
	public void PurchaseItem(string itemId)
	{
		string completeItemId = GetFullIapId(itemId);

		if (UserConfig.LOG_IAP)
		{
			Debug.Log("PurchaseItem: itemId:" + itemId + " resulting completeItemId:" + completeItemId);
		}
		// the user wants to buy an in-app item...

		// ...if the API is initialized...
		if (initialized == true)
		{	// ...start the buy process with a delegate that is called when the process finishes
			InAppPurchaseManager.MainInAppAPI.Buy(completeItemId, buyAppCallback);
		}
		else
		{
			Debug.LogError("IAPController.PurchaseItem: not initialized yet. Call initialize first.");
		}
	}

	public void GetProductInfo()
	{
		if (initialized == true)
		{
			// ...start the get product info process with a delegate that is called when the process finishes
			InAppPurchaseManager.MainInAppAPI.GetProductInfo(productInfoCallback);
		}
		else
		{
			Debug.LogError("IAPController.GetProductInfo: not initialized yet. Call initialize first.");
		}
	}

	public string BundleId { get; set; }
	public bool UseSandbox { get; set; }

	#endregion

	#region Private Helpers

	public string GetFullIapId(string item)
	{
		if(item == null)
		{
			Debug.Log("GetFullIapId item is null.");
			// Null input yields an empty string, which is then used as the store id.
			item = string.Empty;
			return item;
		}

		// BundleId must be set before use; CompareTo on a null BundleId throws here.
		if(BundleId.CompareTo(string.Empty) == 0)
		{
			Debug.LogError("Warning: BundleId is empty!");
		}

		// Here we are stitching the bundleID with just the item name.
		var fullId = BundleId + "." + item;

		return fullId;
	}

	public string GetItemIdFromFull(string fullId)
	{
		if(fullId == null)
		{
			Debug.Log("GetItemIdFromFull fullId is null.");
			fullId = string.Empty;
			return fullId;
		}

		if(BundleId.CompareTo(string.Empty) == 0)
		{
			Debug.LogError("Warning: BundleId is empty!");
		}

		string coreItemName = string.Empty;
		// Some stores send back ids that use '-' instead of '.',
		// so let's turn '-' into '.'
		fullId = fullId.Replace("-", ".");
		// Only the last segment is kept: with BundleId "a.b", "a.b.gems" and "a-b-gems" both give
		// "gems", so item names must not contain '.' or '-'.
		var splitStrings = fullId.Split('.');
		coreItemName = splitStrings[splitStrings.Length-1];

		return coreItemName;
	}
	#endregion

	#region Reign Callbacks

	/// <summary>
	/// This method initializes our In-App APIs for all supported platforms.
	/// </summary>
	public void Initialize(InAppPurchaseID[] items)
	{
		// access the Reign InAppPurchase API
		InAppPurchaseManager.Init (
			new InAppPurchaseDesc
			{   // set this flag to true if testing: false for submission
				Testing = UseSandbox,
				// set the editor
				Editor_InAppIDs = items,
				
				// Windows Store settings
				Win8_InAppPurchaseAPI = InAppPurchaseAPIs.MicrosoftStore,
				Win8_MicrosoftStore_InAppIDs = items,
				
				// Windows Phone settings
				WP8_InAppPurchaseAPI = InAppPurchaseAPIs.MicrosoftStore,
				WP8_MicrosoftStore_InAppIDs = items,

				// Blackberry 10 settings
				BB10_InAppPurchaseAPI = InAppPurchaseAPIs.BlackBerryWorld,
				BB10_BlackBerryWorld_InAppIDs = items,
				
				// iOS settings
				iOS_InAppPurchaseAPI = InAppPurchaseAPIs.AppleStore,
				iOS_AppleStore_InAppIDs = items,
				iOS_AppleStore_SharedSecretKey = string.Empty,
				
				// Android settings
				Android_InAppPurchaseAPI = InAppPurchaseAPIs.GooglePlay,
				Android_GooglePlay_InAppIDs = items,
				Android_GooglePlay_Base64Key = "YOUR_GOOGLE_PLAY_BASE64_PUBLIC_KEY",
				Android_Amazon_InAppIDs = items
			},
			// this function is the initialization callback that gets notified when the
			// In-App Purchase/IAP code is ready
			createdCallback);
		
		// Set before the asynchronous init reports back, so PurchaseItem and GetProductInfo
		// proceed until createdCallback records the real outcome.
		initialized = true;
	}

	// this method is called when the In-App API has been initialized/failed to initialize
	void createdCallback(bool succeeded)
	{
		// Overwrites the optimistic flag set in Initialize, so a failed init blocks later purchase
		// and product-info calls.
		initialized = succeeded;

		// Initialization succeeded.
		if (succeeded)
		{
			if(log)
			{
				Debug.Log("IAPController: initialization success.");
			}
			if(OnInitializeSuccess != null)
			{
				OnInitializeSuccess();
			}

			// Restore runs automatically after every successful init, so OnRestoreItem subscribers
			// must be attached before Initialize is called.
			InAppPurchaseManager.MainInAppAPI.Restore(restoreAppsCallback);
		}
		else
		{
			Debug.LogError("IAPController: initialization failed.");
		}
	}

	void productInfoCallback(InAppPurchaseInfo[] priceInfos, bool succeeded)
	{
		// handle the callback, if the request succeeded...
		if (succeeded == true)
		{
			if(OnProductInfoSuccess != null)
			{
				OnProductInfoSuccess(priceInfos);
			}
		}
		else
		{
			if(OnProductInfoFailed != null)
			{
				// Failure still passes the array the store returned, which may be incomplete.
				OnProductInfoFailed(priceInfos);
			}
		}
	}

	// this method is the code that is called when the blocking purchase operation ends
	void buyAppCallback(string inAppID, bool succeeded)
	{
		// Subscribers receive the short item name, not the full store id.
		string itemId = GetItemIdFromFull(inAppID);

		if (succeeded == true)
		{
			if(OnPurchaseItemSuccess != null)
			{
				OnPurchaseItemSuccess(itemId);
			}
		}
		else
		{
			if(OnPurchaseItemFailed != null)
			{
				OnPurchaseItemFailed(itemId);
			}
		}
	}

	void restoreAppsCallback(string inAppID, bool succeeded)
	{
		string itemId = GetItemIdFromFull(inAppID);
		if(UserConfig.LOG_IAP)
		{
			Debug.Log("IAPController.restoreAppsCallback:" + itemId + " success: " + succeeded);
		}

		// handle the restore process succeeding...
		if (succeeded == true)
		{
			if(OnRestoreItemSuccess != null)
			{
				OnRestoreItemSuccess(itemId);
			}
		}
		else
		{
			if(OnRestoreItemFailed != null)
			{
				OnRestoreItemFailed(itemId);
			}
		}
	}
	#endregion
}
