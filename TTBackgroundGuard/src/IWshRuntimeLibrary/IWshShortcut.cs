/*
 * COM interop declaration for the shell shortcut object, exposing only FullName as the read-only
 * default member (dispatch id 0) and a readable and writable Arguments property (id 1000). Both
 * pass strings marshaled as BSTR.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace IWshRuntimeLibrary
{
	// IWshShortcut Interface
	
	[ComImport]
	[DefaultMember("FullName")]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	public interface IWshShortcut
	{

		#region IWshShortcut Methods

		// Property: FullName is the default member.
		[DispId(0)]
		string FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		// Property: Arguments
		[DispId(1000)]
		string Arguments
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1000)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			// The setter passes the new value into COM as a BSTR under the same dispatch id as the
			// getter.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1000)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		#endregion IWshShortcut Methods

	}
}
