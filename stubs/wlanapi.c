/* A plain stand-in for Windows' wlanapi.dll: the WLAN service and the computer's wireless adapter, which these
   machines lack. Built into libwlanapi.so, which Mono loads for DllImport("wlanapi.dll"). It exports just the
   functions that NativeMethods calls, with Windows' signatures and 64-bit layouts. The adapters are the descriptions
   in WLANAPI_ADAPTERS, separated by ';'. One hosted network serves the process; each change of its state calls
   the callbacks registered for hosted-network notifications. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint32_t DWORD;
typedef void (*WLAN_NOTIFICATION_CALLBACK)(void *pData, void *pContext);

typedef struct {
	DWORD NotificationSource, NotificationCode;
	unsigned char InterfaceGuid[16];
	DWORD dwDataSize;
	void *pData;
} L2_NOTIFICATION_DATA;

typedef struct {
	unsigned char InterfaceGuid[16];
	uint16_t strInterfaceDescription[256];
	int isState;
} WLAN_INTERFACE_INFO;

typedef struct {
	DWORD dwNumberOfItems, dwIndex;
	WLAN_INTERFACE_INFO InterfaceInfo[];
} WLAN_INTERFACE_INFO_LIST;

typedef struct { int OldState, NewState, StateChangeReason; } WLAN_HOSTED_NETWORK_STATE_CHANGE;

enum { ERROR_INVALID_HANDLE = 6, ERROR_INVALID_PARAMETER = 87, ERROR_INVALID_STATE = 5023 };
enum { UNAVAILABLE, IDLE, ACTIVE };
enum { REASON_SUCCESS = 0, REASON_STOP_BEFORE_START = 10, REASON_INTERFACE_UNAVAILABLE = 12 };
enum { SOURCE_HNWK = 0x80, HOSTED_NETWORK_STATE_CHANGE = 4096, STATE_DISCONNECTED = 4 };

struct client {
	struct client *next;
	DWORD sources;
	WLAN_NOTIFICATION_CALLBACK callback;
	void *context;
};

static struct client *clients;
static int state = UNAVAILABLE;

/* Counts the adapters, and describes them in items where it is not null. */
static DWORD adapters(WLAN_INTERFACE_INFO *items)
{
	const char *s = getenv("WLANAPI_ADAPTERS");
	DWORD n = 0;
	size_t length, i;

	for (; s && *s; s += length + (s[length] == ';')) {
		length = strcspn(s, ";");
		if (length == 0)
			continue;
		if (items) {
			items[n].InterfaceGuid[0] = (unsigned char)(n + 1);
			for (i = 0; i < length && i < 255; i++)
				items[n].strInterfaceDescription[i] = (unsigned char)s[i];
			items[n].isState = STATE_DISCONNECTED;
		}
		n++;
	}
	return n;
}

/* Moves the hosted network to state `to` when it is at least `lowest`; with no adapter it is unavailable. */
static DWORD move(void *hClientHandle, int *pFailReason, int lowest, int to)
{
	int present = adapters(NULL) > 0, from = present ? state : UNAVAILABLE;
	WLAN_HOSTED_NETWORK_STATE_CHANGE change = { from, to, REASON_SUCCESS };
	L2_NOTIFICATION_DATA data = { SOURCE_HNWK, HOSTED_NETWORK_STATE_CHANGE, { 0 }, sizeof change, &change };
	struct client *c;

	if (!hClientHandle)
		return ERROR_INVALID_PARAMETER;
	if (!present || from < lowest) {
		*pFailReason = from == UNAVAILABLE ? REASON_INTERFACE_UNAVAILABLE : REASON_STOP_BEFORE_START;
		return ERROR_INVALID_STATE;
	}
	*pFailReason = REASON_SUCCESS;
	if (to == from)
		return 0;
	state = to;
	for (c = clients; c; c = c->next)
		if (c->callback && (c->sources & SOURCE_HNWK))
			c->callback(&data, c->context);
	return 0;
}

DWORD WlanOpenHandle(DWORD dwClientVersion, void *pReserved, DWORD *pdwNegotiatedVersion, void **phClientHandle)
{
	struct client *c = calloc(1, sizeof *c);

	c->next = clients;
	clients = c;
	*pdwNegotiatedVersion = dwClientVersion < 2 ? dwClientVersion : 2;
	*phClientHandle = c;
	return 0;
}

DWORD WlanCloseHandle(void *hClientHandle, void *pReserved)
{
	struct client **p, *c;

	if (!hClientHandle)
		return ERROR_INVALID_PARAMETER;
	for (p = &clients; (c = *p); p = &c->next)
		if (c == hClientHandle) {
			*p = c->next;
			free(c);
			return 0;
		}
	return ERROR_INVALID_HANDLE;
}

DWORD WlanRegisterNotification(void *hClientHandle, DWORD dwNotifSource, int bIgnoreDuplicate,
	WLAN_NOTIFICATION_CALLBACK funcCallback, void *pCallbackContext, void *pReserved, DWORD *pdwPrevNotifSource)
{
	struct client *c = hClientHandle;

	if (!c)
		return ERROR_INVALID_PARAMETER;
	if (pdwPrevNotifSource)
		*pdwPrevNotifSource = c->sources;
	c->sources = dwNotifSource;
	c->callback = funcCallback;
	c->context = pCallbackContext;
	return 0;
}

DWORD WlanEnumInterfaces(void *hClientHandle, void *pReserved, WLAN_INTERFACE_INFO_LIST **ppInterfaceList)
{
	DWORD n = adapters(NULL);
	WLAN_INTERFACE_INFO_LIST *list;

	if (!hClientHandle)
		return ERROR_INVALID_PARAMETER;
	list = calloc(1, sizeof *list + n * sizeof list->InterfaceInfo[0]);
	list->dwNumberOfItems = adapters(list->InterfaceInfo);
	*ppInterfaceList = list;
	return 0;
}

void WlanFreeMemory(void *pMemory)
{
	free(pMemory);
}

DWORD WlanHostedNetworkInitSettings(void *hClientHandle, int *pFailReason, void *pvReserved)
{
	return move(hClientHandle, pFailReason, UNAVAILABLE, state == ACTIVE ? ACTIVE : IDLE);
}

/* WLAN_HOSTED_NETWORK_STATUS is 52 bytes on 64-bit; its HostedNetworkState comes first. */
DWORD WlanHostedNetworkQueryStatus(void *hClientHandle, int **ppWlanHostedNetworkStatus, void *pvReserved)
{
	if (!hClientHandle)
		return ERROR_INVALID_PARAMETER;
	*ppWlanHostedNetworkStatus = calloc(1, 52);
	**ppWlanHostedNetworkStatus = adapters(NULL) ? state : UNAVAILABLE;
	return 0;
}

DWORD WlanHostedNetworkStartUsing(void *hClientHandle, int *pFailReason, void *pvReserved)
{
	return move(hClientHandle, pFailReason, IDLE, ACTIVE);
}

DWORD WlanHostedNetworkStopUsing(void *hClientHandle, int *pFailReason, void *pvReserved)
{
	return move(hClientHandle, pFailReason, ACTIVE, IDLE);
}

DWORD WlanHostedNetworkForceStart(void *hClientHandle, int *pFailReason, void *pvReserved)
{
	return move(hClientHandle, pFailReason, IDLE, ACTIVE);
}

DWORD WlanHostedNetworkForceStop(void *hClientHandle, int *pFailReason, void *pvReserved)
{
	return move(hClientHandle, pFailReason, ACTIVE, IDLE);
}
