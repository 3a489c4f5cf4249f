/* Stand-in for the native ad plugin fatappads-unityplugin (the vendor library is absent), written from the
 * DllImports in AdFrameworkInterface.cs. Adverts can always be shown; one "shows" at once, shows nothing and
 * prints a line saying so. The plugin never calls back: a reward reaches the game only as the real plugin would
 * send it, by a UnitySendMessage to the reward callback object, which the start delivers.
 * Marshalling: strings arrive as UTF-8 char*, C# bool is a 4-byte int, the IntPtr return is a char* kept here. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

static char *s_data = NULL;              /* the last remote config given to setNewData */
static char s_rewardObject[256] = "";
static char s_rewardFunction[256] = "";
static time_t s_blockUntil = 0;          /* interstitials blocked until this wall-clock time */
static int s_paymentMade = 0;

static void copy(char *to, const char *from, size_t size)
{
	snprintf(to, size, "%s", from ? from : "");
}

static void shown(const char *kind, const char *location)
{
	printf("[fatappads stand-in] %s '%s' shown at once (nothing is shown); a reward comes only by UnitySendMessage(%s, %s)\n",
		kind, location ? location : "", s_rewardObject, s_rewardFunction);
	fflush(stdout);
}

void _AdFramework_init(const char *gameObjectName, const char *json, const char *uuid)
{
	printf("[fatappads stand-in] init for %s\n", gameObjectName ? gameObjectName : "");
	fflush(stdout);
}

void _AdFramework_drainMessageQueue(void) {}
void _AdFramework_kill(void) {}

void _AdFramework_setRewardCallbacks(const char *callbackClass, const char *rewardQueuedFunction, const char *rewardFunction,
	const char *purchaseFunction, const char *adHasAudioFunction)
{
	copy(s_rewardObject, callbackClass, sizeof s_rewardObject);
	copy(s_rewardFunction, rewardFunction, sizeof s_rewardFunction);
}

void _AdFramework_setNewData(const char *data)
{
	free(s_data);
	s_data = data ? strdup(data) : NULL;
}

int _AdFramework_showOfferWall(const char *location) { shown("offer wall", location); return 1; }
int _AdFramework_canShowOfferWall(const char *location) { return 1; }
int _AdFramework_showInterstitial(const char *location) { shown("interstitial", location); return 1; }
int _AdFramework_canShowInterstitial(const char *location) { return 1; }
int _AdFramework_showRewardedVideo(const char *location, const char *currency) { shown("rewarded video", location); return 1; }
int _AdFramework_canShowRewardedVideo(const char *location) { return 1; }
void _AdFramework_enableVideoLogMessages(int enable) {}
void _AdFramework_enableOfferWallVCSCheck(int enable, float tickTimer) {}
int _AdFramework_getInterstitialAvailableTime(const char *location) { return 0; }
int _AdFramework_getRewardedVideoAvailableTime(const char *location) { return 0; }
int _AdFramework_getInterstitialsRemaining(const char *location) { return 1; }
int _AdFramework_getRewardedVideosRemaining(const char *location) { return 1; }

/* The amount under "<currency>" (or "exact_<currency>") in the "nonpremium" object of the remote config; 0 if none. */
int _AdFramework_getRewardForNonPremiumCurrency(const char *currency)
{
	const char *section = s_data ? strstr(s_data, "\"nonpremium\"") : NULL;
	const char *end = section ? strchr(section, '}') : NULL;
	const char *prefixes[] = { "\"", "\"exact_" };
	char key[300];
	for (int i = 0; section && end && currency && i < 2; ++i)
	{
		snprintf(key, sizeof key, "%s%s\"", prefixes[i], currency);
		const char *at = strstr(section, key);
		if (at && at < end)
		{
			at = strchr(at + strlen(key), ':');
			return at ? atoi(at + 1) : 0;
		}
	}
	return 0;
}

const char *_AdFramework_getRewardCurrencyForLocation(const char *location) { return ""; }
int _AdFramework_getRewardValueForLocation(const char *location) { return 0; }
void _AdFramework_setBannerTransitionTimes(float showDuration, float hideDuration) {}
int _AdFramework_showAdBanner(const char *location) { shown("banner", location); return 1; }
void _AdFramework_hideAdBanner(void) {}
void _AdFramework_setDeviceOrientation(int portrait) {}
int _AdFramework_isActive(void) { return 0; } /* an advert is never left showing */
void _AdFramework_paymentMade(int value) { s_paymentMade = value; }
void _AdFramework_iap_ad_playBillingResolution(int billingResponseCode) {}
void _AdFramework_iap_ad_otherResolution(int resolution) {}

void _AdFramework_setInterstitialBlockTime(int seconds)
{
	s_blockUntil = time(NULL) + seconds;
}

/* Seconds left of the block time. */
int _AdFramework_getInterstitialBlockTime(void)
{
	time_t left = s_blockUntil - time(NULL);
	return left > 0 ? (int)left : 0;
}

int _AdFramework_getInterstitialPaymentBlock(void) { return s_paymentMade != 0; }
int _AdFramework_getInterstitialSkipCount(const char *location) { return 0; }
void _AdFramework_resetInterstitialShownCounter(const char *location, int useRemoteOffset) {}
