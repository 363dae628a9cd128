/*
 * Declares thiscall imports that build or assign VALNEVIA value objects in place: VALNEVIAString
 * from narrow or wide text, VALNEVIAMessageLiteral assignment, and VALNEVIATextLiteralsCollection
 * copy construction and assignment. The object being built or assigned is always the first
 * pointer, and these calls return a pointer of the same type.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;

internal static unsafe partial class Module
{
/// <summary>
/// The two text overloads differ only in the pointer type: sbyte* for 8-bit characters and char*
/// for 16-bit characters, so the argument's type picks the native entry point.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* ConstructString(VALNEVIAString* self, sbyte* text);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAString* ConstructString(VALNEVIAString* self, char* text);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern int vc(_VALNEVIAContainer* self);

[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAMessageLiteral* vd(VALNEVIAMessageLiteral* self, VALNEVIAMessageLiteral* other);

/// <summary>
/// AssignMessageInstance reaches this through a cast, treating an MSCLT.MessageInstance_String as
/// beginning with a VALNEVIAMessageLiteral.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIAMessageLiteral* AssignMessageLiteral(VALNEVIAMessageLiteral* self, VALNEVIAMessageLiteral* other);

/// <summary>
/// Copy constructor form: self is raw memory to build, other is the source collection.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIATextLiteralsCollection* ConstructTextLiteralsCollection(VALNEVIATextLiteralsCollection* self, VALNEVIATextLiteralsCollection* other);

/// <summary>
/// AssignMessageCatalog calls this with two MSCLT pointers cast to the collection type.
/// </summary>
[System.Runtime.InteropServices.DllImport("native", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
static extern VALNEVIATextLiteralsCollection* AssignTextLiteralsCollection(VALNEVIATextLiteralsCollection* self, VALNEVIATextLiteralsCollection* other);

}
