/*
 * Holds designer-set local notification texts and schedules, decides when to show a custom
 * permission prompt, and saves the player's answer. cNotificationRule.PassRule checks login,
 * friend-count and leaderboard-position conditions through cSocialPlayerManager and fills in
 * player and friend names. cLocalNotification.IsValid requires every one of its rules to pass, and
 * GetNotificationText then fills the [Player], [Friend] and [TimeLeft] placeholders.
 * cLocalNotificationSchedule turns a delay plus time-of-day window rules into a delay in seconds,
 * or rejects it. The manager is a singleton set in Awake; permission state lives in PlayerPrefs
 * and is reloaded by RefreshPermissionStatus before CanScheduleNotifications or
 * ShowLocalNotificationRequestPopup decide anything.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneRex;
using ElneRex.ZendeNor;

namespace ElneRex
{
	public class cUserNotificationManager : MonoBehaviour {

		/// <summary>
		/// PlayerPrefs key for the Unix time, in UTC seconds, of the last custom permission prompt.
		/// UpdateTimeAsked writes it and Start reads it.
		/// </summary>
		const string m_TimeLastAskedKey = "LocalNotificationLastAsked";
		/// <summary>
		/// PlayerPrefs key for ePermissionStatus stored as an int (-1, 0 or 1).
		/// SetPermissionGranted and SetPermissionDenied write it, and RefreshPermissionStatus reads
		/// it back.
		/// </summary>
		const string m_PermissionsKey = "LocalNotificationPermissions";

		//#####################################################################
		//Custom rules - Leaderboard name filled from cLocalNotification
		public enum eNotificationRule
		{
			/// <summary>
			/// Values count up from 0 in declaration order, and Unity saves serialized enum fields
			/// as these ints. Inserting or reordering members therefore changes which rule existing
			/// Inspector data selects.
			/// </summary>
			REQUIRE_NO_FACEBOOK_LOGIN = 0,
			REQUIRE_FACEBOOK_LOGIN,
			REQUIRE_ANY_SOCIAL_LOGIN,
			
			REQUIRE_NO_SOCIAL_LOGIN,
			
			REQUIRE_WEEKLY_TOURNAMENT,
			
			REQUIRE_NO_FRIENDS_ON_FACEBOOK,
			REQUIRE_AT_LEAST_1_FACEBOOK_FRIEND,
			REQUIRE_NO_FRIENDS_AT_ALL_IN_ANY_SERVICE,
			REQUIRE_AT_LEAST_1_FRIEND_ON_ANY_SERVICE,
			
			REQUIRE_TOP_OF_FACEBOOK_LEADERBOARD,
			REQUIRE_NOT_TOP_OF_FACEBOOK_LEADERBOARD,
			REQUIRE_TOP_OF_LEADEROARD,
			REQUIRE_NOT_TOP_OF_LEADERBOARD,
		};
		
		//#####################################################################
		[System.Serializable]
		public class cNotificationRule
		{
			/// <summary>
			/// The one condition this rule tests. A notification can hold several of these, and
			/// cLocalNotification.IsValid combines them with AND.
			/// </summary>
			public eNotificationRule m_Rules;
			
			//#################################################################
			public bool PassRule(string leaderboardName, ref string playerName, ref string friendName)
			{
				// Returns whether the current social state meets m_Rules for the leaderboard named
				// by leaderboardName. playerName and friendName are written only by cases that
				// succeed with a name, so otherwise the caller's values survive, and several rules
				// in a row can each fill one. Every enum member has a case, so only a value
				// outside the enum reaches default, and it passes.
				switch(m_Rules)
				{
				default:
					return true;
					
				// Passes when the local player has 0 or 1 connected services.
				// GetNumberOfConnectedServices also returns 0 when no cSocialPlayerManager exists,
				// so this rule passes in that case.
				case eNotificationRule.REQUIRE_NO_SOCIAL_LOGIN:
					if (GetNumberOfConnectedServices() > 1) {
						return false;
					}
					return true;
					
				// Reaching the inner block means GetNumberOfConnectedServices found a manager, so
				// these calls skip the null check. Facebook is preferred over SOCIAL_NATIVE when
				// filling playerName. The rule still passes with playerName unchanged when neither
				// service matches.
				case eNotificationRule.REQUIRE_ANY_SOCIAL_LOGIN:
					if (GetNumberOfConnectedServices() > 1) {
						if (cSocialPlayerManager.GetInstance().IsConnetedToFacebook()) {
							playerName = cSocialPlayerManager.GetInstance().GetMe().GetFirstName(eSocialType.SOCIAL_FACEBOOK);
							return true;
						} else if (cSocialPlayerManager.GetInstance().IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE)) {
							playerName = cSocialPlayerManager.GetInstance().GetMe().GetFirstName(eSocialType.SOCIAL_NATIVE);
							return true;
						}
						return true;
					}
					return false;
					
				case eNotificationRule.REQUIRE_NO_FACEBOOK_LOGIN:
					// Passes when there is no manager at all; fails only when a manager exists and
					// reports a Facebook connection.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().IsConnetedToFacebook()) {
						return false;
					}
					return true;
					
				case eNotificationRule.REQUIRE_FACEBOOK_LOGIN:
					// Fails without a manager. On success, playerName becomes the local player's
					// Facebook first name.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().IsConnetedToFacebook()) {
						playerName = cSocialPlayerManager.GetInstance().GetMe().GetFirstName(eSocialType.SOCIAL_FACEBOOK);
						return true;
					}
					return false;
					
				case eNotificationRule.REQUIRE_WEEKLY_TOURNAMENT:
					// Needs a manager, a leaderboard mode for leaderboardName, and that mode's
					// IsWeeklyTournament flag. A missing mode makes the rule fail.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName).IsWeeklyTournament) {
						return true;
					}
					return false;
					
				case eNotificationRule.REQUIRE_TOP_OF_FACEBOOK_LEADERBOARD:
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null) {
						// Sorts by score for this leaderboard with ties putting the local player
						// first, so an equal score counts as being on top. More than one Facebook
						// player is required so that index 1 exists. For example, scores of 500
						// (me), 500 and 300 put me at index 0, and friendName becomes the first
						// name of the 500-score friend at index 1.
						cSocialPlayerManager.GetInstance().SortListByScore(leaderboardName, 0, cSocialPlayerManager.eEqualResult.ME_FIRST);
						if (cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayersForSocialService(eSocialType.SOCIAL_FACEBOOK) > 1) {
							if (cSocialPlayerManager.GetInstance().GetPlayerAtIndexForSocialService(0, eSocialType.SOCIAL_FACEBOOK) == cSocialPlayerManager.GetInstance().GetMe()) {
								friendName = cSocialPlayerManager.GetInstance().GetPlayerAtIndexForSocialService(1, eSocialType.SOCIAL_FACEBOOK).GetFirstName(eSocialType.SOCIAL_FACEBOOK);
								return true;
							}
						}
					}
					return false;
					
				case eNotificationRule.REQUIRE_NOT_TOP_OF_FACEBOOK_LEADERBOARD:
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null) {
						// There is no player-count check here. Because of ME_FIRST, a tie at the
						// top keeps the local player at index 0 and the rule fails. Otherwise
						// friendName is the Facebook first name of whoever leads.
						cSocialPlayerManager.GetInstance().SortListByScore(leaderboardName, 0, cSocialPlayerManager.eEqualResult.ME_FIRST);

						if (cSocialPlayerManager.GetInstance().GetPlayerAtIndexForSocialService(0, eSocialType.SOCIAL_FACEBOOK) != cSocialPlayerManager.GetInstance().GetMe()) {
							friendName = cSocialPlayerManager.GetInstance().GetPlayerAtIndexForSocialService(0, eSocialType.SOCIAL_FACEBOOK).GetFirstName(eSocialType.SOCIAL_FACEBOOK);
							return true;
						}
					}
					return false;
					
				case eNotificationRule.REQUIRE_TOP_OF_LEADEROARD:
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null) {
						// Same test as the Facebook version, but over the combined social player
						// list. The runner-up's name comes from Facebook if they are connected
						// there, otherwise from SOCIAL_NATIVE. A runner-up connected to neither
						// makes the rule fail.
						cSocialPlayerManager.GetInstance().SortListByScore(leaderboardName, 0, cSocialPlayerManager.eEqualResult.ME_FIRST);

						if (cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayers() > 1) {
							if (cSocialPlayerManager.GetInstance().GetPlayerAtIndex(0) == cSocialPlayerManager.GetInstance().GetMe()) {
								if (cSocialPlayerManager.GetInstance().GetPlayerAtIndex(1).IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK)) {
									friendName = cSocialPlayerManager.GetInstance().GetPlayerAtIndex(1).GetFirstName(eSocialType.SOCIAL_FACEBOOK);
									return true;
								} else if (cSocialPlayerManager.GetInstance().GetPlayerAtIndex(1).IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE)) {
									friendName = cSocialPlayerManager.GetInstance().GetPlayerAtIndex(1).GetFirstName(eSocialType.SOCIAL_NATIVE);
									return true;
								}
							}
						}
					}
					return false;
					
				case eNotificationRule.REQUIRE_NOT_TOP_OF_LEADERBOARD:
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null) {
						// Looks at the leader of the combined list when it is not the local
						// player. It takes the same Facebook-then-native preference for friendName
						// and fails when the leader has neither service.
						cSocialPlayerManager.GetInstance().SortListByScore(leaderboardName, 0, cSocialPlayerManager.eEqualResult.ME_FIRST);
						
						if (cSocialPlayerManager.GetInstance().GetPlayerAtIndex(0) != cSocialPlayerManager.GetInstance().GetMe()) {
							if (cSocialPlayerManager.GetInstance().GetPlayerAtIndex(0).IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK)) {
								friendName = cSocialPlayerManager.GetInstance().GetPlayerAtIndex(0).GetFirstName(eSocialType.SOCIAL_FACEBOOK);
								return true;
							} else if (cSocialPlayerManager.GetInstance().GetPlayerAtIndex(0).IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE)) {
								friendName = cSocialPlayerManager.GetInstance().GetPlayerAtIndex(0).GetFirstName(eSocialType.SOCIAL_NATIVE);
								return true;
							}
						}
					}
					return false;	
					
				case eNotificationRule.REQUIRE_NO_FRIENDS_ON_FACEBOOK:
					// Passes only when the Facebook player count is exactly 1. A count of 0, a
					// count above 1, or a missing manager or leaderboard mode all fail.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null && cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayersForSocialService(eSocialType.SOCIAL_FACEBOOK) == 1) {
						return true;
					}
					return false;
					
				case eNotificationRule.REQUIRE_AT_LEAST_1_FACEBOOK_FRIEND:
					// Needs more than one Facebook player. A count of 0 fails here just as it does
					// for REQUIRE_NO_FRIENDS_ON_FACEBOOK, so the two rules are not exact
					// opposites.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null && cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayersForSocialService(eSocialType.SOCIAL_FACEBOOK) > 1) {
						return true;
					}
					return false;
					
				case eNotificationRule.REQUIRE_NO_FRIENDS_AT_ALL_IN_ANY_SERVICE:
					// Inverted test: fails only when a manager, a leaderboard mode and more than
					// one player all exist. A missing manager or mode therefore passes.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null && cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayers() > 1) {
						return false;
					}
					return true;
					
				case eNotificationRule.REQUIRE_AT_LEAST_1_FRIEND_ON_ANY_SERVICE:
					// Exact opposite of REQUIRE_NO_FRIENDS_AT_ALL_IN_ANY_SERVICE: the same three
					// conditions, but the result is flipped.
					if (cSocialPlayerManager.GetInstance() != null && cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName) != null && cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayers() > 1) {
						return true;
					}
					return false;
				}
			}

			//#################################################################
			private int GetNumberOfConnectedServices() {
				// Returns 0 without a manager, which makes REQUIRE_NO_SOCIAL_LOGIN pass and
				// REQUIRE_ANY_SOCIAL_LOGIN fail.
				if (cSocialPlayerManager.GetInstance() != null) {
					return cSocialPlayerManager.GetInstance().GetMe().GetNumberOfSocialServices();
				}
				return 0;
			}
		}
		
		//#####################################################################
		[System.Serializable]
		public class cLocalNotification
		{
			/// <summary>
			/// One title and body pair. Either string may contain [Player], [Friend] and
			/// [TimeLeft], which GetNotificationText replaces.
			/// </summary>
			[System.Serializable]
			public class cLocalNotificationContents
			{
				public string m_NotificationTitle = string.Empty;
				[Multiline]
				public string m_NotificationBody = string.Empty;
			};
			
			//#################################################################
			[Tooltip("Name of the group. This needs to be unique")]
			public string m_NotificationGroupName = string.Empty;
			
			//#################################################################
			[Tooltip("Enter the name of the sound file or leave blank for the default")]
			public List<cLocalNotificationContents> m_TextOptions = new List<cLocalNotificationContents>();
			
			[Tooltip("Enter the name of the sound file or leave blank for the default")]
			public string m_SoundName = string.Empty;
			
			[Tooltip("Enter the name of the image file or leave blank for the default")]
			public string m_LaunchImage = string.Empty;
			
			//#################################################################
			[Tooltip("Any specific rules")]
			public List<cNotificationRule> m_Rules = new List<cNotificationRule>();
			
			/// <summary>
			/// Passed to every PassRule call for this notification. Leaderboard-based rules fail if
			/// cSocialPlayerManager has no mode under this name.
			/// </summary>
			[Tooltip("If there are any rules which rely on a leaderboard name, add them in here")]
			public string m_RulesLeaderboardName = "Main";
			
			//#################################################################
			public bool IsMemberOfAGroup() {
				// More than one text option makes GetNotificationText pick one at random. Exactly
				// one option always uses index 0.
				if (m_TextOptions.Count > 1) {
					return true;
				} else {
					return false;
				}
			}
			
			//#################################################################
			public bool IsValid(ref string playerName, ref string friendName) {
				// A notification with no text options is never valid, which also protects the
				// index-0 read in GetNotificationText. Rules are combined with AND and checking
				// stops at the first failure, so names set by earlier passing rules stay in
				// playerName and friendName even when the result is false. An empty rule list is
				// valid.
				if (m_TextOptions.Count > 0) {
					int numRules = m_Rules.Count;
					bool bPassed = true;
					
					for (int i = 0; i < numRules; i++) {
						if (!m_Rules[i].PassRule(m_RulesLeaderboardName, ref playerName, ref friendName)) {
							bPassed = false;
							break;
						}
					}
					return bPassed;
				} else {
					return false;
				}
			}
			
			//#################################################################
			public void GetNotificationText(out string title, out string body, string playerName, string friendName, int scheduledTimeInSeconds) {
				if (IsMemberOfAGroup()) {
					// The integer form of UnityEngine.Random.Range excludes the upper bound, so
					// randVal runs from 0 to Count-1. For example, three options give 0, 1 or 2.
					int randVal = UnityEngine.Random.Range(0, m_TextOptions.Count);
					title = m_TextOptions[randVal].m_NotificationTitle;
					body = m_TextOptions[randVal].m_NotificationBody;
				} else {
					title = m_TextOptions[0].m_NotificationTitle;
					body = m_TextOptions[0].m_NotificationBody;
				}
				
				// A null or empty name leaves the placeholder text in place, so templates should
				// only use [Player] or [Friend] together with rules that fill them.
				if (!string.IsNullOrEmpty(playerName)) {
					title = title.Replace("[Player]", playerName);
					body = body.Replace("[Player]", playerName);
				}
				
				if (!string.IsNullOrEmpty(friendName)) {
					title = title.Replace("[Friend]", friendName);
					body = body.Replace("[Friend]", friendName);
				}

				// [TimeLeft] is worked out for the moment the notification will fire, not for now,
				// using the same delay in seconds the caller scheduled with.
				title = FormatTimeLeftTillEndOfTournament(title, scheduledTimeInSeconds);
				body = FormatTimeLeftTillEndOfTournament(body, scheduledTimeInSeconds);
			}

			//#################################################################
			private string FormatTimeLeftTillEndOfTournament(string text, int scheduledTimeInSeconds) {
				// Without a database controller the text comes back unchanged, with any [TimeLeft]
				// left literally.
				if (ElneRex.Sync.cFFDatabaseController.GetInstance() == null) {
					return text;
				
				}
				string outputText = string.Empty;
				System.DateTime localTime = System.DateTime.Now;
				System.DateTime tournamentEndTime = System.DateTime.Now;

				System.DateTime scheduleTime = localTime.AddSeconds(scheduledTimeInSeconds);
				// The controller is asked how many seconds remain from the future fire time. That
				// count is added to now and the difference from now is taken, so the span is
				// timeLeft seconds, apart from the gap between the two DateTime.Now reads.
				int timeLeft = ElneRex.Sync.cFFDatabaseController.GetInstance().GetTimeLeftFromPoint(scheduleTime);

				tournamentEndTime = tournamentEndTime.AddSeconds(timeLeft);
				System.TimeSpan currentTimeTillTournmanetEnd = tournamentEndTime - localTime;
				
				int days = currentTimeTillTournmanetEnd.Days;
				int hours = currentTimeTillTournmanetEnd.Hours;
				int minutes = currentTimeTillTournmanetEnd.Minutes;

				// Only the largest non-zero unit is printed, with the rest dropped. For example,
				// 93600 seconds is 1 day 2 hours, giving "1 day", and 2 days 23 hours gives "2
				// days". The final branch covers every remaining minutes value, so outputText is
				// always set.
				if (days > 1) {
								outputText = text.Replace("[TimeLeft]", days.ToString() + " days");
				} else if (days == 1) {
					outputText = text.Replace("[TimeLeft]", days.ToString() + " day");
				} else if (hours > 1) {
					outputText = text.Replace("[TimeLeft]", hours.ToString() + " hours");	
				} else if (hours == 1) {
					outputText = text.Replace("[TimeLeft]", hours.ToString() + " hour");
				} else if (minutes > 1) {
					outputText = text.Replace("[TimeLeft]", minutes.ToString() + " minutes");	
				} else if (minutes <= 1) {
					outputText = text.Replace("[TimeLeft]", minutes.ToString() + " minutes");
				}
				return outputText;
			}
		};
		
		//#####################################################################
		[System.Serializable]
		public class cLocalNotificationSchedule
		{
			//#################################################################
			[Tooltip("Only used to make editing easier")]
			public string m_ScheduleName;
			
			public bool m_SetBadgeNumber = false;
			
			//#################################################################
			[Tooltip("Weeks till this notification is shown")]
			public int m_Weeks;

			[Tooltip("Days till this notification is shown")]
			public int m_Days;

			[Tooltip("Hours till this notification is shown")]
			public int m_Hours;

			[Tooltip("Minutes till this notification is shown")]
			public int m_Minutes;

			[Tooltip("Second till this notification is shown")]
			public int m_Seconds;
			
			//#################################################################
			[Tooltip("A list of the Groups you can choose from, these need to be entered exactly as given in the Local Notification section")]
			public List<string> m_ChooseFromGroups = new List<string>();
			
			//#################################################################
			[Tooltip("If no rules are set, the notification will be shown exactly after the number of days / weeks / months etc specified")]
			public List<cScheduleRules> m_Rules = new List<cScheduleRules>();
			
			//#################################################################
			int TimeToSeconds() {
				// Sums every field into a single int. For example, 1 week, 2 days and 3 hours
				// gives 604800 + 172800 + 10800 = 788400. The weeks term alone exceeds the int
				// range above 3550 weeks.
				int secsPerWeek = (m_Weeks * 60 * 60 * 24) * 7;
				int secsPerDay = (m_Days * 60 * 60 * 24);
				int secsPerHour = (m_Hours * 60 * 60);
				int secsPerMinute = (m_Minutes * 60);
				int secsPerSecond = m_Seconds;
				
				int totalSecs = secsPerWeek + secsPerDay + secsPerHour + secsPerMinute + secsPerSecond;
				
				return totalSecs;
			}

			//#################################################################
			public bool GetTimeTillDisplayed(out int scheduleTime) {
				// Starts from the fixed delay. With window rules, it moves the fire time inside an
				// allowed time-of-day range on the target day, adds a random spread, and returns
				// the seconds from now. It returns false with 0 when no valid time exists that
				// day.
				int numOfRules = m_Rules.Count;
				int timeTillDisplayInSeconds = TimeToSeconds();

				// With no rules, the fixed delay is used exactly and is always valid.
				if (numOfRules == 0) {
					scheduleTime = timeTillDisplayInSeconds;
					return true;
				}
				
				//Current Time
				System.DateTime timeNow = System.DateTime.Now;
				
				//Do it now + extra time
				System.DateTime timeToDoCheck = timeNow.AddSeconds(timeTillDisplayInSeconds);
				
				//Filter
				System.DateTime minTimeToShow = new System.DateTime(timeToDoCheck.Year, timeToDoCheck.Month, timeToDoCheck.Day);
				// The default window is the whole calendar day of the target time, from its
				// midnight to the next midnight. DONT_SHOW_BEFORE and DONT_SHOW_AFTER narrow it.
				System.DateTime maxTimeToShow = new System.DateTime(timeToDoCheck.Year, timeToDoCheck.Month, timeToDoCheck.Day);
				maxTimeToShow = maxTimeToShow.AddSeconds(24 * 60 * 60);
				// Minimum number of seconds from now before firing, set by DONT_SHOW_WITHIN. It
				// stays 0 when that rule is absent.
				int minTimeLimit = 0;

				//Sort out the times allowed within these constraints
				for (int i = 0; i < numOfRules; i++) {
					// Later rules of the same kind overwrite earlier ones. For the BEFORE and
					// AFTER rules, m_Time is read as seconds after midnight of the target day; for
					// example, _0830 is 30600 seconds, which gives 08:30.
					switch(m_Rules[i].m_Rule) {
					case eScheduleRule.DONT_SHOW_BEFORE:
						minTimeToShow = new System.DateTime(timeToDoCheck.Year, timeToDoCheck.Month, timeToDoCheck.Day);
						int minSeconds = (int)m_Rules[i].m_Time;
						minTimeToShow = minTimeToShow.AddSeconds(minSeconds);
						break;
						
					case eScheduleRule.DONT_SHOW_AFTER:
						maxTimeToShow = new System.DateTime(timeToDoCheck.Year, timeToDoCheck.Month, timeToDoCheck.Day);
						int maxSeconds = (int)m_Rules[i].m_Time;
						maxTimeToShow = maxTimeToShow.AddSeconds(maxSeconds);
						break;
						
					case eScheduleRule.DONT_SHOW_WITHIN:
						minTimeLimit = (int)m_Rules[i].m_Time;
						break;
					}
				}
				
				bool bShouldShowNextDay = false;
				// True only when the delay is at least one whole day, since TimeSpan.Days
				// truncates.
				System.TimeSpan checkToTimeNow = timeToDoCheck - timeNow; 
				if (checkToTimeNow.Days >= 1) {
					bShouldShowNextDay = true;
				}
				
				//Correct fro FROM MIDNIGHT - Ticket #770
				if (minTimeToShow.Hour == 0 && minTimeToShow.Minute == 0) {
					// A start bound at exactly midnight moves one second later, to 00:00:01.
					minTimeToShow = minTimeToShow.AddSeconds(1);
				}
				
				if (maxTimeToShow.Hour == 0 && maxTimeToShow.Minute == 0) {
					// Turns the default next-midnight end bound into 23:59:59 of the target day.
					// Otherwise its TimeOfDay of 00:00 would make the in-window branch below fail
					// for every target time.
					maxTimeToShow = maxTimeToShow.AddSeconds(-1);
				}
				
				//If we are showing the next day, make sure the time is set the min time of that day - 
				if (bShouldShowNextDay) {	
					// Compares hours only. When the delay is a day or more and the target hour is
					// later than the start bound's hour, the target is pulled back to the start
					// bound on the same day. For example, a 2-day delay landing at 15:00 with
					// DONT_SHOW_BEFORE _0900 becomes 09:00, which then takes the first branch
					// below.
					if (timeToDoCheck.Hour > minTimeToShow.Hour) {
						timeToDoCheck = minTimeToShow;
					}
				}

				//Check if time to show is before or in range of the sent in values
				if (timeToDoCheck.TimeOfDay <= minTimeToShow.TimeOfDay) {
					
					// Here the target is at or before the window start. The earliest allowed
					// moment is now plus the DONT_SHOW_WITHIN seconds; if the whole window ends
					// before that moment, scheduling is rejected.
					System.DateTime timeNowExtraMinsToCheck = timeNow.AddSeconds(minTimeLimit);
					if (maxTimeToShow < timeNowExtraMinsToCheck) {
						scheduleTime = 0;
						return false;
					}
					
					// Raises the window start to the earliest allowed moment, so the random pick
					// below never falls inside the DONT_SHOW_WITHIN gap.
					if (minTimeToShow <= timeNowExtraMinsToCheck) {
						minTimeToShow = timeNowExtraMinsToCheck;
					}
					
					System.TimeSpan checkDuration = maxTimeToShow - minTimeToShow;
					int checkDurationInSeconds = (int)checkDuration.TotalSeconds;		
					// Picks a uniform whole-second offset across the remaining window. For
					// example, 09:00 to 21:00 is 43200 seconds, giving an offset from 0 to 43199.
					int randomExtraSecondsOffset = Random.Range(0, checkDurationInSeconds);
					
					//Display during valid time
					timeToDoCheck = minTimeToShow.AddSeconds(randomExtraSecondsOffset);
					
				} else if (timeToDoCheck.TimeOfDay <= maxTimeToShow.TimeOfDay) {
					
					// Here the target already lies inside the window. The DONT_SHOW_WITHIN check
					// only rejects and does not move the target.
					System.DateTime timeNowExtraMinsToCheck = timeNow.AddSeconds(minTimeLimit);
					if (maxTimeToShow < timeNowExtraMinsToCheck) {
						scheduleTime = 0;
						return false;
					}
					
					// The spread runs from the target to the window end, so the notification never
					// fires earlier than the configured delay.
					System.TimeSpan checkDuration = maxTimeToShow - timeToDoCheck;
					int checkDurationInSeconds = (int)checkDuration.TotalSeconds;			
					int randomExtraSecondsOffset = Random.Range(0, checkDurationInSeconds);
					
					//Display during valid time
					timeToDoCheck = timeToDoCheck.AddSeconds(randomExtraSecondsOffset);
					
				} else {
					//Invalid time
					scheduleTime = 0;
					// A target later than the window end on its own day is rejected rather than
					// moved to the next day.
					return false;
				}
				
				System.TimeSpan timeTillNotify = timeToDoCheck - timeNow;
				// Seconds from now, truncated to an int. The caller uses this both as the delay
				// and as the basis for [TimeLeft].
				scheduleTime = (int)(timeTillNotify.TotalSeconds);
				return true;	
			}
			
			//#################################################################
			public bool IsValid(out int scheduleTime) {
				
				// Only wraps GetTimeTillDisplayed. scheduleTime is 0 whenever the result is false.
				scheduleTime = 0;
				if (GetTimeTillDisplayed(out scheduleTime) == true) {
					return true;	
				}

				return false;
			}
		};
		
		//#####################################################################
		[System.Serializable]
		public class cScheduleRules
		{
			public eScheduleRule m_Rule;
			/// <summary>
			/// For DONT_SHOW_BEFORE and DONT_SHOW_AFTER this is a time of day. For DONT_SHOW_WITHIN
			/// the same number is used as a plain duration, so _0130 means 5400 seconds.
			/// </summary>
			public eScheduleTimes m_Time;	
		};
		
		//#################################################################
		public enum eScheduleRule
		{
			DONT_SHOW_BEFORE,
			DONT_SHOW_AFTER,
			DONT_SHOW_WITHIN,
		};
		
		//#################################################################
		public enum eScheduleTimes
		{
			/// <summary>
			/// Each value is hours × 3600 + minutes × 60, the seconds past midnight. For example,
			/// _1730 = 61200 + 1800 = 63000.
			/// </summary>
			_0000 = (0 * 60 * 60) + (0 * 60),
			_0030 = (0 * 60 * 60) + (30 * 60),
			_0100 = (1 * 60 * 60) + (0 * 60),
			_0130 = (1 * 60 * 60) + (30 * 60),
			_0200 = (2 * 60 * 60) + (0 * 60),
			_0230 = (2 * 60 * 60) + (30 * 60),
			_0300 = (3 * 60 * 60) + (0 * 60),
			_0330 = (3 * 60 * 60) + (30 * 60),
			_0400 = (4 * 60 * 60) + (0 * 60),
			_0430 = (4 * 60 * 60) + (30 * 60),
			_0500 = (5 * 60 * 60) + (0 * 60),
			_0530 = (5 * 60 * 60) + (30 * 60),
			_0600 = (6 * 60 * 60) + (0 * 60),
			_0630 = (6 * 60 * 60) + (30 * 60),
			_0700 = (7 * 60 * 60) + (0 * 60),
			_0730 = (7 * 60 * 60) + (30 * 60),
			_0800 = (8 * 60 * 60) + (0 * 60),
			_0830 = (8 * 60 * 60) + (30 * 60),
			_0900 = (9 * 60 * 60) + (0 * 60),
			_0930 = (9 * 60 * 60) + (30 * 60),
			_1000 = (10 * 60 * 60) + (0 * 60),
			_1030 = (10 * 60 * 60) + (30 * 60),
			_1100 = (11 * 60 * 60) + (0 * 60),
			_1130 = (11 * 60 * 60) + (30 * 60),
			_1200 = (12 * 60 * 60) + (0 * 60),
			_1230 = (12 * 60 * 60) + (30 * 60),
			_1300 = (13 * 60 * 60) + (0 * 60),
			_1330 = (13 * 60 * 60) + (30 * 60),
			_1400 = (14 * 60 * 60) + (0 * 60),
			_1430 = (14 * 60 * 60) + (30 * 60),
			_1500 = (15 * 60 * 60) + (0 * 60),
			_1530 = (15 * 60 * 60) + (30 * 60),
			_1600 = (16 * 60 * 60) + (0 * 60),
			_1630 = (16 * 60 * 60) + (30 * 60),
			_1700 = (17 * 60 * 60) + (0 * 60),
			_1730 = (17 * 60 * 60) + (30 * 60),
			_1800 = (18 * 60 * 60) + (0 * 60),
			_1830 = (18 * 60 * 60) + (30 * 60),
			_1900 = (19 * 60 * 60) + (0 * 60),
			_1930 = (19 * 60 * 60) + (30 * 60),
			_2000 = (20 * 60 * 60) + (0 * 60),
			_2030 = (20 * 60 * 60) + (30 * 60),
			_2100 = (21 * 60 * 60) + (0 * 60),
			_2130 = (21 * 60 * 60) + (30 * 60),
			_2200 = (22 * 60 * 60) + (0 * 60),
			_2230 = (22 * 60 * 60) + (30 * 60),
			_2300 = (23 * 60 * 60) + (0 * 60),
			_2330 = (23 * 60 * 60) + (30 * 60),
		};
		
		//#####################################################################
		[Tooltip("It is strongly recommended that you do cancel all the local notifications when starting the game. New notifications will be made when exiting the game.")]	
		public bool m_CancelAllScheduledNotificationsOnGameStart = true;
		
		//#####################################################################
		[Tooltip("If this is ticked, no notifications will be shown until the player has confirmed they want to receive notifications. Note that this is only if we want custom permission requests. If this this false then the iOS request will show on startup.")]
		public bool m_RequestPermissionsBeforeShowing = true;
		
		//#####################################################################
		//This is for debugging purposes, so you can make sure certain notifications pop up at specific times
		[Tooltip("If you want to display a log in the Xcode console, enable this (Development Build only")]	
		public bool m_CreateLog;
		
		//#####################################################################
		[Tooltip("If you want to test the notifications, you can enter a factor to speed up time here (i.e. 60 will make 1 minute, 1 second). Note that iOS may not show notifications that occur within the first few seconds. This is only available in Development Builds")]	
		public int m_TestSpeedUpDisplayFactor;
		
		//#####################################################################
		[Tooltip("If you want everything to just spit out 10 seconds apart from the time you close, tick this box")]	
		public bool m_DebugScheduleAll;
		
		//#####################################################################
		[Tooltip("If you want to use I2 translation, tick this. It'll be automatically turned off if I2 isn't defined in the player Scripting Define Symbols")]	
		public bool m_UseI2Transalation = true;
		
		/// <summary>
		/// Component on the same GameObject, fetched in Awake. CheckRules uses it without a null
		/// check, but ShowLocalNotificationRequestPopup only reaches CheckRules after checking it
		/// is not null.
		/// </summary>
		cLocalNotificationManagerRules m_Rules;
		
		/// <summary>
		/// Loaded from PlayerPrefs in Start. While it is 0, GetTimeSinceLastAsked returns the full
		/// number of seconds since the Unix epoch.
		/// </summary>
		int m_TimeLastAsked = 0;
		
		/// <summary>
		/// Set by the first instance to run Awake; later instances destroy themselves.
		/// </summary>
		static cUserNotificationManager m_Instance = null;
		
		//#####################################################################
		public UnityEngine.Events.UnityEvent m_RequestPermissionAction;
		
		public enum ePermissionStatus
		{
			/// <summary>
			/// These numeric values are what is stored under m_PermissionsKey.
			/// </summary>
			NOT_REQUESTED = -1,
			DENIED = 0,
			GRANTED = 1,
		};
		
		/// <summary>
		/// In-memory copy of the stored status. RefreshPermissionStatus overwrites it from
		/// PlayerPrefs before each permission decision.
		/// </summary>
		ePermissionStatus m_PermissionsGranted = ePermissionStatus.NOT_REQUESTED;
		
		//#####################################################################
		public List<cLocalNotificationSchedule> m_LocalNotificationSchedule = new List<cLocalNotificationSchedule>();
		
		//#####################################################################
		public List<cLocalNotification> m_LocalNotifications = new List<cLocalNotification>();

		//#####################################################################
		void Awake()
		{
			// DontDestroyOnLoad runs before the duplicate check. A duplicate is destroyed
			// immediately and returns before CancelAllNotifications is called.
			DontDestroyOnLoad(gameObject);
			
			if (m_Instance == null) {
				m_Instance = this;
				m_Rules = GetComponent<cLocalNotificationManagerRules>();
			} else {
				DestroyImmediate(gameObject);
				return;
			}
			
			CancelAllNotifications();
		}
		
		//#####################################################################
		void Start()
		{
			// On first run the key is created with 0, so later reads always find it.
			if(PlayerPrefs.HasKey(m_TimeLastAskedKey)) {
				m_TimeLastAsked = PlayerPrefs.GetInt(m_TimeLastAskedKey);
			} else {
				m_TimeLastAsked = 0;
				PlayerPrefs.SetInt(m_TimeLastAskedKey, m_TimeLastAsked);
            }

			// Without the custom prompt, system registration is requested at startup with false
			// passed on. With the custom prompt, only the stored status is loaded here, and
			// registration waits for SetPermissionGranted.
			if (!m_RequestPermissionsBeforeShowing) {
				//If it needs to request us time when we should
				RegisterForUserNotification(false);
			}
			
			if (m_RequestPermissionsBeforeShowing)
				RefreshPermissionStatus();			
		}
		
		//#####################################################################
		void OnApplicationPause(bool paused)
		{
			// Resuming (paused is false) cancels notifications. Pausing goes on to the permission
			// check.
			if (!paused) {
				//Starting the app - Cancel notifications
				CancelAllNotifications();
				return;
			}

			//Quitting the app
			if (CanScheduleNotifications() == false)
				return;
			
			// Reached only when CanScheduleNotifications allows it; nothing is scheduled on this
			// path, only the message is logged.
			Debug.Log("Can't schedule notifications because UnityEngine.LocalNotification is only provided for iOS");
		}
		
		//#####################################################################
		public static cUserNotificationManager GetInstance()
		{
			return (m_Instance);
		}

		//#####################################################################
		public void ScheduleNotification(string title, string message, int timeTillShown) {
			// Only logs, and only when scheduling is allowed. The title, message and delay are not
			// used.
			if (CanScheduleNotifications()) {
				Debug.Log("Can't schedule notification because UnityEngine.LocalNotification is only provided for iOS");
			}
		}
		
		//#####################################################################
		public bool CanScheduleNotifications() {
			// Reloads the status from PlayerPrefs first. Without the custom prompt it returns true
			// regardless of status. With the custom prompt only GRANTED returns true, so
			// NOT_REQUESTED and DENIED both give false.
			RefreshPermissionStatus();
			
			if (m_RequestPermissionsBeforeShowing == false)
				return true;
			
			if (m_RequestPermissionsBeforeShowing)
			{
				if (m_PermissionsGranted == ePermissionStatus.GRANTED)
					return true;
			}
			
			return false;
		}
		
		//#####################################################################
		public cLocalNotificationManagerRules GetLocalNotificationRules()
		{
			// Returns null until an instance has run Awake and found a
			// cLocalNotificationManagerRules component.
			if (m_Instance != null && m_Rules != null) {
				return m_Rules;
			}
			return null;
		}
		
		//#####################################################################
		public void RegisterForUserNotification(bool bRespondToNoPermissions = true) {
			// Does nothing when RalsaTro has no instance. The flag is passed through unchanged.
			if (RalsaTro.GetInstance() == null) {
				return;
			}
			RalsaTro.GetInstance().RegisterUserNotificationService(bRespondToNoPermissions);
		}
		
		//#####################################################################
		public int GetTimeLastAsked() {
			return m_TimeLastAsked;
		}
		
		//#####################################################################
		public int GetTimeSinceLastAsked() {
			System.DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// Uses the same UTC Unix-seconds clock as UpdateTimeAsked, so the result is the number
			// of seconds since the last recorded prompt.
			int unixTimeJustAsked = (int)(System.DateTime.UtcNow - unixEpoch).TotalSeconds;
			return unixTimeJustAsked - m_TimeLastAsked;
		}
		
		//#####################################################################
		void UpdateTimeAsked() {
			System.DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// Also saved to PlayerPrefs, so the measure of time since the last prompt survives
			// restarts.
			int unixTimeJustAsked = (int)(System.DateTime.UtcNow - unixEpoch).TotalSeconds;
			m_TimeLastAsked = unixTimeJustAsked;
			PlayerPrefs.SetInt(m_TimeLastAskedKey, m_TimeLastAsked);
		}
		
		//#####################################################################
		void CancelAllNotifications() {
		}
		
		//#####################################################################
		void ResetBadgeIconCount() {
		}
		
		//#####################################################################
		public void SetPermissionGranted() {
			// Registration runs only on the change into GRANTED, so repeated calls do not register
			// again. The status is then saved.
			if (m_PermissionsGranted != ePermissionStatus.GRANTED) {
				RegisterForUserNotification(true);
			}
			
			m_PermissionsGranted = ePermissionStatus.GRANTED;
			PlayerPrefs.SetInt(m_PermissionsKey, (int)m_PermissionsGranted);
		}
		
		//#####################################################################
		public void SetPermissionDenied() {
			// Saving DENIED makes a later CheckRules use PassRulesForReRequest instead of
			// PassRulesForFirstRequest.
			m_PermissionsGranted = ePermissionStatus.DENIED;
			PlayerPrefs.SetInt(m_PermissionsKey, (int)m_PermissionsGranted);
		}
		
		//#####################################################################
		public bool ArePermissionsGranted() {
			return (m_PermissionsGranted == ePermissionStatus.GRANTED);
		}
		
		//#####################################################################
		public bool ArePermissionsDenied() {
			return (m_PermissionsGranted == ePermissionStatus.DENIED);
		}
		
		//#####################################################################
		public void RefreshPermissionStatus() {
			// A missing key is written as NOT_REQUESTED (-1), so the in-memory value and
			// PlayerPrefs match after this call.
			if(PlayerPrefs.HasKey(m_PermissionsKey)) {
				m_PermissionsGranted = (ePermissionStatus)PlayerPrefs.GetInt(m_PermissionsKey);
			} else {
				m_PermissionsGranted = ePermissionStatus.NOT_REQUESTED;
				PlayerPrefs.SetInt(m_PermissionsKey, (int)m_PermissionsGranted);
            }
		}
		
		//#####################################################################
		public  void AddNewLocalNotification(cLocalNotification notification)
		{
		}
		
		//#####################################################################
		public  void AddNewLocalNotification(string title, string body, int timeFromNow, string imageName = "", string soundName = "")
		{
		}
		
		//#####################################################################
		bool CheckRules() {
			// Already granted means no prompt. Whether to prompt for the first time or to ask
			// again is left to the rules component.
			switch(m_PermissionsGranted) {
			case ePermissionStatus.GRANTED:
				return false;
				
			case ePermissionStatus.NOT_REQUESTED:
				return m_Rules.PassRulesForFirstRequest();
				
			case ePermissionStatus.DENIED:
				return m_Rules.PassRulesForReRequest();
				
			default:
				return false;
			}
		}
		
		//#####################################################################
		//Returns true if the user should go through the prompt - Obvious cases will return false
		public bool ShowLocalNotificationRequestPopup() {
			// Steps in order: the rules component must exist, the status is reloaded,
			// custom-prompt mode must be on, the status must not be GRANTED, and CheckRules must
			// pass. Only then is the action invoked and the time recorded, so the next
			// GetTimeSinceLastAsked counts from this prompt.
			if (m_Instance != null && m_Rules != null) {
				RefreshPermissionStatus();
				
				if (m_RequestPermissionsBeforeShowing)
				{
					if (m_PermissionsGranted != ePermissionStatus.GRANTED) {
						if (CheckRules())
						{
							//Call The Action We Have Set And Set The Information As To When - Then return true so that the player sees the permission Request
							m_RequestPermissionAction.Invoke();
							UpdateTimeAsked();
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		//#####################################################################
		public void PlayerResponse_AllowNotifications() {
			// Entry point for the prompt's accept choice. It triggers system registration the
			// first time permission becomes GRANTED.
			SetPermissionGranted();
		}
		
		//#####################################################################
		public void PlayerResponse_DenyNotifications() {
			// Entry point for the prompt's decline choice. It stores DENIED without calling any
			// registration.
			SetPermissionDenied();
		}

		//#####################################################################
	}
}
