/* Stand-in for Windows' wlanapi.dll (Native Wifi API) and its wireless device, which this
 * machine lacks. Built into bin/libwlanapi.so, where Mono finds it for [DllImport("wlanapi.dll")].
 * It has one connected adapter that starts with Windows' defaults (background scan on, streaming
 * mode off) and keeps what WlanSetInterface sets. With WLANAPI_NO_ADAPTER set it reports none.
 * Only the functions that the program calls. */
#include <stdint.h>
#include <stdlib.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168
#define wlan_intf_opcode_background_scan_enabled 2
#define wlan_intf_opcode_media_streaming_mode 3
#define wlan_interface_state_connected 1
#define wlan_opcode_value_type_set_by_user 2

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { GUID guid; uint16_t description[256]; uint32_t state; } WLAN_INTERFACE_INFO;
typedef struct { uint32_t count, index; WLAN_INTERFACE_INFO info[1]; } WLAN_INTERFACE_INFO_LIST;
typedef void (*WLAN_NOTIFICATION_CALLBACK)(void *data, void *context);

static const GUID adapter_guid = { 0x5a1e7b2c, 0x3d4f, 0x4e6a, { 0x9b, 0x10, 0x2c, 0x3d, 0x4e, 0x5f, 0x60, 0x71 } };
static const char adapter_description[] = "Stand-in Wireless Network Adapter";
/* background scan, streaming mode */
static int32_t settings[2] = { 1, 0 };
static uint32_t notification_source;
static WLAN_NOTIFICATION_CALLBACK notification_callback;
static void *notification_context;

static int has_adapter(void)
{
	return getenv("WLANAPI_NO_ADAPTER") == NULL;
}

static int32_t *setting(const GUID *guid, uint32_t opcode)
{
	const uint8_t *a = (const uint8_t *)guid, *b = (const uint8_t *)&adapter_guid;
	for (size_t i = 0; i < sizeof(GUID); i++)
		if (a[i] != b[i])
			return NULL;
	if (!has_adapter() || opcode < wlan_intf_opcode_background_scan_enabled || opcode > wlan_intf_opcode_media_streaming_mode)
		return NULL;
	return &settings[opcode - wlan_intf_opcode_background_scan_enabled];
}

uint32_t WlanOpenHandle(uint32_t version, void *reserved, uint32_t *negotiated_version, void **client_handle)
{
	*negotiated_version = version;
	*client_handle = &settings;
	return ERROR_SUCCESS;
}

uint32_t WlanEnumInterfaces(void *client_handle, void *reserved, WLAN_INTERFACE_INFO_LIST **list)
{
	WLAN_INTERFACE_INFO_LIST *l = calloc(1, sizeof(WLAN_INTERFACE_INFO_LIST));
	if (has_adapter()) {
		l->count = 1;
		l->info[0].guid = adapter_guid;
		for (size_t i = 0; adapter_description[i]; i++)
			l->info[0].description[i] = (uint16_t)adapter_description[i];
		l->info[0].state = wlan_interface_state_connected;
	}
	*list = l;
	return ERROR_SUCCESS;
}

uint32_t WlanQueryInterface(void *client_handle, const GUID *guid, uint32_t opcode, void *reserved,
	uint32_t *data_size, int32_t **data, int32_t *value_type)
{
	int32_t *value = setting(guid, opcode);
	if (value == NULL)
		return ERROR_NOT_FOUND;
	*data = malloc(sizeof(int32_t));
	**data = *value;
	*data_size = sizeof(int32_t);
	*value_type = wlan_opcode_value_type_set_by_user;
	return ERROR_SUCCESS;
}

uint32_t WlanSetInterface(void *client_handle, const GUID *guid, uint32_t opcode, uint32_t data_size,
	const int32_t *data, void *reserved)
{
	int32_t *value = setting(guid, opcode);
	if (value == NULL)
		return ERROR_NOT_FOUND;
	if (data_size != sizeof(int32_t))
		return ERROR_INVALID_PARAMETER;
	*value = *data;
	return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
	free(memory);
}

uint32_t WlanRegisterNotification(void *client_handle, uint32_t source, int ignore_duplicate,
	WLAN_NOTIFICATION_CALLBACK callback, void *context, void *reserved, uint32_t *previous_source)
{
	*previous_source = notification_source;
	notification_source = source;
	notification_callback = callback;
	notification_context = context;
	return ERROR_SUCCESS;
}
