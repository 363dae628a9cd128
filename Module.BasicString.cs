/*
 * Declares three thiscall imports on std.basic_string, each taking the string object first.
 * LogicErrorWhat and RuntimeErrorWhat call c_str on a string found 12 bytes into an error object
 * and return its narrow character pointer.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern std.basic_string* vw(std.basic_string* self, std.basic_string* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern void vx(std.basic_string* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern sbyte* c_str(std.basic_string* self);
}
