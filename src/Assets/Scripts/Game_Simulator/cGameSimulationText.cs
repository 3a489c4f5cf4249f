/*
 * Shows at most one caption from a fixed set of scene objects, chosen by eShowText. For chance
 * events it also shows the shirt of the side that has the chance. ShowText hides every caption and
 * both shirts first and then enables the requested one, so each call replaces whatever was shown
 * before. The shirts come from RegisterShirts rather than the inspector. They stay hidden and are
 * skipped until that call is made.
 */
using UnityEngine;

public class cGameSimulationText : MonoBehaviour
{
    public enum eShowText
    {
        NONE,
        WON,
        LOST,
        HALF_TIME,
        FULL_TIME,
        MISSED,
        CLEARED,
        CHANCE_PLAYER,
        CHANCE_ENEMY,
        KICKOFF,
        PENALTIES,
        TACKLED
    }

    [Header("Words")]
    public GameObject m_WonText;
    public GameObject m_LostText;
    public GameObject m_HalfTimeText;
    public GameObject m_FullTimeText;
    public GameObject m_MissedText;
    public GameObject m_ClearedText;
    public GameObject m_ChanceText;
    public GameObject m_KickOffText;
    public GameObject m_PenaltiesText;
    public GameObject m_TackledText;

    /// <summary>
    /// These stay null until RegisterShirts is called. Every use checks for null, so showing a
    /// chance caption before registering the shirts just shows the word.
    /// </summary>
    private GameObject m_PlayerShirt;
    private GameObject m_EnemyShirt;

    public void RegisterShirts(GameObject playerShirt, GameObject enemyShirt)
    {
        m_PlayerShirt = playerShirt;
        m_EnemyShirt = enemyShirt;
    }

    /// <summary>
    /// Hiding everything before the switch is what keeps only one caption on screen. With NONE, or
    /// with a value the switch does not list, the call leaves all captions and both shirts hidden.
    /// Any caption field left unassigned in the inspector is skipped silently.
    /// </summary>
    public void ShowText(eShowText show)
    {
        if(m_WonText != null){ m_WonText.SetActive(false); }
        if (m_LostText != null) { m_LostText.SetActive(false); }
        if (m_HalfTimeText != null) { m_HalfTimeText.SetActive(false); }
        if (m_FullTimeText != null) { m_FullTimeText.SetActive(false); }
        if (m_MissedText != null) { m_MissedText.SetActive(false); }
        if (m_ClearedText != null) { m_ClearedText.SetActive(false); }
        if (m_ChanceText != null) { m_ChanceText.SetActive(false); }
        if (m_KickOffText != null) { m_KickOffText.SetActive(false); }
        if (m_PenaltiesText != null) { m_PenaltiesText.SetActive(false); }
        if (m_TackledText != null) { m_TackledText.SetActive(false); }

        if ( m_PlayerShirt != null)
        {
            m_PlayerShirt.SetActive(false);
        }

        if ( m_EnemyShirt != null)
        {
            m_EnemyShirt.SetActive(false);
        }

        switch (show)
        {
            case eShowText.NONE:
                break;
            case eShowText.WON:
                if (m_WonText != null) { m_WonText.SetActive(true); }
                break;
            case eShowText.LOST:
                if (m_LostText != null) { m_LostText.SetActive(true); }
                break;
            case eShowText.HALF_TIME:
                if (m_HalfTimeText != null) { m_HalfTimeText.SetActive(true);}
                break;
            case eShowText.FULL_TIME:
                if (m_FullTimeText != null) { m_FullTimeText.SetActive(true); }
                break;
            case eShowText.MISSED:
                if (m_MissedText != null) { m_MissedText.SetActive(true); }
                break;
            case eShowText.CLEARED:
                if (m_ClearedText != null) { m_ClearedText.SetActive(true); }
                break;
            // CHANCE_PLAYER and CHANCE_ENEMY share the same m_ChanceText object and differ only in
            // which shirt is turned on.
            case eShowText.CHANCE_PLAYER:
                if (m_ChanceText != null) { m_ChanceText.SetActive(true); }
                
                if(m_PlayerShirt != null)
                {
                    m_PlayerShirt.SetActive(true);
                }

                break;
            case eShowText.CHANCE_ENEMY:
                if (m_ChanceText != null) { m_ChanceText.SetActive(true); }
                
                if (m_EnemyShirt != null)
                {
                    m_EnemyShirt.SetActive(true);
                }
                break;
            case eShowText.KICKOFF:
                if (m_KickOffText != null) { m_KickOffText.SetActive(true); }
                break;
            case eShowText.PENALTIES:
                if (m_PenaltiesText != null) { m_PenaltiesText.SetActive(true); }
                break;
            case eShowText.TACKLED:
                if (m_TackledText != null) { m_TackledText.SetActive(true); }
                break;
        }
    }
}
