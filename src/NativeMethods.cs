/*
 * Implements the wrapper's operations as static functions over a CNativeWifiWrapper that lives in
 * unmanaged memory. Each function calls one wlanapi.dll function and turns its return code into a
 * bool, where zero means success. NewWrapper stores the callback pointer. Init must then run
 * first, because it opens the client handle that every later call reads from m_hClient. The
 * interface list that the API allocates stays in m_pInterfaceList until the next enumeration or
 * DestroyWrapper frees it with WlanFreeMemory.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NativeInterop;
using NativeWifiLibrary;

// The member functions of the native classes, and the wlanapi.dll functions that they call.
internal static unsafe class NativeMethods
{
	/// <summary>
	/// Requests version 2 of the client API. The negotiated version written to dwVersion in Init is
	/// not used afterwards.
	/// </summary>
	private const uint WLAN_API_VERSION_2_0 = 2;
	/// <summary>
	/// Passed to WlanRegisterNotification so that the callback is registered for every notification
	/// source at once.
	/// </summary>
	private const uint WLAN_NOTIFICATION_SOURCE_ALL = 0xFFFF;

	[DllImport("wlanapi.dll")]
	private static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, uint* pdwNegotiatedVersion, IntPtr* phClientHandle);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanRegisterNotification(IntPtr hClientHandle, uint dwNotifSource, int bIgnoreDuplicate, IntPtr funcCallback, IntPtr pCallbackContext, IntPtr pReserved, uint* pdwPrevNotifSource);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, IntPtr* ppInterfaceList);

	[DllImport("wlanapi.dll")]
	private static extern void WlanFreeMemory(IntPtr pMemory);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanHostedNetworkInitSettings(IntPtr hClientHandle, int* pFailReason, IntPtr pvReserved);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanHostedNetworkQueryStatus(IntPtr hClientHandle, int** ppWlanHostedNetworkStatus, IntPtr pvReserved);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanHostedNetworkStartUsing(IntPtr hClientHandle, int* pFailReason, IntPtr pvReserved);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanHostedNetworkStopUsing(IntPtr hClientHandle, int* pFailReason, IntPtr pvReserved);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanHostedNetworkForceStart(IntPtr hClientHandle, int* pFailReason, IntPtr pvReserved);

	[DllImport("wlanapi.dll")]
	private static extern uint WlanHostedNetworkForceStop(IntPtr hClientHandle, int* pFailReason, IntPtr pvReserved);

	// new CNativeWifiWrapper(pCallback)
	internal static CNativeWifiWrapper* NewWrapper(IntPtr pCallback)
	{
		// AllocHGlobal does not zero its memory, so a whole new struct is assigned next. This
		// leaves m_hClient and m_pInterfaceList at zero, which the cleanup code tests before
		// freeing anything.
		CNativeWifiWrapper* p = (CNativeWifiWrapper*)Marshal.AllocHGlobal(sizeof(CNativeWifiWrapper));
		*p = new CNativeWifiWrapper { m_pCallback = pCallback };
		return p;
	}

	// CNativeWifiWrapper's destructor; flag 1 deletes the object too
	internal static void DestroyWrapper(CNativeWifiWrapper* p, uint flags)
	{
		// The handle is released before the list is freed. Without flag 1, only the contents are
		// released and the allocation stays with the caller.
		NativeHandle.Release(&p->m_hClient);
		if (p->m_pInterfaceList != IntPtr.Zero)
			WlanFreeMemory(p->m_pInterfaceList);
		if ((flags & 1) != 0)
			Marshal.FreeHGlobal((IntPtr)p);
	}

	// CNativeWifiWrapper::Init
	internal static bool Init(CNativeWifiWrapper* p)
	{
		uint dwVersion;
		NativeHandle hClient;
		// On failure this returns before anything is stored in the wrapper, so m_hClient keeps
		// whatever value it had.
		if (WlanOpenHandle(WLAN_API_VERSION_2_0, IntPtr.Zero, &dwVersion, &hClient.m_handle) != 0)
			return false;
		NativeHandle.CopyFrom(&p->m_hClient, &hClient);
		// The callback is registered on the local handle value. A bIgnoreDuplicate of 1 asks the
		// API to drop repeated notifications, and the previous-source output is not requested.
		return WlanRegisterNotification(hClient.m_handle, WLAN_NOTIFICATION_SOURCE_ALL, 1, p->m_pCallback, IntPtr.Zero, IntPtr.Zero, null) == 0;
	}

	// CNativeWifiWrapper::GetNetworkInterfaceList
	internal static bool GetNetworkInterfaceList(CNativeWifiWrapper* p)
	{
		if (p->m_pInterfaceList != IntPtr.Zero)
			WlanFreeMemory(p->m_pInterfaceList);
		// The field is cleared before enumeration, so that it never holds the pointer that was
		// just freed, even when WlanEnumInterfaces fails.
		p->m_pInterfaceList = IntPtr.Zero;
		// The first uint of the returned WLAN_INTERFACE_INFO_LIST is the item count, and && reads
		// it only after the call succeeded. With no adapters the count is 0, so the result is
		// false even though the call succeeded.
		return WlanEnumInterfaces(p->m_hClient.m_handle, IntPtr.Zero, &p->m_pInterfaceList) == 0 && *(uint*)p->m_pInterfaceList > 0;
	}

	// CNativeWifiWrapper::InitHostedNetwork
	internal static bool InitHostedNetwork(CNativeWifiWrapper* p)
	{
		int reason;
		// The fail reason is written but discarded, so callers see only the bool.
		return WlanHostedNetworkInitSettings(p->m_hClient.m_handle, &reason, IntPtr.Zero) == 0;
	}

	// CNativeWifiWrapper::GetHostedNetworkStatus: true when the state is wlan_hosted_network_active
	internal static bool GetHostedNetworkStatus(CNativeWifiWrapper* p)
	{
		int* pStatus;
		// On failure there is no buffer to free. On success the state is the first int of the
		// returned status, and it is read before WlanFreeMemory releases the buffer.
		if (WlanHostedNetworkQueryStatus(p->m_hClient.m_handle, &pStatus, IntPtr.Zero) != 0)
			return false;
		bool active = *pStatus == (int)NativeWifiClass.WlanHostedNetworkState.wlan_hosted_network_active;
		WlanFreeMemory((IntPtr)pStatus);
		return active;
	}

	// CNativeWifiWrapper::StartHostedNetwork
	internal static bool StartHostedNetwork(CNativeWifiWrapper* p)
	{
		int reason;
		return WlanHostedNetworkStartUsing(p->m_hClient.m_handle, &reason, IntPtr.Zero) == 0;
	}

	// CNativeWifiWrapper::StopHostedNetwork
	internal static bool StopHostedNetwork(CNativeWifiWrapper* p)
	{
		int reason;
		return WlanHostedNetworkStopUsing(p->m_hClient.m_handle, &reason, IntPtr.Zero) == 0;
	}

	// CNativeWifiWrapper::StartForceHostedNetwork
	internal static bool StartForceHostedNetwork(CNativeWifiWrapper* p)
	{
		int reason;
		return WlanHostedNetworkForceStart(p->m_hClient.m_handle, &reason, IntPtr.Zero) == 0;
	}

	// CNativeWifiWrapper::StopForceHostedNetwork
	internal static bool StopForceHostedNetwork(CNativeWifiWrapper* p)
	{
		int reason;
		return WlanHostedNetworkForceStop(p->m_hClient.m_handle, &reason, IntPtr.Zero) == 0;
	}

	// NativeHandle's copy
	internal static void CopyHandle(NativeHandle* target, NativeHandle* source)
	{
		// Copies only the raw handle value and opens no new session, so both structs then refer to
		// one client handle.
		target->m_handle = source->m_handle;
	}

	// NativeHandle's destructor: closes the client handle
	internal static void CloseHandle(NativeHandle* handle)
	{
		// Zeroing after the close makes a second call a no-op.
		if (handle->m_handle != IntPtr.Zero)
			WlanCloseHandle(handle->m_handle, IntPtr.Zero);
		handle->m_handle = IntPtr.Zero;
	}
}

// wlanapi.h's L2_NOTIFICATION_DATA, laid out as on 64-bit Windows
[NativeCppClass]
[StructLayout(LayoutKind.Sequential)]
internal struct _L2_NOTIFICATION_DATA
{
	public uint NotificationSource;
	public uint NotificationCode;
	public Guid InterfaceGuid;
	public uint dwDataSize;
	/// <summary>
	/// On 64-bit, the 8-byte pointer is aligned to 8, which puts 4 padding bytes after dwDataSize.
	/// Offsets 0, 4, 8 and 24 then put pData at 32, where the decoder tests write it.
	/// </summary>
	public unsafe void* pData;
}

// wlanapi.h's notification data that the decoders read at fixed offsets
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 568)]
internal struct _WLAN_CONNECTION_NOTIFICATION_DATA
{
}

/// <summary>
/// Only the size is declared. The decoders read fields by offset, and the tests place the reason
/// code at 560 in the 568-byte struct and at 576 in this 580-byte one.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 580)]
internal struct _WLAN_MSM_NOTIFICATION_DATA
{
}

/// <summary>
/// The tests write a 6-byte MAC address at offset 12 and the authorisation state int at offset 20
/// of these 28 bytes.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct _WLAN_HOSTED_NETWORK_DATA_PEER_STATE_CHANGE
{
}
