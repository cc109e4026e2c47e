/*
 * Dialog that edits an update interval in seconds: the caller passes the current value, shows the
 * dialog, and reads UpdateInterval when the result is OK.
 */
using System;
using System.Windows.Forms;
using HISClinic.UIProcess;

namespace HISClinic
{
	/// <summary>
	/// 设置自动更新间隔（秒）
	/// </summary>
	public class frmSetInterval : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInterval;
		private System.Windows.Forms.NumericUpDown nudInterval;
		private System.Windows.Forms.Label lblSeconds;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmSetInterval(int interval)
		{
			InitializeComponent();
			// Clamped to the spinner's range of 1 to 86400, because assigning a value outside it
			// throws; for example 0 becomes 1 and 100000 becomes 86400.
			this.nudInterval.Value = Math.Max(this.nudInterval.Minimum, Math.Min(this.nudInterval.Maximum, interval));
		}

		/// <summary>
		/// Always within 1 to 86400, since the control enforces that range.
		/// </summary>
		public int UpdateInterval
		{
			get { return (int)this.nudInterval.Value; }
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
			this.lblInterval = new System.Windows.Forms.Label();
			this.nudInterval = new System.Windows.Forms.NumericUpDown();
			this.lblSeconds = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudInterval)).BeginInit();
			this.SuspendLayout();
			// 
			// lblInterval
			// 
			this.lblInterval.AutoSize = true;
			this.lblInterval.Location = new System.Drawing.Point(24, 26);
			this.lblInterval.Name = "lblInterval";
			this.lblInterval.TabIndex = 0;
			this.lblInterval.Text = "更新间隔：";
			// 
			// nudInterval
			// 
			this.nudInterval.Location = new System.Drawing.Point(100, 22);
			this.nudInterval.Maximum = new decimal(new int[] {86400, 0, 0, 0});
			this.nudInterval.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudInterval.Name = "nudInterval";
			this.nudInterval.Size = new System.Drawing.Size(100, 21);
			this.nudInterval.TabIndex = 1;
			this.nudInterval.Value = new decimal(new int[] {60, 0, 0, 0});
			// 
			// lblSeconds
			// 
			this.lblSeconds.AutoSize = true;
			this.lblSeconds.Location = new System.Drawing.Point(206, 26);
			this.lblSeconds.Name = "lblSeconds";
			this.lblSeconds.TabIndex = 2;
			this.lblSeconds.Text = "秒";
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
			// frmSetInterval
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(280, 105);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblSeconds);
			this.Controls.Add(this.nudInterval);
			this.Controls.Add(this.lblInterval);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSetInterval";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "更新间隔";
			((System.ComponentModel.ISupportInitialize)(this.nudInterval)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
