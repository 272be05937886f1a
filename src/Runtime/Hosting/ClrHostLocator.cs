/*
 * Obtains COM hosting objects through the native CLRCreateInstance export of mscoree.dll and casts
 * them to a caller-chosen type T. The static constructor fills the class and interface GUID
 * fields, so they are set before any method runs. GetRuntimeHost builds on CreateMetaHost by
 * asking the meta host for the runtime matching the current process.
 */
using System;
namespace Runtime.Hosting
{
	internal static class ClrHostLocator
	{
		/// <summary>
		/// LPStruct marshalling passes each GUID to native code by pointer.
		/// </summary>
		static Guid MetaHostClassId;

		static Guid MetaHostInterfaceId;

		static Guid StrongNameClassId;

		static Guid StrongNameInterfaceId;

		static Guid RuntimeInfoInterfaceId;

		/// <summary>
		/// PreserveSig = false turns a failing HRESULT into an exception and returns the interface
		/// pointer as the result.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImport("mscoree.dll", EntryPoint = "CLRCreateInstance", PreserveSig = false)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		private static extern object ClrCreateInstance([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPStruct)] Guid classId, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPStruct)] Guid interfaceId);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static T CreateMetaHost<T>()
		{
			// Casting a COM object to T queries for that interface and throws InvalidCastException
			// if it is unsupported.
			return (T)ClrCreateInstance(MetaHostClassId, MetaHostInterfaceId);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static T CreateStrongNameHost<T>()
		{
			return (T)ClrCreateInstance(StrongNameClassId, StrongNameInterfaceId);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static T GetRuntimeHost<T>()
		{
			global::LINQPad.LanguageServices.IClrMetaHost clrMetaHost = CreateMetaHost<global::LINQPad.LanguageServices.IClrMetaHost>();
			// GetSystemVersion returns the version of the runtime loaded in this process, so the
			// returned object describes the running CLR.
			return (T)clrMetaHost.GetRuntime(global::System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion(), RuntimeInfoInterfaceId);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static ClrHostLocator()
		{
			MetaHostClassId = new Guid(2457868429u, 3726, 18535, 179, 12, 127, 168, 56, 132, 232, 222);
			MetaHostInterfaceId = new Guid(3543325598u, 47539, 16677, 130, 7, 161, 72, 132, 245, 50, 22);
			StrongNameClassId = new Guid(3080391373u, 62925, 16539, 181, 165, 161, 98, 68, 97, 11, 146);
			StrongNameInterfaceId = new Guid(2681814223u, 12928, 17297, 179, 169, 150, 225, 205, 231, 124, 141);
			RuntimeInfoInterfaceId = new Guid(3174683090u, 47663, 18538, 137, 176, 180, 176, 203, 70, 104, 145);
		}
	}
}
