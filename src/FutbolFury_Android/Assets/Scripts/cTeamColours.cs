using UnityEngine;

// A team's kit: a value, so a caller changes Skin and Hair on its own copy.
[System.Serializable]
public struct cTeamColours
{
	// Kits in one group look alike: a team meeting a team of its own group plays in its away kit.
	public enum eColourGroup
	{
		RED,
		BLUE,
		GREEN,
		YELLOW,
		WHITE,
		BLACK,
	}

	public eColourGroup ColourGroup;
	public Color MainColour1;
	public Color MainColour2;
	public Color Shorts;
	public Color Skin;
	public Color Hair;
	public Texture m_Texture;
}
