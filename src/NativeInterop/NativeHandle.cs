/*
 * Holds one native handle value in a sequential-layout struct; copying and releasing work only
 * through raw pointers, and each is handed straight to a NativeMethods call.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace NativeInterop
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[MiscellaneousBits(64)]
	[DebugInfoInPDB]
	internal struct NativeHandle
	{
		internal System.IntPtr m_handle;

		[SpecialName]
		public unsafe static void CopyFrom(NativeHandle* target, NativeHandle* source)
		{
			NativeMethods.CopyHandle(target, source);
		}

		[SpecialName]
		public unsafe static void Release(NativeHandle* handle)
		{
			NativeMethods.CloseHandle(handle);
		}
	}
}
