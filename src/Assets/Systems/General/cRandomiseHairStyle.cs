/*
 * Each time the object is enabled, hides the previously shown style and activates one picked at
 * random from m_HairStyles, which may be the same one again.
 */
using UnityEngine;

public class cRandomiseHairStyle : MonoBehaviour
{

    public GameObject[] m_HairStyles       = null;

    private GameObject m_ActiveHairStyle   = null;   

    void OnEnable()
    {
        if(m_ActiveHairStyle != null)
            m_ActiveHairStyle.SetActive(false);

        m_ActiveHairStyle = m_HairStyles[Random.Range(0, m_HairStyles.Length)];
        m_ActiveHairStyle.SetActive(true);
    }
}
