using UnityEngine;

// The goalkeeper's kit and the skin and hair colours the other players are dealt at random.
public class cColoursManager : MonoBehaviour
{
	public cTeamColours m_GoalkeeperColours;
	public Color[] m_SkinColours;
	public Color[] m_HairColours;

	void Awake()
	{
		if (cMasterManager.GetInstance() == null)
			return;

		cMasterManager.GetInstance().m_ColoursManager = this;
	}

	public cTeamColours GetGoalkeeperColours()
	{
		return m_GoalkeeperColours;
	}

	public Color GetRandomSkinColour()
	{
		return GetRandomColour(m_SkinColours);
	}

	public Color GetRandomHairColour()
	{
		return GetRandomColour(m_HairColours);
	}

	private Color GetRandomColour(Color[] colours)
	{
		if (colours == null || colours.Length == 0)
			return Color.white;

		return colours[Random.Range(0, colours.Length)];
	}
}
