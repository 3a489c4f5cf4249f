using UnityEngine;
using System.Collections.Generic;
using ElneRex.SaveData;
using ElneRex.Sync;
using ElneRex.ZendeNor;



/// <summary>
/// This class manages social data stuff, and persists between scenes. 
/// </summary>
namespace ElneRex
{
	namespace ZendeNor
	{
		public class cSocialPlayerManager : MonoBehaviour
		{
			/// <summary>
			/// This is a class for storing custom structs that represent results from previous weeks
			/// </summary>
			public class sPreviousResultScores
			{
				public cSocialPlayer m_Player;
				public int m_Score;
				
				public sPreviousResultScores(cSocialPlayer player, int score)
				{
					m_Player = player;
					m_Score = score;
				}
			}
			
			/// <summary>
			/// This is a class for storing custom structs that represent results from previous weeks
			/// </summary>
			public class sPreviousResults
			{
				public List<sPreviousResultScores> m_WeekResults;
				
				/// <summary>
				/// When init is false, m_WeekResults stays null.
				/// </summary>
				public sPreviousResults(bool init)
				{
					if(init)
					{
						m_WeekResults = new List<sPreviousResultScores>();
					}
				}
			}
			
			/// <summary>
			/// This enumeration is used for sorting the social player list. 
			/// </summary>
			public enum eSortResult
			{
				/// <summary>
				/// These values follow the Comparison convention of negative, zero and positive.
				/// </summary>
				RETURN_X = -1,
				RETURN_EQUAL = 0,
				RETURN_Y = 1
			}
			
			/// <summary>
			/// An enumeration for checking the result of trying to set the current player's score
			/// </summary>
			public enum eSetScoreResult
			{
				NO_CHANGE,
				SCORE_UPDATED,
				HIGHSCORE_UPDATED
			}
			
			/// <summary>
			/// The enumeration is used for getting sorts of social player to deal with a situation when 2 players
			/// have the same score. This just deals with which one is at the top ( or which you want to get priority)
			/// </summary>
			public enum eEqualResult
			{
				FIRST_FOUND,
				ME_FIRST,
				ME_LAST
			}
			
			private cSocialPlayer m_Me;
			private const string m_DatabaseKeyName = "scores";
			
			private const string m_NewWeeklyScoreKey = "NewWeeklyScoreAchievedKey";
			private const string m_NewWeeklyScoreTime = "NewWeeklyScoreAchieveTimeKey";
			
			public Texture2D m_DefaultPlayerTexture;
			
			private SimplerAES m_SimplerAESEncryption;
			
			/// <summary>
			/// If true, then the nest process will process the weekly leader boards.
			/// </summary>
			private bool m_ProcessWeeklyLeaderboards = false;
			
			/// <summary>
			/// True if an upload attempt is scheduled, but is waiting for Facebook to log in.
			/// </summary>
			private bool m_DatabaseUploadRequested = false;
			
			/// <summary>
			/// If true, associated IDs are encrypted for syncing and decrypted again before merging players
			/// </summary>
			public bool m_EncryptAssociatedIDs = false;
			
			/// <summary>
			/// A list of all the social players.
			/// </summary>
			private List<cSocialPlayer> m_SocialPlayers = new List<cSocialPlayer>();

			/// <summary>
			/// A list of all the social players retrieved globally.
			/// </summary>
			private List<cSocialPlayer> m_GlobalSocialPlayers = new List<cSocialPlayer>();
			
			/// <summary>
			/// Tells me my rank out of all players worldwide, only used for the Native Social API.
			/// </summary>
			private int m_MyGlobalNativeRank = 1;
			
			public List<cLeaderboardModes> m_LeaderboardModes = new List<cLeaderboardModes>();
			
			/// <summary>
			/// This dictionary holds a list of all the leaderboards and the WEEKLY tournament results for each.
			/// </summary>
			public Dictionary<string, List<sPreviousResults>> m_WeeklyResults = new Dictionary<string, List<sPreviousResults>>();
			
			/// <summary>
			/// A handle for the singleton instance.
			/// </summary>
			private static cSocialPlayerManager m_Instance = null;
			
			public bool m_SyncToDatabaseOnGameSave = true;
			
			/// <summary>
			/// Awakes this instance.. Setting the singleton instance
			/// </summary>
			void Awake ()
			{
				// This overrides any value set in the inspector. Associated IDs are then neither
				// encrypted for sync nor decrypted before merging.
				m_EncryptAssociatedIDs = false;
				
				// Only assign the instance if it is null
				if ( m_Instance == null ) {
					m_Instance = this;
					DontDestroyOnLoad( gameObject );				
				
					cSocialPlayer player = new cSocialPlayer(eSocialType.SOCIAL_SELF, "Me", "Me", "Me", m_DefaultPlayerTexture);
					m_SocialPlayers.Add(player);
					// m_Me must be set before the call below, because
					// SetHasReceivedNewWeeklyHighscore ignores any player that is not GetMe().
					m_Me = m_SocialPlayers[0];
					
					// Writing -1 on first run makes GetHasReceivedWeeklyHighscore report no new
					// weekly score, instead of reading the PlayerPrefs default of 0.
					if(!PlayerPrefs.HasKey(m_NewWeeklyScoreKey))
					{
						ResetReceivedNewWeeklyHighscore(m_Me);
					}
					
					m_SimplerAESEncryption = new SimplerAES();
				}
				else // otherwise destroy the existing gameobject (only 1 is required)
				{
					// A duplicate manager from a reloaded scene destroys itself at once, so only
					// the first instance ever handles events and Update.
					DestroyImmediate( gameObject );
				}
			}
			
			/// <summary>
			/// Register an event to fire after the Save data manager has saved game data.
			/// </summary>
			void Start()
			{
				// Both subscriptions are made only when a save data manager exists. Without one,
				// game saves never trigger an upload, and the database never asks this manager for
				// scores.
				if ( cSaveDataManager.GetInstance() != null )
				{
					if ( m_SyncToDatabaseOnGameSave )
						cSaveDataManager.OnGameDataSaved += RequestDatabaseUpload;
						
					cFFDatabaseController.OnDatabaseUploadScore += GetScoresForDBSync;
				}
			}
			
			void Update()
			{
				if(m_ProcessWeeklyLeaderboards)
				{
					// process the weekly leaderboards...
					ProcessPreviousWeeklyLeaderboards(GetMe().GetLastProcessedWeek());
				}
				// Wait for Facebook to connect, then upload database.
				if ( m_DatabaseUploadRequested )
				{
					// A pending upload is dropped, not kept, if Facebook disconnects or the
					// controller disappears. A new request is needed after reconnecting.
					if ( !FacebookIsConnected() || cFFDatabaseController.GetInstance() == null )
					{
						m_DatabaseUploadRequested = false;	// Cancel upload if we're not logged into Facebook anymore.
					}
					else if ( !WaitingForServiceRefresh( eSocialType.SOCIAL_FACEBOOK ) )
					{
						// Upload database.
						cFFDatabaseController.GetInstance().RequestDataUpload();
						m_DatabaseUploadRequested = false;
					}
				}
			}
			
			/// <summary>
			/// Singleton Instance Handle. Use this to get the instance of SocialPlayerManager
			/// </summary>
			/// <returns>The instance.</returns>
			public static cSocialPlayerManager GetInstance()
			{
				return m_Instance;	
			}
			
			
			/// <summary>
			/// Gets the number of leaderboard modes.
			/// </summary>
			/// <returns>The number leaderboard modes.</returns>
			public int GetNumberOfLeaderboardModes()
			{
				return m_LeaderboardModes.Count;	
			}
			
			/// <summary>
			/// Gets the simpler AES encryption.
			/// </summary>
			/// <returns>The simpler AES encryption.</returns>
			public SimplerAES GetSimplerAESEncryption()
			{
				return m_SimplerAESEncryption;
			}
			
			
			/// <summary>
			/// Resets the received new weekly highscore.
			/// </summary>
			/// <param name="player">Player.</param>
			public void ResetReceivedNewWeeklyHighscore(cSocialPlayer player)
			{
				SetHasReceivedNewWeeklyHighscore(player, -1);
			}
			
			public void SetHasReceivedNewWeeklyHighscore(cSocialPlayer player, int score)
			{
				if(player != GetMe()) 
				{
					return;
				}
				PlayerPrefs.SetInt(m_NewWeeklyScoreKey, score);
				// A score of -1 marks "no new weekly highscore" and stores a time of 0. Times are
				// stored in minutes. For example, a device time of 7200 seconds is stored as 120.
				if ( cFFDatabaseController.GetInstance() != null && score >= 0) // Don't log time if NEW HIGHSCORE has been reset
				{
					PlayerPrefs.SetInt(m_NewWeeklyScoreTime, cFFDatabaseController.GetInstance().GetDeviceTimeSeconds() / 60);
				}
				else
				{
					PlayerPrefs.SetInt(m_NewWeeklyScoreTime, 0);
				}
			}
			
			public bool GetHasReceivedWeeklyHighscore(out int newScore, out int newScoreTime)
			{
				newScore = PlayerPrefs.GetInt(m_NewWeeklyScoreKey);
				// Any stored value of 0 or above counts as received and is returned with its time.
				if(newScore >= 0)
				{
					newScoreTime = PlayerPrefs.GetInt(m_NewWeeklyScoreTime);
					return true;
				}
				newScoreTime = 0;
				return false;
			}
			
			
			/// <summary>
			/// Resets the new weekly highscore values.
			/// </summary>
			public void ResetWeeklyHighscoreValues()
			{
				// This writes 0 rather than the -1 marker, together with the current time in
				// minutes.
				PlayerPrefs.SetInt(m_NewWeeklyScoreKey, 0);
				if ( cFFDatabaseController.GetInstance() != null )
				{
					PlayerPrefs.SetInt(m_NewWeeklyScoreTime, cFFDatabaseController.GetInstance().GetDeviceTimeSeconds() / 60);
				}
				else
				{
					PlayerPrefs.SetInt(m_NewWeeklyScoreTime, 0);
				}
			}
			
			/// <summary>
			/// Returns whether the player is connected to a social service
			/// </summary>
			/// <returns><c>true</c>, if facebook connected was ised, <c>false</c> otherwise.</returns>
			public bool GetIsConnectedToSocialService(eSocialType socialType)
			{
				return GetMe().IsConnectedToSocialService(socialType);
			}
			
			public bool IsConnectedToSocialService(eSocialType socialType)
			{
				return GetIsConnectedToSocialService(socialType);
			}
			
			/// <summary>
			/// Determines whether this instance is conneted to facebook.
			/// </summary>
			/// <returns><c>true</c> if this instance is conneted to facebook; otherwise, <c>false</c>.</returns>
			public bool IsConnetedToFacebook()
			{
				return GetIsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK);
			}
			
			/// <summary>
			/// Facebooks the is connected.
			/// </summary>
			/// <returns><c>true</c>, if is connected was faceboosed, <c>false</c> otherwise.</returns>
			public bool FacebookIsConnected()
			{
				return IsConnetedToFacebook();
			}
			
			/// <summary>
			/// Determines whether this instance has default texture.
			/// </summary>
			/// <returns><c>true</c> if this instance has default texture; otherwise, <c>false</c>.</returns>
			public bool HasDefaultTexture()
			{
				return m_DefaultPlayerTexture != null;
			}
			
			/// <summary>
			/// Gets the default texture.
			/// </summary>
			/// <returns>The default texture.</returns>
			public Texture2D GetDefaultTexture()
			{
				return m_DefaultPlayerTexture;
			}
			
			/// <summary>
			/// Call when the database for the current user has downloaded all of its content down from a server
			/// </summary>
			public void HasDownloadedDataFromDatabase()
			{
				if(GetMe().IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
				{
					int currWeek = cFFDatabaseController.GetInstance().GetCurrentWeek();
					int lastProcessedWeek = GetMe().GetLastProcessedWeek();
					// Weekly processing is only scheduled, not run here. Update runs it on later
					// frames once Facebook is no longer busy.
					if(lastProcessedWeek < currWeek)
					{
						// start processing previous leaderboards
						SetShouldProcessWeeklyLeaderboards(true);
					}
				}
				
				List<cSocialPlayer> playersToRemove = new List<cSocialPlayer>();
				
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					if(p == null) continue;
					
					List<string> ids = p.GetAdditionalIDsForService(eSocialType.SOCIAL_FACEBOOK);
					if(ids == null) continue;
					
					int length = ids.Count;
					for(int i = 0; i < length; i++)
					{
						string id = ids[i];
						
						// m_EncryptAssociatedIDs is forced to false in Awake, so this path runs
						// only if something sets it to true afterwards.
						if(m_EncryptAssociatedIDs)
						{
							id = m_SimplerAESEncryption.Decrypt(ids[i]);
						}
						
						bool removePlayer = false;
						if(p.GetPlayerDataForID(id) == null)
						{
							// Only the first additional Facebook ID that has no player data on p
							// triggers a merge. The break stops after that ID, so at most one
							// merge happens per player per call. If p is the local player, the
							// merge moves m_Me to the other player.
							MergeSocialPlayer(p, id, out removePlayer);
							// Players are collected and removed after the foreach. Removing from
							// m_SocialPlayers while it is being enumerated would throw.
							if(removePlayer)
								playersToRemove.Add(p);
							break;
						}
					}
				}
				
				// Each pass removes one entry, so the loop normally ends when the list is empty.
				// The counter caps it at 10000 removals.
				int index = 10000;	// just a failsafe to stop an infinite loop, if this happens it is very slow, but better than locking up
				while(playersToRemove.Count > 0 && index > 0)
				{
					index--;
					
					m_SocialPlayers.Remove(playersToRemove[0]);
					playersToRemove.RemoveAt(0);
						
				}
			}
			
			/// <summary>
			/// Call when the local data has finished uploading to a server and from there to database.. 
			/// which, no doubt, will affect our score sorting and such from this point on.
			/// </summary>
			public void HasUploadedDataFromDatabase()
			{
				// Clears the weekly highscore marker after upload, so the same score is not sent
				// as new again.
				ResetReceivedNewWeeklyHighscore(GetMe());
			}
			
			/// <summary>
			/// Determines whether this instance should process the weekly leaderboards.
			/// </summary>
			/// <returns><c>true</c> Indicates that the weekly leaderboards should be processed</returns>
			public bool ShouldProcessWeeklyLeaderboards()
			{
				return m_ProcessWeeklyLeaderboards;	
			}
			
			/// <summary>
			/// Sets whether the weekly leaderboards should be processed. 
			/// </summary>
			/// <param name="check">True if they should be processed or False if they should not.</param>
			public void SetShouldProcessWeeklyLeaderboards(bool check)
			{
				m_ProcessWeeklyLeaderboards = check;	
			}
			
			#region LeaderboardModes
			/// <summary>
			/// Determines if the previous weekly leaderboard for the specified leaderboard should be shown.
			/// </summary>
			/// <returns><c>true</c> if i should show weekly results the specified leaderboardName; otherwise, <c>false</c>.</returns>
			/// <param name="leaderboardName">Leaderboard name.</param>
			public bool ShouldShowWeeklyResults(string leaderboardName)
			{
				foreach(cLeaderboardModes mode in m_LeaderboardModes)
				{
					if(string.Compare(mode.Name, leaderboardName, true) == 0)
					{
						return mode.ShowWeeklyLeaderboardIndex > -1;	
					}
				}
				return false;
			}
			
			/// <summary>
			/// Gets which weekly result should be shown for the specified leaderboard.
			/// </summary>
			/// <returns><c>int</c> the index to show or -1.</returns>
			/// <param name="leaderboardName">Leaderboard name.</param>
			public int GetShowWeeklyResultsIndex(string leaderboardName)
			{
				foreach(cLeaderboardModes mode in m_LeaderboardModes)
				{
					if(string.Compare(mode.Name, leaderboardName, true) == 0)
					{
						return mode.ShowWeeklyLeaderboardIndex;	
					}
				}
				return -1;
			}
			
			/// <summary>
			/// Resets the weekly results index back to 'NOT SHOWING ANYTHING' for a specific leaderboard.
			/// </summary>
			/// <param name="leaderboardName">Leaderboard name.</param>
			public void ResetWeeklyResultsIndex(string leaderboardName)
			{
				SetShowWeeklyResultsIndex(leaderboardName, -1);
			}
			
			/// <summary>
			/// Sets the weekly results index for a specific leaderboard.
			/// </summary>
			/// <param name="leaderboardName">Leaderboard name.</param>
			/// <param name="index">The index into the weekly history to show.</param>
			public void SetShowWeeklyResultsIndex(string leaderboardName, int index)
			{
				foreach(cLeaderboardModes mode in m_LeaderboardModes)
				{
					// Names match case-insensitively, and only the first matching mode is changed.
					// An unknown name changes nothing. -1 means no weekly result is shown.
					if(string.Compare(mode.Name, leaderboardName, true) == 0)
					{
						mode.ShowWeeklyLeaderboardIndex = index;
						break;
					}
				}
			}
			#endregion
			
			#region Leader Board Managment
			/// <summary>
			/// Generates the subsequent leader boards. and sets the currents scores to zero
			/// </summary>
			/// <param name="scores">Scores.</param>
			/// <param name="highscores">High scores.</param>
			public void BuildLeaderboards(ref Dictionary<string, List<cSocialPlayerScores>> scores, ref Dictionary<string, cSocialPlayerScores> highscores)
			{
				foreach(cLeaderboardModes it in m_LeaderboardModes)
				{
					List<cSocialPlayerScores> list = new List<cSocialPlayerScores>();
					for(int i = 0; i < it.HistoryLength; i++)
					{
						list.Add(new cSocialPlayerScores());
					}
					// Dictionary.Add throws if scores already holds this mode's name. Existing
					// highscores are kept, and only missing ones are created. Each mode gets
					// HistoryLength empty score slots.
					scores.Add(it.Name, list);
					if(!highscores.ContainsKey(it.Name))
					{
						highscores.Add(it.Name, new cSocialPlayerScores());
					}
				}
			}
			#endregion
			
			#region Player Grab Methods ^__^
			/// <summary>
			/// Gets the me.
			/// </summary>
			/// <returns>The me.</returns>
			public cSocialPlayer GetMe()
			{
				return m_Me;
			}
			
			/// <summary>
			/// Gets the player at index.
			/// </summary>
			/// <returns>The player at index.</returns>
			/// <param name="index">Index.</param>
			public cSocialPlayer GetPlayerAtIndex(int index)
			{
				if(m_SocialPlayers.Count > index && index >= 0)
				{
					return m_SocialPlayers[index];	
				}
				return null;
			}
			
			/// <summary>
			/// Gets the player at index for specified social service
			/// </summary>
			/// <returns>The player at index for social service.<c>null</c> if not found</returns>
			/// <param name="index">Index.</param>
			/// <param name="socialType">Social type.</param>
			public cSocialPlayer GetPlayerAtIndexForSocialService(int index, eSocialType socialType)
			{
				eSocialType[] sTypes = {socialType};
				return GetPlayerAtIndexForSocialService(index, sTypes);
			}
			
			/// <summary>
			/// Gets the player at index for multiple social services.
			/// </summary>
			/// <returns>The player at index for social service.<c>null</c> if not found</returns>
			/// <param name="index">Index.</param>
			/// <param name="socialTypes">Social types.</param>
			public cSocialPlayer GetPlayerAtIndexForSocialService(int index, eSocialType[] socialTypes)
			{
				// The index counts only players connected to at least one of the given services,
				// in the current list order. A player matching several types counts once. For
				// example, with [A(fb), B(native), C(fb)], index 1 for Facebook returns C. The
				// first check against the full count is only a quick bound.
				if(m_SocialPlayers.Count > index && index >= 0)
				{
					int jIndex = 0;
					int length = m_SocialPlayers.Count;
					for(int i = 0; i < length; i++)
					{
						foreach(eSocialType socialType in socialTypes)
						{
							if(m_SocialPlayers[i].IsConnectedToSocialService(socialType))
							{
								if(index == jIndex)
								{
									return m_SocialPlayers[i];	
								}
								jIndex++;
								break;
							}
						}
					}
				}
				return null;
			}
			
			/// <summary>
			/// Gets the player at index for a global Native request
			/// </summary>
			/// <returns>The player at index for global native service.</returns>
			/// <param name="index">Index.</param>
			public cSocialPlayer GetPlayerAtIndexForGlobalNativeService(int index)
			{
				int numGlobalPlayers = m_GlobalSocialPlayers.Count;
				if(numGlobalPlayers > index && index >= 0)
				{
					return m_GlobalSocialPlayers[index];
				}
				else if(index == numGlobalPlayers)
				{
					return m_Me;	
				}
				return null;
			}
			
			/// <summary>
			/// Gets the number of social players for all services.
			/// </summary>
			/// <returns>The number of social players.</returns>
			public int GetNumberOfSocialPlayers()
			{
				return m_SocialPlayers.Count;
			}
			
			/// <summary>
			/// Gets the number of social players for a specified services.
			/// </summary>
			/// <returns>The number of social players for the specified social service</returns>
			/// <param name="socialType">Social type.</param>
			public int GetNumberOfSocialPlayersForSocialService(eSocialType socialType)
			{
				eSocialType[] sTypes = {socialType};
				return GetNumberOfSocialPlayersForSocialService(sTypes);
			}
			
			/// <summary>
			/// Gets the number of social players for a specified services.
			/// </summary>
			/// <returns>The number of social players for the specified social service</returns>
			/// <param name="socialTypes">Social types.</param>
			public int GetNumberOfSocialPlayersForSocialService(eSocialType[] socialTypes)
			{
				int num = 0;
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					foreach(eSocialType socialType in socialTypes)
					{
						if(p.IsConnectedToSocialService(socialType))
						{
							num++;
							break;
						}
					}
				}
				return num;
			}
			
			/// <summary>
			/// Gets the number of social players for the Native Social Service - clearly not really that useful
			/// because the Service has a global scale... 
			/// </summary>
			/// <returns>The number global native social players.</returns>
			public int GetNumberOfGlobalNativeSocialPlayers(out bool needToAddMeAtEnd)
			{
				int numPlayers = m_GlobalSocialPlayers.Count;
				// Returns 0 when the local player is not on the native service, even if global
				// players are loaded.
				if(!m_Me.IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE))
				{
					needToAddMeAtEnd = false;
					return 0;
				}
				bool containsMyID = false;
				string myNativeId = m_Me.GetId(eSocialType.SOCIAL_NATIVE);
				for(int i = 0; i < numPlayers; i++)
				{
					if(string.Compare(m_GlobalSocialPlayers[i].GetId(eSocialType.SOCIAL_NATIVE), myNativeId) == 0)
					{
						containsMyID = true;
						break;
					}
				}
				// The local player is counted once extra when not already among the global
				// players, to make room for the entry appended at the end.
				if(!containsMyID)
				{
					numPlayers += 1;
				}
				needToAddMeAtEnd = !containsMyID;
				return numPlayers;
			}
			#endregion
			
			/// <summary>
			/// Determines whether this instance has got invitable friends. The Invitable friends must first be downloaded using "DownloadInvitableFriends" function
			/// </summary>
			/// <returns><c>true</c> if this instance has got invitable friends; otherwise, <c>false</c>.</returns>
			public bool HasGotInvitableFriends() 
			{
				if(IsConnetedToFacebook())
				{
					return cFacebookManager.GetInstance().HasGotListOfInvitableFriends();
				} 
				return false;
			}
			
			
			/// <summary>
			/// Determines whether this instance is downloading list of invitable friends
			/// </summary>
			/// <returns><c>true</c> if this instance is downloading list of invitable friends; otherwise, <c>false</c>.</returns>
			public bool IsDownloadingListOfInvitableFriends() 
			{
				if(IsConnetedToFacebook())
				{
					return cFacebookManager.GetInstance().IsDownloadingInvitableFriends();
				} 
				return false;
			}
			
			/// <summary>
			/// Gets the number of invitable friends (you can invite to facebook, are able to, but they dont have the app yet)
			/// </summary>
			/// <returns>The number of invitable friends.</returns>
			public int GetNumberOfInvitableFriends() 
			{
				if(IsConnetedToFacebook())
				{
					return cFacebookManager.GetInstance().GetNumberOfInvitableFriends();
				} 
				return 0;
			}
			
			/// <summary>
			/// Downloads a list of people who you are able to send requests to on Facebook
			/// </summary>
			public void DownloadInvitableFriends() 
			{
				if(IsConnetedToFacebook())
				{
					cFacebookManager.GetInstance().GetInvitableFriendsList(false, cFacebookManager.GetInstance().m_NumInvitableFriendsToGet);
				} 
			}
			
			/// <summary>
			/// Gets a specified invitable friend by its index
			/// </summary>
			/// <returns>The invitable friend by index (null if not found)</returns>
			/// <param name="index">Index.</param>
			public cFacebookManager.cFBInvitableFriends GetInvitableFriendByIndex(int index)
			{
				if(IsConnetedToFacebook())
				{
					return cFacebookManager.GetInstance().GetInvitableFriendByIndex(index);
				}
				return null;
			}
			
			#region Social Player Move, Add and Merging :p
			#region Sort
			/// <summary>
			/// Sorts the list of social players
			/// </summary>
			/// <param name="leaderboardName">The String Name of the leaderboard used so we can differentiate leaderboards of the same mode</param>
			/// <param name="historyIndex">Used for getting the scores from the past - 0 is the Social Player's CURRENT score / leaderboard index</param>
			/// <param name="equalResolver">Used to give 'Priotity' to the Current Player in a sort. Prevents right blocks keeping themselves rather than  </param>
			public void SortListByScore(string leaderboardName, int historyIndex = 0, eEqualResult equalResolver = eEqualResult.ME_FIRST) {
				// The sort reorders m_SocialPlayers in place, so indexes from GetPlayerAtIndex and
				// the service-filtered lookups change after every sort.
				m_SocialPlayers.Sort(cSocialPlayer.SortByLeaderboardScore(leaderboardName, historyIndex, equalResolver));
			}
			/// <summary>
			/// This has been depreciated in favor of SortListByHighScore() - however not removed in case of current use.
			/// </summary>
			/// <param name="leaderboardName">The String Name of the leaderboard used so we can differentiate leaderboards of the same mode</param>
			/// <param name="equalResolver">Used to give 'Priotity' to the Current Player in a sort. Prevents right blocks keeping themselves rather than  </param>
			public void SortListByScore_Highscore(string leaderboardName, eEqualResult equalResolver = eEqualResult.ME_FIRST) {
				SortListByAllTimeHighScore(leaderboardName, equalResolver);
			}
			/// <summary>
			/// Sorts the list physically by all time high score (starting from the 0 index and all time 1) desc
			/// </summary>
			/// <param name="leaderboardName">Leaderboard name.</param>
			/// <param name="equalResolver">Equal resolver (priority - off, here me is first etc)</param>
			public void SortListByAllTimeHighScore(string leaderboardName, eEqualResult equalResolver = eEqualResult.ME_FIRST)
			{
				m_SocialPlayers.Sort(cSocialPlayer.SortByAllTimeHighscore(leaderboardName, equalResolver));
			}
			
			
			
			/// <summary>
			/// Sorts the list of social players retrieved using the Global function of the Social Plugin
			/// </summary>
			/// <param name="leaderboardName">The String Name of the leaderboard used so we can differentiate leaderboards of the same mode</param>
			/// <param name="historyIndex">Used for getting the scores from the past - 0 is the Social Player's CURRENT score / leaderboard index</param>
			/// <param name="equalResolver">Used to give 'Priotity' to the Current Player in a sort. Prevents right blocks keeping themselves rather than  </param>
			public void SortGlobalListByScore(string leaderboardName, int historyIndex = 0, eEqualResult equalResolver = eEqualResult.ME_FIRST) {
				m_GlobalSocialPlayers.Sort(cSocialPlayer.SortByLeaderboardScore(leaderboardName, historyIndex, equalResolver));
			}

			/// <summary>
			/// Sorts the list of global social players by their all time high score (globally).
			/// </summary>
			/// <param name="leaderboardName">Leaderboard name.</param>
			/// <param name="equalResolver">Equal resolver.</param>
			public void SortGlobalListByAllTimeHighScore(string leaderboardName, eEqualResult equalResolver = eEqualResult.ME_FIRST)
			{
				m_GlobalSocialPlayers.Sort(cSocialPlayer.SortByAllTimeHighscore(leaderboardName, equalResolver));
			}
			#endregion
		
			#region Socialplayer Get Methods ^__^
			/// <summary>
			/// Gets the social player with ID. (simple)
			/// </summary>
			/// <returns>The social player with ID.</returns>
			/// <param name="id">Identifier.</param>
			public cSocialPlayer GetSocialPlayerWithID(string id, bool searchAdditionalIDs = false, List<cSocialPlayer> socialPlayers = null)
			{
				if(socialPlayers == null)
				{
					socialPlayers = m_SocialPlayers;
				}
				// All primary IDs are checked before any additional ID, so a primary match always
				// wins over an additional one.
				foreach(cSocialPlayer p in socialPlayers)
				{
					if(p.CheckForID(id))
					{
						return p;
					}
				}
				if(searchAdditionalIDs)
				{
					foreach(cSocialPlayer p in socialPlayers)
					{
						if(p.CheckForAdditionalID(id))
						{
							return p;
						}
					}
				}
				return null;
			}
			public cSocialPlayer GetSocialPlayerWithID(string id, eSocialType socialType)
			{
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					if(p.IsConnectedToSocialService(socialType) && p.CheckForID(id))
					{
						return p;
					}
				}
				return null;
			}
			
			/// <summary>
			/// Gets all the social player ids for a specific social service
			/// </summary>
			/// <returns>The social player ids.</returns>
			public List<string> GetSocialPlayerIds(eSocialType socialType, bool excludeMe)
			{
				cSocialPlayer me = GetMe();
				List<string> idList = new List<string>();
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					string id = p.GetId(socialType);
					if(excludeMe == true)
					{
						// Empty IDs are skipped, so players not on this service add nothing to the
						// list.
						if(id.Length > 0 && string.Compare(id, me.GetId(socialType)) != 0)
						{
							idList.Add(id);	
						}
					}
					else 
					{
						if(id.Length > 0)
						{
							idList.Add(id);	
						}
					}
				}
				return idList;
			}
			#endregion
			
			#region Socialplayer Add, Remove and Merge Methods
			
			/// <summary>
			/// Adds a new account of the social social to the social players list
			/// </summary>
			/// <param name="socialType">The Social service type (e.g. Facebook is 1) </param>
			/// <param name="dict">A dictionary containing all the required data for this player</param>
			public void AddSocialPlayer(eSocialType socialType, Dictionary<string, string> dict, bool isMe)
			{
				switch(socialType)
				{
					case eSocialType.SOCIAL_FACEBOOK:
					{
						// The dictionary must hold "id", "first_name" and "last_name", or the
						// indexer throws KeyNotFoundException.
						string id = dict["id"];
						string firstName = dict["first_name"];
						string lastName = dict["last_name"];
						bool isInstalledOnDevice = false;
						if(isMe)
						{
							isInstalledOnDevice = true;
						}
						else if(dict.ContainsKey("installed") && dict["installed"] != null && !string.IsNullOrEmpty(dict["installed"]))
						{
							bool.TryParse(dict["installed"], out isInstalledOnDevice);
						}
						
						if(!isInstalledOnDevice)
							return;
						
						// The lookup includes additional IDs, so a friend already merged under
						// another account gains this account instead of becoming a second entry.
						cSocialPlayer p = GetSocialPlayerWithID(id, true);
						if(p == null)
						{
							// The local player's own account is attached to m_Me rather than being
							// added as a new player.
							if(isMe == true && m_Me != null)
							{
								m_Me.AddSocialAccount(socialType, id, firstName, lastName, null);
							}
							else
							{
								p = new cSocialPlayer(socialType, id, firstName, lastName, null);
								m_SocialPlayers.Add(p);
							}
						}
						else 
						{
							p.AddSocialAccount(socialType, id, firstName, lastName, null);
						}
					}
					break;
					case eSocialType.SOCIAL_NATIVE:
					{
						string id = dict["id"];
						// The username fills both the first and the last name.
						string username = dict["username"];	// This is useful for the AC dialog window actually..
						string avatar = dict["avatar"];
						Texture2D tex = null;
						if(avatar.Length > 0)
						{
							// FromBase64String throws on text that is not valid Base64.
							byte[] imageData = System.Convert.FromBase64String(avatar);
							tex = new Texture2D(1, 1);
							tex.LoadImage(imageData);
						}
						
						if(tex == null)
						{
							tex = GetDefaultTexture();
						}
						else if(tex.width == 8 && tex.height == 8)
						{
							Destroy(tex);
							tex = GetDefaultTexture();
						}
						cSocialPlayer p = GetSocialPlayerWithID(id, true);
						if(p == null)
						{
							if(isMe == true && m_Me != null)
							{
								m_Me.AddSocialAccount(socialType, id, username, username, tex);
							}
							else
							{
								p = new cSocialPlayer(socialType, id, username, username, tex);
								m_SocialPlayers.Add(p);
							}
						}
						else 
						{
							p.AddSocialAccount(socialType, id, username, username, tex);
						}
					}
					break;
				}
			}
			
			/// <summary>
			/// Adds a new Native global player.
			/// </summary>
			/// <returns>The native global player. which will always be added to the social plater manager</returns>
			/// <param name="id">Identifier.</param>
			/// <param name="username">Username.</param>
			public cSocialPlayer AddNativeGlobalPlayer(string id, string username)
			{
				if(m_Me.IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE))
				{
					// Global players live in their own list and are deduplicated by primary ID
					// only. They never enter m_SocialPlayers.
					cSocialPlayer p = GetSocialPlayerWithID(id, false, m_GlobalSocialPlayers);
					if(p == null)
					{
						p = new cSocialPlayer(eSocialType.SOCIAL_NATIVE, id, username, username, null);
						m_GlobalSocialPlayers.Add(p);
					}
					return p;
				}
				return null;
			}
			
			/// <summary>
			/// Merges 2 Social players together.
			/// </summary>
			/// <param name="p1">The social player which is storing all the data, and will be able to be JOINED to another account to keep scores etc</param>
			/// <param name="bRemove">If set to <c>true</c> then it may be required to REMOVE the first player that was passed</param>
			public void MergeSocialPlayer(cSocialPlayer p1, string additionalId, out bool bRemove)
			{
				bRemove = false;
				
				if(p1 == null) return;
				
				// find the second player - in this case it will be facebook
				cSocialPlayer p2 = GetSocialPlayerWithID(additionalId);
				bool isMe = false;
				
				if(p1 != null && p2 != null && p1 != p2)
				{
					if(p1 == GetMe())
					{
						isMe = true;
					}
					Dictionary<eSocialType, cSocialPlayerData> curPlayerServiceData = new Dictionary<eSocialType, cSocialPlayerData>();
					Dictionary<string, List<cSocialPlayerScores>> curPlayerLeaderboards = new Dictionary<string, List<cSocialPlayerScores>>();
					Dictionary<string, cSocialPlayerScores> curPlayerHighscores = new Dictionary<string, cSocialPlayerScores>();
					
					// get all current player data for now (parse scores this way because they will need to be moved into history and whatnot)
					p1.GetAllPlayerData(out curPlayerServiceData, out curPlayerLeaderboards, out curPlayerHighscores);
					// The order matters. p1's service data and scores are copied to p2 first, and
					// only then are p1's accounts removed. Reversing this would lose the data
					// being merged.
					p2.AddPlayerDataToPlayer(curPlayerServiceData);
					
					// apply the scores and highscore requests
					foreach(KeyValuePair<string, List<cSocialPlayerScores>> s in curPlayerLeaderboards)
					{
						int index = 0;
						// The position in each leaderboard's list is used as the history index, so
						// p2 receives every week at the same slot p1 had it.
						foreach(cSocialPlayerScores sScore in s.Value)
						{
							p2.SetScore(sScore.Score, s.Key, index, sScore.AdditionalData, sScore.NativeRank);
							index++;
						}
					}
					foreach(KeyValuePair<string, cSocialPlayerScores> h in curPlayerHighscores)
					{
						p2.SetHighscore(h.Value.Score, h.Key, h.Value.AdditionalData, h.Value.NativeRank);
					}
					
					List<eSocialType> typesToRemove = new List<eSocialType>();
					foreach(KeyValuePair<eSocialType, cSocialPlayerData> s in curPlayerServiceData)
					{
						typesToRemove.Add(s.Key);
					}
					int length = typesToRemove.Count;
					for(int i = 0; i < length; i++)
					{
						p1.RemoveSocialAccount(typesToRemove[i]);
					}
					
					// p1 is not removed here. bRemove tells the caller to remove it once it has no
					// services left, since the caller may be enumerating m_SocialPlayers.
					if(p1.GetNumberOfSocialServices() == 0)
					{
						bRemove = true;	
					}
					
					// m_Me follows the merged player, so GetMe returns p2 from now on.
					if(isMe)
					{
						m_Me = p2;
					}
				}
			}
			
			/// <summary>
			/// Removes the social player specified. 
			/// The really doesn't need to be this complex, but eh.. just in case complex methods are needed
			/// </summary>
			/// <param name="player">Player.</param>
			public void RemoveSocialPlayer(cSocialPlayer player)
			{
				if(player == null) return;
				
				m_SocialPlayers.Remove(player);
			}
			
			/// <summary>
			/// Removes the social;player with specified id and services type.
			/// </summary>
			/// <param name="socialType">The Social Service Type - e.g. Facebook</param>
			/// <param name="id">The ID - e.g. a facebook id</param>
			public void RemoveSocialPlayer(eSocialType socialType, string id)
			{
				// The player is found by ID whatever the service. They leave the list only once no
				// service remains on them.
				cSocialPlayer p = GetSocialPlayerWithID(id);
				if(p != null)
				{
					p.RemoveSocialAccount(socialType);
					if(p.GetNumberOfSocialServices() == 0)
					{
						m_SocialPlayers.Remove(p);
					}
				}
			}
			
			public void RemoveAllSocialPlayersWithService(eSocialType socialType)
			{
				// SOCIAL_SELF is refused, so the local player's own entry is never stripped by
				// this method.
				if(socialType == eSocialType.SOCIAL_SELF) return;
				
				List<string> ids = new List<string>();
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					if(p.IsConnectedToSocialService(socialType))
					{
						ids.Add(p.GetId(socialType));
					}
				}
				// IDs are gathered first and removed afterwards, because removal changes
				// m_SocialPlayers.
				foreach(string id in ids)
				{
					RemoveSocialPlayer(socialType, id);
				}
				
				ids.Clear();
			}
			
			/// <summary>
			/// Refreshes all avatars for all users for all services
			/// </summary>
			/// <param name="force">If set to <c>true</c> force.</param>
			public void RefreshAllAvatars(bool force)
			{
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					p.UpdateAvatar(force);
				}
			}
			
			/// <summary>
			/// Refreshes all avatars for a specific service.
			/// </summary>
			/// <param name="socialType">Social type.</param>
			/// <param name="force">If set to <c>true</c> force.</param>
			public void RefreshAllAvatarsForSocialService(eSocialType socialType, bool force)
			{
				foreach(cSocialPlayer p in m_SocialPlayers)
				{
					if(p.IsConnectedToSocialService(socialType))
					{
						p.UpdateAvatar(force);
					}
				}
			}
			#endregion
			#endregion Member Functions regarding Social Players
			#region Player Score Methods :P
			#region Update Score Methods
			/// <summary>
			/// Resets all scores for all leaderboards to 0, only required to call once since each player's leaderboard is saved locally.
			/// </summary>
			public void ResetAllScores()
			{
				int numLeaderboards = GetNumberOfLeaderboardModes();
				for(int i = 0; i < numLeaderboards; i++)
				{
					// Only the local player is reset. Every history slot and the highscore are
					// forced to 0.
					for(int j = 0; j < m_LeaderboardModes[i].HistoryLength; j++)
					{
						GetMe().ForceScoreUpdate(0, m_LeaderboardModes[i].m_LeaderboardName, j);
					}
					GetMe().ForceHighScoreUpdate(0, m_LeaderboardModes[i].m_LeaderboardName);
				}
			}
			
				
			/// <summary>
			/// Updates my score for a leaderboard - this is what should be called rather than using UpdateScoreForLeaderboard with after date etc
			/// BUT RATHER FOR SENDING TO SOCIAL CALL: SubmitSocialScoreForLeaderboard
			/// </summary>
			/// <param name="score">New score</param>
			/// <param name="leaderboardName">Leaderboard name.</param>
			public eSetScoreResult UpdateMyScore(int score, string leaderboardName, int historyIndex = 0, int additionalData = 0)
			{
				cSocialPlayer me = GetMe();
				if(me != null)
				{
					eSetScoreResult result = me.SetScore(score, leaderboardName, historyIndex, additionalData);
					// The score is submitted to the native service and an upload is requested only
					// when SetScore reports a change.
					if(result != eSetScoreResult.NO_CHANGE)
					{
						if(me.IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE))
						{
							cNativeSocial.Agent.SubmitScore(leaderboardName, score, additionalData);
						}
						if(me.IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK)
						&& cFFDatabaseController.GetInstance() != null)
						{
							RequestDatabaseUpload();
						}
					}
					return result;
				}
				return eSetScoreResult.NO_CHANGE;
			}
			
			/// <summary>
			/// This only sets a flag, so several requests in one frame lead to a single upload.
			/// Update starts the upload once Facebook is idle.
			/// </summary>
			public void RequestDatabaseUpload()
			{
				if ( cFFDatabaseController.GetInstance() != null )
				{
					m_DatabaseUploadRequested = true;
				}
			}
			
			/// <summary>
			/// Compiles player data to a serialized form for syncing.
			/// </summary>
			/// <param name="dict">Senddata here.</param>
			public void GetScoresForDBSync( Dictionary<string, object> dict )
			{
				cSocialPlayer me = GetMe();
				if(me == null) return;
				
				string key = cFFDatabaseController.GetInstance().GetHighscoreDataKey();
				int numLeaderboardsModes = GetNumberOfLeaderboardModes();
				// With exactly one leaderboard mode, the highscore is sent as a plain int under
				// the key. With any other count, including zero, it is sent as a name-to-int
				// dictionary. Readers of the sync data must handle both shapes.
				if(numLeaderboardsModes == 1)
				{
					dict.Add(key, me.GetHighscore(m_LeaderboardModes[0].m_LeaderboardName));
				}
				else
				{
					Dictionary<string, int> highscoresPerLeaderboard = new Dictionary<string, int>();
					int numLeaderboards = m_LeaderboardModes.Count;
					for(int i = 0; i < numLeaderboards; i++)
					{
						if(m_LeaderboardModes[i] == null) continue;
						int score = me.GetHighscore(m_LeaderboardModes[i].m_LeaderboardName);
						// Dictionary.Add throws if two modes share a leaderboard name. The same
						// applies below if dict already holds any of these keys.
						highscoresPerLeaderboard.Add(m_LeaderboardModes[i].m_LeaderboardName, score);	
					}
					dict.Add(key, highscoresPerLeaderboard);	
				}
				
				// upload the information about the weekly highscore
				int weeklyScoreTime = 0;
				int weeklyScore = -1;
				// "new_score" and "new_score_time" are sent only while a non-negative weekly score
				// is stored.
				if(GetHasReceivedWeeklyHighscore(out weeklyScore, out weeklyScoreTime))
				{
					dict.Add("new_score", weeklyScore);	
					dict.Add("new_score_time", weeklyScoreTime);
				}
				dict.Add("processed_week", me.GetLastProcessedWeek());
				
				Dictionary<string, string> socialServices = new Dictionary<string, string>();
				// IDs are encrypted for sync only when m_EncryptAssociatedIDs is true.
				me.GetConnectedServicesIDs(ref socialServices, m_EncryptAssociatedIDs, false);
				dict.Add("social_services", socialServices);
				
				key = cFFDatabaseController.GetInstance().GetSocialDataKey();
				dict.Add(key, me.GetPlayerGameData().GetDataForSync());
				
			}
			
			public void ReceiveScoresFromDBSync(Dictionary<string, object> dict)
			{
			}
			#endregion
			
			/// <summary>
			/// For external use - used to display at a fading screen until the sign is done with (e.g. the facebook loading screens are before this) - extremely unlikely to be used. 
			/// </summary>
			/// <returns><c>true</c>, if waiting for service was ised, <c>false</c> otherwise.</returns>
			/// <param name="socialType">Social type.</param>
			public bool IsWaitingForServiceRefresh(eSocialType socialType)
			{
				return WaitingForServiceRefresh(socialType);
			}
			/// <summary>
			/// Waitings for service.
			/// </summary>
			/// <returns><c>true</c>, if for service was waitinged, <c>false</c> otherwise.</returns>
			/// <param name="socialType">Social type.</param>
			public bool WaitingForServiceRefresh(eSocialType socialType)
			{
				switch(socialType)
				{
				case eSocialType.SOCIAL_INVALID:
				case eSocialType.SOCIAL_SELF:
				default:
					return false;
				case eSocialType.SOCIAL_FACEBOOK:
					// Facebook counts as busy while logging in, or while logged in with the
					// database controller busy.
					if(cFacebookManager.GetInstance().IsLoggedIn())
					{
						if(cFFDatabaseController.GetInstance().IsBusy())
							return true;
						
						return false;
					}
					else if(cFacebookManager.GetInstance().IsLoggingIn())
					{
						return true;	
					}
					return false;
				case eSocialType.SOCIAL_NATIVE:
					if(cNativeSocial.Agent.IsLoggedIn())
					{
						return cNativeSocial.Agent.IsBusy();
					}
					return false;
				}
			}
			
			
			/// <summary>
			/// gets the leaderboard with the specified name
			/// </summary>
			/// <returns>The leaderboard mode.</returns>
			/// <param name="leaderboardName">Leaderboard name.</param>
			public cLeaderboardModes GetLeaderboardMode(string leaderboardName)
			{
				foreach(cLeaderboardModes mode in m_LeaderboardModes)
				{
					if(string.Compare(mode.Name, leaderboardName, true) == 0)
					{
						return mode;	
					}
				}
				return null;
			}
			#endregion
			
			
			/// <summary>
			/// Aligns all the friends scores into the same week (so current games start the left event of a weekly index)
			/// If you load the game on launch and submit your scores after the server has done its thing then it is important to call
			/// this method to re align the scores that have already loaded for local/demo friends
			/// </summary>
			public void AlignFriendsScores()
			{
				int weekInDB = cFFDatabaseController.GetInstance().GetCurrentWeek();
				// A negative week from the database is treated as week 0.
				if(weekInDB < 0)
					weekInDB = 0;
				
				foreach(cLeaderboardModes leaderboard in m_LeaderboardModes)
				{
					if(leaderboard.IsWeeklyTournament)
					{
						int size = m_SocialPlayers.Count;
						for(int i = 0; i < size; i++)
						{
							if(m_SocialPlayers[i] != GetMe() && m_SocialPlayers[i].IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
							{
								m_SocialPlayers[i].MoveAlongWeeklyScores(leaderboard.Name, weekInDB);
							}
						}
					}
				}

				// the friends' scores are now this week's: processing the previous weeks must not move them again
				int numSocialPlayers = m_SocialPlayers.Count;
				for(int j = 0; j < numSocialPlayers; j++)
				{
					if(m_SocialPlayers[j] != GetMe() && m_SocialPlayers[j].IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
					{
						m_SocialPlayers[j].SetLastProcessedWeek(weekInDB);
					}
				}
			}
			
			
			#region Weekly Leaderboards
			
			/// <summary>
			/// Called from Update every frame while the process flag is set. Each early return
			/// leaves the flag set, so processing is retried on a later frame until it runs to the
			/// end and clears the flag itself.
			/// </summary>
			private void ProcessPreviousWeeklyLeaderboards(int processWeeksFrom)
			{
				if(!ShouldProcessWeeklyLeaderboards())
				{
					return;	
				}
				if(!GetMe().IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
				{
					return;
				}
				if(WaitingForServiceRefresh(eSocialType.SOCIAL_FACEBOOK))
				{
					// in this case we are going to allow it to wait for a refresh
					return;	
				}
				
				m_WeeklyResults.Clear();
				
				int weekInDB = cFFDatabaseController.GetInstance().GetCurrentWeek();
				if(weekInDB < 0) weekInDB = 0;
				
				// The weekly highscore marker is reset before the weeks are processed, so a score
				// submitted in an earlier week is not reported as new.
				ResetReceivedNewWeeklyHighscore(GetMe());
				
				// How this function works is that, from the earlist week we still have in the database, we loopstep up to the current week
				//	Each week the social players are all moved along one index, and sorted. If the user is found in the facbook ids
				//	then we need to show the results for that current week.
				
				foreach(cLeaderboardModes leaderboard in m_LeaderboardModes)
				{
					if(leaderboard.IsWeeklyTournament)
					{
						int length = leaderboard.HistoryLength;
						
						// Clamps the first week to process into [weekInDB - HistoryLength - 1,
						// weekInDB]. For example, with weekInDB 10, HistoryLength 4 and a last
						// processed week of 2, processing starts from 5, so i runs 1..5. The
						// clamped value stays in processWeeksFrom for the leaderboards that
						// follow.
						if(processWeeksFrom < weekInDB - length-1)
						{
							processWeeksFrom = weekInDB - length-1;	
						}
						if(processWeeksFrom > weekInDB)
						{
							processWeeksFrom = weekInDB;
						}
						
						bool showWeeklyScores = false;
						for(int i = 1; i <= (weekInDB - processWeeksFrom); i++)
						{
							bool foundMe = false;
							// on the first step, move all scores along to the current week
							if(i == 1)
							{
								int size = m_SocialPlayers.Count;
								for(int j = 0; j < size; j++)
								{
									if(m_SocialPlayers[j].IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
									{
										m_SocialPlayers[j].MoveAlongWeeklyScores(leaderboard.Name, weekInDB);
									}
								}
							}
							
							
							if(!m_WeeklyResults.ContainsKey(leaderboard.Name))
							{
								List<sPreviousResults> weeklyResults = new List<sPreviousResults>();	
								m_WeeklyResults.Add(leaderboard.Name, weeklyResults);
							}
							// ME_FIRST puts the local player ahead of anyone with the same score.
							// The sort reorders m_SocialPlayers itself, so the indexed lookups
							// below walk the sorted order.
							SortListByScore(leaderboard.Name, i, eEqualResult.ME_FIRST);
							
							int sizeRe = GetNumberOfSocialPlayersForSocialService(eSocialType.SOCIAL_FACEBOOK);
							for(int j = 0; j < sizeRe; j++)
							{
								cSocialPlayer player = GetPlayerAtIndexForSocialService(j, eSocialType.SOCIAL_FACEBOOK);
								int theScore = player.GetScore(leaderboard.Name, i);
								
								// generate the results screen
								if(theScore > 0)
								{
									if(player == GetMe())
									{
										foundMe = true;
									}
									
									sPreviousResultScores result = new sPreviousResultScores(player, theScore);
									
									// Results for history index i are stored at list position i-1.
									// Empty entries are padded in so positions line up. For
									// example, if only week 3 has scores, positions 0 and 1 hold
									// empty results. No entry is added after the last week that
									// had a positive score.
									while(m_WeeklyResults[leaderboard.Name].Count < i) // add to handle'4 weeks in the past, but only really played 2 minutes ago etc - blank results
									{
										sPreviousResults dummy = new sPreviousResults(true);
										m_WeeklyResults[leaderboard.Name].Add(dummy);
									}
									m_WeeklyResults[leaderboard.Name][i-1].m_WeekResults.Add(result);
								}
							}
							// The show index is set to the most recent week (smallest i) in which
							// the local player had a positive score. Later weeks do not overwrite
							// it.
							if(foundMe && !showWeeklyScores)
							{
								leaderboard.ShowWeeklyLeaderboardIndex = i;
								showWeeklyScores = true;
							}
						}
					}
				}
				
				// set the last processed week for each player
				int numSocialPlayers = m_SocialPlayers.Count;
				// Every Facebook player, including the local one, is marked as processed up to
				// weekInDB. This stops HasDownloadedDataFromDatabase from scheduling the same
				// weeks again.
				for(int j = 0; j < numSocialPlayers; j++)
				{
					if(m_SocialPlayers[j].IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
					{
						m_SocialPlayers[j].SetLastProcessedWeek(weekInDB);
					}
				}
				
				// Clearing the flag here, and only here, ends the per-frame retries from Update.
				SetShouldProcessWeeklyLeaderboards(false);
				ResetWeeklyHighscoreValues();
			}
			
			/// <summary>
			/// Gets the previous week's result for the specified leaderboard - historyIndex is the week to request.
			/// </summary>
			/// <returns>The previous week result.</returns>
			/// <param name="leaderboardName">Leaderboard name.</param>
			/// <param name="historyIndex">History index.</param>
			public sPreviousResults GetPreviousWeekResult(string leaderboardName, int historyIndex)
			{
				// historyIndex is a position in the stored list. The results built for history
				// index i are at position i-1.
				if(!m_WeeklyResults.ContainsKey(leaderboardName))
				{
					return null;	
				}
				
				if(m_WeeklyResults[leaderboardName].Count <= historyIndex || historyIndex < 0)
				{
					return null;
				}
				
				return m_WeeklyResults[leaderboardName][historyIndex];
			}
			
			public bool GetMyPositionForPreviousWeek(string leaderboardName, int historyIndex, out int myPosition)
			{
				myPosition = -1;
				
				if(!m_WeeklyResults.ContainsKey(leaderboardName))
				{
					return false;	
				}
				
				if(m_WeeklyResults[leaderboardName].Count <= historyIndex || historyIndex < 0)
				{
					return false;
				}
				
				
				// The position is zero-based, among players with a positive score that week, in
				// sorted order.
				int index = 0;
				foreach(sPreviousResultScores result in m_WeeklyResults[leaderboardName][historyIndex].m_WeekResults)
				{
					if(result.m_Player == GetMe())
					{
						myPosition = index;
						return true;
					}
					index++;
				}
				return false;
			}
			#endregion
			
			/// <summary>
			/// Sets my rank out of all the global native players (since all-time high score change last time)
			/// </summary>
			/// <param name="rank">Rank.</param>
			public void SetMyGlobalRank(int rank)
			{
				m_MyGlobalNativeRank = rank;
			}
			
			/// <summary>
			/// Gets my rank out of all the global native players - -1 if not known
			/// </summary>
			/// <returns>The my global rank.</returns>
			public int GetMyGlobalRank()
			{
				return m_MyGlobalNativeRank;
			}
			
			/// <summary>
			/// Clears the all the globaly social players from native leaderboards
			/// </summary>
			public void ClearGlobalNativePlayers()
			{
				// The native agent is cleared only when global players are loaded.
				if(m_GlobalSocialPlayers.Count > 0)
				{
					cNativeSocial.Agent.ClearGlobalLoadedLeaderboards();
					m_GlobalSocialPlayers.Clear();
				}
			}
			
			#region External Facbook Sharing
			/// <summary>
			/// Shares a story on Facebook, or starts a Facebook login if not connected.
			/// </summary>
			/// <returns><c>true</c>, task was added, <c>false</c> otherwise.</returns>
			/// <param name="storyID">Type of story to share</param>
			/// <param name="replaceSource">Text to replace</param>
			/// <param name="replaceWith">Text to replace with</param>
			/// <param name="imageKey">Image key to display.</param>
			public bool ShareStory(string storyID, string replaceSource=null, string replaceWith=null, string imageKey = "")
			{
				if( IsConnetedToFacebook() )
				{
					return cFacebookManager.GetInstance().ShareStory( storyID, replaceSource, replaceWith, imageKey );
				}
				else if( cFacebookManager.GetInstance() != null && !cFacebookManager.GetInstance().IsLoggingIn() )
				{
					cFacebookManager.GetInstance().CallFBLogin();
				}
				return false;
			}
			#endregion
		}
	}
}
