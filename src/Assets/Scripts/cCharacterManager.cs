using UnityEngine;
using System.Collections.Generic;
using Soomla.Store;
using ElneRex.Store;

// The team roster: the characters (teams) the player can own and play as, the one equipped and
// the teams a cup deals. Ownership and equipping go through the store, as cPitchManager's do.
public class cCharacterManager : MonoBehaviour
{
	[System.Serializable]
	public class cCharacterItem
	{
		public string m_SoomlaID;
		public GameObject m_CharacterPrefab;
		public GameObject m_HelmentPrefab;
		public bool m_bMascot;
		public float m_CharacterSelectMultiplier;
		[HideInInspector]
		public bool m_Unlocked;
		public cTournamentManager.eCup m_CupType = cTournamentManager.eCup.ROOKIE_CUP;
		public cTeamColours m_TeamColours;
		public cTeamColours m_AwayTeamColours;
	}

	private const string m_CategoryName = "Characters";

	public cCharacterItem[] m_Characters;

	[HideInInspector]
	public cCharacterItem m_EquippedCharacter;

	[HideInInspector]
	public cCharacterController m_CharacterController;

	private cCharacterItem m_LastAwardedCharacter = null;
	private bool m_bWaitingForPurchaseToComplete = false;
	private string m_ConfirmationBeforeEquipID = string.Empty;
	private bool m_bPurchasedInCharacterScreen = false;

	// The mascot model the character controller wears while the character shown is a mascot
	private GameObject m_MascotModel = null;
	private cCharacterItem m_MascotModelItem = null;

	void Awake()
	{
		cMasterManager.GetInstance().m_CharacterManager = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		StoreEvents.OnGoodBalanceChanged += onGoodBalanceChanged;

		m_Characters[0].m_Unlocked = true; // first character is unlocked

		m_EquippedCharacter = GetCharacterWithSoomlaID(cMasterManager.GetInstance().m_StoreManager.GetEquippedItem(m_CategoryName));
		if (m_EquippedCharacter == null)
		{
			m_EquippedCharacter = m_Characters[0];
			cMasterManager.GetInstance().m_StoreManager.GiveItemForFreeIfNotOwned(m_EquippedCharacter.m_SoomlaID, "Default Character", true);
			cMasterManager.GetInstance().m_StoreManager.EquipItem(m_EquippedCharacter.m_SoomlaID, false);
		}

		RecalculateNumUnlockedCharacters();
	}

	void OnDestroy()
	{
		StoreEvents.OnGoodBalanceChanged -= onGoodBalanceChanged;
	}

	void onGoodBalanceChanged(VirtualGood vg, int balance, int amountAdded)
	{
		if (vg == null || balance <= 0)
			return;

		VirtualCategory category = StoreInfo.GetCategoryForVirtualGood(vg.ItemId);
		if (category == null || string.Compare(category.Name, m_CategoryName, true) != 0)
			return;

		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (string.Compare(vg.ItemId, m_Characters[j].m_SoomlaID) == 0)
				UnlockCharacter(j);
		}
	}

	// A character is unlocked while the store holds it; the first one always is.
	public void RecalculateNumUnlockedCharacters()
	{
		cPeltaZaManager storeManager = cMasterManager.GetInstance().m_StoreManager;

		for (int i = 0; i < m_Characters.Length; ++i)
		{
			if (storeManager.GetItemBalance(m_Characters[i].m_SoomlaID) > 0)
				UnlockCharacter(i);
			else
				m_Characters[i].m_Unlocked = (i == 0);
		}
	}

	public int GetNumUnlockedCharacters()
	{
		RecalculateNumUnlockedCharacters();

		int numUnlocked = 0;
		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (m_Characters[j].m_Unlocked)
				++numUnlocked;
		}

		return numUnlocked;
	}

	public cCharacterItem GetEquippedCharacter()
	{
		return m_EquippedCharacter;
	}

	public cCharacterItem GetCharacterWithSoomlaID(string soomlaID)
	{
		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (string.Compare(soomlaID, m_Characters[j].m_SoomlaID) == 0)
				return m_Characters[j];
		}

		return null;
	}

	public cCharacterItem GetLastAwardedCharacter()
	{
		return m_LastAwardedCharacter;
	}

	// Any team but a mascot (the lockers hold team helmets)
	public cCharacterItem GetRandomCharacter()
	{
		List<cCharacterItem> teams = new List<cCharacterItem>();
		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (!m_Characters[j].m_bMascot)
				teams.Add(m_Characters[j]);
		}

		return teams[Random.Range(0, teams.Count)];
	}

	// A character the player doesn't own yet, or null when they own them all
	public cCharacterItem GetRandomLockedCharacter()
	{
		cPeltaZaManager storeManager = cMasterManager.GetInstance().m_StoreManager;
		List<cCharacterItem> locked = new List<cCharacterItem>();
		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (storeManager.GetItemBalance(m_Characters[j].m_SoomlaID) <= 0)
				locked.Add(m_Characters[j]);
		}

		return (locked.Count > 0) ? locked[Random.Range(0, locked.Count)] : null;
	}

	// The cup is the equipped team's; its other teams are the opponents. A cup with too few teams
	// for every round (the rookie cup has one) is made up with the other cups' teams, mascots aside.
	public void GetTeamsForCurrentCup(ref cTournamentManager.eCup cupType, ref cShuffleBag<cCharacterItem> teams)
	{
		cupType = m_EquippedCharacter.m_CupType;
		teams.Clear();

		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (m_Characters[j] != m_EquippedCharacter && m_Characters[j].m_CupType == cupType)
				teams.Add(m_Characters[j]);
		}

		if (teams.GetElementsCount() >= (int)cTournamentManager.eRound.WON_THE_CUP)
			return;

		for (int i = m_Characters.Length, j = 0; j < i; ++j)
		{
			if (m_Characters[j] != m_EquippedCharacter && m_Characters[j].m_CupType != cupType && !m_Characters[j].m_bMascot)
				teams.Add(m_Characters[j]);
		}
	}

	// Changing team during a tournament ends it, so the player is asked first
	public bool ShouldShowWarningBeforeEquipping()
	{
		cTournamentManager.eRound round = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetCurrentRound();
		return round != cTournamentManager.eRound.NONE && round != cTournamentManager.eRound.WON_THE_CUP;
	}

	// Unconfirmed, the id waits for the player's answer on the "are you sure" page (cButton
	// CHANGE_CHARACTER_CONFIRM equips it); confirmed, an owned character is equipped.
	public void EquipCharacter(string soomlaID, bool bConfirmed)
	{
		cCharacterItem character = GetCharacterWithSoomlaID(soomlaID);
		if (character == null || character == m_EquippedCharacter)
			return;

		if (!bConfirmed)
		{
			m_ConfirmationBeforeEquipID = soomlaID;
			cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.CHANGE_CHARACTER_SURE);
			return;
		}

		if (cMasterManager.GetInstance().m_StoreManager.GetItemBalance(soomlaID) > 0)
		{
			cMasterManager.GetInstance().m_StoreManager.EquipItem(soomlaID);
			m_EquippedCharacter = character;
		}
	}

	public string GetConfirmationBeforeEquipID()
	{
		return m_ConfirmationBeforeEquipID;
	}

	public void ResetConfirmationBeforeEquipID()
	{
		m_ConfirmationBeforeEquipID = string.Empty;
	}

	public bool IsWaitingForPurchaseToComplete()
	{
		return m_bWaitingForPurchaseToComplete;
	}

	public void SetIsWaitingForPurchaseToComplete(bool bWaiting)
	{
		m_bWaitingForPurchaseToComplete = bWaiting;
	}

	public void PurchaseCharacter(string soomlaID, cCharacterSelectScreen screen)
	{
		PurchaseCharacter(soomlaID, (bOwned) => screen.RefreshElement(soomlaID, bOwned));
	}

	public void PurchaseCharacter(string soomlaID, cSuggestedPurchase suggestedPurchase)
	{
		PurchaseCharacter(soomlaID, suggestedPurchase.RefreshDisplay);
	}

	private void PurchaseCharacter(string soomlaID, System.Action<bool> onFinished)
	{
		if (IsWaitingForPurchaseToComplete())
			return;

		SetIsWaitingForPurchaseToComplete(true);
		cMasterManager.GetInstance().m_StoreManager.StartPurchaseItem(soomlaID, true, null,
			() =>
			{
				SetIsWaitingForPurchaseToComplete(false);
				m_bPurchasedInCharacterScreen = true;
				AwardCharacter(soomlaID);
				onFinished(true);
			},
			() =>
			{
				SetIsWaitingForPurchaseToComplete(false);
				onFinished(false);
			});
	}

	public void GiveCharacterForFree(string soomlaID, string why)
	{
		cMasterManager.GetInstance().m_StoreManager.GiveItemForFreeIfNotOwned(soomlaID, why);
		AwardCharacter(soomlaID);
	}

	// A character newly won or bought: remembered for sharing, and the share page shown
	private void AwardCharacter(string soomlaID)
	{
		m_LastAwardedCharacter = GetCharacterWithSoomlaID(soomlaID);
		if (m_LastAwardedCharacter != null)
			cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.SHARE_CHARACTER_UNLOCK);
	}

	public void EnterCharacterScreen()
	{
		m_bPurchasedInCharacterScreen = false;
	}

	// No interstitial for a player who has just paid for a character
	public void ShowInterstitalOnExitCharacterSelectScreen()
	{
		if (!m_bPurchasedInCharacterScreen)
			AdFrameworkManager.GetInstance().ShowInterstitial("CharacterSelect");
	}

	// The character controller wears the equipped character's model, or, when bPenalties and it is
	// the enemy's penalty, the enemy team's: a mascot's own model, else the default one.
	public void UpdateCharacterModel(bool bPenalties)
	{
		if (m_CharacterController == null)
			return;

		cCharacterItem character = m_EquippedCharacter;
		bool bEnemy = bPenalties && !cMasterManager.GetInstance().m_TournamentManager.IsPlayerTurnPenaltyShot();
		if (bEnemy)
			character = cMasterManager.GetInstance().m_TournamentManager.GetEnemyTeam();

		if (m_MascotModel != null && character != m_MascotModelItem)
		{
			m_MascotModel.SetActive(false); // out of the controller's model search before it is gone
			Destroy(m_MascotModel);
			m_MascotModel = null;
			m_MascotModelItem = null;
		}

		if (character != null && character.m_bMascot && m_MascotModel == null && character.m_CharacterPrefab != null)
		{
			m_MascotModel = Instantiate(character.m_CharacterPrefab);
			m_MascotModelItem = character;
		}

		m_CharacterController.ChangeCharacter(m_MascotModel);
	}

	// Puts the camera rig (the camera manager's object) under the runner, so the cameras follow
	// the run: keeping its place in the world, or taking its place relative to the runner.
	public void AttachCamera(bool bAttach, bool bWorldPositionStays)
	{
		cCameraManager cameraManager = cMasterManager.GetInstance().m_CameraManager;
		if (cameraManager == null || m_CharacterController == null)
			return;

		cameraManager.transform.SetParent(bAttach ? m_CharacterController.transform.parent : null, bWorldPositionStays);
	}

	private void UnlockCharacter(int index)
	{
		if (index < m_Characters.Length && index >= 0)
		{
			m_Characters[index].m_Unlocked = true;
			if (cMasterManager.GetInstance().m_PlayerSave != null)
				cMasterManager.GetInstance().m_PlayerSave.GetSaveData().SetCharacterUnlocked(index);
		}
	}
}
