/*
 * Declares the native thiscall entry points for a cMsSqlIsClient, in the same shape as the other
 * two client kinds: in-place construction, storing host, database, login and password, filling a
 * VALNEVIAVector with the items under a path, and reading an item's cMsSqlApiClient.tItemType. The
 * client pointer comes first in every call.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern cMsSqlIsClient* ConstructIsClient(cMsSqlIsClient* self);

/// <summary>
/// The four strings match the slots SetConnection fills at offsets 4, 20, 36 and 52.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void SetIsClientConnection(cMsSqlIsClient* self, VALNEVIAString* host, VALNEVIAString* dataBase, VALNEVIAString* login, VALNEVIAString* password);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void vn(cMsSqlIsClient* self);

/// <summary>
/// The item list is written into the caller's VALNEVIAVector rather than returned.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void GetIsClientItems(cMsSqlIsClient* self, VALNEVIAVector* items, VALNEVIAString* path);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern cMsSqlApiClient.tItemType GetIsClientItemType(cMsSqlIsClient* self, VALNEVIAString* path);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void vq(cMsSqlIsClient* self, VALNEVIAString* path, VALNEVIAString* result);
}
