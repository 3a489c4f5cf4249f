/* Stand-in for the native analytics plugin fatappanalytics-unityplugin (the vendor library is absent), written from
 * the DllImports in AnalyticsInterface.cs: prints each event it is given and does nothing else.
 * Marshalling: strings arrive as UTF-8 char*, the string[] as an array of nArgs char*. */
#include <stdio.h>

static void print(const char *kind, const char *eventName, int nArgs, const char **args, const char *extra)
{
	printf("[fatappanalytics stand-in] %s %s", kind, eventName ? eventName : "");
	for (int i = 0; i < nArgs; ++i)
	{
		printf(" %s", args && args[i] ? args[i] : "");
	}
	printf("%s\n", extra);
	fflush(stdout);
}

void _Analytics_init(const char *flurryAppId, const char *countlyServer, const char *countlyAppId) {}

void _Analytics_logEvent(int nArgs, const char *eventName, const char **args) { print("event", eventName, nArgs, args, ""); }
void _Analytics_logEventBegin(int nArgs, const char *eventName, const char **args) { print("event-begin", eventName, nArgs, args, ""); }
void _Analytics_logEventEnd(int nArgs, const char *eventName, const char **args) { print("event-end", eventName, nArgs, args, ""); }
void _Analytics_logEventFlurry(int nArgs, const char *eventName, const char **args) { print("flurry-event", eventName, nArgs, args, ""); }
void _Analytics_logEventFlurryBegin(int nArgs, const char *eventName, const char **args) { print("flurry-event-begin", eventName, nArgs, args, ""); }
void _Analytics_logEventFlurryEnd(int nArgs, const char *eventName, const char **args) { print("flurry-event-end", eventName, nArgs, args, ""); }

void _Analytics_logEventCountly(int nArgs, const char *eventName, int count, double sum, const char **args)
{
	char extra[64];
	snprintf(extra, sizeof extra, " (count %d, sum %g)", count, sum);
	print("countly-event", eventName, nArgs, args, extra);
}
