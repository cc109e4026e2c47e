/*
 * Dialog that edits the updater's log file path. OK and Cancel set the dialog result, and the
 * caller then reads LogFile.
 */
using System.Windows.Forms;
using HISClinic.UIProcess;

namespace HISClinic
{
	/// <summary>
	/// 设置自动更新日志文件，为空时不记录日志
	/// </summary>
	public class frmLog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblLogFile;
		private System.Windows.Forms.TextBox txtLogFile;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmLog()
		{
			InitializeComponent();
		}

		public string LogFile
		{
			// Trimmed on read, so a box holding only spaces yields an empty string, which means no
			// log.
			get { return this.txtLogFile.Text.Trim(); }
			set { this.txtLogFile.Text = value; }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblLogFile = new System.Windows.Forms.Label();
			this.txtLogFile = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblLogFile
			// 
			this.lblLogFile.AutoSize = true;
			this.lblLogFile.Location = new System.Drawing.Point(24, 26);
			this.lblLogFile.Name = "lblLogFile";
			this.lblLogFile.TabIndex = 0;
			this.lblLogFile.Text = "日志文件：";
			// 
			// txtLogFile
			// 
			this.txtLogFile.Location = new System.Drawing.Point(100, 22);
			this.txtLogFile.Name = "txtLogFile";
			this.txtLogFile.Size = new System.Drawing.Size(250, 21);
			this.txtLogFile.TabIndex = 1;
			this.txtLogFile.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnOK.Location = new System.Drawing.Point(60, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 25);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "确 定";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(150, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "取 消";
			// 
			// frmLog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(380, 105);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtLogFile);
			this.Controls.Add(this.lblLogFile);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "更新日志";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
