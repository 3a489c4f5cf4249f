/*
 * Serializable settings for one native leaderboard, plus a cooldown on how often it is refreshed.
 * LeaderboardHasRefreshed records the time, CanLeaderboardBeRefreshed compares elapsed seconds
 * with m_TimeBetweenRefreshes, and ForceAllowRefresh lifts the wait.
 */
using System;
using UnityEngine;

namespace ElneRex.ZendeNor
{
	[Serializable]
	public class	cNativeSocialLeaderboard
	{
		public cNativeSocialManager.eLeaderboardPlayerScope m_PlayerScope;
		[Tooltip("Note that for day and week settings, we do not have any control over the reset times etc")]

		public cNativeSocialManager.eLeaderboardTimeScope m_TimeScope;
		[Tooltip("This should be the leaderboard name as written in iTunes Connect or equivalent")]
		public string m_Name = string.Empty;
		[Tooltip("This should match a social learderboard name")]
		public string m_LinkToLeaderboardName = string.Empty;

		[Tooltip("How long between refreshes of the leaderboards")]
		public int m_TimeBetweenRefreshes = 120;

		private int m_TimesRefreshed = 0;
		private DateTime m_LastRefreshedTimestamp;
		
		
		public void	LeaderboardHasRefreshed()
		{
			m_LastRefreshedTimestamp = DateTime.UtcNow;
			++m_TimesRefreshed;
		}
		
		public bool CanLeaderboardBeRefreshed()
		{
			// A board that has never been refreshed is allowed, whatever the timestamp.
			if (m_TimesRefreshed == 0)
			{
				return true;
			}

			DateTime utcNow = DateTime.UtcNow;
			if ((utcNow - m_LastRefreshedTimestamp).TotalSeconds >= m_TimeBetweenRefreshes)
			{
				return true;
			}
			
			return false;
		}
		
		public void ForceAllowRefresh()
		{
			// Backdating by the full interval makes the elapsed time at least
			// m_TimeBetweenRefreshes. With 120, a board refreshed 60 s ago becomes refreshable
			// now.
			m_LastRefreshedTimestamp = DateTime.UtcNow.AddSeconds(-1*m_TimeBetweenRefreshes);
		}
	}
}
