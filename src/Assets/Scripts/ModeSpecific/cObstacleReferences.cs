using UnityEngine;

public class cObstacleReferences : MonoBehaviour
{
    public Animation m_Animation    = null;
	public Renderer[] m_Renderers   = null;
    public GameObject m_Head        = null;
    void Awake()
    {    
        // Grab all renderer if obstacle has any (will use them to colour in the obstacle effect)
        m_Renderers  = GetComponentsInChildren<Renderer>();
        // Disabled straight away; the component only holds the references collected here.
        enabled     = false;
    }
}
