/*
 * Declares one thiscall import that takes two std.cd pointers, the target first and a second
 * instance after it, and returns a std.cd pointer.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern std.cd* wa(std.cd* self, std.cd* other);
}
