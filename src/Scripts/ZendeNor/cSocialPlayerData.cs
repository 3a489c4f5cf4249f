/*
 * Serializable identity record for one social player. It holds a primary ID, a list of further IDs
 * from other services, first and last names, an avatar texture, an underage flag and a separate
 * m_SoomlaUID string. After construction, only the avatar, the underage flag, the ID list and
 * m_SoomlaUID can change.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ElneRex.ZendeNor
{	
	[Serializable]
	public class	cSocialPlayerData
	{
		private string m_ID = string.Empty; // id that token comes from
		private List<string> m_AdditionalIDs = new List<string>();// if we have multiple instance of the same player, id'd against different services
		
		private string m_SoomlaUID = string.Empty;
		private string m_FirstName = string.Empty;
		private string m_LastName = string.Empty;
		private Texture2D m_Avatar = null;
		
		private bool m_Underage = false;
		
		public cSocialPlayerData(string id, string firstname, string lastname, Texture2D avatar, bool underage = false)
		{
			m_ID = id;
			m_FirstName = firstname;
			m_LastName = lastname;
			m_Avatar = avatar;
			
			m_Underage = underage;
		}
		
		public string ID {get{return m_ID;}}
		public string FirstName {get{return m_FirstName;}}
		public string LastName {get{return m_LastName;}}
		public string FullName
		{
			get
			{
				// Equal names collapse to one: "Sam"/"Sam" gives "Sam", while "Sam"/"Lee" gives
				// "Sam Lee".
				if (string.Compare(m_FirstName, m_LastName) == 0)
				{
					return m_FirstName;
				}
				
				return m_FirstName + " " + m_LastName;
			}
		}
		public Texture2D Avatar{ get{return m_Avatar;} set{m_Avatar = value;} }

		public bool Underage
		{
			get { return m_Underage; }
			set { m_Underage = value; }
		}
		
		/// <summary>
		/// Returns the live list, so adding through it skips the duplicate and primary-ID checks of
		/// AddAdditionalId.
		/// </summary>
		public List<string> AdditionalIDs{get{return m_AdditionalIDs;}}
		
		public string SoomlaUID { get { return m_SoomlaUID; } }
		
		//this is the id of an external service such as gamecenter or whatever that has linked to soomla
		public void AddSoomlaUID(string soomlaUID)
		{
			// Overwrites any previous value.
			m_SoomlaUID = soomlaUID;
		}
		
		public void	AddAdditionalId(string id)
		{
			// The primary ID and repeats are ignored, so the list holds distinct IDs that all
			// differ from ID.
			if (string.Compare(ID, id) != 0 && !m_AdditionalIDs.Contains(id))
			{
				m_AdditionalIDs.Add(id);
			}
		}
		
		public string GetAdditionalId(int index)
		{
			if (index >= 0 && index < m_AdditionalIDs.Count)
			{
				return m_AdditionalIDs[index];
			}
			
			// Out-of-range indexes yield an empty string instead of throwing.
			return string.Empty;
		}
		
		public int GetNumberOfAdditioalIds()
		{
			return m_AdditionalIDs.Count;
		}
		
		public bool ContainsAdditionalId(string id)
		{
			if (m_AdditionalIDs.Contains(id))
			{
				return true;
			}
			
			return false;
		}
	}
}
