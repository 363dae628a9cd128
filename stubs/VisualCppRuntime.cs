// Stand-in for what the Visual C++ runtime and Windows give a mixed-mode C++ module: their native
// types, laid out as for x86, and the runtime's module support (start-up, exit lists, object roots),
// compiled into the same partial class Module. Only what the module's managed part uses.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State
        {
            NotStarted
        }
    }

    /// <summary>
    /// An object root: a 4-byte slot holding a GCHandle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct ObjectRoot
    {
    }

    /// <summary>
    /// Begins with a StringRoot, which holds the message of a failed start-up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct LanguageSupport
    {
    }

    internal class ThisModule
    {
    }
}

namespace std
{
    /// <summary>
    /// A string; its text pointer sits in its first slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct basic_string
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct bv
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct cd
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct exception
    {
    }

    /// <summary>
    /// An exception, then its message, a basic_string, at 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct logic_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct runtime_error
    {
    }
}

/// <summary>
/// A string root: a 4-byte slot holding a GCHandle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StringRoot
{
}

/// <summary>
/// Holds a Data_t pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t
{
    /// <summary>
    /// The wide text, the narrow text, then the reference count at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct Data_t
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _variant_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HKEY__
{
}

internal static unsafe partial class Module
{
/// <summary>
/// 0 until the native half has started, 2 once it has.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static uint __native_startup_state;

/// <summary>
/// The reason of the DllMain or vcclrit call in progress; uint.MaxValue while there is none, which is
/// always so here.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static uint __native_dllmain_reason = uint.MaxValue;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static uint __native_vcclrit_reason = uint.MaxValue;

/// <summary>
/// The default domain's flags. nativeRuntimeStarted: the native C runtime was started here and
/// _cexit must end it; defaultDomainInitialized: the default domain needs uninitializing.
/// </summary>
internal static bool perProcessInitialized;

internal static bool nativeInitialized;

internal static bool nativeRuntimeStarted;

internal static bool defaultDomainInitialized;

/// <summary>
/// The count of initialized domains.
/// </summary>
internal static int domainCount;

/// <summary>
/// The process-wide exit list: its size, and its begin and end, encoded by _encode_pointer.
/// </summary>
internal static uint __exit_list_size_m;

internal static delegate*<void>* __onexitbegin_m;

internal static delegate*<void>* __onexitend_m;

/// <summary>
/// The lock of both exit lists; see IsAtExitReady and CreateExitListLock.
/// </summary>
internal static object __exit_list_lock;

/// <summary>
/// What a C++ module's static constructor runs: the start-up, on a LanguageSupport made for it.
/// </summary>
static unsafe Module()
{
    CrtImplementationDetails.LanguageSupport languageSupport;
    Module.ConstructLanguageSupport(&languageSupport);
    try
    {
        Module.Initialize(&languageSupport);
    }
    finally
    {
        Module.DestructLanguageSupport(&languageSupport);
    }
}

/// <summary>
/// This managed part has no per-process initializers of its own.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool HasPerProcessInitializers()
{
    return false;
}

/// <summary>
/// The native half has its C runtime to start, once a process.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool HasNativeInitializers()
{
    return true;
}

internal static unsafe void InitializeDomain(CrtImplementationDetails.LanguageSupport* self)
{
    Module.domainFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
    if (Module.domainFlag)
        Module.InitializeDefaultDomain(self);
    Module.initialized = 1;
    Module.RegisterDomainUnload(self);
}

internal static void InitializeNative()
{
    // The native initializers are the native half's own; the stand-in of that half has none to run,
    // so only the state moves on.
    if (Module.NeedsInitialization())
    {
        Module.nativeInitialized = true;
        Module.nativeRuntimeStarted = true;
        Module.__native_startup_state = 2;
    }
    Module.defaultDomainInitialized = true;
}

internal static unsafe void UninitializeDefaultDomainIfNeeded()
{
    if (Module.NeedsUninitialization())
    {
        Module.UninitializeDefaultDomain(null);
        Module.defaultDomainInitialized = false;
    }
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsAtExitReady()
{
    return Module.__exit_list_lock != null;
}

internal static void CreateExitListLock()
{
    Interlocked.CompareExchange(ref Module.__exit_list_lock, new object(), null);
}

/// <summary>
/// Adds the function, encoded, to the end of the domain's exit list, which is made on first use; a
/// full list takes no more and gives -1.
/// </summary>
internal static unsafe int _atexit_m_appdomain(delegate*<void> function)
{
    if (Module.__exit_list_size_app_domain == 0)
        Module._initatexit_app_domain();
    lock (Module.__exit_list_lock)
    {
        delegate*<void>* begin = (delegate*<void>*) Module._decode_pointer(Module.__onexitbegin_app_domain);
        delegate*<void>* end = (delegate*<void>*) Module._decode_pointer(Module.__onexitend_app_domain);
        if ((uint) (end - begin) >= Module.__exit_list_size_app_domain)
            return -1;
        *end = (delegate*<void>) Module._encode_pointer((void*) function);
        Module.__onexitend_app_domain = (delegate*<void>*) Module._encode_pointer(end + 1);
        return 0;
    }
}

/// <summary>
/// Releases the global objectRoot, the one thing here that needs releasing when the domain exits.
/// </summary>
internal static unsafe void ReleaseObjectRoot()
{
    fixed (CrtImplementationDetails.ObjectRoot* root = &Module.objectRoot)
    {
        if (*((int*) root) != 0)
        {
            ((GCHandle) new IntPtr(*((int*) root))).Free();
            *((int*) root) = 0;
        }
    }
}

internal static unsafe void _app_exit_callback()
{
    if (Module.__exit_list_size_app_domain == 0)
        return;
    lock (Module.__exit_list_lock)
    {
        Module.RunExitList(Module.__onexitbegin_app_domain, Module.__onexitend_app_domain);
        Module.__onexitbegin_app_domain = null;
        Module.__onexitend_app_domain = null;
        Module.__exit_list_size_app_domain = 0;
    }
}

internal static unsafe void _exit_callback()
{
    if (Module.__exit_list_size_m == 0)
        return;
    lock (Module.__exit_list_lock)
    {
        Module.RunExitList(Module.__onexitbegin_m, Module.__onexitend_m);
        Module.__onexitbegin_m = null;
        Module.__onexitend_m = null;
        Module.__exit_list_size_m = 0;
    }
}

/// <summary>
/// Runs an exit list given by its encoded begin and end, last entry first, then frees it.
/// </summary>
internal static unsafe void RunExitList(delegate*<void>* encodedBegin, delegate*<void>* encodedEnd)
{
    delegate*<void>* begin = (delegate*<void>*) Module._decode_pointer(encodedBegin);
    delegate*<void>* end = (delegate*<void>*) Module._decode_pointer(encodedEnd);
    try
    {
        while (--end >= begin)
            ((delegate*<void>) Module._decode_pointer((void*) *end))();
    }
    finally
    {
        Marshal.FreeHGlobal((IntPtr) begin);
    }
}

internal static unsafe void AllocateObjectRoot(CrtImplementationDetails.ObjectRoot* self, object value)
{
    IntPtr handle = (IntPtr) GCHandle.Alloc(value);
    *((int*) self) = (int) handle.ToPointer();
}
}
