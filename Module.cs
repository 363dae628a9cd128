/*
 * Keeps the module's managed startup and shutdown bookkeeping, plus helpers over native objects
 * addressed by raw byte offsets. Initialize raises domainCount inside a finally block and then
 * runs InitializeDomain; if that fails, Cleanup gives the count back and a module-load exception
 * carries the message last stored in the StringRoot. DomainUnload lets only the first caller after
 * initialization through, and the domain that brings domainCount to 0 also uninitializes the
 * default domain. Client objects are 72-byte native blocks with connection strings at offsets 4,
 * 20, 36 and 52 and a GCHandle int at 68.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
/// <summary>
/// Flipped from 0 to 1 by DomainUnload through Interlocked.Exchange so unload work runs once;
/// ResetUninitialized sets it back to 0. FixedAddressValueType keeps the field at one address for
/// the life of the domain.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static int uninitialized;

/// <summary>
/// One of four Progress.State fields, one per startup stage, each set back to 0 by its matching
/// Reset method.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static CrtImplementationDetails.Progress.State firstStageState;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static bool domainFlag;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static CrtImplementationDetails.Progress.State secondStageState;

/// <summary>
/// While this is 0, DomainUnload does nothing at all; ResetInitialized puts it back to 0.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static int initialized;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static CrtImplementationDetails.Progress.State thirdStageState;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static CrtImplementationDetails.Progress.State fourthStageState;

/// <summary>
/// Capacity of the app-domain exit list, set to 32 by _initatexit_app_domain for its 128-byte
/// block, which is 32 entries of 4 bytes.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static uint __exit_list_size_app_domain;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static CrtImplementationDetails.ObjectRoot objectRoot;

/// <summary>
/// Holds an encoded pointer, not a raw address; _initatexit_app_domain sets begin and end to the
/// same value, which means the list is empty.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueType]
internal static delegate*<void>* __onexitbegin_app_domain;

[System.Runtime.CompilerServices.FixedAddressValueType]
internal static delegate*<void>* __onexitend_app_domain;

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void* _getFiberPtrId();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void _amsg_exit(int code);

/// <summary>
/// Allocation used by the three Create methods for 72-byte client blocks; each of them checks for a
/// null result and returns null without constructing.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void* @new(uint size);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe int wcscat_s(char* destination, uint size, char* source);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe int __CxxQueryExceptionSize();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void __CxxUnregisterExceptionObject(void* frameInfo, int result);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* frameInfo);

/// <summary>
/// The Create methods call this only when construction did not finish; DeleteMessageInstance calls
/// it when bit 0 of its flags is set.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void delete(void* pointer);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern int _purecall();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe int __CxxExceptionFilter(void* exception, void* type, int adjectives, void* buffer);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void __security_init_cookie();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void _cexit();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void terminate();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void wg(void* pointer);

/// <summary>
/// Both at-exit initializers store the encoded form of their 128-byte block.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void* _encode_pointer(void* pointer);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void* _decode_pointer(void* pointer);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern unsafe void* _encoded_null();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern unsafe void _CxxThrowException(void* exception, _s__ThrowInfo* throwInfo);

/// <summary>
/// CheckError and CopyVariant reach this only with a negative HRESULT.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern void _com_issue_error(int hr);

/// <summary>
/// Initialize passes the StringRoot message and the caught exception, or null when the thrown
/// object was not a System.Exception.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void ThrowModuleLoadException(string message, Exception innerException);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void ThrowModuleLoadException(string message);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void uu();

/// <summary>
/// Cleanup calls this when teardown after a failed load throws again, passing the load failure
/// first and the teardown failure second.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException);

/// <summary>
/// RegisterDomainUnload hands DomainUnload to this.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
static extern void AddDomainUnloadHandler(EventHandler handler);

/// <summary>
/// U1 marshals the native result as a one-byte bool.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
[return: MarshalAs(UnmanagedType.U1)]
static extern bool uy(VALNEVIAString* self, VALNEVIAString* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern uint uz(VALNEVIAString* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern unsafe void* GetProcessHeap();

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern int HeapFree(void* heap, uint flags, void* memory);

/// <summary>
/// The bstr helpers call this on the int 8 bytes into a _bstr_t data block.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern int InterlockedIncrement(int* addend);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern int FreeLibrary(HINSTANCE__* module);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern HINSTANCE__* LoadLibraryW(char* fileName);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern int RegQueryValueW(HKEY__* key, char* subKey, char* data, int* size);

/// <summary>
/// CopyVariant calls VariantInit on the destination before VariantCopy.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern unsafe void VariantInit(tagVARIANT* variant);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern unsafe int VariantCopy(tagVARIANT* destination, tagVARIANT* source);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern void SetLastError(uint errorCode);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
static extern void Sleep(uint milliseconds);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
[return: MarshalAs(UnmanagedType.U1)]
static extern unsafe bool va(VALNEVIAString* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern unsafe VALNEVIAString* ConstructString(VALNEVIAString* self, VALNEVIAString* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* ConstructString(VALNEVIAString* self, int value);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* ConstructString(VALNEVIAString* self, [MarshalAs(UnmanagedType.U2)] char value);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* ConstructString(VALNEVIAString* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIADate* wf(VALNEVIADate* self, VALNEVIAString* text, [MarshalAs(UnmanagedType.U1)] bool flag);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void wh(VALNEVIAParameterizedTextLiteral* self, VALNEVIAString* text, MIRDOMElement* element);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIATextLiteralsCollection* ConstructTextLiteralsCollection(VALNEVIATextLiteralsCollection* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern unsafe std.exception* wi(std.exception* self, std.exception* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void wj(std.exception* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern unsafe sbyte* wk(std.exception* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern unsafe void AssignString(VALNEVIAString* self, VALNEVIAString* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void DestroyString(VALNEVIAString* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern unsafe char* GetStringText(VALNEVIAString* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern int wo(VALNEVIAString* self, VALNEVIAString* other, uint offset);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* wp(VALNEVIAString* self, VALNEVIAString* result, uint offset, uint count);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAException* wq(VALNEVIAException* self, VALNEVIAException* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAException* wq(VALNEVIAException* self, VALNEVIAString* message);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void wr(VALNEVIAException* self);

/// <summary>
/// Each of these checks compares a native reason value with a sentinel or a fixed code.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsInDllMain()
{
    // uint.MaxValue means no DllMain call is in progress; any other value, including 0 and 1
    // tested below, means one is.
    return __native_dllmain_reason != uint.MaxValue;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsInProcessAttach()
{
    // 1 is the process-attach reason code.
    return __native_dllmain_reason == 1;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsInProcessDetach()
{
    // 0 is the process-detach reason code.
    return __native_dllmain_reason == 0;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsInVcclrit()
{
    // Uses the same uint.MaxValue sentinel, applied to __native_vcclrit_reason.
    return __native_vcclrit_reason != uint.MaxValue;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsSafeForManagedCode()
{
    // Outside DllMain this returns true at once. Inside it, the result is true when
    // __native_vcclrit_reason is set, or when the DllMain reason is neither attach nor detach. For
    // example, reason 2 gives true, while reason 1 with no vcclrit reason gives false.
    if (!IsInDllMain())
        return true;
    if (IsInVcclrit())
        return true;
    if (!IsInProcessAttach() && !IsInProcessDetach())
        return true;
    else
        return false;
}

/// <summary>
/// Ignores cookie and always returns 0; the KeepAlive on a boxed int.MaxValue changes no module
/// state.
/// </summary>
internal static int DoNothing(void* cookie)
{
    GC.KeepAlive((object) int.MaxValue);
    return 0;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool NeedsInitialization()
{
    // True when per-process initializers exist but have not run, or when native initializers
    // exist, have not run and __native_startup_state is still 0. For example, if
    // perProcessInitialized is true and nativeInitialized is false, the result is true only while
    // the startup state is 0.
    if ((HasPerProcessInitializers() && !perProcessInitialized) || (HasNativeInitializers() && !nativeInitialized && ((int) __native_startup_state == 0)))
        return true;
    else
        return false;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool NeedsUninitialization()
{
    // Only the default-domain flag decides this; the per-domain counters and flags are not
    // consulted.
    return defaultDomainInitialized;
}

/// <summary>
/// After this, DomainUnload treats the domain as not initialized and skips all teardown.
/// </summary>
internal static void ResetInitialized()
{
    initialized = 0;
}

/// <summary>
/// Clearing this lets the next DomainUnload pass its Interlocked.Exchange check again.
/// </summary>
internal static void ResetUninitialized()
{
    uninitialized = 0;
}

internal static void ResetDomainFlag()
{
    domainFlag = false;
}

internal static void ResetThirdStageState()
{
    thirdStageState = 0;
}

internal static void ResetSecondStageState()
{
    secondStageState = 0;
}

internal static void ResetFourthStageState()
{
    fourthStageState = 0;
}

internal static void ResetFirstStageState()
{
    firstStageState = 0;
}

internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* self)
{
    // The message is stored before InitializeNative so that a failure handler reading the
    // StringRoot, as Initialize's does, reports this stage.
    Module.SetStringRoot((StringRoot*) self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    Module.InitializeNative();
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe void RegisterDomainUnload(CrtImplementationDetails.LanguageSupport* self)
{
    // Each stage overwrites the same StringRoot, so the text left there names the last stage
    // begun.
    Module.SetStringRoot((StringRoot*) self, "The C++ module failed to load during registration for the unload events.\n");
    Module.AddDomainUnloadHandler(new EventHandler(Module.DomainUnload));
}

/// <summary>
/// Cleanup uses this wrapper, while DomainUnload calls _app_exit_callback directly.
/// </summary>
internal static void UninitializeAppDomain()
{
    Module._app_exit_callback();
}

/// <summary>
/// The C runtime exit and the startup state reset run only when nativeRuntimeStarted is set; it is
/// then cleared so a second call skips them.
/// </summary>
internal static unsafe int UninitializeDefaultDomain(void* cookie)
{
    // App exit callbacks run before any flag is cleared or _cexit is called.
    Module._exit_callback();
    perProcessInitialized = false;
    if (nativeRuntimeStarted)
    {
        Module._cexit();
        __native_startup_state = 0u;
        nativeRuntimeStarted = false;
    }
    // nativeInitialized is cleared whether or not the runtime had been started, so
    // NeedsInitialization can report true again once the startup state is 0.
    nativeInitialized = false;
    // Always returns 0; cookie is not read.
    return 0;
}

[System.Runtime.ConstrainedExecution.PrePrepareMethod]
[System.Runtime.ConstrainedExecution.ReliabilityContract(
System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
System.Runtime.ConstrainedExecution.Cer.Success)]
internal static void DomainUnload(object source, EventArgs arguments)
{
    // Both tests are needed. initialized must be nonzero, and Exchange returns the old value, so
    // only the caller that changes uninitialized from 0 to 1 continues.
    if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
    {
        // The decrement happens before the exit callbacks. With two loaded domains the counts go 1
        // then 0, so only the second unload uninitializes the default domain.
        bool exiting = Interlocked.Decrement(ref Module.domainCount) == 0;
        Module._app_exit_callback();
        if (exiting)
            Module.UninitializeDefaultDomainIfNeeded();
    }
}

[System.Runtime.ConstrainedExecution.ReliabilityContract(
System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
System.Runtime.ConstrainedExecution.Cer.Success)]
[System.Diagnostics.DebuggerStepThrough]
internal static unsafe void Cleanup(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
{
    try
    {
        // Gives back the increment Initialize made, so a failed load does not leave domainCount
        // raised.
        bool exiting = Interlocked.Decrement(ref Module.domainCount) == 0;
        Module.UninitializeAppDomain();
        if (exiting)
            Module.UninitializeDefaultDomainIfNeeded();
    }
    catch (System.Exception ex)
    {
        // A failure during cleanup is reported with both exceptions, so the original load error
        // still travels with it.
        Module.ThrowNestedModuleLoadException(innerException, ex);
    }
    catch
    {
        // Thrown objects that are not System.Exception arrive here and are reported with a null
        // nested exception.
        Module.ThrowNestedModuleLoadException(innerException, null);
    }
}

[System.Runtime.ConstrainedExecution.ReliabilityContract(
System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
System.Runtime.ConstrainedExecution.Cer.Success)]
[System.Diagnostics.DebuggerStepThrough]
internal static unsafe void Initialize(CrtImplementationDetails.LanguageSupport* self)
{
    // Records whether domainCount was raised, so the catch blocks call Cleanup only when there is
    // a count to give back.
    bool stateChanged = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
        Module.SetStringRoot((StringRoot*) self, "The C++ module failed to load.\n");
        // The increment and the flag sit in a finally block of a constrained region, so a thread
        // abort cannot fall between them and leave the count raised while stateChanged is still
        // false.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
        }
        finally
        {
            Interlocked.Increment(ref Module.domainCount);
            stateChanged = true;
        }
        Module.InitializeDomain(self);
    }
    catch (System.Exception ex)
    {
        if (stateChanged)
            Module.Cleanup(self, ex);
        // The message is read back from the StringRoot, so it names whichever stage last called
        // SetStringRoot.
        Module.ThrowModuleLoadException(Module.GetStringRoot((StringRoot*) self), ex);
    }
    catch
    {
        if (stateChanged)
            Module.Cleanup(self, null);
        Module.ThrowModuleLoadException(Module.GetStringRoot((StringRoot*) self), null);
    }
}

internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
{
    // LanguageSupport is treated as beginning with a StringRoot, so constructing and destroying it
    // means constructing and destroying that root.
    Module.ConstructStringRoot((StringRoot*) self);
    return self;
}

internal static unsafe void DestructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
{
    Module.DestructStringRoot((StringRoot*) self);
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe StringRoot* ConstructStringRoot(StringRoot* self)
{
    // Allocates a normal GCHandle with a null target and stores it as a 32-bit int in the first
    // four bytes of self; SetStringRoot fills in the target later.
    IntPtr handle = (IntPtr) GCHandle.Alloc((object) null);
    *((int*) self) = (int) handle.ToPointer();
    return self;
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe void DestructStringRoot(StringRoot* self)
{
    // Frees the handle written by ConstructStringRoot and stores 0; GetStringRoot and
    // SetStringRoot then need a fresh ConstructStringRoot before they are used again.
    IntPtr handle = new IntPtr(*((int*) self));
    GCHandle gcHandle = (GCHandle) handle;
    gcHandle.Free();
    *((int*) self) = 0;
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe StringRoot* SetStringRoot(StringRoot* self, string s)
{
    IntPtr handle = new IntPtr(*((int*) self));
    GCHandle gcHandle = (GCHandle) handle;
    // Only the handle's target changes, so the int in self stays the same and later reads through
    // it see the new string.
    gcHandle.Target = s;
    return self;
}

internal static unsafe string GetStringRoot(StringRoot* self)
{
    IntPtr handle = new IntPtr(*((int*) self));
    GCHandle gcHandle = (GCHandle) handle;
    // Returns null if no string has been set since construction, because the handle started with a
    // null target.
    return (string) gcHandle.Target;
}

internal static unsafe void RegisterExitCallback()
{
    // Queues ReleaseObjectRoot on the app-domain exit list.
    Module._atexit_m_appdomain(&ReleaseObjectRoot);
}

[System.Diagnostics.DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool EnsureAtExitReady()
{
    // Creates the lock only when not ready, then checks again, so the result tells whether
    // creation worked.
    if (!Module.IsAtExitReady())
        Module.CreateExitListLock();
    return Module.IsAtExitReady();
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe int _initatexit_m()
{
    bool state = EnsureAtExitReady();
    int ret = 0;
    if (state == true)
    {
        // 128 bytes hold 32 four-byte entries, matching __exit_list_size_m = 32.
        IntPtr allocated = Marshal.AllocHGlobal(128);

        // Begin is stored encoded, and end starts equal to it, meaning no callbacks are registered
        // yet.
        __onexitbegin_m = (delegate*<void>*) Module._encode_pointer(allocated.ToPointer());
        __onexitend_m = __onexitbegin_m;

        __exit_list_size_m = 32;

        ret = 1;
    }
    // 0 when the lock could not be made ready, 1 after the list is set up.
    return ret;
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe int _initatexit_app_domain()
{
    bool state = EnsureAtExitReady();
    if (state == true)
    {
        IntPtr allocated = Marshal.AllocHGlobal(128);

        Module.__onexitbegin_app_domain = (delegate*<void>*) Module._encode_pointer(allocated.ToPointer()
            );
        Module.__onexitend_app_domain = Module.__onexitbegin_app_domain;

        Module.__exit_list_size_app_domain = 32;
    }
    // Unlike _initatexit_m, this returns 1 even when EnsureAtExitReady fails; in that case begin,
    // end and size keep their previous values.
    return 1;
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe void ConstructObjectRoot(CrtImplementationDetails.ObjectRoot* self, object value)
{
    *((int*) self) = 0;
    // The slot is zeroed first, so AllocateObjectRoot starts from an empty root.
    Module.AllocateObjectRoot(self, value);
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe System.ValueType GetObjectRootValue(CrtImplementationDetails.ObjectRoot* self)
{
    uint pointer = (uint) (*((int*) self));
    // A 0 slot means no handle and gives null. Otherwise the handle's target is cast to ValueType,
    // so a reference-type target throws InvalidCastException.
    if (pointer != 0)
    {
        IntPtr handle = new IntPtr(pointer);
        return (System.ValueType) GCHandle.FromIntPtr(handle).Target;
    }
    return null;
}

[System.Diagnostics.DebuggerStepThrough]
internal static ModuleHandle GetThisModuleHandle()
{
    // Uses the module that defines CrtImplementationDetails.ThisModule as this module.
    return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
}

[System.Diagnostics.DebuggerStepThrough]
internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
{
    IntPtr methodPointer;
    RuntimeMethodHandle methodHandle;
    ModuleHandle moduleHandle = Module.GetThisModuleHandle();
    // The incoming pointer value is treated as a metadata token and resolved in this module;
    // GetFunctionPointer then gives the callable address.
    methodHandle = moduleHandle.ResolveMethodHandle((int) (void*) methodToken);
    methodPointer = methodHandle.GetFunctionPointer();
    return (delegate*<void*>) methodPointer.ToPointer();
}

internal static void CheckError(int hr)
{
    // Negative values are failure HRESULTs; 0 and positive codes such as 1 return without any
    // action.
    if (hr < 0)
        Module._com_issue_error(hr);
}

[System.Runtime.CompilerServices.SpecialName]
internal static unsafe _bstr_t* CopyBstr(_bstr_t* self, _bstr_t* other)
{
    // Copies the pointer held in the first four bytes of other and then increments the int 8 bytes
    // into the block it points to, so both objects share one block. A 0 pointer is copied without
    // touching memory.
    int bstr = *((int*) other);
    *((int*) self) = bstr;
    if (bstr != 0)
        Module.InterlockedIncrement((int*) (bstr + 8));
    return self;
}

internal static unsafe void AddRefBstr(_bstr_t* self)
{
    // Performs the same increment without copying, and does nothing for a 0 pointer.
    uint bstr = (uint) (*((int*) self));
    if (bstr != 0)
        Module.InterlockedIncrement((int*) (bstr + 8));
}

internal static unsafe uint AddRefBstrData(_bstr_t.Data_t* self)
{
    // Increments the int 8 bytes past self and returns the value read back afterwards, not
    // InterlockedIncrement's own result.
    _bstr_t.Data_t* header = (_bstr_t.Data_t*) ((nint) self + 8);
    Module.InterlockedIncrement((int*) header);
    return (uint) (*((int*) header));
}

[System.Runtime.CompilerServices.SpecialName]
internal static unsafe _variant_t* CopyVariant(_variant_t* self, _variant_t* varSrc)
{
    // VariantInit comes first because VariantCopy clears its destination before copying into it.
    // On a negative HRESULT, _com_issue_error is called.
    Module.VariantInit((tagVARIANT*) self);
    int hr = Module.VariantCopy((tagVARIANT*) self, (tagVARIANT*) varSrc);
    if (hr < 0)
        Module._com_issue_error(hr);
    return self;
}

internal static unsafe sbyte* LogicErrorWhat(std.logic_error* self)
{
    // Reads the message from a std.basic_string that sits 12 bytes into the error object;
    // RuntimeErrorWhat uses the same offset.
    return Module.c_str((std.basic_string*) ((nint) self + 12));
}

internal static unsafe sbyte* RuntimeErrorWhat(std.runtime_error* self)
{
    return Module.c_str((std.basic_string*) ((nint) self + 12));
}

internal static unsafe cMsSqlApiClient* AssignApiClient(cMsSqlApiClient* self, cMsSqlApiClient* other)
{
    // Copies the strings at offsets 4, 20, 36 and 52, which are 16 bytes apart, then the raw int
    // at 68, the server GCHandle slot. After assignment both objects hold the same handle value,
    // and the first four bytes are left untouched.
    Module.AssignString((VALNEVIAString*) ((nint) self + 4), (VALNEVIAString*) ((nint) other + 4));
    Module.AssignString((VALNEVIAString*) ((nint) self + 20), (VALNEVIAString*) ((nint) other + 20));
    Module.AssignString((VALNEVIAString*) ((nint) self + 36), (VALNEVIAString*) ((nint) other + 36));
    Module.AssignString((VALNEVIAString*) ((nint) self + 52), (VALNEVIAString*) ((nint) other + 52));
    *((int*) ((nint) self + 68)) = *((int*) ((nint) other + 68));
    return self;
}

internal static unsafe void DestroyAsClient(cMsSqlAsClient* self)
{
    // Treats the client as a cMsSqlApiClient for destruction; the IsClient and RsClient versions
    // do the same.
    Module.DestroyApiClient((cMsSqlApiClient*) self);
}

internal static unsafe cMsSqlAsClient* AssignAsClient(cMsSqlAsClient* self, cMsSqlAsClient* other)
{
    Module.AssignApiClient((cMsSqlApiClient*) self, (cMsSqlApiClient*) other);
    return self;
}

/// <summary>
/// Like each As constructor below, this stores prmRef as a 32-bit int in the first four bytes and
/// writes nothing else, so the object only refers to what was passed in.
/// </summary>
internal static unsafe cMsSqlAsDb* ConstructAsDb(cMsSqlAsDb* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDataSource* ConstructAsDataSource(cMsSqlAsDataSource* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDataSourceView* ConstructAsDataSourceView(cMsSqlAsDataSourceView* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsTable* ConstructAsTable(cMsSqlAsTable* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsTableColumn* ConstructAsTableColumn(cMsSqlAsTableColumn* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsTableRelation* ConstructAsTableRelation(cMsSqlAsTableRelation* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsCube* ConstructAsCube(cMsSqlAsCube* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsCubeMeasGroup* ConstructAsCubeMeasGroup(cMsSqlAsCubeMeasGroup* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsCubeDim* ConstructAsCubeDim(cMsSqlAsCubeDim* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsCubeMeas* ConstructAsCubeMeas(cMsSqlAsCubeMeas* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDim* ConstructAsDim(cMsSqlAsDim* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDimAttr* ConstructAsDimAttr(cMsSqlAsDimAttr* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDimHier* ConstructAsDimHier(cMsSqlAsDimHier* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDimLevel* ConstructAsDimLevel(cMsSqlAsDimLevel* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe cMsSqlAsDimAttrRel* ConstructAsDimAttrRel(cMsSqlAsDimAttrRel* self, void* prmRef)
{
    *((int*) self) = (int) prmRef;
    return self;
}

internal static unsafe void DestroyIsClient(cMsSqlIsClient* self)
{
    Module.DestroyApiClient((cMsSqlApiClient*) self);
}

internal static unsafe cMsSqlIsClient* AssignIsClient(cMsSqlIsClient* self, cMsSqlIsClient* other)
{
    Module.AssignApiClient((cMsSqlApiClient*) self, (cMsSqlApiClient*) other);
    return self;
}

internal static unsafe void DestroyRsClient(cMsSqlRsClient* self)
{
    Module.DestroyApiClient((cMsSqlApiClient*) self);
}

internal static unsafe cMsSqlRsClient* AssignRsClient(cMsSqlRsClient* self, cMsSqlRsClient* other)
{
    Module.AssignApiClient((cMsSqlApiClient*) self, (cMsSqlApiClient*) other);
    return self;
}

internal static unsafe void DestroyMessageInstance(MSCLT.MessageInstance_String* self)
{
    // Treats the instance as a VALNEVIAMessageLiteral for destruction.
    Module.DestroyMessageLiteral((VALNEVIAMessageLiteral*) self);
}

internal static unsafe MSCLT.MessageInstance_String* AssignMessageInstance(
        MSCLT.MessageInstance_String* self, MSCLT.MessageInstance_String* other)
{
    Module.AssignMessageLiteral((VALNEVIAMessageLiteral*) self, (VALNEVIAMessageLiteral*) other);
    return self;
}

internal static unsafe void* DeleteMessageInstance(MSCLT.MessageInstance_String* self, uint flags)
{
    // Always destroys the instance; bit 0 of flags decides whether memory is also freed, so flags
    // 1 or 3 free it and 0 or 2 do not. The same pointer is returned in every case.
    Module.DestroyMessageLiteral((VALNEVIAMessageLiteral*) self);
    if ((flags & 1) != 0)
        Module.delete((void*) self);
    return (void*) self;
}

internal static unsafe MSCLT* AssignMessageCatalog(MSCLT* self, MSCLT* other)
{
    // MSCLT is treated as beginning with a VALNEVIATextLiteralsCollection, and assigning that part
    // is the whole assignment done here.
    Module.AssignTextLiteralsCollection((VALNEVIATextLiteralsCollection*) self, (VALNEVIATextLiteralsCollection*) other);
    return self;
}

internal static unsafe cMsSqlAsClient* CreateAsClient()
{
    // 72 bytes covers the layout used by the helpers: four 16-byte strings from offset 4 end at
    // 68, and the handle int fills 68 to 71.
    cMsSqlAsClient* __new_ret = (cMsSqlAsClient*) Module.@new(72);
    // ctor stays false only if ConstructAsClient throws, and then the finally block frees the raw
    // block; on success the block belongs to the returned pointer.
    bool ctor = false;
    cMsSqlAsClient* ret;
    try
    {
        if (__new_ret != null)
        {
            ret = Module.ConstructAsClient(__new_ret);
            ctor = true;
        }
        else
        {
            // A null allocation is passed back as null instead of being constructed.
            ret = null;
            ctor = true;
        }
    }
    finally
    {
        if (!ctor)
            Module.delete((void*) __new_ret);
    }
    return ret;
}

internal static unsafe cMsSqlIsClient* CreateIsClient()
{
    // Follows the same allocate, construct and free-on-throw sequence as CreateAsClient, using
    // ConstructIsClient.
    cMsSqlIsClient* __new_ret = (cMsSqlIsClient*) Module.@new(72);
    bool ctor = false;
    cMsSqlIsClient* ret;
    try
    {
        if (__new_ret != null)
        {
            ret = Module.ConstructIsClient(__new_ret);
            ctor = true;
        }
        else
        {
            ret = null;
            ctor = true;
        }
    }
    finally
    {
        if (!ctor)
            Module.delete((void*) __new_ret);
    }
    return ret;
}

internal static unsafe cMsSqlRsClient* CreateRsClient()
{
    // Follows the same sequence as CreateAsClient, using ConstructRsClient, with the same 72-byte
    // size.
    cMsSqlRsClient* __new_ret = (cMsSqlRsClient*) Module.@new(72);
    bool ctor = false;
    cMsSqlRsClient* ret;
    try
    {
        if (__new_ret != null)
        {
            ret = Module.ConstructRsClient(__new_ret);
            ctor = true;
        }
        else
        {
            ret = null;
            ctor = true;
        }
    }
    finally
    {
        if (!ctor)
            Module.delete((void*) __new_ret);
    }
    return ret;
}

internal static unsafe void SetConnection(cMsSqlApiClient* self, VALNEVIAString* prmHost, VALNEVIAString* prmDataBase,
            VALNEVIAString* prmLogin, VALNEVIAString* prmPassword)
{
    // Offsets 4, 20, 36 and 52 receive host, database, login and password, the same slots
    // AssignApiClient copies; the handle at 68 is left alone.
    Module.AssignString((VALNEVIAString*) ((nint) self + 4), prmHost);
    Module.AssignString((VALNEVIAString*) ((nint) self + 20), prmDataBase);
    Module.AssignString((VALNEVIAString*) ((nint) self + 36), prmLogin);
    Module.AssignString((VALNEVIAString*) ((nint) self + 52), prmPassword);
}

internal static unsafe void FreeServerHandle(cMsSqlApiClient* self)
{
    // A 0 slot means no handle. After freeing, the slot is zeroed, so a second call does nothing.
    if (*((int*) ((nint) self + 68)) != 0)
    {
        IntPtr handle = new IntPtr(*((int*) ((nint) self + 68)));
        GCHandle gcHandle = (GCHandle) handle;
        gcHandle.Free();
        *((int*) ((nint) self + 68)) = 0;
    }
}

internal static OleDbType DotNetTypeToOleDbType(Type prmDotNetType)
{
    // Types are matched by exact equality, so Nullable<int> and other unlisted types fall through
    // to WChar. Unsigned types map to the OleDb type of the same width, for example UInt32 to
    // Integer; Byte and SByte both give TinyInt, and TimeSpan gives BigInt.
    if (prmDotNetType.Equals(Type.GetType("System.String")))
        return OleDbType.WChar;
    else if (prmDotNetType.Equals(Type.GetType("System.Boolean")))
        return OleDbType.Boolean;
    else if (prmDotNetType.Equals(Type.GetType("System.Byte")))
        return OleDbType.TinyInt;
    else if (prmDotNetType.Equals(Type.GetType("System.Char")))
        return OleDbType.WChar;
    else if (prmDotNetType.Equals(Type.GetType("System.DateTime")))
        return OleDbType.Date;
    else if (prmDotNetType.Equals(Type.GetType("System.Decimal")))
        return OleDbType.Decimal;
    else if (prmDotNetType.Equals(Type.GetType("System.Double")))
        return OleDbType.Double;
    else if (prmDotNetType.Equals(Type.GetType("System.Int16")))
        return OleDbType.SmallInt;
    else if (prmDotNetType.Equals(Type.GetType("System.Int32")))
        return OleDbType.Integer;
    else if (prmDotNetType.Equals(Type.GetType("System.Int64")))
        return OleDbType.BigInt;
    else if (prmDotNetType.Equals(Type.GetType("System.SByte")))
        return OleDbType.TinyInt;
    else if (prmDotNetType.Equals(Type.GetType("System.Single")))
        return OleDbType.Single;
    else if (prmDotNetType.Equals(Type.GetType("System.TimeSpan")))
        return OleDbType.BigInt;
    else if (prmDotNetType.Equals(Type.GetType("System.UInt16")))
        return OleDbType.SmallInt;
    else if (prmDotNetType.Equals(Type.GetType("System.UInt32")))
        return OleDbType.Integer;
    else if (prmDotNetType.Equals(Type.GetType("System.UInt64")))
        return OleDbType.BigInt;
    else
        return OleDbType.WChar;
}

internal static AggregationFunction ValneviaAggregationToDotNet(VALNEVIAAggregationOperatorType prmOperator)
{
    // Avg maps to AverageOfChildren. Nothing, FirstChild, Last and any unlisted value all give
    // None.
    switch (prmOperator)
    {
    case VALNEVIAAggregationOperatorType.Sum:
        return AggregationFunction.Sum;
    case VALNEVIAAggregationOperatorType.Avg:
        return AggregationFunction.AverageOfChildren;
    case VALNEVIAAggregationOperatorType.Count:
        return AggregationFunction.Count;
    case VALNEVIAAggregationOperatorType.Min:
        return AggregationFunction.Min;
    case VALNEVIAAggregationOperatorType.Max:
        return AggregationFunction.Max;
    case VALNEVIAAggregationOperatorType.Nothing:
        return AggregationFunction.None;
    case VALNEVIAAggregationOperatorType.FirstChild:
        return AggregationFunction.None;
    case VALNEVIAAggregationOperatorType.Last:
        return AggregationFunction.None;
    default:
        return AggregationFunction.None;
    }
}

internal static unsafe void CreateServer(cMsSqlAsClient* self)
{
    // Wraps a new Microsoft.AnalysisServices.Server in a normal GCHandle and stores it at offset
    // 68, the slot FreeServerHandle frees; the handle keeps the server alive until then.
    IntPtr handle = (IntPtr) GCHandle.Alloc((object) new Microsoft.AnalysisServices.Server());
    *((int*) ((nint) self + 68)) = (int) handle.ToPointer();
}
}
