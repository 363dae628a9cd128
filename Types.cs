/*
 * Opaque native types sized as for x86: each struct has no fields, only a size, and code reaches
 * its contents by byte offset from a pointer, so a size here must cover every offset used on it.
 * The four client structs share one 72-byte layout, which lets the tests pass an Analysis Services
 * client where a cMsSqlApiClient is expected. The Analysis Services wrappers are each one 4-byte
 * reference slot. The aggregation enum is the one type with values of its own.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Four of them sit in a client, at 4, 20, 36 and 52.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct VALNEVIAString
{
}

/// <summary>
/// A size of 1 is the least a struct can take; such a type gives no layout to read.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct VALNEVIAVector
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct VALNEVIADate
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct VALNEVIAException
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct VALNEVIAMessageLiteral
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct VALNEVIATextLiteral
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct VALNEVIATextLiteralsCollection
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct VALNEVIAParameterizedTextLiteral
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct _VALNEVIAContainer
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct MIRDOMElement
{
}

/// <summary>
/// A text literals collection.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct MSCLT
{
    /// <summary>
    /// A message literal.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct MessageInstance_String
    {
    }
}

/// <summary>
/// Four VALNEVIAStrings at 4, 20, 36 and 52 (host, database, login, password), then the server
/// handle at 68.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct cMsSqlApiClient
{
    internal enum tItemType
    {
    }
}

/// <summary>
/// 72 bytes, as cMsSqlApiClient: 4 + 4 × 16 for the strings gives 68, plus the 4-byte handle gives
/// 72, so the offsets 4 to 68 hold for this client too.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct cMsSqlAsClient
{
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct cMsSqlIsClient
{
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct cMsSqlRsClient
{
}

/// <summary>
/// The Analysis Services wrappers below each hold one reference slot at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDb
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDataSource
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDataSourceView
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsTable
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsTableColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsTableRelation
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsCube
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsCubeMeasGroup
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsCubeDim
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsCubeMeas
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDim
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDimAttr
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDimHier
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDimLevel
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cMsSqlAsDimAttrRel
{
}

/// <summary>
/// Members take implicit values 0 to 7 in declaration order, Sum being 0 and Last 7, so adding one
/// in the middle renumbers those after it.
/// </summary>
internal enum VALNEVIAAggregationOperatorType
{
    Sum,
    Avg,
    Count,
    Min,
    Max,
    Nothing,
    FirstChild,
    Last
}
