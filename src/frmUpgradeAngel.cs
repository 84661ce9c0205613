/*
 * Runs a two-step upgrade dialog. The first panel collects internal and public server URLs and
 * proxy details and tests them through the shared Tools object; only on success does it swap to a
 * second panel listing enabled servers and a target folder. Install copies the running wizard
 * executable into that folder, writes an encrypted config file there, then refreshes its public
 * server URL from the SERVER_MST table. The Connect and Install handlers dereference ObjectTools,
 * so it must be set before they run; the caller reads iConnectionStatus afterwards to learn
 * whether the install finished.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;
using DataBaseManager.Dataset;

namespace DeploymentWizard
{
	/// <summary>
	/// After a finished install the form hides rather than closing, so the caller can still read
	/// iConnectionStatus and the ServerID and ServerName written into the Tools object.
	/// </summary>
	public class frmUpgradeAngel : System.Windows.Forms.Form
	{
		#region class properties
		private Tools oTools;
		private int iStatus;

		/// <summary>
		/// Shared Tools instance that supplies data access, connection tests and the application
		/// name used in every message box; btnInstall_Click also writes ServerID and ServerName
		/// back into it.
		/// </summary>
		public Tools ObjectTools 
		{
			get
			{
				return oTools;
			}

			set
			{
				oTools = value;
			}
		}

		/// <summary>
		/// Stays 0 until btnInstall_Click copies the files and SaveXML returns true, then becomes
		/// 1; nothing here resets it.
		/// </summary>
		public int iConnectionStatus
		{
			get
			{
				return iStatus;
			}

		}
		#endregion 

		#region class members
		/// <summary>
		/// Root of the default install drive chosen in btnConnect_Click, e.g. "D:\\";
		/// btnInstall_Click compares the target against a path built from it to decide whether to
		/// skip the create-folder prompt.
		/// </summary>
		private string sInstallingDrive = string.Empty;
		/// <summary>
		/// Read only by the Load handler to prefill the internal URL box; btnConnect_Click declares
		/// a local of the same name, so connecting does not update this field.
		/// </summary>
		public string sIntServerURL = string.Empty;

		//Public Server URL and proxy settings
		public string sPubServerURL = string.Empty;
		/// <summary>
		/// These are prefill values only; what gets tested and saved is always the text box
		/// contents.
		/// </summary>
		public string sPropProxyURL = string.Empty;
		public string sPropProxyUserName = string.Empty;
		public string sPropProxyPassword = string.Empty;
		#endregion 
		private System.Windows.Forms.GroupBox gbxConnect;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox txtServerURL;
		private System.Windows.Forms.TextBox txtProxyPassword;
		private System.Windows.Forms.TextBox txtProxyURL;
		private System.Windows.Forms.TextBox txtProxyUserName;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.GroupBox gbxInstall;
		private System.Windows.Forms.Button btnInstall;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cboSelectServers;
		private System.Windows.Forms.Button btnbrowse;
		private System.Windows.Forms.TextBox txtTarget;
		private System.Windows.Forms.TextBox txtPubServerURL;
		private System.Windows.Forms.Label lblPublicServerUrl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public frmUpgradeAngel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Hide();
		}

		#region loadcode
		private void frmUpgradeAngel_Load(object sender, System.EventArgs e)
		{
			// At first only the connection panel shows; a height of 202 cuts the form off below
			// gbxConnect, whose bottom edge is at 171.
			gbxInstall.Visible=false;
			this.Height = 202;

			try
			{
				// Empty fields leave the boxes as the designer made them, so a caller sets only
				// the values it wants prefilled.
				if (sIntServerURL != string.Empty) 
					txtServerURL.Text = sIntServerURL;
				//Display the public server URL
				if(sPubServerURL != string.Empty)
					txtPubServerURL.Text = sPubServerURL;

				if (sPropProxyURL != string.Empty) 
					txtProxyURL.Text = sPropProxyURL;

				if (sPropProxyUserName != string.Empty) 
					txtProxyUserName.Text = sPropProxyUserName;

				if (sPropProxyPassword != string.Empty) 
					txtProxyPassword.Text = sPropProxyPassword;
			}
			catch (System.Exception)
			{
			}
		}
		#endregion

		#region private methods
		private void Connect()
		{
			string sServerURL = string.Empty;
			string sProxyUserName = string.Empty;
			string sProxyPassword = string.Empty;
			string sProxyURL = string.Empty;

			try
			{
				sServerURL = txtServerURL.Text.Trim();
				sProxyUserName = txtProxyUserName.Text.Trim();
				sProxyPassword = txtProxyPassword.Text.Trim();
				sProxyURL = txtProxyURL.Text.Trim();
			}
			catch
			{
			}
		}

		private bool SearchServer()
		{
			int iOutput = -1;
			string sErr = "";
			string[] saParam = new string[1];

			DataSet dsResult = new DataSet();

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				// Only servers with DISABLED = 0 are listed, in SERVER_ID order.
				saParam[0] = "*,SELECT SERVER_ID,SERVER_DESC " +
					" FROM SERVER_MST WHERE DISABLED = 0 ORDER BY SERVER_ID";

				iOutput = oTools.GetData(oTools.Native,saParam,ref dsResult, ref sErr);

				// A result code other than 1, or no table or no rows, counts as failure; the
				// cursor is restored on every exit path because it was set to the wait cursor
				// above.
				if(iOutput != 1 || dsResult == null || dsResult.Tables.Count <= 0 || dsResult.Tables[0].Rows.Count <= 0)
				{
					sErr = "Server List not available\n\n" + sErr;
					MessageBox.Show(sErr, oTools.ApplicationName,MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
					Cursor.Current = Cursors.Default;
					return false;
				}

				// The combo is bound only when the first row has a non-empty SERVER_ID; otherwise
				// it stays unbound, yet the method still returns true.
				if(dsResult.Tables[0].Rows[0]["SERVER_ID"].ToString() != string.Empty)
				{
					cboSelectServers.DataSource = dsResult.Tables[0].DefaultView;
					cboSelectServers.DisplayMember = "SERVER_DESC";
					cboSelectServers.ValueMember = "SERVER_ID";
				}
				Cursor.Current = Cursors.Default;

				return true;
			}
			catch (System.Exception e)
			{
				MessageBox.Show(e.Message, oTools.ApplicationName,MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
				Cursor.Current = Cursors.Default;
				return false;
			}
		}
		#endregion 

		#region control events
		private void btnConnect_Click(object sender, System.EventArgs e)
		{
			string sErr = string.Empty;
			// Both URLs pass through oTools.CompileSQL before the test, while the empty check uses
			// the raw text, so at least one of the two boxes must hold non-blank text.
			string sIntServerURL = oTools.CompileSQL(txtServerURL.Text);
			string sPubServerURL = oTools.CompileSQL(txtPubServerURL.Text);
			if (txtServerURL.Text.Trim().Length == 0 && txtPubServerURL.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please give a server URL", oTools.ApplicationName,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}


			// On a result of 1 the install panel replaces the connect panel, moves to the top and
			// the form shrinks to fit it; the server list and default target are filled here so
			// they are ready before Install can be clicked.
			if (oTools.TestConnection(sIntServerURL,sPubServerURL ,txtProxyURL.Text.Trim(), txtProxyUserName.Text.Trim(), txtProxyPassword.Text.Trim(), ref sErr) == 1)
			{
				gbxConnect.Visible=false;
				gbxInstall.Location = new Point(8,5); 
				this.Size = new Size(386,151);
				gbxInstall.Visible=true;
				SearchServer();
				sInstallingDrive = GetInstallingDrive();
				// For example, when C:\\ holds the system folder and is the only fixed drive,
				// GetInstallingDrive returns empty and the default target becomes C:\\Program
				// Files\\WrenchENT.NET.
				if (sInstallingDrive.Length == 0) sInstallingDrive = "C:\\";
				txtTarget.Text = sInstallingDrive + "Program Files\\WrenchENT.NET";

			}
			else
			{
				MessageBox.Show(sErr,oTools.ApplicationName,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				gbxInstall.Visible=false;
			}
		}

		/// <summary>
		/// Returns the root of the first fixed drive, in DriveInfo.GetDrives order, that is not the
		/// system folder's root. With the system on C:\\ and fixed drives C:\\ and D:\\ it returns
		/// "D:\\". Returns empty when there is no such drive or any call throws.
		/// </summary>
		private string GetInstallingDrive() 
		{
			string sPath = string.Empty;

			try 
			{
				string sSystem32Path = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

				if (sSystem32Path.Length > 0) 
				{
					foreach (DriveInfo oDrive in DriveInfo.GetDrives()) 
					{
						// Roots are compared as exact strings; both DriveInfo.Name and GetPathRoot
						// give the form "X:\\", so the same drive matches.
						if (oDrive.Name != sSystem32Path) 
						{
							if (oDrive.DriveType == DriveType.Fixed) 
							{
								sPath = oDrive.Name;
								return sPath;
							}
						}
					}
				}
			}
			catch (Exception) 
			{
				
			}
			
			return sPath;
		}

		/// <summary>
		/// The steps run in a fixed order: make sure the folder exists, stop on a read-only target,
		/// point the CConstants paths at it, copy the wizard executable, then write the config. Any
		/// failure returns before iStatus is set.
		/// </summary>
		private void btnInstall_Click(object sender, System.EventArgs e)
		{
			// Captured before the trailing-slash trimming below, so the existence check and all
			// later paths use the text as it was when the button was clicked.
			string sTarget = txtTarget.Text; 

			//if Specified path does not exists.
			if(!Directory.Exists(txtTarget.Text))
			{
				txtTarget.Text = CStartUp.DeleteSlashesAtEnd(txtTarget.Text);

				//do not ask if the given path is the default target path
				if(txtTarget.Text.ToUpper() == (sInstallingDrive + "Program Files\\" +  CConstants.IDS_WRENCH_ENT_REG_DISPLAY).ToUpper() == false)
				{
					if(MessageBox.Show("Specified path does not exists.\n\nDo you want to create " + txtTarget.Text + "?", oTools.ApplicationName,MessageBoxButtons.YesNo,MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
						return;
				}

				#region Creating directory
				try
				{
					Directory.CreateDirectory(txtTarget.Text);
				}
				catch(System.Exception error)
				{
					MessageBox.Show("Creation of " + txtTarget.Text +" failed.\n\nError:" + error.Message, oTools.ApplicationName,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
					return;
				}
				#endregion
			}

			//if directory exists.
			if(Directory.Exists(sTarget)==true)
			{
				try
				{
					// A true result ends the install here, with no message from this method.
					if (CStartUp.IsPathReadOnly(sTarget, true) == true) 
						return;

					// These globals must be set before SaveXML, because
					// WritePublicServerURLToConfig builds its config path from IDS_STARTUP_PATH.
					CConstants.IDS_STARTUP_PATH = sTarget;
					CConstants.IDS_APPLICATION_FULL_PATH = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe";
				
					// When the target is the folder the wizard runs from, the executable is
					// already there, so both the overwrite prompt and the copy below are skipped.
					if (CConstants.IDS_STARTUP_PATH.ToUpper().Trim() != Application.StartupPath.ToUpper().Trim()) 
					{
						if (File.Exists(CConstants.IDS_APPLICATION_FULL_PATH)) 
						{
							if (MessageBox.Show("Selected location already contains a Wrench Installation. Do you want to overwrite?", oTools.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) 
							{
								// The delete must come first because File.Copy without an
								// overwrite flag throws when the destination exists.
								File.Delete(CConstants.IDS_APPLICATION_FULL_PATH);
							}
							else 
							{
								return;
							}
						}
					}
				
					// With no server selected, SelectedValue is null and this throws; the catch
					// below reports it and the install stops.
					oTools.ServerID = Convert.ToInt32(cboSelectServers.SelectedValue.ToString());
					oTools.ServerName = cboSelectServers.Text;

					//****************
					// Copy files
					//****************
					if (Application.StartupPath.ToUpper().Trim() != CConstants.IDS_STARTUP_PATH.ToUpper().Trim()) 
					{
						#region deployment
						File.Copy(Application.StartupPath + "\\" + CConstants.IDS_UPGRADE_WIZARD + ".exe", CConstants.IDS_APPLICATION_FULL_PATH);
						#endregion
					}

					// iStatus becomes 1 only after the config has been written without an
					// exception.
					if (!SaveXML())
						return;
					iStatus = 1;

					this.Hide();
				}
				catch (System.Exception ex)
				{
					MessageBox.Show ("Error while accessing the target location\n" + ex.Message, oTools.ApplicationName,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void btnbrowse_Click(object sender, System.EventArgs e)
		{
			// The new-folder button is off, but a path typed into txtTarget that does not exist is
			// still created by Install.
			FolderBrowserDialog oFolderBrowse=new FolderBrowserDialog();   
			oFolderBrowse.ShowNewFolderButton =false;
			if(oFolderBrowse.ShowDialog() == DialogResult.OK)
			{
				txtTarget.Text = oFolderBrowse.SelectedPath;
			}
			oFolderBrowse.Dispose();
		}
		#endregion 

		#region database methods. 
		/// <summary>
		/// Every value is encrypted before it is written to WrenchConfig.xml in the target folder.
		/// The AUTHENTICATION entries for login and debug are reset to empty.
		/// </summary>
		private bool SaveXML()
		{
			int iRetVal = -1;
			string sErr=string.Empty;
			string sServerURL=string.Empty;
			string sPubServerURL=string.Empty;
			string sProxyURL=string.Empty;
			string sProxyUserName=string.Empty;
			string sProxyPassword=string.Empty;
			string sEncryptedServerURL=string.Empty;
			string sEncryptedServerID=string.Empty;
			string sEncryptedServerName=string.Empty;
			string sEncryptedPubServerURL=string.Empty;
			string sEncryptedProxyURL = string.Empty;
			string sEncryptedProxyUserName = string.Empty;
			string sEncryptedProxyPassword = string.Empty;
			string sErrorMessage=string.Empty;
			string sCompletePath=string.Empty;

			try
			{
				// Values are read back from the boxes on the now-hidden connect panel and trimmed
				// before encryption.
				sServerURL = txtServerURL.Text.Trim();
				sPubServerURL = txtPubServerURL.Text.Trim();
				sProxyURL = txtProxyURL.Text.Trim();
				sProxyUserName = txtProxyUserName.Text.Trim();
				sProxyPassword = txtProxyPassword.Text.Trim();

                
				//Encrypts the server URL
				iRetVal = Cryptography.Encrypt_String(sServerURL, ref sEncryptedServerURL ,ref sErr);
				iRetVal = Cryptography.Encrypt_String(sPubServerURL, ref sEncryptedPubServerURL, ref sErr);
				iRetVal = Cryptography.Encrypt_String(sProxyURL, ref sEncryptedProxyURL, ref sErr);
				//Encrypts the User Name
				iRetVal = Cryptography.Encrypt_String(sProxyUserName, ref sEncryptedProxyUserName, ref sErr);
				//Encrypts the password
				iRetVal = Cryptography.Encrypt_String(sProxyPassword, ref sEncryptedProxyPassword, ref sErr);
				//Encrypts the Server ID
				iRetVal = Cryptography.Encrypt_String(oTools.ServerID.ToString(), ref sEncryptedServerID, ref sErr);
				//Encrypts the Server Name
				iRetVal = Cryptography.Encrypt_String(cboSelectServers.Text, ref sEncryptedServerName, ref sErr);

				// The config file goes into the target folder; an empty target leaves the path
				// empty.
				sCompletePath = txtTarget.Text;
				if (sCompletePath != string.Empty) 
					sCompletePath += "\\" + CConstants.IDS_CONFIG_XML;

				//Write the encrypted server URL in WrenchConfig.xml file
				iRetVal = Manager.WriteData("SERVER","SERVER_URL", sEncryptedServerURL, sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("SERVER", "PUBLIC_SERVER_URL", sEncryptedPubServerURL, sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("SERVER","PROXY_URL",sEncryptedProxyURL, sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("SERVER","PROXY_USER_NAME",sEncryptedProxyUserName, sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("SERVER","PROXY_PASSWORD",sEncryptedProxyPassword, sCompletePath, ref sErrorMessage);

				//Write the empty codes (remember me, login name, password), the server id & server name
				iRetVal = Manager.WriteData("AUTHENTICATION","REMEMBER_ME", "", sCompletePath, ref sErrorMessage );
				iRetVal = Manager.WriteData("AUTHENTICATION","LOGIN_NAME","", sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("AUTHENTICATION","PASSWORD","", sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("AUTHENTICATION","SERVER_ID",sEncryptedServerID, sCompletePath, ref sErrorMessage);

				if (sEncryptedServerName != string.Empty)
					iRetVal = Manager.WriteData("AUTHENTICATION", "SERVER_NAME", sEncryptedServerName, sCompletePath, ref sErrorMessage);
				else
					iRetVal = Manager.WriteData("AUTHENTICATION", "SERVER_NAME", "", sCompletePath, ref sErrorMessage);

				iRetVal = Manager.WriteData("AUTHENTICATION","DEBUG_MODE", "", sCompletePath, ref sErrorMessage);
				iRetVal = Manager.WriteData("AUTHENTICATION", "DEBUG_STATUS", "", sCompletePath, ref sErrorMessage);

				// The public URL refresh runs only when the internal URL is non-empty. If the
				// internal server answers, its URL is the lookup key; otherwise the public server
				// is tried, and if that answers, the internal URL is still the key. A failed
				// refresh shows a message, but SaveXML still returns true.
				if (sServerURL != "" || sServerURL != string.Empty) 
				{
					if (oTools.TestConnection(sServerURL, sProxyURL, sProxyUserName, sProxyPassword, ref sErr) == 1) 
					{
						iRetVal = WritePublicServerURLToConfig(sServerURL, ref sErr);
						if (!(iRetVal == 1)) 
						{
							MessageBox.Show("Error occured while writing public server URL to WRENCHCONFIG. ERROR: " + sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
					else 
					{
						if (sPubServerURL != "" || sPubServerURL != string.Empty)
						{
							if (oTools.TestConnection(sPubServerURL, sProxyURL, sProxyUserName, sProxyPassword, ref sErr) == 1) 
							{
								iRetVal = WritePublicServerURLToConfig(sServerURL, ref sErr);
								if (!(iRetVal == 1)) 
								{
									MessageBox.Show("Error occured while writing public server URL to WRENCHCONFIG. ERROR: " + sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								}
							}
						}
					}
				}
				// false is returned only when an exception escapes the steps above.
				return true;
			}
			catch (System.Exception e)
			{
				MessageBox.Show(e.Message, oTools.ApplicationName,MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
		}

		/// <summary>
		/// Looks up EXT_SERVER_URL for the given internal URL, falls back to the row with SERVER_ID
		/// 1 when there is no match, and overwrites PUBLIC_SERVER_URL in the config. Returns -1
		/// when the encryption or the write fails or an exception is caught, with sErr holding its
		/// message; otherwise returns 1, even when nothing was found.
		/// </summary>
		private int WritePublicServerURLToConfig(string vsServerURL, ref string sErr)
		{
			int iRetVal = -1;
			string[] saParam=new string[1];
			DataSet dsInput = new DataSet();
			string sPubServerURL = string.Empty;
			string sEncryptPublicServerURL = string.Empty;
			string sCompletePath = string.Empty;
			
			try
			{
				saParam[0] = "*,SELECT EXT_SERVER_URL FROM SERVER_MST WHERE SERVER_URL = '" + (vsServerURL == null ? string.Empty : vsServerURL.Replace("'", "''")) + "'";
				iRetVal = oTools.GetData(oTools.Native, saParam, ref dsInput, ref sErr);

				if (dsInput != null && dsInput.Tables.Count > 0) 
				{ 
					// Only the first matching row is used.
					if (dsInput.Tables[0].Rows.Count > 0)
						sPubServerURL = dsInput.Tables[0].Rows[0]["EXT_SERVER_URL"].ToString();
					else if (dsInput.Tables[0].Rows.Count == 0) //SERVER_URL is not the exact internal URL, so returned DataSet is empty and the process should continue.
					{
						saParam[0] = "*,SELECT EXT_SERVER_URL FROM SERVER_MST WHERE SERVER_ID = '1'"; //Main server URL should have been stored at server creation/ but wcfg was not updated.

						iRetVal = oTools.GetData(oTools.Native, saParam, ref dsInput, ref sErr);
						
						if (dsInput != null && dsInput.Tables.Count > 0 && dsInput.Tables[0].Rows.Count > 0) 
						{
							sPubServerURL = dsInput.Tables[0].Rows[0]["EXT_SERVER_URL"].ToString();
						} 
					}
					
					// A blank or missing EXT_SERVER_URL leaves the config untouched and still
					// returns 1.
					if (sPubServerURL != null && sPubServerURL.Trim() != "" && sPubServerURL.Trim() != string.Empty) 
					{
						iRetVal = Cryptography.Encrypt_String(sPubServerURL, ref sEncryptPublicServerURL, ref sErr);
                        sCompletePath = string.Empty;

                        // btnInstall_Click set IDS_STARTUP_PATH to the chosen target, so this path
                        // points into the folder SaveXML wrote to.
                        sCompletePath = CConstants.IDS_STARTUP_PATH + "\\" + CConstants.IDS_CONFIG_XML;

						// The write is tried only when encryption returned 1; a failure at either
						// step returns -1.
						if (iRetVal == 1)
							iRetVal = Manager.WriteData("SERVER", "PUBLIC_SERVER_URL", sEncryptPublicServerURL, sCompletePath, ref sErr);
						if (iRetVal != 1)
							return -1;
					}
				}
				iRetVal = 1;
				return iRetVal;
			}
			catch (System.Exception e)
			{
				sErr = e.Message;
				iRetVal = -1;
				return iRetVal;
			}
		}

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal, not from a finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#endregion

		#region designer code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUpgradeAngel));
			this.gbxConnect = new System.Windows.Forms.GroupBox();
			this.label9 = new System.Windows.Forms.Label();
			this.txtServerURL = new System.Windows.Forms.TextBox();
			this.btnConnect = new System.Windows.Forms.Button();
			this.txtProxyPassword = new System.Windows.Forms.TextBox();
			this.txtProxyURL = new System.Windows.Forms.TextBox();
			this.txtProxyUserName = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.gbxInstall = new System.Windows.Forms.GroupBox();
			this.txtTarget = new System.Windows.Forms.TextBox();
			this.btnbrowse = new System.Windows.Forms.Button();
			this.btnInstall = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cboSelectServers = new System.Windows.Forms.ComboBox();
			this.txtPubServerURL = new System.Windows.Forms.TextBox();
			this.lblPublicServerUrl = new System.Windows.Forms.Label();
			this.gbxConnect.SuspendLayout();
			this.gbxInstall.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxConnect
			// 
			this.gbxConnect.Controls.Add(this.txtPubServerURL);
			this.gbxConnect.Controls.Add(this.lblPublicServerUrl);
			this.gbxConnect.Controls.Add(this.label9);
			this.gbxConnect.Controls.Add(this.txtServerURL);
			this.gbxConnect.Controls.Add(this.btnConnect);
			this.gbxConnect.Controls.Add(this.txtProxyPassword);
			this.gbxConnect.Controls.Add(this.txtProxyURL);
			this.gbxConnect.Controls.Add(this.txtProxyUserName);
			this.gbxConnect.Controls.Add(this.label5);
			this.gbxConnect.Controls.Add(this.label6);
			this.gbxConnect.Controls.Add(this.label7);
			this.gbxConnect.Location = new System.Drawing.Point(8, 5);
			this.gbxConnect.Name = "gbxConnect";
			this.gbxConnect.Size = new System.Drawing.Size(364, 166);
			this.gbxConnect.TabIndex = 60;
			this.gbxConnect.TabStop = false;
			this.gbxConnect.Text = "Proxy Details";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 20);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(120, 17);
			this.label9.TabIndex = 9;
			this.label9.Text = "Server URL :";
			// 
			// txtServerURL
			// 
			this.txtServerURL.Location = new System.Drawing.Point(130, 20);
			this.txtServerURL.MaxLength = 128;
			this.txtServerURL.Name = "txtServerURL";
			this.txtServerURL.Size = new System.Drawing.Size(224, 21);
			this.txtServerURL.TabIndex = 0;
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(130, 138);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(75, 23);
			this.btnConnect.TabIndex = 5;
			this.btnConnect.Text = "Connect";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// txtProxyPassword
			// 
			this.txtProxyPassword.Location = new System.Drawing.Point(130, 89);
			this.txtProxyPassword.MaxLength = 16;
			this.txtProxyPassword.Name = "txtProxyPassword";
			this.txtProxyPassword.PasswordChar = '*';
			this.txtProxyPassword.Size = new System.Drawing.Size(224, 21);
			this.txtProxyPassword.TabIndex = 2;
			// 
			// txtProxyURL
			// 
			this.txtProxyURL.Location = new System.Drawing.Point(130, 112);
			this.txtProxyURL.MaxLength = 128;
			this.txtProxyURL.Name = "txtProxyURL";
			this.txtProxyURL.Size = new System.Drawing.Size(224, 21);
			this.txtProxyURL.TabIndex = 3;
			// 
			// txtProxyUserName
			// 
			this.txtProxyUserName.Location = new System.Drawing.Point(130, 66);
			this.txtProxyUserName.MaxLength = 16;
			this.txtProxyUserName.Name = "txtProxyUserName";
			this.txtProxyUserName.Size = new System.Drawing.Size(224, 21);
			this.txtProxyUserName.TabIndex = 1;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 89);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(120, 17);
			this.label5.TabIndex = 7;
			this.label5.Text = "Proxy Password: ";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 66);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(120, 17);
			this.label6.TabIndex = 5;
			this.label6.Text = "Proxy User Name: ";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 112);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(120, 17);
			this.label7.TabIndex = 3;
			this.label7.Text = "Proxy URL: ";
			// 
			// gbxInstall
			// 
			this.gbxInstall.Controls.Add(this.txtTarget);
			this.gbxInstall.Controls.Add(this.btnbrowse);
			this.gbxInstall.Controls.Add(this.btnInstall);
			this.gbxInstall.Controls.Add(this.label2);
			this.gbxInstall.Controls.Add(this.label1);
			this.gbxInstall.Controls.Add(this.cboSelectServers);
			this.gbxInstall.Location = new System.Drawing.Point(8, 176);
			this.gbxInstall.Name = "gbxInstall";
			this.gbxInstall.Size = new System.Drawing.Size(364, 99);
			this.gbxInstall.TabIndex = 67;
			this.gbxInstall.TabStop = false;
			this.gbxInstall.Text = "Upgrade Details";
			// 
			// txtTarget
			// 
			this.txtTarget.BackColor = System.Drawing.SystemColors.Window;
			this.txtTarget.Location = new System.Drawing.Point(130, 45);
			this.txtTarget.Name = "txtTarget";
			this.txtTarget.Size = new System.Drawing.Size(200, 21);
			this.txtTarget.TabIndex = 1;
			// 
			// btnbrowse
			// 
			this.btnbrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnbrowse.Location = new System.Drawing.Point(334, 44);
			this.btnbrowse.Name = "btnbrowse";
			this.btnbrowse.Size = new System.Drawing.Size(24, 23);
			this.btnbrowse.TabIndex = 2;
			this.btnbrowse.Text = "...";
			this.btnbrowse.UseVisualStyleBackColor = true;
			this.btnbrowse.Click += new System.EventHandler(this.btnbrowse_Click);
			// 
			// btnInstall
			// 
			this.btnInstall.Location = new System.Drawing.Point(130, 71);
			this.btnInstall.Name = "btnInstall";
			this.btnInstall.Size = new System.Drawing.Size(75, 23);
			this.btnInstall.TabIndex = 3;
			this.btnInstall.Text = "Install";
			this.btnInstall.UseVisualStyleBackColor = true;
			this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(8, 22);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(52, 13);
			this.label2.TabIndex = 70;
			this.label2.Text = "Server: *";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 13);
			this.label1.TabIndex = 69;
			this.label1.Text = "Target Location";
			// 
			// cboSelectServers
			// 
			this.cboSelectServers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSelectServers.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cboSelectServers.FormattingEnabled = true;
			this.cboSelectServers.Location = new System.Drawing.Point(130, 19);
			this.cboSelectServers.Name = "cboSelectServers";
			this.cboSelectServers.Size = new System.Drawing.Size(228, 21);
			this.cboSelectServers.TabIndex = 0;
			// 
			// txtPubServerURL
			// 
			this.txtPubServerURL.Location = new System.Drawing.Point(130, 43);
			this.txtPubServerURL.MaxLength = 128;
			this.txtPubServerURL.Name = "txtPubServerURL";
			this.txtPubServerURL.Size = new System.Drawing.Size(224, 21);
			this.txtPubServerURL.TabIndex = 12;
			// 
			// lblPublicServerUrl
			// 
			this.lblPublicServerUrl.Location = new System.Drawing.Point(8, 43);
			this.lblPublicServerUrl.Name = "lblPublicServerUrl";
			this.lblPublicServerUrl.Size = new System.Drawing.Size(120, 17);
			this.lblPublicServerUrl.TabIndex = 13;
			this.lblPublicServerUrl.Text = "Public Server URL:";
			// 
			// frmUpgradeAngel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(378, 283);
			this.Controls.Add(this.gbxInstall);
			this.Controls.Add(this.gbxConnect);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "frmUpgradeAngel";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Upgrade Angel";
			this.Load += new System.EventHandler(this.frmUpgradeAngel_Load);
			this.gbxConnect.ResumeLayout(false);
			this.gbxConnect.PerformLayout();
			this.gbxInstall.ResumeLayout(false);
			this.gbxInstall.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
