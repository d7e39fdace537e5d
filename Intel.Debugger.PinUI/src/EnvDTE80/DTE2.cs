/*
 * A COM interop interface over the automation object, embedded through TypeIdentifier, exposing
 * name, version, windows, settings and IDE mode; each getter dispatches by its DispId and marshals
 * strings as BSTR and objects as COM interfaces.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EnvDTE;

namespace EnvDTE80
{
	[ComImport]
	[Guid("2EE1E9FA-0AFE-4348-A89F-ED9CB45C99CF")]
	[TypeIdentifier]
	public interface DTE2 : _DTE
	{
		[DispId(0)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(100)]
		string Version
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(100)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(110)]
		EnvDTE.Windows Windows
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(110)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The two-string indexer takes a category and a page, and is exposed under the name
		/// Properties.
		/// </summary>
		[IndexerName("Properties")]
		[DispId(212)]
		EnvDTE.Properties this[[MarshalAs(UnmanagedType.BStr)] string Category, [MarshalAs(UnmanagedType.BStr)] string Page]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(212)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(230)]
		vsIDEMode Mode
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(230)]
			get;
		}

	}
}
