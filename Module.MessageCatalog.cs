/*
 * Declares three thiscall imports on message types: two take an MSCLT pointer and return a
 * VALNEVIAString pointer and a pointer to a VALNEVIATextLiteral pointer, and one passes a
 * VALNEVIAString to an MSCLT.MessageInstance_String.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* wc(MSCLT* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIATextLiteral** wd(MSCLT* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void we(MSCLT.MessageInstance_String* self, VALNEVIAString* text);
}
