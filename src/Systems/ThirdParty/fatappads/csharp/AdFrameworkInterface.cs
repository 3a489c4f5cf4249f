/*
 * Wraps a native ad plugin: each public method forwards its arguments to a matching extern entry
 * point and returns the plugin's answer unchanged. The first instance to wake becomes the shared
 * one, starts the RalsaTro client and initialises the plugin with this object's name, the Google
 * JSON and the RalsaTro unique ID. It then hands over the names of the callback object and its
 * methods; any later instance destroys its own GameObject. Pause and quit events are relayed so
 * the plugin and the RalsaTro client follow the app's lifecycle.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using ElneRex;

/*
** (AdFramework Specific)
*/
public class AdFrameworkInterface : MonoBehaviour
{
	#region AdFramework Specific
	/// <summary>
	/// Library name that every DllImport below binds to; each extern is resolved when it is first
	/// called, so a library that cannot be loaded only fails at that first use.
	/// </summary>
	private const string FRAMEWORK_DLL = "fatappads-unityplugin";
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_init(string gameObjectName, string json, string uuid);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void	_AdFramework_drainMessageQueue();
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void	_AdFramework_kill();
	
	/// <summary>
	/// Receives the callback object name and four method names as plain strings, so they must match
	/// the target object's and methods' names exactly.
	/// </summary>
	[DllImport (FRAMEWORK_DLL)]
	private static extern void	_AdFramework_setRewardCallbacks(string callbackClass, 
																string callbackRewardQueuedFunction,
																string callbackRewardFunction,
																string callbackPurchaseFunction,
                                                                string callbackAdHasAudioFunction);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_setNewData(string strData);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_showOfferWall(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_canShowOfferWall(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_showInterstitial(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_canShowInterstitial(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_showRewardedVideo(string pszLocation, string pszCurrency);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_canShowRewardedVideo(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_enableVideoLogMessages(bool bEnable);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_enableOfferWallVCSCheck(bool bEnable, float fSetTickTimer);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getInterstitialAvailableTime(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getRewardedVideoAvailableTime(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getInterstitialsRemaining(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getRewardedVideosRemaining(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getRewardForNonPremiumCurrency(string pszCurrency);
	
	/// <summary>
	/// Returns a pointer to native text rather than a managed string; GetRewardCurrencyForLocation
	/// does the conversion.
	/// </summary>
	[DllImport (FRAMEWORK_DLL)]
	private static extern System.IntPtr _AdFramework_getRewardCurrencyForLocation(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getRewardValueForLocation(string pszLocation);

	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_setBannerTransitionTimes(float showDuration, float hideDuration);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_showAdBanner(string pszLocation);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_hideAdBanner();
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_setDeviceOrientation(bool bPortrait);
	
	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_isActive();
		
	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_paymentMade(int nValue);	

    [DllImport (FRAMEWORK_DLL)]
    private static extern void _AdFramework_iap_ad_playBillingResolution(int billingResponseCode);

    [DllImport (FRAMEWORK_DLL)]
    private static extern void _AdFramework_iap_ad_otherResolution(int resolution);

	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_setInterstitialBlockTime(int nSeconds);

	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getInterstitialBlockTime();

	[DllImport (FRAMEWORK_DLL)]
	private static extern bool _AdFramework_getInterstitialPaymentBlock();

	[DllImport (FRAMEWORK_DLL)]
	private static extern int _AdFramework_getInterstitialSkipCount(string pszLocation);

	[DllImport (FRAMEWORK_DLL)]
	private static extern void _AdFramework_resetInterstitialShownCounter(string pszLocation, bool bUseRemoteOffset);
    #endregion
	
	/*
	(AdFramework Specific)
	**	Public Functions
	*/
	#region AdFramework Public Functions
	
	public string m_IOS_InitialiserJSON 	= "{}";
	/// <summary>
	/// Inspector-set JSON for the plugin's initialiser; the default "{}" is an empty JSON object.
	/// </summary>
	public string m_Google_InitialiserJSON 	= "{}";
	public string m_Amazon_InitialiserJSON 	= "{}";
	
	/// <summary>
	/// Name of the object for the plugin to call back on, plus the method names for reward queued,
	/// reward given, purchase and has-audio events. All default to empty and are sent only once, in
	/// Awake, so changing them afterwards has no effect.
	/// </summary>
	public string m_RewardCallbackObject		= string.Empty;
	public string m_RewardQueuedFunction  		= string.Empty;
	public string m_RewardGivenFunction  	    = string.Empty;
	public string m_AdvertPurchaseFunction 	    = string.Empty;
	public string m_AdvertHasAudioFunction      = string.Empty;
	
	/// <summary>
	/// Set by the first Awake; until then GetInstance returns null.
	/// </summary>
	static AdFrameworkInterface ms_Instance = null;
	void Awake()
	{
		if (ms_Instance == null) 
		{
			// Wakes the RalsaTro client before its unique ID is read and before the plugin is
			// initialised.
			RalsaTroTrunkInterface.clientAwake();
			
			ms_Instance = this;
			
			string	json;
			string	ralsaTroUUID = RalsaTro.GetUniqueID();
			
			// The Google initialiser JSON is the one passed to init. The reward callbacks are
			// registered only after init has been called.
			json = m_Google_InitialiserJSON;
			
			// Initialse the Ad Framework 
			_AdFramework_init(gameObject.name, json, ralsaTroUUID);

			// Pass along the names for the call back functions
			_AdFramework_setRewardCallbacks(m_RewardCallbackObject, m_RewardQueuedFunction, m_RewardGivenFunction, m_AdvertPurchaseFunction, m_AdvertHasAudioFunction);
		}
		else
		{
			// A second interface destroys its whole GameObject at once, so only the first instance
			// talks to the plugin; because the copy is gone, its OnApplicationQuit never runs.
			DestroyImmediate(this.gameObject);
		}
	}
	
	// Update RalsaTro State		
	public void OnApplicationPause(bool pauseStatus) 
	{
		// Relays pause and resume to the RalsaTro client; the ad plugin itself is not called here.
		RalsaTroTrunkInterface.clientPause(pauseStatus);
	}
	
	/// <summary>
	/// On quit, shuts the ad plugin down first and then destroys the RalsaTro client.
	/// </summary>
	public void OnApplicationQuit()
	{
		_AdFramework_kill();
		
		RalsaTroTrunkInterface.clientDestroy();
	}
	
	// Access to single interface instance
	public static AdFrameworkInterface GetInstance()
	{
		return ms_Instance;
	}
	
	/// <summary>
	/// Private, with a single string parameter, which is the shape of a Unity message target. It
	/// asks the plugin to drain its message queue and ignores the parameter.
	/// </summary>
	void DrainMessageQueue(string param)
	{
		_AdFramework_drainMessageQueue();
	}		
	
	/// <summary>
	/// Passes a configuration string straight to the plugin; AdFrameworkManager sends the remote
	/// data set's JSON through here.
	/// </summary>
	public void SetNewData(string strData)
	{
		_AdFramework_setNewData(strData);
	}
	
	/// <summary>
	/// Each Show method returns the plugin's own result flag. Nothing here checks the matching
	/// CanShow query first.
	/// </summary>
	public bool ShowOfferWall(string strLocation)
	{
		return _AdFramework_showOfferWall(strLocation);
	}
	
	public bool ShowRewardedVideo(string strLocation, string strCurrency)
	{
		return _AdFramework_showRewardedVideo(strLocation, strCurrency);
	}
	
	public bool ShowInterstitial(string strLocation)
	{
		return _AdFramework_showInterstitial(strLocation);
	}
	
	/// <summary>
	/// The CanShow queries take the same location string as the Show calls and only report
	/// availability.
	/// </summary>
	public bool CanShowOfferWall(string strLocation)
	{
		return _AdFramework_canShowOfferWall(strLocation);
	}
	
	public bool CanShowRewardedVideo(string strLocation)
	{
		return _AdFramework_canShowRewardedVideo(strLocation);
	}
	
	public bool CanShowInterstitial(string strLocation)
	{
		return _AdFramework_canShowInterstitial(strLocation);
	}
	
	public void EnableVideoLogMessages(bool bEnable)
	{
		_AdFramework_enableVideoLogMessages(bEnable);
	}

	public void EnableOfferWallVCSCheck(bool bEnable, float fSetTickTimer)
	{
		_AdFramework_enableOfferWallVCSCheck(bEnable, fSetTickTimer);
	}
	
	/// <summary>
	/// The time and count queries return the plugin's int unchanged; no unit or limit is applied on
	/// this side.
	/// </summary>
	public int GetInterstitialAvailableTime(string strLocation)
	{
		return _AdFramework_getInterstitialAvailableTime(strLocation);
	}
	
	public int GetRewardedVideoAvailableTime(string strLocation)
	{
		return _AdFramework_getRewardedVideoAvailableTime(strLocation);
	}
	
	public int GetInterstitialsRemaining(string strLocation)
	{
		return _AdFramework_getInterstitialsRemaining(strLocation);
    }
	
	public int GetRewardedVideosRemaining(string strLocation)
	{
		return _AdFramework_getRewardedVideosRemaining(strLocation);
	}
	
	public int GetRewardForNonPremiumCurrency(string strCurrency)
	{
    	return _AdFramework_getRewardForNonPremiumCurrency(strCurrency);
	}

	/// <summary>
	/// Marshal.PtrToStringAnsi copies the native ANSI text into a new managed string; the native
	/// pointer is not released here.
	/// </summary>
	public string GetRewardCurrencyForLocation(string pszLocation)
	{
		string pszCurrency = "Unknown";

		pszCurrency = Marshal.PtrToStringAnsi (_AdFramework_getRewardCurrencyForLocation (pszLocation));
		
		return pszCurrency;
	}
	
	public int GetRewardValueForLocation(string pszLocation)
	{
		return _AdFramework_getRewardValueForLocation(pszLocation);
	}
	
	/// <summary>
	/// Banner transition durations are passed through as given, with no clamping.
	/// </summary>
	public void SetAdBannerTransitionTimes(float transitionInTime, float transitionOutTime)
	{
		_AdFramework_setBannerTransitionTimes(transitionInTime, transitionOutTime);
	}
	
	public bool ShowBanner(string strLocation)
	{
		return _AdFramework_showAdBanner(strLocation);
	}
	
	public void HideBanner()
	{
		_AdFramework_hideAdBanner();
	}
	
	public void SetDeviceOrientation(bool bPortrait)
	{
		_AdFramework_setDeviceOrientation(bPortrait);
	}
	
	public bool IsActive()
	{
		return _AdFramework_isActive();
	}
	
	/// <summary>
	/// Reports a payment value to the plugin; AdFrameworkManager always passes 1.
	/// </summary>
	public void SetPaymentMade(int nValue)
	{
		_AdFramework_paymentMade(nValue);
	}
	
    /// <summary>
    /// Both billing resolution methods forward raw int codes without interpreting them.
    /// </summary>
    public void SetPlayBillingResolution(int billingResponseCode)
    {
        _AdFramework_iap_ad_playBillingResolution(billingResponseCode);
    }


    public void SetOtherBillingResolution(int resolution)
    {
        _AdFramework_iap_ad_otherResolution(resolution);
    }


	
	/// <summary>
	/// Sets the interstitial block period in seconds; GetInterstitialBlockTime and
	/// GetInterstitialPaymentBlock are plain queries of the plugin's state.
	/// </summary>
	public void SetInterstitialBlockTime(int nSeconds)
	{
		_AdFramework_setInterstitialBlockTime(nSeconds);
    }
	
	public int GetInterstitialBlockTime()
	{
		return _AdFramework_getInterstitialBlockTime();
    }
	
	public bool GetInterstitialPaymentBlock()
	{
		return _AdFramework_getInterstitialPaymentBlock();
	}
	
	/// <summary>
	/// AdFrameworkManager.ShowInterstitial uses a non-zero skip count to allow an interstitial
	/// before the block-ads page has been shown.
	/// </summary>
	public int GetInterstitialSkipCount(string strLocation)
	{
		return _AdFramework_getInterstitialSkipCount(strLocation);
	}
	
	/// <summary>
	/// Forwards bUseRemoteOffset unchanged; this side keeps no counter of its own.
	/// </summary>
	public void ResetInterstitialShownCounter(string strLocation, bool bUseRemoteOffset)
	{
		_AdFramework_resetInterstitialShownCounter(strLocation, bUseRemoteOffset);
	}
	
	#endregion
}
