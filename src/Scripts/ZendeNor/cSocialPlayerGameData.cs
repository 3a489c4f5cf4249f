/*
 * Per-player game progress, currently only the highest level reached, with a sync round trip.
 * GetDataForSync writes the level under the "HighestLevel" key, and UpdateDataFromSync merges a
 * received value through UpdateHighestLevel.
 */
using System;
using System.Collections.Generic;

namespace ElneRex.ZendeNor
{
	[Serializable]
	public class cSocialPlayerGameData
	{
		public enum	eUpdateDataRules
		{
			ALWAYS,
			ONLY_IF_LARGER,
			ONLY_IF_SMALLER
		}
		
		const string m_HighestLevelKey = "HighestLevel";
		public int m_HighestLevel = 0;
		
		public void	ClearData()
		{
			m_HighestLevel = 0;	
		}
		
		public void	CopyData(cSocialPlayerGameData copy)
		{
			// A null source leaves the current value as is.
			if (copy != null)
			{
				m_HighestLevel = copy.m_HighestLevel;
			}
		}
		
		public Dictionary<string, object> GetDataForSync()
		{
			Dictionary<string, object> syncDict = new Dictionary<string, object>();
			syncDict.Add(m_HighestLevelKey, m_HighestLevel);			
			
			return syncDict;
		}
		
		public void	UpdateDataFromSync(Dictionary<string, object> dict)
		{
			if (dict.ContainsKey(m_HighestLevelKey))
			{
				// Convert.ToInt32 works whether the stored object is an int, a long or a double.
				int updateValue = Convert.ToInt32(dict[m_HighestLevelKey]);
				
				// By default a remote value can only raise the level: local 12 and remote 9 keeps
				// 12. If the Facebook manager says to accept remote data, the level is set to 9.
				eUpdateDataRules updateRule = eUpdateDataRules.ONLY_IF_LARGER;
				
				if (cFacebookManager.GetInstance().ShouldConflictAcceptRemoteData() == true)
				{
					updateRule = eUpdateDataRules.ALWAYS;
				}
				
				UpdateHighestLevel(updateValue, updateRule);
			}
		}
		
		public int GetHighestLevel()
		{
			return m_HighestLevel;
		}
		
		public void	UpdateHighestLevel(int value, eUpdateDataRules updateRule)
		{
			switch(updateRule)
			{
				case eUpdateDataRules.ALWAYS :
				m_HighestLevel = value;
				break;
				
				case eUpdateDataRules.ONLY_IF_LARGER :
				if (value > m_HighestLevel)	m_HighestLevel = value;
				break;
				
				case eUpdateDataRules.ONLY_IF_SMALLER :
				if (value < m_HighestLevel)	m_HighestLevel = value;
				break;
			}	
		}
	}
}
