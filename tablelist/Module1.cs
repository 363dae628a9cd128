namespace tablelist
{
	using System;
	using System.Collections;
	using Microsoft.VisualBasic;
	using ERStudio;
	
	
	[Microsoft.VisualBasic.CompilerServices.StandardModule]
	internal sealed class Module1
	{
		
		public static Application app;
		
		public static Diagram diagm;
		
		public static Model mdl;
		
		public static Entity ent;
		
		public static void ERTables()
		{
			app = ((Application)(Microsoft.VisualBasic.Interaction.CreateObject("ERStudio.Application", "")));
			diagm = ((Diagram)(app.OpenFile(@"C:\Pubs.dm1")));
			mdl = ((Model)(diagm.ActiveModel()));
			IEnumerator enu = default(IEnumerator);
			try
			{
				enu = ((IEnumerator)(diagm.Models().GetEnumerator()));
				while (enu.MoveNext())
				{
					mdl = ((Model)(enu.Current));
					// ObjTst compares Logical with false; case 0 means equal to
					// false, so only physical models are listed.
					switch (Microsoft.VisualBasic.CompilerServices.ObjectType.ObjTst(mdl.Logical, false, false))
					{
						case 0:
							DoList();
							continue;
					}
				}
			}
			finally
			{
				if ((enu is IDisposable))
				{
					((IDisposable)(enu)).Dispose();
				}
			}
			// Quit closes the automation application before the message box, after all models are
			// processed.
			app.Quit();
			Interaction.MsgBox("Done!", Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
		}
		
		public static void DoList()
		{
			// The window keeps the lists of the models before this one, so retVal carries them on.
			string retVal = Form1.DefInstance.Text1.Text + "ENTITY, TABLE: \r\n";
			int[] FileNumbers = null;
			IEnumerator enu = default(IEnumerator);
			try
			{
				enu = ((IEnumerator)(mdl.Entities().GetEnumerator()));
				while (enu.MoveNext())
				{
					ent = ((Entity)(enu.Current));
					// AddObj concatenates with late binding, so EntityName or TableName values
					// arrive as objects and are turned into one string line.
					retVal = Microsoft.VisualBasic.CompilerServices.StringType.FromObject(Microsoft.VisualBasic.CompilerServices.ObjectType.AddObj(Microsoft.VisualBasic.CompilerServices.ObjectType.AddObj(Microsoft.VisualBasic.CompilerServices.ObjectType.AddObj(Microsoft.VisualBasic.CompilerServices.ObjectType.AddObj(retVal, ent.EntityName), ", "), ent.TableName), "\r\n"));
				}
			}
			finally
			{
				if ((enu is IDisposable))
				{
					((IDisposable)(enu)).Dispose();
				}
			}
			Form1.DefInstance.Text1.Text = retVal;
			unchecked
			{
				// Output mode creates or truncates the file, so each DoList call writes it anew with
				// the lists so far.
				Microsoft.VisualBasic.FileSystem.FileOpen(1, "c:\\TableList.txt", Microsoft.VisualBasic.OpenMode.Output, Microsoft.VisualBasic.OpenAccess.Default, Microsoft.VisualBasic.OpenShare.Default, -1);
			}
			// PrintLine appends a newline after retVal, which already ends with "\r\n".
			Microsoft.VisualBasic.FileSystem.PrintLine(1, new object[] {
                                retVal});
			FileNumbers = new int[] {
                1};
			Microsoft.VisualBasic.FileSystem.FileClose(FileNumbers);
		}
	}
}
