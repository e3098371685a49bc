/*
 * Declares the COM interface, by its IID, that ImeLanguage.GetYomi obtains and drives. Open comes
 * first, then GetJMorphResult hands back a result block pointer, then Close. The method order must
 * match the interface's vtable.
 */
namespace Cyvino.Components.IME {
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[ComImport, GuidAttribute("019F7152-E6DB-11D0-83C3-00C04FDDB82E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFELanguage {
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		int Open(); // First call

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		int Close(); // Last call

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		int GetJMorphResult(
			uint dwRequest,
			uint dwCMode,
			int cwchInput,
			[MarshalAs(UnmanagedType.LPWStr)]
			string pwchInput,
			System.IntPtr pfCInfo,
			out System.IntPtr ppResult
			);

	};
}
