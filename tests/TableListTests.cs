/*
 * Runs ERTables end to end on small diagram files and checks the table list it puts in the form's
 * text box and in c:\TableList.txt, for diagrams with and without a physical model.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using tablelist;
using Xunit;

public class TableListTests
{
    // Runs ERTables in a working directory of its own, where C:\Pubs.dm1 and c:\TableList.txt are
    // plain file names, and closes the "Done!" box; returns whether that box was shown.
    static bool RunERTables(string diagram)
    {
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        File.WriteAllText(@"C:\Pubs.dm1", diagram);
        // Disposing makes DefInstance build a fresh form, so the text box starts empty.
        Form1.DefInstance.Dispose();
        bool shown = false;
        // ERTables does not return until the box closes; this Forms timer ticks on the same thread
        // while the box's message loop runs, and closes it.
        Timer timer = new Timer { Interval = 200 };
        timer.Tick += (sender, arguments) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => !(form is Form1)).ToList())
            {
                shown = true;
                box.Close();
            }
        };
        timer.Start();
        Module1.ERTables();
        timer.Dispose();
        return shown;
    }

    [Fact]
    public void ListsEachPhysicalModel()
    {
        Assert.True(RunERTables("Model,Logical\nEntity,Author,Author\n\nModel,Physical\nEntity,Author,authors\n" +
            "Model, Physical\n Entity , Title , titles \nEntity,Store,stores\n"));
        // Logical models are skipped, each physical model gets its own header, and padded fields
        // come out trimmed.
        string list = "ENTITY, TABLE: \r\nAuthor, authors\r\nENTITY, TABLE: \r\nTitle, titles\r\nStore, stores\r\n";
        Assert.Equal(list, Form1.DefInstance.Text1.Text);
        Assert.Equal(list + "\r\n", File.ReadAllText(@"c:\TableList.txt"));
    }

    [Fact]
    public void ListsNothingWithoutAPhysicalModel()
    {
        Assert.True(RunERTables("Model,Logical\nEntity,Author,Author\n"));
        Assert.Equal("", Form1.DefInstance.Text1.Text);
        Assert.False(File.Exists(@"c:\TableList.txt"));
    }
}
