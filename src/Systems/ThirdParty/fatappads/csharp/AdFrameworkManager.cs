/*
 * Keeps one persistent manager that feeds remote configuration to the ad interface and turns the
 * plugin's string callbacks into state the game can poll. Start links the named remote data set,
 * pushes its JSON once and pushes it again whenever that set is processed. A reward callback
 * stores an amount per currency, which GetLastReward hands out once, and clears the queued message
 * and the audio flag. Interstitials need the master manager's advert setting plus either the
 * block-ads page or a skip count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ElneRex;
using ElneRex.RemoteData;

/*
** 	(AdFramework Specific)
*/
public class AdFrameworkManager : MonoBehaviour
{	
	#region Proprties

    public string m_RemoteDataName = string.Empty;
	
	private cRemoteData   m_RemoteData = null;
	/// <summary>
	/// Pending reward per currency; a new reward for the same currency overwrites the old amount
	/// rather than adding to it.
	/// </summary>
	private IDictionary<string, int> m_Rewards = new Dictionary<string, int>();
	/// <summary>
	/// Last message from the reward-queued callback; it is set back to null when a reward-given
	/// callback gets past parsing.
	/// </summary>
	private string m_QueuedString = null;
	private bool m_AdHasAudio = false;

    /// <summary>
    /// Inspector-set interface; every forwarding method below dereferences it, so it must be
    /// assigned.
    /// </summary>
    public AdFrameworkInterface m_AdNetworkInterface = null;

	#endregion

    #region Singelton
    private static AdFrameworkManager m_Instance = null;

    /// <summary>
    /// The first instance survives scene loads; any later copy destroys its whole GameObject
    /// immediately, together with every other component on it.
    /// </summary>
    void Awake()
    {
        if (m_Instance == null)
        {
            m_Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }

    public static AdFrameworkManager GetInstance()
    {
        return m_Instance;
    }

    #endregion
	
	#region Setup
	
	/// <summary>
	/// Linking waits for Start so that it runs after the Awake calls in the scene.
	/// </summary>
	void Start()
	{
		LinkRemoteData ();
	}
	
	void TestFakeData()
	{
		m_AdNetworkInterface.SetNewData("{\"ads\":{\"locations\":[\"Startup\",\"Results\"],\"networks\":[\"fyber\",\"chartboost\"], \"premium\":[\"currency_gems\", \"currency_microfilms\"],\"nonpremium\":{\"exact_gems\":1234,\"exact_microfilms\":2}, \"adsstart\":0,\"adstimer\":10,\"noadspaid\":1}}");
	}
	#endregion

	#region Internal Functions
	
	void SetupReward(string currency, int amount)
	{
		m_Rewards [currency] = amount;
	}
	
	/// <summary>
	/// Reads and removes the pending amount, so a second call for the same currency returns 0 until
	/// another reward arrives; an unknown currency also returns 0.
	/// </summary>
	public int GetLastReward(string currency)
	{
		int amount = 0;
		m_Rewards.TryGetValue (currency, out amount);
		m_Rewards.Remove (currency);
		return amount;
	}
	
    /// <summary>
    /// Needs a non-empty m_RemoteDataName and a remote data manager. If either is missing, or no
    /// set has that name, no handler is registered and this path never sends data to the plugin.
    /// </summary>
    void LinkRemoteData()
    {
        if (m_RemoteDataName.Length > 0 && ElneRex.RemoteData.cRemoteDataManager.GetInstance() != null)
        {
            m_RemoteData = ElneRex.RemoteData.cRemoteDataManager.GetInstance().GetRemoteDataSetWithName(m_RemoteDataName);
        }

        if (m_RemoteData != null)
        {
            Debug.Log("Registering for remote data callback");

            // The event is static and raised for any data set, so OnRemoteDataProcessed checks the
            // set's name.
            ElneRex.RemoteData.cRemoteData.OnRemoteDataProcessed += OnRemoteDataProcessed;

            // Process the data we have downloaded (which may have been unchanged)
            UpdateAdFrameworkWithNewData();
        }
    }

    /// <summary>
    /// Reacts only when crcName equals m_RemoteDataName, compared case-sensitively.
    /// </summary>
    public void OnRemoteDataProcessed(cRemoteData remoteData, string crcName)
    {
        if (string.Compare(crcName, m_RemoteDataName) == 0)
        {
            Debug.Log("Received callback as remote data has been processed - update the adFramework!");

            UpdateAdFrameworkWithNewData();
        }
    }

	/// <summary>
	/// Sends the whole JSON of the linked set on every update.
	/// </summary>
	void UpdateAdFrameworkWithNewData ()
	{
		if (m_RemoteData != null) 
		{
            m_AdNetworkInterface.SetNewData (m_RemoteData.GetJsonString());		
		}
	}

	
	/// <summary>
	/// Stores the message as it is; GetQueuedString returns it until a reward is parsed.
	/// </summary>
	public void RewardQueuedCallBack(string message)
	{
		m_QueuedString = message;
	}
	
	/// <summary>
	/// Takes the currency from between the first two double quotes and the amount from between the
	/// first colon and the first closing brace.
	/// </summary>
	public void RewardGivenCallBack(string message)
	{	
		Debug.Log ("AdFramework - reward given callback - message: " + message);

		// meant to be {"currency_xyz:2"}
		int currencyIndexStart = message.IndexOf ("\"");
		// For {"currency_xyz":2} the quotes are at 1 and 14, so currencyIndexEnd is 13 and
		// Substring(2, 12) yields currency_xyz.
		int currencyIndexEnd = (message.IndexOf ("\"", currencyIndexStart + 1) - currencyIndexStart);
		
		string currencyString = string.Empty;
		
		try 
		{
			// With no quote, both IndexOf calls return -1, the length becomes -1 and Substring
			// throws. The early return then leaves the queued string and the audio flag untouched.
			currencyString = message.Substring(currencyIndexStart + 1, currencyIndexEnd - 1);
		} 
		catch 
		{
			Debug.LogWarning ("AdFramework - parsing currency string - substring failed.");
			return;
		}
		
		// Same example: the colon is at 15 and the brace at 17, so Substring(16, 1) gives the text
		// 2.
		int amountIndexStart = message.IndexOf (":");
		int amountIndexEnd = message.IndexOf ("}") - amountIndexStart;
		
		string amountString = string.Empty;
		
		try 
		{
			amountString = message.Substring (amountIndexStart + 1, amountIndexEnd - 1);
		}
		catch 
		{
			Debug.LogWarning ("AdFramework - parsing amount string - substring failed.");
			return;
		}

		
		double result = 0.0;
		
		// The amount is parsed as a double and cast to int, which truncates toward zero, so 2.9 is
		// stored as 2.
		if (System.Double.TryParse (amountString, out result)) 
		{
			Debug.Log ("AdFramework - reward - currency = " + currencyString + " amount = " + amountString);
			
			SetupReward(currencyString, (int)result);
		} 
		else 
		{
			Debug.LogWarning ("AdFramework - parsing reward string - amount not a double.");
		}
		
		// Also reached when the amount fails to parse, so a bad amount still clears the queued
		// string and the audio flag.
		m_QueuedString = null;
		m_AdHasAudio = false;
	}
	
	/// <summary>
	/// Only the exact string "1" sets the flag; any other message, including "true", clears it.
	/// </summary>
	public void AdvertHasAudioCallBack(string message)
	{
		m_AdHasAudio = (message == "1");
	}
	
	public bool DoesAdvertHaveAudio()
	{
		return m_AdHasAudio;
	}
	
	public string GetQueuedString()
	{
		return m_QueuedString;
	}

	public bool CanShowInterstitial(string location)
	{
		return m_AdNetworkInterface.CanShowInterstitial (location);
	}

	/// <summary>
	/// Returns false without calling the plugin unless the master manager currently allows adverts.
	/// The SHOW_ADS page must also have been shown at least once, or the location must have a
	/// non-zero skip count.
	/// </summary>
	public bool ShowInterstitial(string location)
	{
		// Have the adverts been disabled until a future date.
		if (cMasterManager.GetInstance ().ShouldShowAdverts ())
		{
			// Ensure that the block ads popup has been shown first.
			if(cMasterManager.GetInstance().m_UIMAnager.GetPageShownCount(cPage.ePage.SHOW_ADS) >= 1 || AdFrameworkInterface.GetInstance().GetInterstitialSkipCount(location) != 0)
			{
				Debug.Log ("AdFramework - Show Interstitial started");
				return m_AdNetworkInterface.ShowInterstitial (location);
			}
			else
			{
				Debug.Log ("AdFramework - Show Interstitial failed - block ads popup not shown yet");
			}
		}
		else
		{
			Debug.Log ("AdFramework - Show Interstitial failed - interstitials currently blocked");
		}

		return false;
	}
	
	public bool ShowRewardedVideo(string location, string strCurrency)
	{
		return m_AdNetworkInterface.ShowRewardedVideo (location, strCurrency);
	}
	
	public bool CanShowRewardedVideo(string location)
	{
		return m_AdNetworkInterface.CanShowRewardedVideo (location);
	}
	
	public bool IsActive()
	{
		return m_AdNetworkInterface.IsActive ();
	}
	
	/// <summary>
	/// Always reports a payment value of 1.
	/// </summary>
	public void SetPaymentMade()
	{
		m_AdNetworkInterface.SetPaymentMade (1);
	}
	
	#endregion
}
