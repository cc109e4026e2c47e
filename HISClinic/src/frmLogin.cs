/*
 * Login dialog. btnOK_Click checks the user name, calls User.Login and acts on the returned
 * LoginResult. Only success closes the dialog, because btnOK has no DialogResult of its own, so on
 * any failure the dialog stays open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using HISClinic.UIProcess;

namespace HISClinic
{
	/// <summary>
	/// 用户登录界面：登录成功后用户信息存入缓存 "t_User"，对话框返回 OK
	/// </summary>
	public class frmLogin : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblLoginName;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtLoginName;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmLogin()
		{
			InitializeComponent();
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
			this.lblLoginName = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtLoginName = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblLoginName
			// 
			this.lblLoginName.AutoSize = true;
			this.lblLoginName.Location = new System.Drawing.Point(30, 28);
			this.lblLoginName.Name = "lblLoginName";
			this.lblLoginName.TabIndex = 0;
			this.lblLoginName.Text = "用户名：";
			// 
			// txtLoginName
			// 
			this.txtLoginName.Location = new System.Drawing.Point(100, 24);
			this.txtLoginName.MaxLength = 20;
			this.txtLoginName.Name = "txtLoginName";
			this.txtLoginName.Size = new System.Drawing.Size(150, 21);
			this.txtLoginName.TabIndex = 1;
			this.txtLoginName.Text = "";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(30, 62);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.TabIndex = 2;
			this.lblPassword.Text = "密  码：";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(100, 58);
			this.txtPassword.MaxLength = 20;
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(150, 21);
			this.txtPassword.TabIndex = 3;
			this.txtPassword.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnOK.Location = new System.Drawing.Point(70, 100);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 25);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "登 录";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(160, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "取 消";
			// 
			// frmLogin
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(300, 145);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtLoginName);
			this.Controls.Add(this.lblLoginName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLogin";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "用户登录--医院信息系统";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Only the user name is required and trimmed; the password is passed exactly as typed.
			if (this.txtLoginName.Text.Trim().Length == 0)
			{
				MessageProcess.ShowWarning("用户名不能为空值。");
				this.txtLoginName.Focus();
				return;
			}
			try
			{
				User.LoginResult loginResult;
				UsersEx usersEx = new User().Login(this.txtLoginName.Text.Trim(), this.txtPassword.Text, out loginResult);
				switch (loginResult)
				{
					case User.LoginResult.Success:
						// The user is cached before DialogResult closes the dialog. Other screens
						// read the user from this key; billing, for example, takes the cashier ID
						// from it.
						CacheDataManager.SetCacheData("t_User", usersEx);
						this.DialogResult = DialogResult.OK;
						break;
					case User.LoginResult.InvalidPassword:
						MessageProcess.ShowWarning("密码错误，请重新输入。");
						this.txtPassword.Focus();
						this.txtPassword.SelectAll();
						break;
					// Any result other than success or a wrong password is reported as an unknown
					// user.
					default:
						MessageProcess.ShowWarning("该用户不存在，请重新输入。");
						this.txtLoginName.Focus();
						this.txtLoginName.SelectAll();
						break;
				}
			}
			catch (Exception error)
			{
				MessageProcess.ShowError(error.Message);
			}
		}
	}
}
