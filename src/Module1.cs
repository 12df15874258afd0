/*
 * Declares the Native Wifi functions, constants and struct layouts that the WLAN code calls
 * through P/Invoke, plus three static fields shared across the program. The tests read
 * ClientHandle and pInterfaceInfoList after a form has been created, and use them to query and
 * change the first adapter directly. Memory that the native calls return belongs to wlanapi.dll
 * and goes back through WlanFreeMemory.
 */
namespace WiFiEnhancer
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The Native Wifi API of wlanapi.dll, as far as Form1 calls it.
	/// </summary>
	public static unsafe class Module1
	{
		/// <summary>
		/// Passed as dwClientVersion to WlanOpenHandle.
		/// </summary>
		public const uint WLAN_CLIENT_VERSION_VISTA = 2;
		public const uint WLAN_NOTIFICATION_SOURCE_ACM = 0x00000008;
		public const uint wlan_notification_acm_connection_complete = 10;

		public static IntPtr ClientHandle;
		/// <summary>
		/// Points into native memory returned by WlanEnumInterfaces, so it is valid only until that
		/// block is handed to WlanFreeMemory; nothing may read through it afterwards.
		/// </summary>
		public static WLAN_INTERFACE_INFO_LIST* pInterfaceInfoList;
		public static bool RegisteredForConnectionNotify;

		public enum WLAN_INTF_OPCODE
		{
			wlan_intf_opcode_background_scan_enabled = 2,
			wlan_intf_opcode_media_streaming_mode = 3
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WLAN_INTERFACE_INFO
		{
			public Guid InterfaceGuid;
			/// <summary>
			/// An inline buffer of 256 UTF-16 chars keeps the struct the same size as the native
			/// entry, so entries after the first can be reached by stepping
			/// sizeof(WLAN_INTERFACE_INFO) from InterfaceInfo.
			/// </summary>
			public fixed char strInterfaceDescription[256];
			public int isState;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WLAN_INTERFACE_INFO_LIST
		{
			public uint dwNumberOfItems;
			public uint dwIndex;
			/// <summary>The first of dwNumberOfItems entries.</summary>
			public WLAN_INTERFACE_INFO InterfaceInfo;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WLAN_NOTIFICATION_DATA
		{
			public uint NotificationSource;
			public uint NotificationCode;
			public Guid InterfaceGuid;
			public uint dwDataSize;
			/// <summary>
			/// Points to dwDataSize bytes whose meaning depends on NotificationCode.
			/// </summary>
			public IntPtr pData;
		}

		/// <summary>
		/// The delegate instance handed to WlanRegisterNotification must stay referenced for as
		/// long as it is registered, or the garbage collector may reclaim it while native code
		/// still calls it.
		/// </summary>
		public delegate void WLAN_NOTIFICATION_CALLBACK(ref WLAN_NOTIFICATION_DATA notificationData, IntPtr context);

		[DllImport("wlanapi.dll")]
		public static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

		[DllImport("wlanapi.dll")]
		public static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out WLAN_INTERFACE_INFO_LIST* ppInterfaceList);

		/// <summary>
		/// On a return of 0, ppData points to a buffer that wlanapi.dll allocated, and the caller
		/// must free it with WlanFreeMemory.
		/// </summary>
		[DllImport("wlanapi.dll")]
		public static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, IntPtr pReserved, out uint pdwDataSize, out int* ppData, out int pWlanOpcodeValueType);

		/// <summary>
		/// For these opcodes, pData is a single int, so dwDataSize is 4.
		/// </summary>
		[DllImport("wlanapi.dll")]
		public static extern uint WlanSetInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, uint dwDataSize, ref int pData, IntPtr pReserved);

		[DllImport("wlanapi.dll")]
		public static extern void WlanFreeMemory(void* pMemory);

		/// <summary>
		/// bIgnoreDuplicate is marshalled as a 4-byte Win32 BOOL by default.
		/// </summary>
		[DllImport("wlanapi.dll")]
		public static extern uint WlanRegisterNotification(IntPtr hClientHandle, uint dwNotifSource, bool bIgnoreDuplicate, WLAN_NOTIFICATION_CALLBACK funcCallback, IntPtr pCallbackContext, IntPtr pReserved, out uint pdwPrevNotifSource);
	}
}
