using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NativeInterop;

namespace NativeWifiLibrary
{
	// The native wrapper: one WLAN client session. NativeMethods holds its member functions.
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential)]
	public struct CNativeWifiWrapper
	{
		/// <summary>
		/// Field order is the native layout; a zero handle or list means nothing to release.
		/// </summary>
		internal NativeHandle m_hClient;
		internal IntPtr m_pCallback;
		internal IntPtr m_pInterfaceList;
	}
}
