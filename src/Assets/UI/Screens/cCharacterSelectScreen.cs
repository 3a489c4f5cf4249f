/*
 * Builds a horizontal carousel of 3D character models inside a ScrollRect, one per entry in the
 * character manager's list, and keeps the name, index, cup, trophy and buy or select controls in
 * step with whichever model sits nearest the scroll position. Setup instantiates the models once,
 * spaced m_StepSize apart. OnEnable picks the starting index (the first unlocked but unseen
 * character, otherwise the equipped one) and jumps there. Every Update repeats held arrow presses,
 * snaps after a drag slows, scales and spins models by their distance from screen centre, hides
 * models outside the panel, and refreshes the details for the nearest index. Drag hooks, arrow
 * buttons and Scroll share m_Target, m_TargetH, m_LerpH and m_ForceIndex to decide whether the
 * view is easing, snapping or pinned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Soomla;
using System.Collections.Generic;
using Soomla.Store;
using TMPro;

public class cCharacterSelectScreen : MonoBehaviour {
	/// <summary>
	/// Fraction of the remaining gap covered per second while easing. At 4 and 60 frames per
	/// second, each frame closes about 6.7% of the distance to m_TargetH.
	/// </summary>
	public float m_SnapSpeed = 4.0f;
	/// <summary>
	/// StartSnap sets an easing target only when this is true and the ScrollRect scrolls
	/// horizontally.
	/// </summary>
	public bool m_SnapInH = true;

	public RectTransform m_Panel;
	public GameObject m_CharacterContainer;
	public TextMeshProUGUI m_CharacterName;
	public TextMeshProUGUI m_CharacterCount;

	public GameObject m_LeftButton;
	public GameObject m_RightButton;

	public GameObject m_LeftNewCharacterMarker;
	public GameObject m_RightNewCharacterMarker;

	public GameObject m_PurchaseButton;
	public GameObject m_SpecialPurchaseButton;
	public GameObject m_SelectButton;
	public GameObject m_DevCharacter;


	public TextMeshProUGUI m_CharacterPrice;
	public TextMeshProUGUI m_CharacterOwned;

	public TextMeshProUGUI m_CharacterCup;
	public TextMeshProUGUI m_CharacterLeague;

	/// <summary>
	/// Once a drag has ended, snapping starts when the absolute horizontal velocity falls below
	/// this value. It must be above zero for that test to ever pass.
	/// </summary>
	public float m_StartSnapSpeed = 0.0f;
	/// <summary>
	/// Degrees per second added to the y angle of the centred model while it spins.
	/// </summary>
	public float m_RotationSpeed = 0.0f;
	/// <summary>
	/// Seconds the view must stay nearly still before the centred model starts spinning.
	/// </summary>
	public float m_RotationDelay;

	public GameObject m_LockIcon;

	[Header("Trophies")]
	public cTrophyDisplay m_RookieCup;
	public cTrophyDisplay m_EnglishCup;
	public cTrophyDisplay m_ItalienCup;
	public cTrophyDisplay m_GermanCup;
	public cTrophyDisplay m_SpanishCup;
	public cTrophyDisplay m_EuropeanCup;
	public cTrophyDisplay m_InternationalCup;
	public cTrophyDisplay m_InvitationalCup;

	public TextMeshProUGUI m_NumTrophiesOwned;

	[Header("Flags")]
	public Image m_RookieFlag;
	public Image m_EnglishFlag;
	public Image m_ItalienFlag;
	public Image m_GermanFlag;
	public Image m_SpanishFlag;
	public Image m_EuropeanFlag;
	public Image m_InternationalFlag;
	public Image m_InvitationalFlag;

	private Canvas m_Canvas;
	private ScrollRect m_ScrollRect;

	/// <summary>
	/// Local distance from the first model to the last, m_StepSize * (count - 1).
	/// GetCharacterPositionPercentage divides by it.
	/// </summary>
	private float m_TotalWidth;

	/// <summary>
	/// While true, Update eases horizontalNormalizedPosition toward m_TargetH, a value in 0..1.
	/// </summary>
	private bool m_LerpH;
	private float m_TargetH;

	/// <summary>
	/// Index the view is moving to or resting on. Scroll steps from it and GetCurrentCharacter
	/// returns it.
	/// </summary>
	private int m_Target;
	/// <summary>
	/// Nearest index recorded on the first OnDrag of a gesture. StartSnap compares against it to
	/// tell whether the drag crossed a character.
	/// </summary>
	private int m_DragStartNearest;

	private List<GameObject> m_Characters = new List<GameObject>();

	private List<GameObject> m_LockIcons = new List<GameObject>();

	/// <summary>
	/// True between gestures. OnDrag clears it, and DragEnd and SetScrollIndex set it again.
	/// m_StartedSnap stops StartSnap from running more than once per drag.
	/// </summary>
	private bool m_DragInit = true;
	private bool m_StartedSnap;
	private bool m_bRotating;
	private float m_fRotationDelayed;

	private float m_fLockCheckTimer;

	/// <summary>
	/// When 0 or more, Update calls SetScrollIndex with it on every idle frame, pinning the view.
	/// OnDrag and Scroll reset it to -1.
	/// </summary>
	private int m_ForceIndex = -1;

	private bool m_HasBeenSetup = false;

	/// <summary>
	/// Only used to play the move sound when the nearest index changes.
	/// </summary>
	private int m_LastNearest;

	private string m_SelectedSoomlaID = string.Empty;

	/// <summary>
	/// -1 means no arrow is held, 0 means the next arrow and 1 means the previous arrow.
	/// </summary>
	private int m_ScrollArrowButtonHeldDown = -1;

	private float m_ScrollArrowInitialDelay = 0.75f;
	private float m_ScrollArrowSubsequentDelay = 0.04f;
	private float m_ScrollArrowTimer;

	/// <summary>
	/// Indices of characters unlocked but not yet viewed on this visit. RefreshElements removes
	/// each one as it is shown and uses the rest to light the side markers.
	/// </summary>
	private List<int> m_MarkCharactersAsUnseen = new List<int>();
	
	/// <summary>
	/// Normalised distance from screen centre (0 at centre, 1 at the edge) beyond which a model
	/// stays at m_SmallScale.
	/// </summary>
	public float m_ScalePercentage = 0.4f;
	public int m_SmallScale = 200;
	public int m_LargeScale = 300;
	public int m_SpaceAddition = 20;
	public float m_StepSize = 10.0f;

	/// <summary>
	/// Runs only once per component, guarded by m_HasBeenSetup. OnEnable calls it before choosing
	/// an index, because FindNearest and SetScrollIndex both read m_Characters.
	/// </summary>
	private void Setup()
	{
		if (m_HasBeenSetup)
			return;

		m_HasBeenSetup = true;

		m_Canvas = GetComponentInParent<Canvas>();

		m_ScrollRect = gameObject.GetComponent<ScrollRect>();
		m_ScrollRect.inertia = true;


		cCharacterManager.cCharacterItem[] characterItems = cMasterManager.GetInstance().m_CharacterManager.m_Characters;

		int numCharacters = characterItems.Length;

		RectTransform rtSelf = GetComponent<RectTransform>();
		RectTransform rtContentContainer = m_CharacterContainer.GetComponent<RectTransform>();

		// With 5 characters and a step of 10, m_TotalWidth is 40 and the container is 40 wider
		// than the viewport. Normalized positions 0 and 1 then centre the first and last model.
		m_TotalWidth = m_StepSize * (numCharacters - 1);
		rtContentContainer.sizeDelta = new Vector2(m_TotalWidth + rtSelf.rect.width, rtContentContainer.rect.height);

		// Models run from -m_TotalWidth/2 to +m_TotalWidth/2, for example -20, -10, 0, 10, 20 with
		// the numbers above.
		float startX = m_TotalWidth / 2.0f * -1;

		float constantY = -89.0f;

		Vector3 scaleVector = new Vector3(1.0f, 1.0f, 1.0f);

		int uiLayer = LayerMask.NameToLayer("UI");

		for (int i = 0; i < numCharacters; ++i)
		{
			cCharacterManager.cCharacterItem item = cMasterManager.GetInstance().m_CharacterManager.m_Characters[i];

			GameObject character = Instantiate(item.m_CharacterPrefab);
			if (character == null)
			{
				continue;
			}
			
			Transform characterTransform = character.transform;
			// The world position is kept on reparenting, but the local position, scale and
			// rotation set just below replace it.
			characterTransform.SetParent(m_CharacterContainer.transform, true);

			Vector3 localPosition = new Vector3(startX, constantY, -200.0f);
			characterTransform.localPosition = localPosition;

			characterTransform.localScale = scaleVector;
			// 270/158 is the rest pose that Update eases non-spinning models back toward.
			characterTransform.localEulerAngles = new Vector3(270.0f, 158.0f, 0.0f);

			cCharacterColours characterColours = character.GetComponent<cCharacterColours>();
			if (characterColours != null)
			{
				characterColours.UpdateColours(item.m_TeamColours);
			}

			cCharacterNumbers characterNumbers = character.GetComponent<cCharacterNumbers>();
			if (characterNumbers)
			{
				characterNumbers.SetupMainCharacter();
			}

			// Sets the layer on every child as well as the root, so the whole model hierarchy ends
			// up on the UI layer.
			SetLayerRecursively(character, uiLayer);

			m_Characters.Add(character);

			// The lock icon is parented to the model so it moves and scales with it. Update
			// indexes m_LockIcons in parallel with m_Characters.
			GameObject lockIcon = Instantiate(m_LockIcon);
			if (lockIcon != null)
			{
				Transform t = lockIcon.transform;
				t.SetParent(characterTransform, true);
				t.localPosition = new Vector3(0.352f, -0.944f, 0.6f);
				t.localScale = new Vector3(0.4f, 0.4f, 0.4f);
				
				m_LockIcons.Add(lockIcon);
			}

			startX += m_StepSize;
		}
	}

	/// <summary>
	/// Runs each time the screen is shown. If the store manager is absent it returns before Setup,
	/// and on a first show Update then stays idle because m_HasBeenSetup is still false.
	/// </summary>
	void OnEnable()
	{
		if(cMasterManager.GetInstance().m_StoreManager == null)
		{
			return;
		}

		cMasterManager.GetInstance().m_CharacterManager.RecalculateNumUnlockedCharacters();

		Setup();

		m_bRotating = true;
		m_fRotationDelayed = 0.0f;

		// check for new characters!
		m_fLockCheckTimer = 0.0f;

		cCharacterManager.cCharacterItem[] characterItems = cMasterManager.GetInstance().m_CharacterManager.m_Characters;
		int numCharacters = characterItems.Length;

		m_MarkCharactersAsUnseen.Clear();

		int index = 0;
		if (cMasterManager.GetInstance().m_PlayerSave.GetSaveData().HasAnyCharacterBeenUnlockedAndNotSeen())
		{
			// The scan starts at 1, so index 0 is never queued as unseen.
			for (int intCount = 1; intCount < numCharacters; intCount++)
			{
				if (cMasterManager.GetInstance().m_PlayerSave.GetSaveData().HasCharacterBeenUnlockedAndNotSeen(intCount))
				{
					m_MarkCharactersAsUnseen.Add(intCount);
				}
			}

			if (m_MarkCharactersAsUnseen.Count > 0)
			{
				// The list is filled in ascending order, so the view opens on the lowest unseen
				// index.
				index = m_MarkCharactersAsUnseen[0];
			}
		}
		else
		{
			// If no entry matches the equipped ID, index stays 0.
			string equippedSoomlaID = cMasterManager.GetInstance().m_CharacterManager.m_EquippedCharacter.m_SoomlaID;

			for (int intCount = 0; intCount < numCharacters; intCount++)
			{
				if (string.Compare(cMasterManager.GetInstance().m_CharacterManager.m_Characters[intCount].m_SoomlaID, equippedSoomlaID) == 0)
				{
					index = intCount;
					break;
				}
			}
		}

		// Seeding m_LastNearest with the start index keeps the first Update from playing the move
		// sound.
		m_LastNearest = index;

		SetScrollIndex(index);

		// Pins the view so Update keeps re-applying this index until the user drags or presses an
		// arrow.
		m_ForceIndex = m_Target;
		RefreshElements(m_Target);

		cMasterManager.GetInstance().m_CharacterManager.EnterCharacterScreen();
	}

	/// <summary>
	/// Order matters here. Held arrows and snapping move the ScrollRect first, then models are
	/// scaled, rotated and culled from their new screen positions, and finally the details are
	/// refreshed for the nearest index.
	/// </summary>
	void Update () 
	{
		if (!m_HasBeenSetup)
		{
			return;
		}

		if (m_ScrollArrowButtonHeldDown >= 0)
		{
			m_ScrollArrowTimer += Time.deltaTime;

			// Repeats start after 0.75 s and then fire every 0.04 s. The timer is reset to the
			// initial delay, not to zero, so only the short delay has to pass again. Held for 0.8
			// s, the first repeat fires at about 0.79 s.
			if (m_ScrollArrowTimer >= m_ScrollArrowInitialDelay)
			{
				if (m_ScrollArrowTimer - m_ScrollArrowInitialDelay >= m_ScrollArrowSubsequentDelay)
				{
					m_ScrollArrowTimer = m_ScrollArrowInitialDelay;

					if (m_ScrollArrowButtonHeldDown == 0)
					{
						Scroll(false);									
					}
					else
					{
						Scroll(true);
					}
				}
			}
		}

		int nearest = FindNearest();
		if (nearest != m_LastNearest)
		{
			cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CHARACTER_SELECT_LEFT_RIGHT);
			m_LastNearest = nearest;
		}

		// Spinning needs the view nearly still (under 1 unit per second), no drag in progress, and
		// an unlocked nearest character.
		bool rotate = Mathf.Abs(m_ScrollRect.velocity.x) < 1.0f && m_bRotating && cMasterManager.GetInstance().m_CharacterManager.m_Characters[nearest].m_Unlocked;
		if (rotate)
		{
			if (m_fRotationDelayed < m_RotationDelay)
			{
				m_fRotationDelayed += Time.deltaTime;
			}

			// The delay builds up only while those conditions hold, and any frame that breaks them
			// resets it to zero.
			if (m_fRotationDelayed < m_RotationDelay)
			{
				rotate = false;
			}
		}
		else
		{
			m_fRotationDelayed = 0.0f;
		}

		if(m_LerpH)
		{
			// Easing ends once the position is approximately equal to the target, which also
			// re-enables the idle branch below.
			m_ScrollRect.horizontalNormalizedPosition = Mathf.Lerp(m_ScrollRect.horizontalNormalizedPosition, m_TargetH, m_SnapSpeed * Time.deltaTime);
			if(Mathf.Approximately(m_ScrollRect.horizontalNormalizedPosition, m_TargetH))
			{
				m_LerpH = false;
			}
		}
		else
		{
			if (m_DragInit && (m_StartedSnap == false) && Mathf.Abs(m_ScrollRect.velocity.x) < m_StartSnapSpeed)
			{
				// At or past either end (0 or 1, for example during elastic overscroll) no easing
				// starts and the target just follows the nearest index. m_StartedSnap stays false,
				// so this check repeats every frame.
				if (m_ScrollRect.horizontalNormalizedPosition > 0.0f && m_ScrollRect.horizontalNormalizedPosition < 1.0f)
					StartSnap();
				else
					m_Target = nearest;
			}
			else if (m_ForceIndex >= 0)
			{
				SetScrollIndex(m_ForceIndex);
			}
		}

		// The flag is true for one frame after the timer passes one second, or on the frame after
		// OnCharacterUnlocked sets the timer to 1.
		bool checkLockState = (m_fLockCheckTimer >= 1.0f);
		if (checkLockState)
		{
			m_fLockCheckTimer = 0;
		}
		else
		{
			m_fLockCheckTimer += Time.deltaTime;
		}

		int count = m_Characters.Count;
		Camera cam = cMasterManager.GetInstance().m_UIMAnager.m_UICamera;
		int camWidth = Screen.width;

		float panelWidth = GetPanelWidth();
		
		for (int i = 0; i < count; ++i)
		{
			float screenXPos = cam.WorldToScreenPoint(m_Characters[i].transform.position).x;

			// Yields 0 at the screen centre and 1 at the screen edge. On a 1000-pixel screen, a
			// model at x 600 gives 100/500 = 0.2.
			float distanceFromCentre = Mathf.Abs(screenXPos - camWidth / 2.0f);
			distanceFromCentre /= camWidth / 2.0f;

			if (distanceFromCentre >= m_ScalePercentage)
			{
				m_Characters[i].transform.localScale = Vector3.one * m_SmallScale;
			} 
			else
			{
				// With m_ScalePercentage 0.4 and a distance of 0.2, scaleLerp is 0.5 and
				// SmoothStep keeps it at 0.5. The scale is then 200 + 100 * 0.5 * multiplier,
				// which is 250 for a multiplier of 1.
				float scaleLerp = 1 - (distanceFromCentre / m_ScalePercentage);
				scaleLerp = Mathf.SmoothStep(0.0f, 1.0f, scaleLerp);

				float multiplier = cMasterManager.GetInstance().m_CharacterManager.m_Characters[i].m_CharacterSelectMultiplier;
				// A multiplier of zero or below counts as 1, so the scale never shrinks below
				// m_SmallScale.
				if (multiplier <= 0.0f)
				{
					multiplier = 1.0f;
				}

				float finalScale = m_SmallScale + ((m_LargeScale - m_SmallScale) * scaleLerp * multiplier);

				m_Characters[i].transform.localScale = Vector3.one * finalScale;
			}

			float ry = m_Characters[i].transform.localEulerAngles.y;

			if (rotate && i == nearest)
			{
				ry += m_RotationSpeed * Time.deltaTime;
			}
			else
			{
				// Models that are not spinning ease their y angle back toward the 158 rest pose.
				ry = Mathf.Lerp(ry, 158.0f, Time.deltaTime * 5.0f);
			}

			m_Characters[i].transform.localEulerAngles = new Vector3(270.0f, ry, 0.0f);

			// The test point is moved 25 pixels toward the centre and sampled at mid screen
			// height, so a model is hidden only once it has passed the panel edge by that margin.
			if (screenXPos < Screen.width / 2)
			{
				screenXPos += 25.0f;
			}
			else
			{
				screenXPos -= 25.0f;
			}

			bool isOnScreen = RectTransformUtility.RectangleContainsScreenPoint(m_Panel, new Vector2(screenXPos, Screen.height / 2), cam);
			m_Characters[i].SetActive(isOnScreen);

			// Lock icons show only on visible models whose character is not unlocked.
			if (isOnScreen)
			{
				m_LockIcons[i].SetActive(!cMasterManager.GetInstance().m_CharacterManager.m_Characters[i].m_Unlocked);
			}
			else
			{
				m_LockIcons[i].SetActive(false);
			}
		}

		// Runs every frame, so the details, arrow buttons and seen flags follow the view even in
		// the middle of a drag.
		RefreshElements(nearest);
	}

	/// <summary>
	/// Depth-first walk that applies the layer to the object and all of its descendants.
	/// </summary>
	void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (null == obj)
		{
			return;
		}
		
		obj.layer = newLayer;
		
		Transform t = obj.transform;
		int childCount = t.childCount;

		for (int i = 0; i < childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child != null)
			{
				SetLayerRecursively(child.gameObject, newLayer);
			}
		}
	}

	/// <summary>
	/// Re-arms the snap check in Update and allows spinning again.
	/// </summary>
	public void DragEnd()
	{
		m_DragInit = true;
		m_bRotating = true;
	}

	/// <summary>
	/// Only the first call of a gesture records the start index. Every call cancels easing,
	/// snapping, the pinned index and spinning, so the user's drag wins.
	/// </summary>
	public void OnDrag()
	{
		if(m_DragInit)
		{
			m_DragStartNearest = FindNearest();
			m_DragInit = false;
		}

		m_LerpH = false;
		m_StartedSnap = false;
		m_ForceIndex = -1;
		m_bRotating = false;
	}

	public void SelectCharacter()
	{

	}

	public void UnlockedCharacter()
	{

	}

	public void SpecialPurchaseCharacter()
	{
		
	}

	/// <summary>
	/// bLeft moves to the lower index. With 5 characters, stepping left from index 2 gives target 1
	/// and m_TargetH 0.25. At either end the index stays put, but the spin delay still restarts.
	/// </summary>
	public void Scroll(bool bLeft)
	{
		if (bLeft)
		{
			if(m_Target > 0)
			{
				m_Target--;
				m_TargetH = (float)m_Target / (float)(m_Characters.Count - 1);
				m_LerpH = true;
				m_ForceIndex = -1;
			}
		}
		else
		{
			if(m_Target < m_Characters.Count - 1)
			{
				m_Target++;
				m_TargetH = (float)m_Target / (float)(m_Characters.Count - 1);
				m_LerpH = true;
				m_ForceIndex = -1;
			}
		}

		m_bRotating = true;
		m_fRotationDelayed = 0.0f;
	}

	public int GetCurrentCharacter()
	{
		return m_Target;
	}

	/// <summary>
	/// Panel width minus 6 units, scaled by the panel's x scale and the canvas scale factor, gives
	/// a width in screen pixels.
	/// </summary>
	public float GetPanelWidth()
	{
		return (m_Panel.rect.width - 6.0f) * m_Panel.localScale.x * m_Canvas.scaleFactor;
	}

	/// <summary>
	/// Makes the lock-check flag in Update fire on the next frame instead of waiting up to a
	/// second.
	/// </summary>
	public void OnCharacterUnlocked()
	{
		m_fLockCheckTimer = 1.0f;
	}

	/// <summary>
	/// Picks the index to settle on once a released drag slows, then starts easing to it.
	/// </summary>
	private void StartSnap()
	{
		m_Target = FindNearest();

		if(m_Target == m_DragStartNearest)
		{
			// If the drag never changed the nearest index, any negative velocity moves one index
			// up and a velocity above 1 moves one down, clamped to the list. A short flick
			// therefore still changes character.
			if(m_ScrollRect.velocity.x < 0)
			{
				m_Target = m_DragStartNearest + 1;
			}
			else if(m_ScrollRect.velocity.x > 1.0f)
			{
				m_Target = m_DragStartNearest - 1;
			}

			m_Target = Mathf.Clamp(m_Target, 0, m_Characters.Count - 1);
		}
		else
		{
			// if push is weak, then snap back
			float characterPos = (float)m_Target / (float)(m_Characters.Count - 1);
			// The tolerance is a quarter of one character step. With 5 characters it is 0.25 *
			// 0.25 = 0.0625. Moving left at position 0.32 with nearest index 1 (0.25), 0.25 <
			// 0.2575, so the target advances to 2.
			float amount = 1.0f / (m_Characters.Count - 1);
			amount *= 0.25f;

			if(m_ScrollRect.velocity.x < 0)
			{
				if(characterPos < m_ScrollRect.horizontalNormalizedPosition - amount)
				{
					m_Target++;
				}
			}
			else if(m_ScrollRect.velocity.x > 1.0f)
			{
				if(characterPos > m_ScrollRect.horizontalNormalizedPosition + amount)
				{
					m_Target--;
				}
			}
		}

		if(m_ScrollRect.horizontal && m_SnapInH)
		{
			// Easing is started only strictly inside 0..1. m_StartedSnap is set either way, which
			// prevents another call until the next drag.
			if (m_ScrollRect.horizontalNormalizedPosition > 0.0f && m_ScrollRect.horizontalNormalizedPosition < 1.0f)
			{
				m_TargetH = (float)m_Target / (float)(m_Characters.Count - 1);
				m_LerpH = true;
			}
		}

		m_StartedSnap = true;
	}
	
	/// <summary>
	/// Returns the index whose normalized position is closest to horizontalNormalizedPosition. With
	/// 5 characters the positions are 0, 0.25, 0.5, 0.75 and 1, so 0.6 resolves to index 2. On a
	/// tie the lower index wins because the comparison is strict.
	/// </summary>
	private int FindNearest()
	{
		float hPos = m_ScrollRect.horizontalNormalizedPosition;

		float offsetPerc = GetCharacterPositionPercentage(0);

		int nearestIndex = 0;
		float distance = float.PositiveInfinity;

		int count = m_Characters.Count;

		for (int i = 0; i < count; ++i)
		{
			float d = Mathf.Abs(GetCharacterPositionPercentage(i) - offsetPerc - hPos);
			if (d < distance)
			{
				distance = d;
				nearestIndex = i;
			}
		}

		return nearestIndex;
	}

	// converts the local position of a character's transform to a percentage of the total width of the scroll view
	private float GetCharacterPositionPercentage(int Index)
	{
		// Results run from -0.5 for the first model to 0.5 for the last. FindNearest subtracts the
		// first model's value to shift them into 0..1.
		return m_Characters[Index].GetComponent<Transform>().localPosition.x / m_TotalWidth;
	}

	/// <summary>
	/// Store callback. It does nothing for unowned items, and redraws the details only when the
	/// matching character is the current target.
	/// </summary>
	public void RefreshElement(string SoomlaID, bool isOwned)
	{
		if (isOwned == false)
			return;

		int count = m_Characters.Count;
		
		for (int i = 0; i < count; ++i)
		{
			try
			{
				if (string.Compare(SoomlaID, cMasterManager.GetInstance().m_CharacterManager.m_Characters[i].m_SoomlaID) == 0)
				{
					if (m_Target == i)
					{
						RefreshElements(m_Target);
					}
					
					break;
				}

			}
			catch
			{
				// Any exception thrown during the lookup stops the search, logs a warning and asks
				// the Soomla store to reload its inventory.
				Debug.LogWarning("Need to reload Soomla Store!");
				SoomlaStore.RefreshInventory();
				break;
			}
		}
	}

	private void RefreshElements(int Index)
	{
		m_SelectedSoomlaID = cMasterManager.GetInstance().m_CharacterManager.m_Characters[Index].m_SoomlaID;
		
		// Shows a one-based position, for example "3\5" for index 2 of 5.
		m_CharacterCount.text = (Index + 1).ToString() +  @"\" + m_Characters.Count.ToString();
		m_CharacterName.text = cMasterManager.GetInstance().m_StoreManager.GetItemName(m_SelectedSoomlaID);

		m_CharacterCup.text = cMasterManager.GetInstance().m_TournamentManager.GetTournamentCupName(cMasterManager.GetInstance().m_CharacterManager.m_Characters[Index].m_CupType);
		m_CharacterLeague.text = cMasterManager.GetInstance().m_TournamentManager.GetTeamCountry(cMasterManager.GetInstance().m_CharacterManager.m_Characters[Index].m_CupType);

		SetupCupObject(cMasterManager.GetInstance().m_CharacterManager.m_Characters[Index].m_CupType);

		if (null != m_CharacterOwned)
		{
			m_CharacterOwned.text = "Owned";
		}

		// Ownership comes from the store balance. A balance above zero also sets m_Unlocked in the
		// manager, which Update reads for lock icons and spinning.
		bool isOwned = (cMasterManager.GetInstance().m_StoreManager.GetItemBalance(m_SelectedSoomlaID) > 0);

		// The arrow pointing past either end is hidden.
		if (0 == Index)
		{
			m_LeftButton.SetActive(false);
			m_RightButton.SetActive(true);
		}
		else if ((m_Characters.Count - 1) == Index)
		{
			m_LeftButton.SetActive(true);
			m_RightButton.SetActive(false);
		}
		else
		{
			m_LeftButton.SetActive(true);
			m_RightButton.SetActive(true);
		}

		if (isOwned)
		{
			cMasterManager.GetInstance().m_CharacterManager.m_Characters[Index].m_Unlocked = true;
			m_SelectButton.SetActive(true);
			m_SelectButton.GetComponent<Button>().enabled = true;

			m_PurchaseButton.SetActive(false);

			if (null != m_SpecialPurchaseButton)
			{
				m_SpecialPurchaseButton.SetActive(false);
			}
			
			if (null != m_DevCharacter)
			{
				m_DevCharacter.SetActive(false);
			}
		}
		else
		{
			m_SelectButton.SetActive(false);
			
			if (null != m_DevCharacter)
			{
				m_DevCharacter.SetActive(false);
			}
			
			if (null != m_SpecialPurchaseButton)
			{
				m_SpecialPurchaseButton.SetActive(false);
			}

			m_PurchaseButton.SetActive(true);
			m_PurchaseButton.GetComponent<Button>().enabled = true;
			
			// The price text is updated only while its object is active.
			if (null != m_CharacterPrice && m_CharacterPrice.gameObject.activeSelf)
			{
				m_CharacterPrice.text = cMasterManager.GetInstance().m_StoreManager.GetItemCost(m_SelectedSoomlaID);
			}			
		}

		if (m_MarkCharactersAsUnseen.Contains(Index))
		{
			m_MarkCharactersAsUnseen.Remove(Index);
		}

		// Because this runs every frame for the nearest index, a character is saved as seen as
		// soon as it becomes nearest, even while the user is scrolling past.
		if (cMasterManager.GetInstance().m_PlayerSave.GetSaveData().HasCharacterBeenUnlockedAndNotSeen(Index))
		{
			cMasterManager.GetInstance().m_PlayerSave.GetSaveData().SetCharacterUnlockedAndSeen(Index);
		}

		if (null != m_RightNewCharacterMarker && null != m_LeftNewCharacterMarker)
		{
			int size = m_MarkCharactersAsUnseen.Count;

			bool hasCharactersToLeft = false;
			bool hasCharactersToRight = false;

			// Each marker lights if any still-unseen index lies on that side. With unseen {1, 4}
			// and index 2, both markers show.
			if (size > 0)
			{
				for (int intCount = 0; intCount < size; intCount++)
				{
					if ( false == hasCharactersToLeft && m_MarkCharactersAsUnseen[intCount] < Index)
					{
						hasCharactersToLeft = true;
					}

					if ( false == hasCharactersToRight && m_MarkCharactersAsUnseen[intCount] > Index)
					{
						hasCharactersToRight = true;
					}

					if (hasCharactersToRight && hasCharactersToLeft)
					{
						break;
					}
				}
			}

			m_LeftNewCharacterMarker.SetActive(hasCharactersToLeft);
			m_RightNewCharacterMarker.SetActive(hasCharactersToRight);
		}
	}

	/// <summary>
	/// Jumps instantly with no easing, and ignores indices outside the list. Setting m_StartedSnap
	/// and m_DragInit stops Update's snap check from firing until the next drag.
	/// </summary>
	private void SetScrollIndex(int Index)
	{
		if (Index >= 0 && Index < m_Characters.Count)
		{
			m_Target = Index;

			// The ends are set to exactly 0 and 1, so Update's strict range checks treat them as
			// edges.
			if (Index == 0)
			{
				m_ScrollRect.horizontalNormalizedPosition = 0.0f;
			}
			else if (Index == (m_Characters.Count - 1))
			{
				m_ScrollRect.horizontalNormalizedPosition = 1.0f;
			}
			else
			{
				m_ScrollRect.horizontalNormalizedPosition = (float)m_Target / (float)(m_Characters.Count - 1);
			}

			m_LerpH = false;
			m_DragInit = true;
			m_StartedSnap = true;
		}
	}

	public void MoveToNextCharacter()
	{
		Scroll(false);
	}

	public void MoveToPreviousCharacter()
	{
		Scroll(true);
	}

	/// <summary>
	/// Steps once straight away and arms the repeat in Update. The matching PointerUp call stops
	/// it.
	/// </summary>
	public void MoveToNextCharacter_PointerDown()
	{
		m_ScrollArrowButtonHeldDown = 0;
		m_ScrollArrowTimer = 0.0f;

		Scroll(false);
	}

	public void MoveToNextCharacter_PointerUp()
	{
		m_ScrollArrowButtonHeldDown = -1;
		m_ScrollArrowTimer = 0.0f;
	}

	public void MoveToPreviousCharacter_PointerDown()
	{
		m_ScrollArrowButtonHeldDown = 1;
		m_ScrollArrowTimer = 0;

		Scroll(true);
	}

	public void MoveToPreviousCharacter_PointerUp()
	{
		m_ScrollArrowButtonHeldDown = -1;
		m_ScrollArrowTimer = 0.0f;
	}

	/// <summary>
	/// Uses the ID recorded by the last RefreshElements, which is the nearest character, and passes
	/// this screen to the manager.
	/// </summary>
	public void PurchaseCharacter()
	{
		cMasterManager.GetInstance().m_CharacterManager.PurchaseCharacter(m_SelectedSoomlaID, this);
	}

	public void EquipCharacter()
	{
		// When the manager wants a warning, the equip call passes false and the screen stays open.
		// Otherwise it passes true and the page closes.
		if (cMasterManager.GetInstance().m_CharacterManager.ShouldShowWarningBeforeEquipping())
		{
			cMasterManager.GetInstance().m_CharacterManager.EquipCharacter(m_SelectedSoomlaID, false);
		}
		else
		{
			cMasterManager.GetInstance().m_CharacterManager.EquipCharacter(m_SelectedSoomlaID, true);

			// now close the screen
			HidePage();
		}
	}

	/// <summary>
	/// Does nothing while a purchase is still pending. Otherwise it updates the character model,
	/// returns the game to the title menu state and hides this page.
	/// </summary>
	public void HidePage()
	{
		if (cMasterManager.GetInstance().m_CharacterManager.IsWaitingForPurchaseToComplete())
		{
			return;
		}

		cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel(false);

		cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
		cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.CHARACTER_SELECT);
	}

	/// <summary>
	/// Hides every trophy and flag, then shows only the pair for the given cup. The trophy is
	/// greyed out when no trophies have been won. A cup with no matching case leaves everything
	/// hidden.
	/// </summary>
	private void SetupCupObject(cTournamentManager.eCup cup)
	{
		if (null != m_RookieCup)
		{
			m_RookieCup.gameObject.SetActive(false);
		}
		
		if (null != m_EnglishCup)
		{
			m_EnglishCup.gameObject.SetActive(false);
		}
		
		if (null != m_ItalienCup)
		{
			m_ItalienCup.gameObject.SetActive(false);
		}
		
		if (null != m_GermanCup)
		{
			m_GermanCup.gameObject.SetActive(false);
		}

		if (null != m_SpanishCup)
		{
			m_SpanishCup.gameObject.SetActive(false);
		}
		
		if (null != m_EuropeanCup)
		{
			m_EuropeanCup.gameObject.SetActive(false);
		}
		
		if (null != m_InternationalCup)
		{
			m_InternationalCup.gameObject.SetActive(false);
		}
		
		if (null != m_InvitationalCup)
		{
			m_InvitationalCup.gameObject.SetActive(false);
		}

		if (null != m_RookieFlag)
		{
			m_RookieFlag.gameObject.SetActive(false);
		}
		
		if (null != m_EnglishFlag)
		{
			m_EnglishFlag.gameObject.SetActive(false);
		}
		
		if (null != m_ItalienFlag)
		{
			m_ItalienFlag.gameObject.SetActive(false);
		}
		
		if (null != m_GermanFlag)
		{
			m_GermanFlag.gameObject.SetActive(false);
		}
		
		if (null != m_SpanishFlag)
		{
			m_SpanishFlag.gameObject.SetActive(false);
		}
		
		if (null != m_EuropeanFlag)
		{
			m_EuropeanFlag.gameObject.SetActive(false);
		}
		
		if (null != m_InternationalFlag)
		{
			m_InternationalFlag.gameObject.SetActive(false);
		}
		
		if (null != m_InvitationalFlag)
		{
			m_InvitationalFlag.gameObject.SetActive(false);
		}

		int trophiesWon = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetNumTrophiesWon(cup);
		
		switch (cup)
		{
			case cTournamentManager.eCup.ROOKIE_CUP:
			{
				if (null != m_RookieCup)
				{
					m_RookieCup.gameObject.SetActive(true);
					m_RookieCup.ShowGreyedOut(0 == trophiesWon);
				}

				if (null != m_RookieFlag)
				{
					m_RookieFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.ENGLISH_CUP:
			{
				if (null != m_EnglishCup)
				{
					m_EnglishCup.gameObject.SetActive(true);
					m_EnglishCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_EnglishFlag)
				{
					m_EnglishFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.ITALIAN_CUP:
			{
				if (null != m_ItalienCup)
				{
					m_ItalienCup.gameObject.SetActive(true);
					m_ItalienCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_ItalienFlag)
				{
					m_ItalienFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.GERMAN_CUP:
			{
				if (null != m_GermanCup)
				{
					m_GermanCup.gameObject.SetActive(true);
					m_GermanCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_GermanFlag)
				{
					m_GermanFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.SPANISH_CUP:
			{
				if (null != m_SpanishCup)
				{
					m_SpanishCup.gameObject.SetActive(true);
					m_SpanishCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_SpanishFlag)
				{
					m_SpanishFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.EUROPEAN_CUP:
			{
				if (null != m_EuropeanCup)
				{
					m_EuropeanCup.gameObject.SetActive(true);
					m_EuropeanCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_EuropeanFlag)
				{
					m_EuropeanFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.INTERNATIONAL_CUP:
			{
				if (null != m_InternationalCup)
				{
					m_InternationalCup.gameObject.SetActive(true);
					m_InternationalCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_InternationalFlag)
				{
					m_InternationalFlag.gameObject.SetActive(true);
				}
			}
			break;
			
			case cTournamentManager.eCup.INVITATIONAL_CUP:
			{
				if (null != m_InvitationalCup)
				{
					m_InvitationalCup.gameObject.SetActive(true);
					m_InvitationalCup.ShowGreyedOut(0 == trophiesWon);
				}
				
				if (null != m_InvitationalFlag)
				{
					m_InvitationalFlag.gameObject.SetActive(true);
				}
			}
			break;
		}

		if (null != m_NumTrophiesOwned)
		{
			// Produces text such as "x3" for three trophies won.
			System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
			strBuilder.Append("x");
			strBuilder.Append(trophiesWon.ToString());

			m_NumTrophiesOwned.text = strBuilder.ToString();
		}
	}
}
