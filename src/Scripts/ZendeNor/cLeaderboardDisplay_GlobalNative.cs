/*
 * Drives a leaderboard display from the native service's global scores. RequestRefresh clears the
 * items, shows the refreshing state, queues a refresh and asks the current agent to fetch the
 * global board named m_LeaderboardName. RefreshLeaderboard later grows the item pool to the number
 * of global players, fills it through PopulateLeaderboard and lays it out. The local player's row
 * reuses their highscore from the board named in m_GetMyHighscoreFromLeaderboardName.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElneRex.ZendeNor
{
	public class cLeaderboardDisplay_GlobalNative : cLeaderboardDisplay
	{
		/// <summary>
		/// Set through the out parameter of GetNumberOfGlobalNativeSocialPlayers on each refresh.
		/// </summary>
		protected bool m_bNeedToAddMeAtEnd = false;

		[Tooltip("If you want to get your own highscore from another leaderboard, put the leaderbord name here")]
		public string m_GetMyHighscoreFromLeaderboardName = "Main";

		public override void RequestRefresh(bool force = false)
		{
			// had to put this in as we see NPCOMMUNICATIONS crashes later in the game
			ResetLeaderboardItems();

			ShowRefreshDisplay(true);

			if (force == true)
			{
				m_InitalRefreshRequestTimer = m_TimeBetweenInitialRefreshRequests;
			}

			m_RefreshQueued = true;

			cNativeSocialLeaderboard foundLeaderboard = cNativeSocial.Agent.GetLeaderboardWithName(m_LeaderboardName, false, cNativeSocialManager.eLeaderboardPlayerScope.COLLECTION_GLOBAL);
			if (foundLeaderboard != null)
			{
				// ForceAllowRefresh backdates the board's last refresh, so its
				// CanLeaderboardBeRefreshed check passes immediately for this request.
				cSocialPlayerManager.GetInstance().ClearGlobalNativePlayers();
				foundLeaderboard.ForceAllowRefresh();
				cNativeSocial.Agent.GetLeaderboardScores(foundLeaderboard);
			}
		}

		protected override void RefreshLeaderboard()
		{
			if (cSocialPlayerManager.GetInstance() != null)
			{				
				// At least one item is needed. With no global players the count is 1, and
				// PopulateLeaderboard shows only the local player.
				int numDisplayItemsNeeded = Mathf.Max(1,
				                                      cSocialPlayerManager.GetInstance().GetNumberOfGlobalNativeSocialPlayers(out m_bNeedToAddMeAtEnd));
				int numDisplayItemsHave = m_LeaderboardItems.Count;

				if (numDisplayItemsNeeded > numDisplayItemsHave)
				{
					// Items are only ever added, never removed. With 5 players and 3 items, 2 are
					// added. With 2 players and 4 items, the two spare items are left unfilled.
					int addNumDisplayItems = numDisplayItemsNeeded-numDisplayItemsHave;
					for (int i=0; i<addNumDisplayItems; ++i)
					{
						AddNewAvatarItem();
					}
				}

				ResetLeaderboardItems();
				PopulateLeaderboard(numDisplayItemsNeeded);
				ShowGameCenterLoginIncentive(true); // true, as it can be external
				PositionLeaderboardItems();
				AfterRefresh();
			}
			else
			{
				ResetLeaderboardItems();
			}
		}

		protected override void PopulateLeaderboard(int numDisplayItemsNeeded)
		{
			m_NumActiveItems = 0;
			
			int displayItemIndex = 0;
			foreach(KeyValuePair<GameObject, cAvatarDisplay> avatarKeyValue in m_LeaderboardItems)
			{
				// ensure we have enough mojo items
				if (displayItemIndex < numDisplayItemsNeeded)
				{
					// Single-item case: the local player is shown as SOCIAL_SELF with rank 1 and
					// the score from m_GetMyHighscoreFromLeaderboardName.
					if (numDisplayItemsNeeded == 1)
					{
						cSocialPlayer me = cSocialPlayerManager.GetInstance().GetMe();
						avatarKeyValue.Value.SetVisible(true);
                        avatarKeyValue.Value.ChangeSocialPlayer(me, eSocialType.SOCIAL_SELF, 1,
                            m_DisplayType, m_GetMyHighscoreFromLeaderboardName, 0);
					}
					else
					{						
						cSocialPlayer socialPlayer = cSocialPlayerManager.GetInstance().GetPlayerAtIndexForGlobalNativeService(displayItemIndex);
						// An index with no player leaves that item untouched and uncounted in
						// m_NumActiveItems.
						if (socialPlayer != null)
						{
							int leaderboardRank = socialPlayer.GetRank(m_LeaderboardName, 0);
							// if it's me we need we need to copy my external highscore into my local highscore as we want to reuse my highscore display
							if (socialPlayer == cSocialPlayerManager.GetInstance().GetMe())
							{
								if (!string.IsNullOrEmpty(m_GetMyHighscoreFromLeaderboardName))
								{
									int myExternalHighscore = socialPlayer.GetHighscore(m_GetMyHighscoreFromLeaderboardName);
									socialPlayer.SetScoreFromExternalSource(myExternalHighscore, m_LeaderboardName, 0, -1, -1, true, false);									
								}

								// For the local player, the board rank is replaced by the
								// manager's global rank.
								leaderboardRank = cSocialPlayerManager.GetInstance().GetMyGlobalRank();
							}

							avatarKeyValue.Value.SetVisible(true);
							avatarKeyValue.Value.ChangeSocialPlayer(socialPlayer, eSocialType.SOCIAL_NATIVE, leaderboardRank,
                                m_DisplayType, m_LeaderboardName, 0);
							m_NumActiveItems++;
						}
					}
				}

				displayItemIndex++;
			}
		}
	}
}
