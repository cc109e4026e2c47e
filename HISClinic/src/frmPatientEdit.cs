/*
 * A form for editing one patient's details, looked up by card number. btnFindPatient_Click queries
 * the Patient business object and keeps the first matching row in _patientRow. It fills the fields
 * from that row and enables Save only when a row was found. btnSave_Click checks the name, the
 * card number and the birth date, copies the fields into that same row and passes it to
 * EditPatientInfo. A lookup must therefore succeed before any save, and _patientRow is the state
 * the two handlers share.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using HISClinic.BLL;
using HISClinic.DataModel;
using t_PatientRow = HISClinic.DataModel.Patients.t_PatientRow;
using HISClinic.UIProcess;

#endregion

namespace HISClinic
{
    /// <summary>
    ///     病人修改界面
    /// </summary>
    public class frmPatientEdit : Form
    {
        #region 构造

        /// <summary>Designer variable.</summary>
        private Container components = null;

        /// <summary>病人信息表</summary>
        private t_PatientRow _patientRow;

        /// <summary>性别-女</summary>
        private RadioButton rdoFemale;

        /// <summary>性别-男</summary>
        private RadioButton rdoMale;

        /// <summary>
        /// The yyyy-MM format with up-down arrows hides the day, but Value still holds one, and
        /// save writes Value.Date with that day.
        /// </summary>
        private DateTimePicker dtpBirthDate;
        private TextBox txtAddress;
        private TextBox txtMobile;
        private TextBox txtTelephone;
        /// <summary>
        /// Serves both as the lookup key for find and as a value written back on save, limited to
        /// 15 characters.
        /// </summary>
        private TextBox txtCardNumber;
        private TextBox txtName;
        private Label lblAddress;
        private Label lblMobile;
        private Label lblTelephone;
        private Label lblBirthDate;
        private Label lblSex;
        private Label lblCardNumber;
        private Label lblName;
        private Button btnCancel;
        /// <summary>
        /// Starts disabled here and is switched on only by the find handler once a row is loaded.
        /// </summary>
        private Button btnSave;
        private Button btnFindPatient;
        private GroupBox grpPatientInfo;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;

        /// <summary>
        ///     构造方法
        /// </summary>
        public frmPatientEdit()
        {
            // _patientRow stays null after construction until a lookup finds a row.
            InitializeComponent();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent here never assigns components, so it stays null and the child
            // controls are released through base.Dispose.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.Resources.ResourceManager(typeof(frmPatientEdit));
            rdoFemale = new RadioButton();
            rdoMale = new RadioButton();
            dtpBirthDate = new DateTimePicker();
            txtAddress = new TextBox();
            txtMobile = new TextBox();
            txtTelephone = new TextBox();
            txtCardNumber = new TextBox();
            txtName = new TextBox();
            lblAddress = new Label();
            lblMobile = new Label();
            lblTelephone = new Label();
            lblBirthDate = new Label();
            lblSex = new Label();
            lblCardNumber = new Label();
            lblName = new Label();
            btnCancel = new Button();
            btnSave = new Button();
            btnFindPatient = new Button();
            grpPatientInfo = new GroupBox();
            pictureBox2 = new PictureBox();
            pictureBox1 = new PictureBox();
            pictureBox3 = new PictureBox();
            grpPatientInfo.SuspendLayout();
            SuspendLayout();
            // 
            // rdoFemale
            // 
            rdoFemale.Location = new Point(360, 70);
            rdoFemale.Name = "rdoFemale";
            rdoFemale.Size = new Size(40, 24);
            rdoFemale.TabIndex = 3;
            rdoFemale.Text = "女";
            // 
            // rdoMale
            // 
            rdoMale.Checked = true;
            rdoMale.Location = new Point(310, 70);
            rdoMale.Name = "rdoMale";
            rdoMale.Size = new Size(40, 24);
            rdoMale.TabIndex = 2;
            rdoMale.TabStop = true;
            rdoMale.Text = "男";
            // 
            // dtpBirthDate
            // 
            dtpBirthDate.CustomFormat = "yyyy-MM";
            dtpBirthDate.Format = DateTimePickerFormat.Custom;
            dtpBirthDate.Location = new Point(310, 100);
            dtpBirthDate.Name = "dtpBirthDate";
            dtpBirthDate.ShowUpDown = true;
            dtpBirthDate.Size = new Size(70, 21);
            dtpBirthDate.TabIndex = 5;
            // 
            // txtAddress
            // 
            txtAddress.Location = new Point(90, 160);
            txtAddress.MaxLength = 80;
            txtAddress.Name = "txtAddress";
            txtAddress.Size = new Size(300, 21);
            txtAddress.TabIndex = 8;
            txtAddress.Text = "";
            // 
            // txtMobile
            // 
            txtMobile.Location = new Point(90, 130);
            txtMobile.MaxLength = 15;
            txtMobile.Name = "txtMobile";
            txtMobile.Size = new Size(130, 21);
            txtMobile.TabIndex = 7;
            txtMobile.Text = "";
            // 
            // txtTelephone
            // 
            txtTelephone.Location = new Point(90, 100);
            txtTelephone.MaxLength = 15;
            txtTelephone.Name = "txtTelephone";
            txtTelephone.Size = new Size(130, 21);
            txtTelephone.TabIndex = 6;
            txtTelephone.Text = "";
            // 
            // txtCardNumber
            // 
            txtCardNumber.Location = new Point(90, 31);
            txtCardNumber.MaxLength = 15;
            txtCardNumber.Name = "txtCardNumber";
            txtCardNumber.Size = new Size(130, 21);
            txtCardNumber.TabIndex = 0;
            txtCardNumber.Text = "";
            // 
            // txtName
            // 
            txtName.Location = new Point(90, 70);
            txtName.MaxLength = 20;
            txtName.Name = "txtName";
            txtName.Size = new Size(130, 21);
            txtName.TabIndex = 4;
            txtName.Text = "";
            // 
            // lblAddress
            // 
            lblAddress.AutoSize = true;
            lblAddress.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblAddress.Location = new Point(15, 160);
            lblAddress.Name = "lblAddress";
            lblAddress.Size = new Size(66, 17);
            lblAddress.TabIndex = 117;
            lblAddress.Text = "联系地址：";
            // 
            // lblMobile
            // 
            lblMobile.AutoSize = true;
            lblMobile.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblMobile.Location = new Point(15, 130);
            lblMobile.Name = "lblMobile";
            lblMobile.Size = new Size(66, 17);
            lblMobile.TabIndex = 116;
            lblMobile.Text = "联系手机：";
            // 
            // lblTelephone
            // 
            lblTelephone.AutoSize = true;
            lblTelephone.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblTelephone.Location = new Point(15, 100);
            lblTelephone.Name = "lblTelephone";
            lblTelephone.Size = new Size(66, 17);
            lblTelephone.TabIndex = 114;
            lblTelephone.Text = "联系电话：";
            // 
            // lblBirthDate
            // 
            lblBirthDate.AutoSize = true;
            lblBirthDate.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblBirthDate.Location = new Point(240, 100);
            lblBirthDate.Name = "lblBirthDate";
            lblBirthDate.Size = new Size(66, 17);
            lblBirthDate.TabIndex = 111;
            lblBirthDate.Text = "出生年月：";
            // 
            // lblSex
            // 
            lblSex.AutoSize = true;
            lblSex.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblSex.Location = new Point(240, 70);
            lblSex.Name = "lblSex";
            lblSex.Size = new Size(54, 17);
            lblSex.TabIndex = 109;
            lblSex.Text = "性  别：";
            // 
            // lblCardNumber
            // 
            lblCardNumber.AutoSize = true;
            lblCardNumber.BackColor = Color.FromArgb(186, 209, 247);
            lblCardNumber.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblCardNumber.Location = new Point(25, 35);
            lblCardNumber.Name = "lblCardNumber";
            lblCardNumber.Size = new Size(54, 17);
            lblCardNumber.TabIndex = 108;
            lblCardNumber.Text = "卡  号：";
            lblCardNumber.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblName
            // 
            lblName.AutoSize = true;
            lblName.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            lblName.Location = new Point(25, 70);
            lblName.Name = "lblName";
            lblName.Size = new Size(54, 17);
            lblName.TabIndex = 106;
            lblName.Text = "姓  名：";
            // 
            // btnCancel
            // 
            btnCancel.BackColor = SystemColors.InactiveBorder;
            btnCancel.BackgroundImage = ((Image)(resources.GetObject("btnCancel.BackgroundImage")));
            btnCancel.FlatStyle = FlatStyle.Popup;
            btnCancel.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            btnCancel.Location = new Point(376, 204);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(64, 23);
            btnCancel.TabIndex = 10;
            btnCancel.Text = "取 消";
            btnCancel.Click += btnCancel_Click;
            // 
            // btnSave
            // 
            btnSave.BackColor = SystemColors.InactiveBorder;
            btnSave.BackgroundImage = ((Image)(resources.GetObject("btnSave.BackgroundImage")));
            btnSave.Enabled = false;
            btnSave.FlatStyle = FlatStyle.Popup;
            btnSave.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            btnSave.Location = new Point(296, 204);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(64, 23);
            btnSave.TabIndex = 9;
            btnSave.Text = "保 存";
            btnSave.Click += btnSave_Click;
            // 
            // btnFindPatient
            // 
            btnFindPatient.BackColor = SystemColors.InactiveBorder;
            btnFindPatient.BackgroundImage = ((Image)(resources.GetObject("btnFindPatient.BackgroundImage")));
            btnFindPatient.FlatStyle = FlatStyle.Popup;
            btnFindPatient.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(134)));
            btnFindPatient.Location = new Point(220, 30);
            btnFindPatient.Name = "btnFindPatient";
            btnFindPatient.TabIndex = 1;
            btnFindPatient.Text = "显示信息";
            btnFindPatient.Click += btnFindPatient_Click;
            // 
            // grpPatientInfo
            // 
            grpPatientInfo.BackColor = Color.AliceBlue;
            grpPatientInfo.Controls.Add(pictureBox2);
            grpPatientInfo.Controls.Add(pictureBox1);
            grpPatientInfo.Controls.Add(lblMobile);
            grpPatientInfo.Controls.Add(lblAddress);
            grpPatientInfo.Controls.Add(rdoFemale);
            grpPatientInfo.Controls.Add(txtName);
            grpPatientInfo.Controls.Add(txtCardNumber);
            grpPatientInfo.Controls.Add(txtTelephone);
            grpPatientInfo.Controls.Add(txtMobile);
            grpPatientInfo.Controls.Add(txtAddress);
            grpPatientInfo.Controls.Add(lblName);
            grpPatientInfo.Controls.Add(btnFindPatient);
            grpPatientInfo.Controls.Add(lblCardNumber);
            grpPatientInfo.Controls.Add(dtpBirthDate);
            grpPatientInfo.Controls.Add(lblSex);
            grpPatientInfo.Controls.Add(lblBirthDate);
            grpPatientInfo.Controls.Add(rdoMale);
            grpPatientInfo.Controls.Add(lblTelephone);
            grpPatientInfo.Controls.Add(pictureBox3);
            grpPatientInfo.ForeColor = SystemColors.Desktop;
            grpPatientInfo.Location = new Point(6, 6);
            grpPatientInfo.Name = "grpPatientInfo";
            grpPatientInfo.Size = new Size(440, 194);
            grpPatientInfo.TabIndex = 118;
            grpPatientInfo.TabStop = false;
            // 
            // pictureBox2
            // 
            pictureBox2.Image = ((Image)(resources.GetObject("pictureBox2.Image")));
            pictureBox2.Location = new Point(0, 25);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(440, 5);
            pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox2.TabIndex = 119;
            pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new Point(0, 0);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(440, 25);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 118;
            pictureBox1.TabStop = false;
            // 
            // pictureBox3
            // 
            pictureBox3.BackgroundImage = ((Image)(resources.GetObject("pictureBox3.BackgroundImage")));
            pictureBox3.BorderStyle = BorderStyle.FixedSingle;
            pictureBox3.Location = new Point(0, 30);
            pictureBox3.Name = "pictureBox3";
            pictureBox3.Size = new Size(440, 23);
            pictureBox3.TabIndex = 120;
            pictureBox3.TabStop = false;
            // 
            // frmPatientEdit
            // 
            AutoScaleBaseSize = new Size(6, 14);
            BackColor = SystemColors.InactiveCaptionText;
            ClientSize = new Size(454, 232);
            Controls.Add(btnCancel);
            Controls.Add(btnSave);
            Controls.Add(grpPatientInfo);
            ForeColor = SystemColors.Desktop;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPatientEdit";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "修改信息";
            grpPatientInfo.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        #region 界面事件实现

        /// <summary>
        ///     取消
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     查找病人
        /// </summary>
        private void btnFindPatient_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty: "   " trims to length 0 and is refused before
            // any query runs.
            if (txtCardNumber.Text.Trim().Length <= 0)
            {
                MessageProcess.ShowInformation("卡号不能为空值，请输入一个有效的卡号。");
                txtCardNumber.Focus();
            }
            else
            {
                try
                {
                    // If this call throws, _patientRow is not reassigned and keeps any previously
                    // loaded row, so Save stays enabled for that row.
                    PatientsEx patients = new Patient().FindPatientByCardNumber(txtCardNumber.Text);
                    // When several rows match the card, only the first one is edited.
                    _patientRow = patients.t_Patient.Rows.Count > 0
                        ? (t_PatientRow)patients.t_Patient.Rows[0]
                        : null;
                    if (_patientRow != null)
                    {
                        // The box is overwritten with the stored card number from the found row.
                        txtCardNumber.Text = _patientRow.CardNumber;
                        txtName.Text = _patientRow.Name;
                        rdoMale.Checked = _patientRow.Sex;
                        // Unchecking rdoMale in code does not check rdoFemale by itself, so the
                        // female button is set explicitly.
                        rdoFemale.Checked = !rdoMale.Checked;
                        // The raw column is tested for DBNull before the typed BirthDate property
                        // is read, and a missing date is shown as today.
                        if (_patientRow["BirthDate"] != DBNull.Value)
                            dtpBirthDate.Value = _patientRow.BirthDate;
                        else
                            dtpBirthDate.Value = DateTime.Today;
                        txtTelephone.Text = _patientRow.Telephone;
                        txtMobile.Text = _patientRow.Mobile;
                        txtAddress.Text = _patientRow.Address;
                    }
                    else
                    {
                        MessageProcess.ShowInformation("未能找到持有该卡的病人信息。");
                        // Clears the fields so no details from an earlier patient stay on screen;
                        // _patientRow is already null, so Save is disabled below.
                        WaitForFindNextPatient();
                    }
                }
                catch (Exception error)
                {
                    // Only the message is shown; the Save state below is still recomputed from
                    // whatever _patientRow holds.
                    MessageProcess.ShowError(error.Message);
                }

                // Save is enabled only while a row is loaded. btnSave_Click relies on this, since
                // it writes to _patientRow without a null check.
                btnSave.Enabled = _patientRow != null;
            }
        }

        /// <summary>
        ///     等待下个病人
        /// </summary>
        private void WaitForFindNextPatient()
        {
            // Resets the fields to the same defaults the designer sets, including male and today's
            // date.
            txtName.Text = "";
            // Checking rdoMale is enough to clear rdoFemale, because both radio buttons sit in the
            // same group box.
            rdoMale.Checked = true;
            dtpBirthDate.Value = DateTime.Today;
            txtTelephone.Text = "";
            txtMobile.Text = "";
            txtAddress.Text = "";
            txtCardNumber.Focus();
            // Selecting the card text lets the next number typed replace it.
            txtCardNumber.SelectAll();
        }

        /// <summary>
        ///     保存
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Checks run in order: name, then card number, then birth date. The first failure
            // focuses its control and nothing is written.
            if (txtName.Text.Trim().Length <= 0)
            {
                MessageProcess.ShowWarning("姓名不能为空值。");
                txtName.Focus();
            }
            else if (txtCardNumber.Text.Trim().Length <= 0)
            {
                MessageProcess.ShowWarning("卡号不能为空值。");
                txtCardNumber.Focus();
            }
            else
            {
                // The picker shows only year and month, but its Value still carries a day, so only
                // whole dates are compared. A value one day after today gives TotalDays of -1 and
                // is refused.
                TimeSpan timeDifference = DateTime.Today - dtpBirthDate.Value.Date;
                // Example: if the picker holds the 15th of next month, TotalDays is negative and
                // the date is refused, while any date up to today passes.
                if (timeDifference.TotalDays < 0)
                {
                    MessageProcess.ShowWarning("出生年月设置不合法。");
                    dtpBirthDate.Focus();
                }
                else
                {
                    try
                    {
                        // Values are written straight into the loaded row, which is then handed to
                        // EditPatientInfo as it is.
                        _patientRow.Name = txtName.Text;
                        // Sex is stored as true for male and false for female.
                        _patientRow.Sex = rdoMale.Checked;
                        // Today stands for "no birth date": the picker is set to today when the
                        // stored value is null or the form is cleared. Leaving it at today keeps
                        // the row's stored value, null included.
                        if (!DateTime.Today.Equals(dtpBirthDate.Value.Date))
                            _patientRow.BirthDate = dtpBirthDate.Value.Date;
                        // Telephone, mobile, address and card number are trimmed before being
                        // stored, while the name is stored as typed.
                        _patientRow.Telephone = txtTelephone.Text.Trim();
                        _patientRow.Mobile = txtMobile.Text.Trim();
                        _patientRow.Address = txtAddress.Text.Trim();
                        // The card number is written back as well, so the patient's card can be
                        // changed here.
                        _patientRow.CardNumber = txtCardNumber.Text.Trim();
                        // If this throws, the row still holds the new values assigned above, and a
                        // later save sends them again.
                        new Patient().EditPatientInfo(_patientRow);

                        // The message is shown before DialogResult is set, so it appears while the
                        // form is still open; with ShowDialog, setting DialogResult then closes
                        // the form.
                        MessageProcess.ShowInformation("保存病人信息成功!");
                        // Setting DialogResult lets the caller see a successful save. After a
                        // failure the form stays open for another try.
                        DialogResult = DialogResult.OK;
                    }
                    catch (Exception error)
                    {
                        MessageProcess.ShowError(error.Message);
                    }
                }
            }
        }

        #endregion
    }
}
