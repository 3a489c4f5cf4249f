namespace ElneRex.ZendeNor
{
	// The social services a player can be connected to. The names are written into cloud data
	// (the keys of "social_services"); the native service (Google Play Games) is 0 and Facebook is 1.
	public enum eSocialType
	{
		SOCIAL_INVALID = -1,
		SOCIAL_NATIVE = 0,
		SOCIAL_FACEBOOK = 1,
		SOCIAL_SELF = 2,
	}
}
