/*
 * Keeps one player's linked social-service accounts together with their per-leaderboard scores: a
 * list of history slots per board plus a separate highscore per board. A player is built from one
 * account, then its score dictionaries are handed to the manager by reference, and only boards
 * that end up in them accept scores. Score writes go through SetScore or
 * SetScoreFromExternalSource, which only improve stored values and then feed SetHighscore. Weekly
 * boards are rotated by MoveAlongWeeklyScores together with the last processed week. Two comparer
 * factories sort players by a board slot or by highscore, settling ties around the local player.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElneRex.ZendeNor
{

  /// <summary>
  /// Describes one leaderboard's setup: its name, whether it runs as a weekly tournament and how
  /// many slots of history it keeps.
  /// </summary>
  [System.Serializable]
  public class cLeaderboardModes
  {
    
      public bool m_IsWeeklyTournament = false;
      public string m_LeaderboardName = string.Empty;
      [Tooltip("Must be at least 1. Defines how long the board is kept in history (useful for weekly tournaments etc)")]
      public int m_HistoryLength = 1;


      /// <summary>
      /// Private and without SerializeField, so Unity does not serialize it: it starts at -1 on
      /// every load and changes only through ShowWeeklyLeaderboardIndex.
      /// </summary>
      private int m_ShowWeeklyLeaderboardIndex = -1;


      public string Name { get { return m_LeaderboardName; } }
      public bool IsWeeklyTournament { get { return m_IsWeeklyTournament; } }
      /// <summary>
      /// Clamps bad inspector values so at least the current slot exists: 0 or -2 give 1, while 3
      /// stays 3.
      /// </summary>
      public int HistoryLength { get { return m_HistoryLength <= 0 ? 1 : m_HistoryLength; } }
      public int ShowWeeklyLeaderboardIndex
      {
          get { return m_ShowWeeklyLeaderboardIndex; }
          set { m_ShowWeeklyLeaderboardIndex = value; }
      }
  }

  /// <summary>
  /// Every score lookup is keyed by board name and guarded by ContainsKey, so unknown names read as
  /// 0 and writes to them do nothing.
  /// </summary>
  public class cSocialPlayer : System.IComparable
  {
    private int m_LastProcessedWeek = 0;   //This is used when using weekly leaderboards and this
                                            //player does not exist in memory, so we cannot process new weeks
                                            //for it. So store it here so we know to do it once the player is
                                            //brought back into memory, or else all weekly scores would be mixed.

    //Data <service, data>
    Dictionary<eSocialType, cSocialPlayerData> m_PlayerData = new Dictionary<eSocialType, cSocialPlayerData>();

    //Leaderboard Scores <leaderboardname, List<index0, index1, etc>>
    Dictionary<string, List<cSocialPlayerScores>> m_PlayerScores = new Dictionary<string, List<cSocialPlayerScores>>();

    //Allttime Highscores (well, highscores for now, not implement support for ALLtime) <leaderboardname, score>
    Dictionary<string, cSocialPlayerScores> m_PlayerHighscores = new Dictionary<string, cSocialPlayerScores>();

    //Game Data
    cSocialPlayerGameData m_PlayerGameData = new cSocialPlayerGameData();

    int System.IComparable.CompareTo(object obj)
    {
        return -1;
    }

    /// <summary>
    /// Zeroes every history slot of every board and every highscore, and the force methods'
    /// defaults set extra data and rank back to -1; linked accounts and the last processed week are
    /// kept.
    /// </summary>
    public void ResetAllData()
    {
      m_PlayerGameData.ClearData();
      foreach(KeyValuePair<string, List<cSocialPlayerScores>> kvp in m_PlayerScores)
      {
        // The slot count is read once per board; ForceScoreUpdate only writes fields, so the lists
        // keep their length during the loop.
        for(int i = 0, isize = kvp.Value.Count; i < isize; ++i)
        {
          ForceScoreUpdate(0, kvp.Key, i);
        }
      }

      foreach(KeyValuePair<string, cSocialPlayerScores> kvp in m_PlayerHighscores)
      {
        ForceHighScoreUpdate(0, kvp.Key);
      }
    }

    public cSocialPlayerGameData GetPlayerGameData()
    {
      return m_PlayerGameData;
    }

    /// <summary>
    /// Orders players by one slot of one board; players lacking that board or slot count as 0,
    /// because GetScore returns 0 for them.
    /// </summary>
    private class SortByLeaderboardScoreHelper : IComparer<cSocialPlayer>
    {
      private int m_SortHistoryIndex = 0;
      private string m_SortLeaderboardName = "Main";
      private cSocialPlayerManager.eEqualResult m_SortEqualResolver = cSocialPlayerManager.eEqualResult.ME_FIRST;
      private bool m_SortDescending = true;

      public SortByLeaderboardScoreHelper(string leaderboardName, int historyIndex = 0, cSocialPlayerManager.eEqualResult equalResolver = cSocialPlayerManager.eEqualResult.ME_FIRST, bool descending = true)
      {
        m_SortLeaderboardName = leaderboardName;
        m_SortHistoryIndex = historyIndex;
        m_SortEqualResolver = equalResolver;
        m_SortDescending = descending;
      }

      /// <summary>
      /// Descending order compares y to x, so with scores 300 and 150 the 300 player comes first.
      /// The manager is asked for the local player only on a tie: ME_FIRST puts it before the other
      /// (-1 when it is x, 1 when it is y), ME_LAST does the reverse, and any other tie returns 0.
      /// </summary>
      public int Compare(cSocialPlayer x, cSocialPlayer y)
      {
        // A player compared with itself must give 0 before the tie rules run, or ME_FIRST would
        // report the local player as smaller than itself.
        if(x == y) return 0;
        int xscore = x.GetScore(m_SortLeaderboardName, m_SortHistoryIndex);
        int yscore = y.GetScore(m_SortLeaderboardName, m_SortHistoryIndex);
        int result = 0;
        if (m_SortDescending)
          result = yscore.CompareTo(xscore);
        else
          result = xscore.CompareTo(yscore);

        if(result == 0)
        {
          switch(m_SortEqualResolver)
          {
            case cSocialPlayerManager.eEqualResult.FIRST_FOUND:
              {
                return result;
              }
            case cSocialPlayerManager.eEqualResult.ME_FIRST:
              {
                if(x == cSocialPlayerManager.GetInstance().GetMe())
                {
                  return -1;
                }
                else
                {
                  return y == cSocialPlayerManager.GetInstance().GetMe() ? 1 : 0;
                }
              }
            case cSocialPlayerManager.eEqualResult.ME_LAST:
              {
                if(x == cSocialPlayerManager.GetInstance().GetMe())
                {
                  return 1;
                }
                else
                {
                  return y == cSocialPlayerManager.GetInstance().GetMe() ? -1 : 0;
                }
              }
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Returns a new comparer for List.Sort and the like; historyIndex 0 is the current slot, and
    /// higher values reach back into the board's kept history.
    /// </summary>
    public static IComparer<cSocialPlayer> SortByLeaderboardScore(string leaderboardName, int historyIndex = 0, cSocialPlayerManager.eEqualResult equalResolver = cSocialPlayerManager.eEqualResult.ME_FIRST, bool descending = true)
    {
      return new SortByLeaderboardScoreHelper(leaderboardName, historyIndex, equalResolver, descending);
    }

    /// <summary>
    /// Same ordering and tie rules as the board-slot comparer, but reads the single highscore kept
    /// per board, which is 0 for unknown boards.
    /// </summary>
    private class SortByAllTimeHighscoreHelper : IComparer<cSocialPlayer>
    {
      private string m_SortLeaderboardName = "Main";
      private cSocialPlayerManager.eEqualResult m_SortEqualResolver = cSocialPlayerManager.eEqualResult.ME_FIRST;
      private bool m_SortDescending = true;

      public SortByAllTimeHighscoreHelper(string leaderboardName, cSocialPlayerManager.eEqualResult equalResolver = cSocialPlayerManager.eEqualResult.ME_FIRST, bool descending = true)
      {
          m_SortLeaderboardName = leaderboardName;
          m_SortEqualResolver = equalResolver;
          m_SortDescending = descending;
      }

      public int Compare(cSocialPlayer x, cSocialPlayer y)
      {
          if (x == y) return 0;
          int xscore = x.GetHighscore(m_SortLeaderboardName);
          int yscore = y.GetHighscore(m_SortLeaderboardName);
          int result = 0;
          if (m_SortDescending)
              result = yscore.CompareTo(xscore);
          else
              result = xscore.CompareTo(yscore);

          if (result == 0)
          {
              switch (m_SortEqualResolver)
              {
                  case cSocialPlayerManager.eEqualResult.FIRST_FOUND:
                      {
                          return result;
                      }
                  case cSocialPlayerManager.eEqualResult.ME_FIRST:
                      {
                          if (x == cSocialPlayerManager.GetInstance().GetMe())
                          {
                              return -1;
                          }
                          else
                          {
                              return y == cSocialPlayerManager.GetInstance().GetMe() ? 1 : 0;
                          }
                      }
                  case cSocialPlayerManager.eEqualResult.ME_LAST:
                      {
                          if (x == cSocialPlayerManager.GetInstance().GetMe())
                          {
                              return 1;
                          }
                          else
                          {
                              return y == cSocialPlayerManager.GetInstance().GetMe() ? -1 : 0;
                          }
                      }
              }
          }

          return result;
      }
    }

    public static IComparer<cSocialPlayer> SortByAllTimeHighscore(string leaderboardName, cSocialPlayerManager.eEqualResult equalResolver = cSocialPlayerManager.eEqualResult.ME_FIRST, bool descending = true)
    {
        return new SortByAllTimeHighscoreHelper(leaderboardName, equalResolver, descending);
    }

    //Constructor
    public cSocialPlayer(eSocialType socialType, string id, string firstName, string lastName, Texture2D avatar)
    {
      // The first account is added before the score dictionaries go to the manager by reference;
      // only boards present in them afterwards take scores, since every score method checks
      // ContainsKey first.
      AddSocialAccount(socialType, id, firstName, lastName, avatar);
      cSocialPlayerManager.GetInstance().BuildLeaderboards(ref m_PlayerScores, ref m_PlayerHighscores);
    }

    //Setification
    public void AddSocialAccount(eSocialType socialType, string id, string firstName, string lastName, Texture2D avatar)
    {
      // One entry per service: an account for a service that is already linked is ignored, and the
      // first account's data is kept.
      if (IsConnectedToSocialService(socialType))
        return;
      m_PlayerData.Add(socialType, new cSocialPlayerData(id, firstName, lastName, avatar, false));
	  // Refreshes the cross links so each linked account is also given the IDs of the others.
	  ResolveAdditionalIDs();
    }

    /// <summary>
    /// Attaches the UID to every linked entry whose ID equals socialId under string.Compare; an
    /// unknown socialId changes nothing.
    /// </summary>
    public void AddSoomlaUID(string socialId, string soomlaUID)
    {
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
        if(string.Compare(kvp.Value.ID, socialId) == 0)
        {
          kvp.Value.AddSoomlaUID(soomlaUID);
        }
      }
    }

    /// <summary>
    /// Adds socialId as an additional ID to every entry except the one whose own ID it is. Example:
    /// with Facebook ID a and native ID b, passing a reaches only the native entry.
    /// </summary>
    public void AddAdditionalSocialID(string socialId)
    {
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
        if(string.Compare(kvp.Value.ID, socialId) != 0)
        {
          kvp.Value.AddAdditionalId(socialId);
        }
      }
    }

    /// <summary>
    /// Returns null rather than an empty list when the service is not linked, so callers have to
    /// check for it.
    /// </summary>
    public List<string> GetAdditionalIDsForService(eSocialType socialType)
    {
      if (IsConnectedToSocialService(socialType))
      {        
        return m_PlayerData[socialType].AdditionalIDs;
      }
      return null;
    }

    /// <summary>
    /// Collects every linked ID first, then passes each one to AddAdditionalSocialID, so each entry
    /// is offered the IDs of all the other entries; with three services each is offered two.
    /// </summary>
    public void ResolveAdditionalIDs()
    {
      List<string> copyOfIds = new List<string>();

      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
            copyOfIds.Add(kvp.Value.ID);
      }

      foreach(string id in copyOfIds)
      {
        AddAdditionalSocialID(id);
      }
    }

    public void RemoveSocialAccount(eSocialType socialType)
    {
      // The SOCIAL_SELF account can never be unlinked here, and removing a service that is not
      // linked does nothing.
      if (socialType == eSocialType.SOCIAL_SELF)
        return;
      if(IsConnectedToSocialService(socialType))
        m_PlayerData.Remove(socialType);
    }

    public bool IsConnectedToSocialService(eSocialType socialType)
    {
      if (m_PlayerData.ContainsKey(socialType))
        return true;
      else
        return false;
    }

    /// <summary>
    /// True as soon as any one of the given services is linked; an empty array gives false.
    /// </summary>
    public bool IsConnectedToSocialService(eSocialType[] socialTypes)
    {
      for(int i = 0, isize = socialTypes.Length; i < isize; ++i)
      {
        if (m_PlayerData.ContainsKey(socialTypes[i]))
          return true;
      }
      return false;
    }

    public int GetNumberOfSocialServices()
    {
      return m_PlayerData.Count;
    }

    /// <summary>
    /// Only the Facebook avatar is refreshed. Without force, the request goes out only while no
    /// avatar is stored, and the entry's data object is passed to the Facebook manager.
    /// </summary>
    public void UpdateAvatar(bool force)
    {
        if (IsConnectedToSocialService(eSocialType.SOCIAL_FACEBOOK))
        {
            if (m_PlayerData[eSocialType.SOCIAL_FACEBOOK].Avatar == null || force)
            {
                cFacebookManager.GetInstance().GetAvatar(m_PlayerData[eSocialType.SOCIAL_FACEBOOK]);
            }
        }
    }

    /// <summary>
    /// Matches only each service's own ID; CheckForAdditionalID below searches the cross-linked IDs
    /// instead.
    /// </summary>
    public bool CheckForID(string id)
    {
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
        if (string.Compare(kvp.Value.ID, id) == 0)
          return true;
      }
      return false;
    }

    public bool CheckForAdditionalID(string id)
    {
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
        if (kvp.Value.ContainsAdditionalId(id))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Fills avatar and returns true when the service is linked and has an avatar, or has none but
    /// the manager holds a default texture; otherwise avatar is left untouched and false is
    /// returned.
    /// </summary>
    public bool GetAvatar(eSocialType socialType, ref Texture2D avatar)
    {
      if (IsConnectedToSocialService(socialType))
      {
        if (m_PlayerData[socialType].Avatar == null)
        {
          if (cSocialPlayerManager.GetInstance().HasDefaultTexture())
          {
            avatar = cSocialPlayerManager.GetInstance().GetDefaultTexture();
            return true;
          }
          return false;
        }
        avatar = m_PlayerData[socialType].Avatar;
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Unlike GetAvatar, the manager's default texture does not count here.
    /// </summary>
    public bool HasAvatar(eSocialType socialType)
    {
      if (IsConnectedToSocialService(socialType))
      {
        if (m_PlayerData[socialType].Avatar != null)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Unlinked services give string.Empty, here and in the three name getters below.
    /// </summary>
    public string GetId(eSocialType socialType)
    {
      if (IsConnectedToSocialService(socialType))
        return m_PlayerData[socialType].ID;
      return string.Empty;
    }

    public string GetFirstName(eSocialType socialType)
    {
      if (IsConnectedToSocialService(socialType))
        return m_PlayerData[socialType].FirstName;
      return string.Empty;
    }

    public string GetLastName(eSocialType socialType)
    {
      if (IsConnectedToSocialService(socialType))
        return m_PlayerData[socialType].LastName;
      return string.Empty;
    }

    public string GetFullName(eSocialType socialType)
    {
      if (IsConnectedToSocialService(socialType))
        return m_PlayerData[socialType].FullName;
      return string.Empty;
    }

    //historyIndex = 0, (current week) or deeper into history for weekly boards
    public int GetScore(string leaderboardName, int historyIndex = 0)
    {
      // A missing board, a negative index, or an index at or past the history length all read as
      // 0. Example: with three kept weeks, index 2 is the oldest and index 3 gives 0.
      if (m_PlayerScores.ContainsKey(leaderboardName) && m_PlayerScores[leaderboardName].Count > historyIndex && historyIndex >= 0)
      {
        return m_PlayerScores[leaderboardName][historyIndex].Score;
      }
      else
      {
        return 0;
      }
    }

    public int GetScore_Highscore(string leaderboardName)
    {
        return GetHighscore(leaderboardName);
    }

    /// <summary>
    /// Missing boards or slots give 0, while a slot with no rank recorded holds -1, so callers can
    /// see either value.
    /// </summary>
    public int GetRank(string leaderboardName, int historyIndex = 0)
    {
      if (m_PlayerScores.ContainsKey(leaderboardName) && m_PlayerScores[leaderboardName].Count > historyIndex && historyIndex >= 0)
      {
        return m_PlayerScores[leaderboardName][historyIndex].NativeRank;
      }

      return 0;
    }

    /// <summary>
    /// Boards missing from the highscore dictionary read as 0.
    /// </summary>
    public int GetHighscore(string leaderboardName)
    {
      if (m_PlayerHighscores.ContainsKey(leaderboardName))
        return m_PlayerHighscores[leaderboardName].Score;

      return 0;
    }

    /// <summary>
    /// Only improves the slot: it takes a higher score, a larger extra value, or a lower rank than
    /// the one stored, and -1 counts as an unset extra value or rank. Example: with stored score
    /// 120 and rank -1, a call with 100 and rank 7 keeps 120, sets rank 7 and returns
    /// SCORE_UPDATED. A missing board or bad index returns NO_CHANGE.
    /// </summary>
    public cSocialPlayerManager.eSetScoreResult SetScore(int score, string leaderboardName, int historyIndex = 0, int additionalData = -1, int nativeRank = -1, bool updateHighscore = true, bool ignoreIfWeeklyLeaderboard = false)
    {
      if (m_PlayerScores.ContainsKey(leaderboardName) && m_PlayerScores[leaderboardName].Count > historyIndex && historyIndex >= 0)
      {
        bool updateHighScoresAfter = false;
        bool setScore = false;
        // On a weekly board, values are written only when ignoreIfWeeklyLeaderboard is false; when
        // it is true, the stored slot stays as it is, yet a better value still counts as modified
        // and is passed on to SetHighscore.
        bool isWeeklyBoard = cSocialPlayerManager.GetInstance().GetLeaderboardMode(leaderboardName).IsWeeklyTournament;
        if(isWeeklyBoard && !ignoreIfWeeklyLeaderboard)
        {
            setScore = true;
        }

		bool modifiedScore = false;

        // The stored values are read before any write, so each of the three checks below compares
        // against the old slot.
        int currentScore = m_PlayerScores[leaderboardName][historyIndex].Score;
        int currentAdditionalData = m_PlayerScores[leaderboardName][historyIndex].AdditionalData;
        int currentRank = m_PlayerScores[leaderboardName][historyIndex].NativeRank;

        if (score > currentScore)
        {
          if(!isWeeklyBoard || setScore)
              m_PlayerScores[leaderboardName][historyIndex].Score = score;

		  modifiedScore = true;
        }
        if (additionalData > currentAdditionalData || (currentAdditionalData == -1 && additionalData != -1))
        {
          if(!isWeeklyBoard || setScore)
              m_PlayerScores[leaderboardName][historyIndex].AdditionalData = additionalData;

		  modifiedScore = true;
        }
        // Lower ranks are better and -1 means unranked. With stored 5, rank 3 is taken but rank 9
        // or -1 is not; with stored -1, any rank other than -1 is taken.
        if ((nativeRank < currentRank && nativeRank != -1) || (currentRank == -1 && nativeRank != -1))
        {
          if(!isWeeklyBoard || setScore)
              m_PlayerScores[leaderboardName][historyIndex].NativeRank = nativeRank;

		  modifiedScore = true;
        }

		//Score was modified, so update the highscores for this player
        if (modifiedScore && updateHighscore)
        {
          // The raw arguments go to SetHighscore, which applies its own rules; the highscore is
          // touched only when something here changed and updateHighscore is set.
          updateHighScoresAfter = SetHighscore(score, leaderboardName, additionalData, nativeRank) == cSocialPlayerManager.eSetScoreResult.HIGHSCORE_UPDATED;
        }

        // The manager hears of a new weekly value only for the current slot (index 0) of a weekly
        // board, and only when the write was allowed.
        if(modifiedScore && setScore && historyIndex == 0)
        {
          if(isWeeklyBoard)
          {
            cSocialPlayerManager.GetInstance().SetHasReceivedNewWeeklyHighscore(this, score);
          }
        }

		//Return the value.
        if (updateHighScoresAfter) return cSocialPlayerManager.eSetScoreResult.HIGHSCORE_UPDATED;
        // Results rank HIGHSCORE_UPDATED over SCORE_UPDATED over NO_CHANGE.
        if (modifiedScore) return cSocialPlayerManager.eSetScoreResult.SCORE_UPDATED;
        return cSocialPlayerManager.eSetScoreResult.NO_CHANGE;

      }
      return cSocialPlayerManager.eSetScoreResult.NO_CHANGE;
    }

    /// <summary>
    /// For the local player this is just SetScore with its weekly handling. For anyone else, the
    /// slot is improved by the same rules but written regardless of weekly mode, and the manager is
    /// not told of weekly highscores.
    /// </summary>
    public cSocialPlayerManager.eSetScoreResult SetScoreFromExternalSource(int score, string leaderboardName, int historyIndex = 0, int additionalData = -1, int nativeRank = -1, bool updateHighscore = true, bool ignoreIfWeeklyLeaderboard = false)
    {
        if (cSocialPlayerManager.GetInstance().GetMe() == this)
            return SetScore(score, leaderboardName, historyIndex, additionalData, nativeRank, updateHighscore, ignoreIfWeeklyLeaderboard);

        if (m_PlayerScores.ContainsKey(leaderboardName) && m_PlayerScores[leaderboardName].Count > historyIndex && historyIndex >= 0)
        {

            bool updateHighScoresAfter = false;
            
            int currentScore = m_PlayerScores[leaderboardName][historyIndex].Score;
            int currentAdditionalData = m_PlayerScores[leaderboardName][historyIndex].AdditionalData;
            int currentRank = m_PlayerScores[leaderboardName][historyIndex].NativeRank;

            bool modified = false;

            if (score > currentScore)
            {
                m_PlayerScores[leaderboardName][historyIndex].Score = score;
                modified = true;
            }
            if (additionalData > currentAdditionalData || (currentAdditionalData == -1 && additionalData != -1))
            {
                m_PlayerScores[leaderboardName][historyIndex].AdditionalData = additionalData;
                modified = true;
            }
            if ((nativeRank < currentRank && nativeRank != -1) || (currentRank == -1 && nativeRank != -1))
            {
                m_PlayerScores[leaderboardName][historyIndex].NativeRank = nativeRank;
                modified = true;
            }

            if (modified && updateHighscore)
                updateHighScoresAfter = SetHighscore(score, leaderboardName, additionalData, nativeRank) == cSocialPlayerManager.eSetScoreResult.HIGHSCORE_UPDATED;

            if (updateHighScoresAfter) return cSocialPlayerManager.eSetScoreResult.HIGHSCORE_UPDATED;
            if (modified) return cSocialPlayerManager.eSetScoreResult.SCORE_UPDATED;
        }
        return cSocialPlayerManager.eSetScoreResult.NO_CHANGE;
    }

    /// <summary>
    /// Overwrites the slot without comparing, so it can lower values; the defaults reset extra data
    /// and rank to -1, and out-of-range slots are ignored.
    /// </summary>
    public void ForceScoreUpdate(int score, string leaderboardName, int historyIndex = 0, int additionalData = -1, int nativeRank = -1)
    {
      if (m_PlayerScores.ContainsKey(leaderboardName) && m_PlayerScores[leaderboardName].Count > historyIndex && historyIndex >= 0)
      {
        m_PlayerScores[leaderboardName][historyIndex].Score = score;
        m_PlayerScores[leaderboardName][historyIndex].AdditionalData = additionalData;
        m_PlayerScores[leaderboardName][historyIndex].NativeRank = nativeRank;
      }
    }

    public cSocialPlayerManager.eSetScoreResult SetScore_Highscore(int score, string leaderboardName, int additionalData = -1, int nativeRank = -1)
    {
      return SetHighscore(score, leaderboardName, additionalData, nativeRank);
    }

    /// <summary>
    /// Keeps the per-board best using the same score and rank rules as SetScore. Extra data is
    /// taken only when it is positive and above the stored value, so 0 never replaces -1 here,
    /// although SetScore would store it.
    /// </summary>
    public cSocialPlayerManager.eSetScoreResult SetHighscore(int score, string leaderboardName, int additionalData = -1, int nativeRank = -1)
    {
      if (m_PlayerHighscores.ContainsKey(leaderboardName))
      {
        bool scoreUpdated = false;

        int currentScore = m_PlayerHighscores[leaderboardName].Score;
        int currentAdditionalData = m_PlayerHighscores[leaderboardName].AdditionalData;
        int currentRank = m_PlayerHighscores[leaderboardName].NativeRank;

        if (score > currentScore)
        {
          m_PlayerHighscores[leaderboardName].Score = score;
          scoreUpdated = true;
        }
        if (additionalData > currentAdditionalData && additionalData > 0)
        {
          m_PlayerHighscores[leaderboardName].AdditionalData = additionalData;
          scoreUpdated = true;
        }
        if ((nativeRank < currentRank && nativeRank != -1) || (currentRank == -1 && nativeRank != -1))
        {
          m_PlayerHighscores[leaderboardName].NativeRank = nativeRank;
          scoreUpdated = true;
        }

        if (scoreUpdated)
          return cSocialPlayerManager.eSetScoreResult.HIGHSCORE_UPDATED;
      }

      return cSocialPlayerManager.eSetScoreResult.NO_CHANGE;
    }

    /// <summary>
    /// Overwrites the highscore without comparing; ResetAllData calls it with 0 to clear each
    /// board.
    /// </summary>
    public void ForceHighScoreUpdate(int score, string leaderboardName, int additionalData = -1, int nativeRank = -1)
    {
      if (m_PlayerHighscores.ContainsKey(leaderboardName))
      {
        m_PlayerHighscores[leaderboardName].Score = score;
        m_PlayerHighscores[leaderboardName].AdditionalData = additionalData;
        m_PlayerHighscores[leaderboardName].NativeRank = nativeRank;
      }
    }

    /// <summary>
    /// Adds one entry per linked service, keyed by the service enum's name, holding the ID either
    /// as is or encrypted by the manager's AES helper. SOCIAL_SELF and SOCIAL_NATIVE are always
    /// left out, and Facebook is left out unless includeFacebookID is set. Dictionary.Add throws on
    /// an existing key, so dict must not already hold one of these service names.
    /// </summary>
    public void GetConnectedServicesIDs(ref Dictionary<string, string> dict, bool useEncryption, bool includeFacebookID)
    {
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
        if (kvp.Key == eSocialType.SOCIAL_SELF || kvp.Key == eSocialType.SOCIAL_NATIVE)//GOGGLE
          continue;
        if (kvp.Key == eSocialType.SOCIAL_FACEBOOK && !includeFacebookID)
          continue;

        if (useEncryption)
        {
          string encrypted = cSocialPlayerManager.GetInstance().GetSimplerAESEncryption().Encrypt(kvp.Value.ID);
          dict.Add(kvp.Key.ToString(), encrypted);
        }
        else
          dict.Add(kvp.Key.ToString(), kvp.Value.ID);
      }
    }

    /// <summary>
    /// Assumes you had a new wekk since the last time and shifts all weekly scores along
    /// </summary>
    /// <param name="leaderboardName"></param>
    /// <param name="currentWeek"></param>
    public void MoveAlongWeeklyScores(string leaderboardName, int currentWeek)
    {
      if (m_PlayerScores.ContainsKey(leaderboardName))
      {
        int historyLength = m_PlayerScores[leaderboardName].Count;

        // Runs one shift per week from m_LastProcessedWeek up to currentWeek but does not update
        // that field, so without SetLastProcessedWeek afterwards a second call with the same week
        // shifts again. Example: slots [50, 30, 10], last week 4, current week 6; the first pass
        // gives [0, 50, 30] and the second [0, 0, 50]. If currentWeek is not above the last week,
        // nothing moves.
        for (int newWeekIterate = m_LastProcessedWeek; currentWeek > newWeekIterate; newWeekIterate++)
        {
          //Move along one - Note size - 1. THe last one is removed
          for (int i = historyLength - 1; i > 0; i--)
          {
            // Copying from the end backwards lets each slot take its newer neighbour's values
            // before that neighbour is overwritten; the oldest slot's values are dropped.
            m_PlayerScores[leaderboardName][i].Score = m_PlayerScores[leaderboardName][i - 1].Score;
            m_PlayerScores[leaderboardName][i].AdditionalData = m_PlayerScores[leaderboardName][i - 1].AdditionalData;
            m_PlayerScores[leaderboardName][i].NativeRank = m_PlayerScores[leaderboardName][i - 1].NativeRank;
          }
          // The freed current slot gets the same empty state as a reset: score 0, extra data -1
          // and rank -1.
          m_PlayerScores[leaderboardName][0].Score = 0;
          m_PlayerScores[leaderboardName][0].AdditionalData = -1;
          m_PlayerScores[leaderboardName][0].NativeRank = -1;
        }
      }
    }

    public int GetLastProcessedWeek()
    {
      return m_LastProcessedWeek;
    }

    public void SetLastProcessedWeek(int week)
    {
      m_LastProcessedWeek = week;
    }

    //Getification
    public cSocialPlayerData GetPlayerDataForID(string id)
    {
      // Returns the first entry, in dictionary order, whose own ID matches; additional IDs are not
      // searched, and null means no match.
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in m_PlayerData)
      {
        if (string.Compare(id, kvp.Value.ID) == 0)
          return kvp.Value;
      }
      return null;
    }

    public void GetAllPlayerData(out Dictionary<eSocialType, cSocialPlayerData> playerData, out Dictionary<string, List<cSocialPlayerScores>> playerScores, out Dictionary<string, cSocialPlayerScores> playerHighscores)
    {
      // The out parameters receive this player's live dictionaries, so any change made through
      // them changes this player.
      playerData = m_PlayerData;
      playerScores = m_PlayerScores;
      playerHighscores = m_PlayerHighscores;
    }

    /// <summary>
    /// Merges accounts from another source and keeps any service already linked. Unlike
    /// AddSocialAccount, it does not call ResolveAdditionalIDs, and the added data objects are the
    /// same instances as in the passed dictionary.
    /// </summary>
    public void AddPlayerDataToPlayer(Dictionary<eSocialType, cSocialPlayerData> playerData)
    {
      foreach(KeyValuePair<eSocialType, cSocialPlayerData> kvp in playerData)
      {
        if(!IsConnectedToSocialService(kvp.Key))
        {
          m_PlayerData.Add(kvp.Key, kvp.Value);
        }
      }
    }
  }
}
