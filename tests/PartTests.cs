/*
 * Unit tests that call Module's members directly on raw memory: strings are built and read through
 * the exported native functions, blocks come from @new, and fields are checked at the byte offsets
 * the type comments give, such as a client's strings at 4 to 52 and its server handle at 68.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using Microsoft.AnalysisServices;
using Xunit;

public unsafe class PartTests
{
    // The native stand-in's string constructor and accessor, and its allocator, for the tests' own
    // strings and blocks.
    [DllImport("native")]
    static extern VALNEVIAString* ConstructString(VALNEVIAString* self, char* text);

    [DllImport("native")]
    static extern char* GetStringText(VALNEVIAString* self);

    [DllImport("native")]
    static extern void* @new(uint size);

    /// <summary>
    /// fixed pins the text for the call alone; the result is the constructed string's address,
    /// which callers pass straight on as an argument.
    /// </summary>
    static VALNEVIAString* Make(VALNEVIAString* self, string text)
    {
        fixed (char* chars = text)
            return ConstructString(self, chars);
    }

    static VALNEVIAString* At(void* self, int offset)
    {
        return (VALNEVIAString*) ((byte*) self + offset);
    }

    /// <summary>
    /// new string(char*) reads up to the first null character; where a string has been destroyed
    /// the tests compare GetStringText with null directly.
    /// </summary>
    static string Text(void* self, int offset)
    {
        return new string(GetStringText(At(self, offset)));
    }

    [Fact]
    public void MapsDotNetTypesToOleDbTypes()
    {
        Assert.Equal(OleDbType.Integer, Module.DotNetTypeToOleDbType(typeof(int)));
        Assert.Equal(OleDbType.SmallInt, Module.DotNetTypeToOleDbType(typeof(ushort)));
        // Guid is mapped to WChar, so it travels as wide text.
        Assert.Equal(OleDbType.WChar, Module.DotNetTypeToOleDbType(typeof(Guid)));
    }

    [Fact]
    public void MapsAggregationOperatorsToFunctions()
    {
        Assert.Equal(AggregationFunction.Sum, Module.ValneviaAggregationToDotNet(VALNEVIAAggregationOperatorType.Sum));
        Assert.Equal(AggregationFunction.AverageOfChildren, Module.ValneviaAggregationToDotNet(VALNEVIAAggregationOperatorType.Avg));
        Assert.Equal(AggregationFunction.Max, Module.ValneviaAggregationToDotNet(VALNEVIAAggregationOperatorType.Max));
        // Last maps to None, while Avg maps to AverageOfChildren.
        Assert.Equal(AggregationFunction.None, Module.ValneviaAggregationToDotNet(VALNEVIAAggregationOperatorType.Last));
    }

    [Fact]
    public void ClientsKeepTheirConnectionAndServer()
    {
        cMsSqlIsClient* isClient = Module.CreateIsClient();
        cMsSqlRsClient* rsClient = Module.CreateRsClient();
        // A new client's strings start empty, and its server slot at 68 starts at 0.
        Assert.Equal("", Text(isClient, 52));
        Assert.Equal(0, *(int*) ((byte*) rsClient + 68));
        Module.DestroyIsClient(isClient);
        Module.DestroyRsClient(rsClient);

        cMsSqlAsClient* client = Module.CreateAsClient();
        // 64 bytes hold four 16-byte strings, so texts + 1 to texts + 3 sit 16, 32 and 48 bytes
        // in.
        VALNEVIAString* texts = (VALNEVIAString*) @new(64);
        Module.SetConnection((cMsSqlApiClient*) client, Make(texts, "host"), Make(texts + 1, "pubs"),
            Make(texts + 2, "sa"), Make(texts + 3, "secret"));
        Module.CreateServer(client);
        // The slot at 68 holds a GCHandle as an int; FromIntPtr turns it back into the handle to
        // reach the Server.
        int handle = *(int*) ((byte*) client + 68);
        Assert.IsType<Server>(GCHandle.FromIntPtr(new IntPtr(handle)).Target);

        cMsSqlAsClient* copy = Module.CreateAsClient();
        Module.AssignAsClient(copy, client);
        Assert.Equal(new[] { "host", "pubs", "sa", "secret" },
            new[] { Text(copy, 4), Text(copy, 20), Text(copy, 36), Text(copy, 52) });
        // AssignAsClient copies the handle value itself, not a new handle, as this equality shows.
        Assert.Equal(handle, *(int*) ((byte*) copy + 68));

        // The copy holds the client's handle; the client releases it.
        *(int*) ((byte*) copy + 68) = 0;
        Module.FreeServerHandle((cMsSqlApiClient*) client);
        Assert.Equal(0, *(int*) ((byte*) client + 68));
        // A second call finds the slot at 0 and has to pass without an exception.
        Module.FreeServerHandle((cMsSqlApiClient*) client);

        Module.DestroyAsClient(copy);
        Assert.True(GetStringText(At(copy, 4)) == null && GetStringText(At(copy, 52)) == null);
    }

    [Fact]
    public void AnalysisServicesWrappersKeepTheirReference()
    {
        cMsSqlAsDb db;
        // The constructor returns its own address and puts the reference into the slot at 0.
        Assert.True(Module.ConstructAsDb(&db, (void*) 0x1234) == &db);
        Assert.Equal(0x1234, *(int*) &db);
    }

    [Fact]
    public void ComHelpers()
    {
        // Success codes, S_OK and S_FALSE, let the process go on.
        Module.CheckError(0);
        Module.CheckError(1);

        _variant_t source, destination;
        // Filling bytes 1 to 16 lets the first and last bytes check both ends of the 16-byte copy.
        for (int i = 0; i < 16; i++)
            ((byte*) &source)[i] = (byte) (i + 1);
        Module.CopyVariant(&destination, &source);
        byte[] copied = new byte[16];
        Marshal.Copy((IntPtr) (&destination), copied, 0, 16);
        Assert.Equal(1, copied[0]);
        Assert.Equal(16, copied[15]);

        _bstr_t.Data_t data;
        *(int*) ((byte*) &data + 8) = 1;
        // The reference count at 8 goes from 1 to 2, and the new count is returned.
        Assert.Equal(2u, Module.AddRefBstrData(&data));

        _bstr_t none, copy;
        *(int*) &none = 0;
        *(int*) &copy = 7;
        // Starting copy at 7 shows that copying an empty _bstr_t overwrites the pointer with 0;
        // AddRefBstr on the empty one must then not fail.
        Module.CopyBstr(&copy, &none);
        Assert.Equal(0, *(int*) &copy);
        Module.AddRefBstr(&none);
    }

    [Fact]
    public void MessageAndExceptionText()
    {
        sbyte* message = (sbyte*) Marshal.StringToHGlobalAnsi("failed");
        std.logic_error logicError;
        std.runtime_error runtimeError;
        *(sbyte**) ((byte*) &logicError + 12) = message;
        *(sbyte**) ((byte*) &runtimeError + 12) = message;
        // Both errors keep their message's text pointer at 12, and what returns that pointer
        // unchanged.
        Assert.True(Module.LogicErrorWhat(&logicError) == message);
        Assert.True(Module.RuntimeErrorWhat(&runtimeError) == message);

        MSCLT.MessageInstance_String* instance = (MSCLT.MessageInstance_String*) @new(16);
        MSCLT.MessageInstance_String other;
        Make((VALNEVIAString*) instance, "old");
        Make((VALNEVIAString*) &other, "new");
        Module.AssignMessageInstance(instance, &other);
        Assert.Equal("new", Text(instance, 0));
        // Passed 0, the stack-held instance's string is destroyed in place, leaving null text;
        // instance, from @new, is passed 1.
        Module.DeleteMessageInstance(&other, 0);
        Assert.True(GetStringText((VALNEVIAString*) &other) == null);
        Module.DeleteMessageInstance(instance, 1);

        // A text literals collection is its strings and their count in the native stand-in.
        VALNEVIAString* items = (VALNEVIAString*) @new(32);
        Make(items, "first");
        Make(items + 1, "second");
        MSCLT catalog, copy = default;
        *(VALNEVIAString**) &catalog = items;
        *(long*) ((byte*) &catalog + 8) = 2;
        Module.AssignMessageCatalog(&copy, &catalog);
        VALNEVIAString* copied = *(VALNEVIAString**) &copy;
        Assert.Equal(2, *(long*) ((byte*) &copy + 8));
        // Assigning gives the copy an array of its own, and the second string lies 16 bytes into
        // it.
        Assert.True(copied != items);
        Assert.Equal("second", Text(copied, 16));
    }

    [Fact]
    public void StartsUpAsTheModule()
    {
        // Touching Module runs its static constructor first, so start-up has already happened once
        // in this domain.
        Assert.Equal(1, Module.initialized);
        Assert.Equal(1, Module.domainCount);
        Assert.True(Module.IsSafeForManagedCode());

        CrtImplementationDetails.ObjectRoot root;
        Module.ConstructObjectRoot(&root, 42);
        // The value read back through the root equals the one given, 42.
        Assert.Equal(42, Module.GetObjectRootValue(&root));
    }
}
