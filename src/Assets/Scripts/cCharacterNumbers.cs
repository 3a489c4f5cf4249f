/*
 * Keeps one number renderer attached to the back-number marker at a fixed local pose.
 * SetupMainCharacter makes a private copy from the template. ChooseRandomNumber first hands the
 * current renderer back to the shared obstacle numbers manager, then borrows a new one from it.
 * The kicker flag picks which pool a number comes from and which pool it is returned to.
 */
using UnityEngine;

public class cCharacterNumbers : MonoBehaviour 
{
	public Transform		m_BackNumberMarker;
	public GameObject		m_PlayerNumberTemplate;

	private Renderer		m_PlayerBackNumberInstance;
	private cObstacleNumbersManager	m_ObstacleNumberManager;

	public void SetupMainCharacter()
	{
		if( m_PlayerBackNumberInstance == null)
		{
			m_PlayerBackNumberInstance = Instantiate( m_PlayerNumberTemplate).GetComponent<Renderer>();
			m_PlayerBackNumberInstance.transform.SetParent( m_BackNumberMarker);
			m_PlayerBackNumberInstance.transform.localPosition = new Vector3( 0f, 0f, 0f);
			m_PlayerBackNumberInstance.transform.localEulerAngles = new Vector3( 90f, 180f, 0f);
			m_PlayerBackNumberInstance.transform.localScale = new Vector3( 1f, 1f, 1f);
		}
	}

	public void ChooseRandomNumber( bool bFront, bool bKicker = false)
	{
		// Releases the current number first, using the same kicker flag as the new request, so the
		// marker never holds two numbers.
		GiveNumberBack( bKicker );

		if( !bKicker)
		{
			m_PlayerBackNumberInstance = GetObstacleNumbersManager().GetRandomNumber( true );
		}
		else
		{
			m_PlayerBackNumberInstance = GetObstacleNumbersManager().GetRandomKickerNumber();

		}

		// If the manager hands back null, nothing is attached and the character shows no number.
		if( m_PlayerBackNumberInstance != null)
		{
			m_PlayerBackNumberInstance.transform.SetParent( m_BackNumberMarker);
			m_PlayerBackNumberInstance.transform.localPosition = new Vector3( 0f, 0f, 0f);
			m_PlayerBackNumberInstance.transform.localEulerAngles = new Vector3( 90f, 180f, 0f);
			m_PlayerBackNumberInstance.transform.localScale = new Vector3( 1f, 1f, 1f);
		}
	}

	/// <summary>
	/// Looks up the manager on first use and caches it for later calls.
	/// </summary>
	private cObstacleNumbersManager GetObstacleNumbersManager()
	{
		if( m_ObstacleNumberManager == null)
		{
			m_ObstacleNumberManager = cMasterManager.GetInstance().m_ObstacleNumbersManager;
		}

		return m_ObstacleNumberManager;

	}

	public void GiveNumberBack( bool bKicker = false)
	{
		if( m_PlayerBackNumberInstance)
		{
			cObstacleNumbersManager	obstacleNumbersManager = GetObstacleNumbersManager();
		
			if( obstacleNumbersManager)
			{
				if( !bKicker)
				{
					GetObstacleNumbersManager().GiveNumberBack( m_PlayerBackNumberInstance );
				}
				else
				{
					GetObstacleNumbersManager().GiveKickerNumberBack( m_PlayerBackNumberInstance );
				}
			}
		
			// Cleared even when no manager was found, so the next request starts from empty.
			m_PlayerBackNumberInstance = null;
		}
	}
}
