/*
 * A window whose only control is a multi-line text box filling it; loading the form runs
 * Module1.ERTables, and Main shows the one shared instance, DefInstance.
 */
namespace tablelist
{
	using System;
	
	
	internal class Form1 : System.Windows.Forms.Form
	{
		#region "Windows Form Designer generated code "
		
		public System.Windows.Forms.TextBox Text1;
		
		private void InitializeComponent()
		{
			this.Text1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.Text1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Text1.Multiline = true;
			this.Text1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.Text1.Name = "Text1";
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.Controls.Add(this.Text1);
			this.Name = "Form1";
			this.Text = "Form1";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);
		}
		#endregion
		
		#region "Upgrade Support "
		private static Form1 m_vb6FormDefInstance;
		
		public Form1()
		{
			InitializeComponent();
		}
		
		public static Form1 DefInstance
		{
			get
			{
				// A disposed form can't be shown again, so DefInstance makes a new one.
				if (m_vb6FormDefInstance == null || m_vb6FormDefInstance.IsDisposed)
				{
					m_vb6FormDefInstance = new Form1();
				}
				return m_vb6FormDefInstance;
			}
		}
		#endregion
		
		[STAThread]
		static void Main()
		{
			System.Windows.Forms.Application.Run(Form1.DefInstance);
		}
		
		private void Form1_Load(object eventSender, System.EventArgs eventArgs)
		{
			Module1.ERTables();
		}
	}
}
