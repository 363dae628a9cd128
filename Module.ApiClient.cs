internal static unsafe partial class Module
{
/// <summary>
/// The client's destructor: releases the server handle, then destroys the four strings, last first.
/// </summary>
internal static unsafe void DestroyApiClient(cMsSqlApiClient* self)
{
    Module.FreeServerHandle(self);
    Module.DestroyString((VALNEVIAString*) ((nint) self + 52));
    Module.DestroyString((VALNEVIAString*) ((nint) self + 36));
    Module.DestroyString((VALNEVIAString*) ((nint) self + 20));
    Module.DestroyString((VALNEVIAString*) ((nint) self + 4));
}
}
