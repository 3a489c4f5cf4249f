// Not part of the game: the two scenes the game loads by name (LoadingScene, MainScene), built in code from the game's
// own components with the values a scene file would give their fields. Art is blank (empty objects, blank materials and
// textures); each server field points at the loopback stand-in server (ServerRoot).
//
// As in a scene load, each scene's objects get all their fields first and wake afterwards: every root is built inactive
// and woken in order (Awake and OnEnable, parent before children); Start runs in the order the components were added.
using System;
using System.Collections.Generic;
using System.IO;
using ElneRex;
using ElneRex.RemoteData;
using ElneRex.SaveData;
using ElneRex.Store;
using ElneRex.Sync;
using ElneRex.UI;
using ElneRex.ZendeNor;
using UnityEngine;

namespace FutbolFury.Host
{
	public static partial class Scenes
	{
		// The local stand-in server (host:port; the game's code adds the scheme). Every server field points here.
		// (FF_SERVER_PORT sets its port; 0 takes a free one)
		public static int ServerPort { get { return int.Parse(Environment.GetEnvironmentVariable("FF_SERVER_PORT") ?? "8642"); } }
		public static string ServerRoot { get { return StandIn.Server.LocalServer.Authority; } }

		// Object names the native plugins send their messages to (the `message` command)
		public const string AdFrameworkObject = "AdFramework";
		public const string GoogleServicesObject = "GoogleServicesManager";

		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static GameObject s_Prefabs;

		public static void RegisterAll()
		{
			EngineLoop.RegisterScene("LoadingScene", BuildLoadingScene);
			EngineLoop.RegisterScene("MainScene", BuildMainScene);
		}

		// ---- building helpers ----

		static GameObject Root(string name, bool ui = false)
		{
			GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.SetActive(false);
			s_Roots.Add(go);
			return go;
		}

		static GameObject Child(GameObject parent, string name, bool ui = false)
		{
			GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static GameObject Child(GameObject parent, string name, Vector3 localPosition)
		{
			GameObject go = Child(parent, name);
			go.transform.localPosition = localPosition;
			return go;
		}

		// a prefab: an object outside the scene (under an inactive holder) that the game instantiates
		static GameObject Prefab(string name, bool ui = false)
		{
			return Child(s_Prefabs, name, ui);
		}

		static T Add<T>(GameObject go, Action<T> init = null) where T : Component
		{
			T c = go.AddComponent<T>();
			init?.Invoke(c);
			return c;
		}

		// wakes the scene's roots in the order they were made
		static void WakeRoots()
		{
			foreach (GameObject go in s_Roots)
			{
				go.SetActive(true);
			}
			s_Roots.Clear();
		}

		static Material Mat(string name)
		{
			return new Material((Shader)null) { name = name };
		}

		static MeshRenderer Mesh(GameObject go, params Material[] materials)
		{
			return Add<MeshRenderer>(go, r =>
			{
				if (materials.Length > 0)
				{
					r.sharedMaterials = materials;
				}
			});
		}

		static Texture2D Tex(string name)
		{
			return new Texture2D(1, 1) { name = name };
		}

		// an animation curve through (time, value) pairs
		static AnimationCurve Curve(params float[] tv)
		{
			var keys = new Keyframe[tv.Length / 2];
			for (int i = 0; i < keys.Length; i++)
			{
				keys[i] = new Keyframe(tv[2 * i], tv[2 * i + 1]);
			}
			return new AnimationCurve(keys);
		}

		static Animation Anim(GameObject go, params string[] clipsAndLengths)
		{
			Animation a = Add<Animation>(go);
			for (int i = 0; i + 1 < clipsAndLengths.Length; i += 2)
			{
				a[clipsAndLengths[i]].clip.length = float.Parse(clipsAndLengths[i + 1], System.Globalization.CultureInfo.InvariantCulture);
			}
			return a;
		}

		// a data file that ships with the start (host/Data), as a TextAsset
		static TextAsset DataFile(string name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Data", name);
			return File.Exists(path) ? new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(name) } : null;
		}

		static T[] All<T>() where T : struct, Enum
		{
			return (T[])Enum.GetValues(typeof(T));
		}

		// ---- LoadingScene: the managers that live for the whole game, and the loading screen ----

		static void BuildLoadingScene()
		{
			s_Prefabs = new GameObject("Prefabs (LoadingScene)");
			s_Prefabs.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(s_Prefabs);

			// the audio listener lives on the master manager's object, which outlives every scene
			GameObject master = Root("MasterManager");
			Add<cMasterManager>(master);
			Add<AudioListener>(master);

			Add<RalsaTro>(Root("RalsaTro"), r =>
			{
				r.m_VersionXML = DataFile("Version.xml");
				r.m_GameName = "Blocky Soccer";
				r.m_CoreSpotlightSetup = new RalsaTro.cCoreSpotlightSetup[0];
			});

			Add<cTweakablesManager>(Root("TweakablesManager"));

			Add<cPeltaZaManager>(Root("PeltaZaManager"), s =>
			{
				s.m_CurrencyIcons.Add(new cCurrencyIcons { m_CurrencyName = PeltaZa.KEYS_CURRENCY_ITEM_ID, m_IconSmall = Tex("key_small"), m_IconMedium = Tex("key_medium"), m_IconLarge = Tex("key_large") });
				s.m_IAPIcons.Add(new cIAPIcons { m_SoomlaID = PeltaZa.REMOVE_ADVERTS_01_ITEM_ID, m_Icon = Tex("remove_ads") });
			});

			GameObject save = Root("SaveDataManager");
			Add<cSaveDataManager>(save);
			Add<cSaveDataComponent_Player>(save, p =>
			{
				p.m_SaveKey = "player";
				p.m_DBSyncKey = "player";
				p.m_DataSyncType = cSaveDataComponent.eDataSyncType.SERIALIZE_WHOLE_CLASS;
				p.m_DataSyncReceivedAction = cSaveDataComponent.eDataSyncReceivedAction.REPLACE_DATA_IMMEDIATLY;
			});
			Add<cSaveDataComponent_Achievements>(save, a =>
			{
				a.m_SaveKey = "achievements";
				a.m_DBSyncKey = "achievements";
				a.m_DataSyncType = cSaveDataComponent.eDataSyncType.SERIALIZE_WHOLE_CLASS;
				a.m_DataSyncReceivedAction = cSaveDataComponent.eDataSyncReceivedAction.REPLACE_DATA_IMMEDIATLY;
			});
			Add<cSaveDataComponent_Scores>(save, s => s.m_SaveKey = "scores");

			Add<cCharacterManager>(Root("CharacterManager"), c => c.m_Characters = Roster());
			Add<cPitchManager>(Root("PitchManager"), p => p.m_Pitches = Pitches());

			Add<cAudioManager>(Root("AudioManager"), a =>
			{
				foreach (cAudioManager.eSound s in All<cAudioManager.eSound>())
				{
					if (s != cAudioManager.eSound.COUNT && s != cAudioManager.eSound.NOT_SET)
					{
						a.m_SoundsList.Add(new cAudioManager.cSoundClipInfo { sound = s, name = s.ToString(), filePath = "Audio/SFX/" + s, UISound = s == cAudioManager.eSound.BUTTON_PRESS });
					}
				}
				foreach (cAudioManager.eMusic m in All<cAudioManager.eMusic>())
				{
					if (m != cAudioManager.eMusic.NOT_SET)
					{
						a.m_MusicList.Add(new cAudioManager.cMusicClipInfo { music = m, name = m.ToString(), filePath = "Audio/Music/" + m, looped = m == cAudioManager.eMusic.MAIN_MUSIC });
					}
				}
				foreach (cAudioManager.eAmbient m in All<cAudioManager.eAmbient>())
				{
					if (m != cAudioManager.eAmbient.NOT_SET)
					{
						a.m_AmbientList.Add(new cAudioManager.cAmbientClipInfo { ambient = m, name = m.ToString(), filePath = "Audio/Ambient/" + m });
					}
				}
			});

			GameObject analytics = Root("AnalyticsManager");
			AnalyticsInterface analyticsInterface = Add<AnalyticsInterface>(analytics, i =>
			{
				i.m_ANDROID_FlurryAppID = "FLURRY-FUTBOLFURY";
				i.m_ANDROID_CountlyServer = "http://" + ServerRoot + "/countly";
				i.m_ANDROID_CountlyAppKey = "futbolfury";
			});
			Add<cAnalyticsManager>(analytics, m => m.m_Interface = analyticsInterface);

			GameObject remote = Root("RemoteDataManager");
			Add<cRemoteDataManager>(remote, r =>
			{
				r.m_InitialDownloadRoots = new[] { ServerRoot };
				r.m_RemoteGameName = "futbolfury";
			});
			Add<cRemoteData>(remote, d => { d.m_CRCName = "tweakables"; d.m_FileType = cRemoteData.eFileType.XML; d.m_SaveAsFileName = "fftweak01.dat"; });
			Add<cRemoteData>(remote, d => { d.m_CRCName = "adverts"; d.m_FileType = cRemoteData.eFileType.JSON; d.m_SaveAsFileName = "ffads01.dat"; });

			GameObject ads = Root(AdFrameworkObject);
			AdFrameworkInterface adInterface = Add<AdFrameworkInterface>(ads, i =>
			{
				i.m_RewardCallbackObject = AdFrameworkObject;
				i.m_RewardQueuedFunction = "RewardQueuedCallBack";
				i.m_RewardGivenFunction = "RewardGivenCallBack";
				i.m_AdvertHasAudioFunction = "AdvertHasAudioCallBack";
			});
			Add<AdFrameworkManager>(ads, m => { m.m_RemoteDataName = "adverts"; m.m_AdNetworkInterface = adInterface; });

			GameObject facebook = Root("FacebookManager");
			cFBLoginRewards rewards = Add<cFBLoginRewards>(facebook, r => r.m_LoginRewards = new[]
			{
				new cFBLoginRewards.cFBLoginReward { m_SoomlaId = PeltaZa.KEYS_CURRENCY_ITEM_ID, m_Amount = 1, m_RewardGivenAction = new UnityEngine.Events.UnityEvent() },
			});
			Add<cFBSharing>(facebook, s => { s.m_Stories = new cFBSharing.cFBStory[0]; s.m_Images = new cFBSharing.cFBImages[0]; });
			Add<cFacebookManager>(facebook, f =>
			{
				f.m_FBLoginRewards = rewards;
				f.m_InviteAppLink = "https://fb.me/futbolfury";
				f.m_InvitePreviewImageLinkFile = "invite.png";
			});

			Add<cSocialPlayerManager>(Root("SocialPlayerManager"), s =>
			{
				s.m_DefaultPlayerTexture = Tex("default_avatar");
				s.m_LeaderboardModes.Add(new cLeaderboardModes { m_LeaderboardName = "Main", m_IsWeeklyTournament = true, m_HistoryLength = 2 });
			});

			Add<cFFDatabaseController>(Root("FFDatabaseController"), d =>
			{
				d.m_DatabaseLoginServer = ServerRoot + "/login";
				d.m_DatabaseDataServer = ServerRoot;
			});

			Add<cGoogleServicesManager>(Root(GoogleServicesObject), g => g.m_GPGSLeaderboardDefinitions.Add(new cGoogleServicesLeaderboard
			{
				m_Name = "CgkI_futbolfury_main",
				m_LinkToLeaderboardName = "Main",
				m_PlayerScope = cNativeSocialManager.eLeaderboardPlayerScope.COLLECTION_GLOBAL,
				m_TimeScope = cNativeSocialManager.eLeaderboardTimeScope.SCORE_ALL_TIME,
			}));

			GameObject rateMe = Root("RateMeManager");
			Add<cRateMeRules_BlockyFootball>(rateMe);
			Add<cRateMeManager>(rateMe, r => r.m_RequestRateMeAction = new UnityEngine.Events.UnityEvent());

			GameObject notifications = Root("UserNotificationManager");
			Add<cLocalNotificationRules_BF>(notifications, r => r.m_GiftsBetweenRequests = new[] { 1, 3, 5 });
			Add<cUserNotificationManager>(notifications, n => n.m_RequestPermissionAction = new UnityEngine.Events.UnityEvent());
			Add<cLocalNotificationFreeGift>(notifications, f => f.m_NotificationOptions = new[]
			{
				"Your free gift is ready!",
				"A free gift is waiting for you in the locker room!",
			});

			Add<cUIBackButtonManager>(Root("UIBackButtonManager"));

			GameObject loading = Root("LoadingScreen");
			Add<Camera>(loading);
			Add<cLoadingScreen>(loading);

			WakeRoots();
		}
	}
}
