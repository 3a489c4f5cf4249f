/*
 * Bridges game analytics events to a native plugin. Awake starts the RalsaTro client, initialises
 * the plugin with the m_ANDROID_ production IDs and only then marks the interface as ready. Each
 * log method checks that flag, and an event that arrives earlier is logged as an error instead of
 * being sent. Every event goes out as its name plus a string array and that array's length. There
 * are generic entry points, Flurry-specific ones and a Countly one that also carries a count and a
 * sum.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class AnalyticsInterface : MonoBehaviour
{
    #region DLL Setup 
    private const string FRAMEWORK_DLL = "fatappanalytics-unityplugin";
    [DllImport(FRAMEWORK_DLL)]
    private static extern void _Analytics_init(string flurry_appID, string countly_server, string countly_appID);

	/// <summary>
	/// nArgs carries the length separately because a marshalled string array reaches native code as
	/// a plain pointer; [In] marshals the array in one direction only, into the plugin.
	/// </summary>
	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEvent (int nArgs, string eventName, [In]string[] args);

	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEventBegin (int nArgs, string eventName, [In]string[] args);

	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEventEnd (int nArgs, string eventName, [In]string[] args);

	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEventFlurry (int nArgs, string eventName, [In]string[] args);
	
	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEventFlurryBegin (int nArgs, string eventName, [In]string[] args);
	
	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEventFlurryEnd (int nArgs, string eventName, [In]string[] args);

	/// <summary>
	/// The Countly entry point adds a count and a sum before the argument array.
	/// </summary>
	[DllImport(FRAMEWORK_DLL)]
	private static extern void _Analytics_logEventCountly (int nArgs, string eventName, int nCount, double dSum, [In]string[] args);

	#endregion 

	#region PublicInterface

	public string m_IOS_Dev_FlurryAppID		        = string.Empty;
    public string m_IOS_Dev_CountlyServer           = string.Empty; 
    public string m_IOS_Dev_CountlyAppKey	        = string.Empty;
	public string m_ANDROID_Dev_FlurryAppID	        = string.Empty;
    public string m_ANDROID_Dev_CountlyServer       = string.Empty; 
    public string m_ANDROID_Dev_CountlyAppKey       = string.Empty;		
	public string m_IOS_FlurryAppID  		        = string.Empty;
    public string m_IOS_CountlyServer               = string.Empty;
	public string m_IOS_CountlyAppKey				= string.Empty;
    public string m_ANDROID_FlurryAppID		        = string.Empty;
    public string m_ANDROID_CountlyServer           = string.Empty;     
    public string m_ANDROID_CountlyAppKey		    = string.Empty;		

	/// <summary>
	/// Becomes true only after _Analytics_init has returned; it is protected so subclasses can read
	/// it.
	/// </summary>
	protected bool m_Initialised			= false;
	
	/// <summary>
	/// There is no single-instance check here, so each instance in a scene calls init.
	/// </summary>
	void Awake()
	{
		RalsaTroTrunkInterface.clientAwake();
		// Passes the three m_ANDROID_ production fields to the plugin's initialiser.
		_Analytics_init(m_ANDROID_FlurryAppID, m_ANDROID_CountlyServer, m_ANDROID_CountlyAppKey);
		
		m_Initialised = true;
	}
	
	// Update RalsaTro State		
	public void OnApplicationPause(bool pauseStatus) 
	{
		// Relays pause state to the RalsaTro client only.
		RalsaTroTrunkInterface.clientPause(pauseStatus);	
	}
	
	public void OnApplicationQuit()
	{
		// Quitting only destroys the RalsaTro client; no analytics shutdown is called.
		RalsaTroTrunkInterface.clientDestroy();
	}
		
	/// <summary>
	/// With no extra arguments, params supplies an empty array, so the plugin receives a count of
	/// 0. The Begin and End variants make the same check and pass args through unchanged.
	/// </summary>
	public void LogEvent(string eventName, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEvent(args.Length, eventName, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}

	public void LogEventBegin(string eventName, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEventBegin(args.Length, eventName, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}

	public void LogEventEnd(string eventName, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEventEnd(args.Length, eventName, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}	

	/// <summary>
	/// The Flurry variants send the same name and arguments through the Flurry-specific entry
	/// points.
	/// </summary>
	public void LogEventFlurry(string eventName, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEventFlurry(args.Length, eventName, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}
	
	public void LogEventFlurryBegin(string eventName, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEventFlurryBegin(args.Length, eventName, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}
	
	public void LogEventFlurryEnd(string eventName, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEventFlurryEnd(args.Length, eventName, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}	
	
	/// <summary>
	/// count and sum are forwarded untouched; the argument count still comes from args.Length.
	/// </summary>
	public void LogEventCountly(string eventName, int count, double sum, params string[] args)
	{
		if (m_Initialised)
			_Analytics_logEventCountly (args.Length, eventName, count, sum, args);
		else
			Debug.LogError("Event '" + eventName + "' occured before Analytics Framework is initialised.");
	}
	
	#endregion
}
