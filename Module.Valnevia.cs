using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* vb(VALNEVIAString* self, sbyte* text);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* vb(VALNEVIAString* self, char* text);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern int vc(_VALNEVIAContainer* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAMessageLiteral* vd(VALNEVIAMessageLiteral* self, VALNEVIAMessageLiteral* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAMessageLiteral* ve(VALNEVIAMessageLiteral* self, VALNEVIAMessageLiteral* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIATextLiteralsCollection* vf(VALNEVIATextLiteralsCollection* self, VALNEVIATextLiteralsCollection* other);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIATextLiteralsCollection* vg(VALNEVIATextLiteralsCollection* self, VALNEVIATextLiteralsCollection* other);

}
