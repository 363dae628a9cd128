internal static unsafe partial class Module
{
/// <summary>
/// The client's destructor: releases the server handle, then destroys the four strings, last first.
/// </summary>
internal static unsafe void re(cMsSqlApiClient* self)
{
    Module.FreeServerHandle(self);
    Module.wm((VALNEVIAString*) ((nint) self + 52));
    Module.wm((VALNEVIAString*) ((nint) self + 36));
    Module.wm((VALNEVIAString*) ((nint) self + 20));
    Module.wm((VALNEVIAString*) ((nint) self + 4));
}
}
