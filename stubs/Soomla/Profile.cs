// Stand-in for the Soomla Profile SDK (Soomla is absent): initialising starts the Facebook stand-in (Facebook.Unity.FB,
// which restores a kept log-in), log-in and log-out hand on to it, and each fires the ProfileEvents that src/ listens to.
using System;
using Facebook.Unity;

namespace Soomla.Profile
{
	public enum Provider { FACEBOOK }

	// No social action is ever started here: src/ makes no Soomla social-action calls.
	public enum SocialActionType { }

	public class UserProfile
	{
		public Provider Provider;
		public string ProfileId;

		public UserProfile(Provider provider, string profileId)
		{
			Provider = provider;
			ProfileId = profileId;
		}
	}

	public static class ProfileEvents
	{
		public static Action OnSoomlaProfileInitialized = delegate { };
		public static Action<UserProfile, bool, string> OnLoginFinished = delegate { };
		public static Action<Provider, bool, string> OnLoginCancelled = delegate { };
		public static Action<Provider, string, bool, string> OnLoginFailed = delegate { };
		public static Action<Provider> OnLogoutFinished = delegate { };
		public static Action<Provider, string> OnLogoutFailed = delegate { };
		public static Action<Provider, SocialActionType, string> OnSocialActionStarted = delegate { };
		public static Action<Provider, SocialActionType, string> OnSocialActionFinished = delegate { };
		public static Action<Provider, SocialActionType, string> OnSocialActionCancelled = delegate { };
		public static Action<Provider, SocialActionType, string, string> OnSocialActionFailed = delegate { };
	}

	public static class SoomlaProfile
	{
		static readonly string[] s_ReadPermissions = { "public_profile", "email", "user_friends" };

		public static void Initialize()
		{
			FB.Init(() => ProfileEvents.OnSoomlaProfileInitialized());
		}

		public static void Login(Provider provider)
		{
			FB.LogInWithReadPermissions(s_ReadPermissions, result =>
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					ProfileEvents.OnLoginFailed(provider, result.Error, false, string.Empty);
				}
				else if (result.Cancelled || !FB.IsLoggedIn)
				{
					ProfileEvents.OnLoginCancelled(provider, false, string.Empty);
				}
				else
				{
					ProfileEvents.OnLoginFinished(new UserProfile(provider, AccessToken.CurrentAccessToken.UserId), false, string.Empty);
				}
			});
		}

		public static void Logout(Provider provider)
		{
			FB.LogOut();
			ProfileEvents.OnLogoutFinished(provider);
		}
	}
}
