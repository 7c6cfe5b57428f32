/*
 * Declares the late-bound COM dispatch interface for reading a named option string, with a default
 * value passed alongside the name.
 */
using System;
using System.Runtime.InteropServices;

namespace NetNGOptMan
{
	[Guid("FC3E676D-0835-4821-AEE9-B29DDA0C127D")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IOptionsManager
	{
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetOption([MarshalAs(UnmanagedType.BStr)] string strOption, [MarshalAs(UnmanagedType.BStr)] string strDefault);
	}
}
