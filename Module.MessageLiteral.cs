/*
 * Declares the native destructor for VALNEVIAMessageLiteral, which DestroyMessageInstance and
 * DeleteMessageInstance call on an MSCLT.MessageInstance_String cast to that type.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void DestroyMessageLiteral(VALNEVIAMessageLiteral* self);
}
