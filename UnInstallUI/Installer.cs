using System;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;

namespace UnInstallUI
{
	/// <summary>
	/// Summary description for Installer.
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		private int ModalizerExitCode;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public Installer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


		#region Event Handlers
		private void Installer_BeforeUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			try
			{
					
				String uninstallPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "MODALIZERPLUS"), "MODALIZERPLUS.exe");

				using (System.Diagnostics.Process uninstall = new System.Diagnostics.Process())
				{
					uninstall.StartInfo = new System.Diagnostics.ProcessStartInfo(uninstallPath, "-u");
					uninstall.Start();
					// Waiting is required before reading ExitCode, which throws while the process is
					// still running.
					uninstall.WaitForExit();

					ModalizerExitCode = uninstall.ExitCode;
				}
	
			}// end try
			catch( Exception ex)
			{
				// A failure to launch or run the routine is only shown to the user, and removal
				// still goes ahead.
				MessageBox.Show(ex.Message);
			}
			finally
			{
				// A negative exit code from the uninstall routine means the user cancelled, and
				// throwing here aborts removal. If the routine never ran, the field keeps its
				// default of zero and removal continues.
				if(ModalizerExitCode<0)
				{
					throw new InstallException("Uninstall was canceled by user");
				}
			}
		}
		#endregion Event Handlers

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.Installer_BeforeUninstall);

		}
		#endregion
	}
}
