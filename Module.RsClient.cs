/*
 * Declares the native thiscall entry points for a cMsSqlRsClient: in-place construction, setting
 * host, database, login and password, listing the items under a path into a VALNEVIAVector, and
 * getting a path's cMsSqlApiClient.tItemType. Every call takes the client pointer first, so
 * construction comes before any of the others.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern cMsSqlRsClient* ConstructRsClient(cMsSqlRsClient* self);

/// <summary>
/// These four values end up in the same string slots that SetConnection and AssignApiClient use.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void SetRsClientConnection(cMsSqlRsClient* self, VALNEVIAString* host, VALNEVIAString* dataBase, VALNEVIAString* login, VALNEVIAString* password);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void vs(cMsSqlRsClient* self);

/// <summary>
/// The caller owns the VALNEVIAVector that receives the items.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void GetRsClientItems(cMsSqlRsClient* self, VALNEVIAVector* items, VALNEVIAString* path);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern cMsSqlApiClient.tItemType GetRsClientItemType(cMsSqlRsClient* self, VALNEVIAString* path);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void vv(cMsSqlRsClient* self, VALNEVIAString* path, VALNEVIAString* result);
}
