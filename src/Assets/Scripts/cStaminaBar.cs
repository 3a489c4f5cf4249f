/*
 * Drives the _Level float on this renderer's own material instance. It starts full at 1, each
 * update is clamped to 0–1, and SetEnabled shows or hides the bar's parent object.
 */
using UnityEngine;
using ElneRex;
public class cStaminaBar : MonoBehaviour
{	
	[HideInInspector]
	private Material	m_Material		= null;
    void Awake()
    {
    	m_Material = GetComponent<Renderer>().material;

        m_Material.SetFloat("_Level", 1.0f);
    }

    public void UpdateBar(float percentage)
    {
        percentage = Mathf.Clamp(percentage, 0.0f, 1.0f);

        m_Material.SetFloat("_Level", percentage);
    }

    public void SetEnabled(bool bEnabled)
    {
        transform.parent.gameObject.SetActive(bEnabled);
    }
}
