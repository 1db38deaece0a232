/*
 * A login dialog whose result tells the caller how to continue. The login button checks the
 * fields, calls DataManagement.Login and closes with OK only on success. The skip and cancel
 * buttons close the dialog without code, through their Ignore and Cancel DialogResult values. The
 * DataManagement object passed in gets either the login result or a token taken from the command
 * line at construction.
 */
using System;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// 認証画面。IDとパスワードで Webサービスにログインする。
    /// OK：ログインした（トークンは渡された DataManagement が持つ）
    /// Ignore：ログインせずに続行（閲覧モード）
    /// Cancel：中止
    /// </summary>
    public class InputAuthForm : Form
    {
        private DataManagement dataManagement;

        internal InputAuthForm(ref DataManagement dataManagement)
        {
            InitializeComponent();
            // The form keeps the caller's DataManagement object rather than a copy, so a
            // successful login is visible to the caller after the dialog closes.
            this.dataManagement = dataManagement;

            // 認証画面を表示しないモードでは、呼び出し元がログイン済みのトークンを起動引数で渡す
            string token = null;
            // The token is set before the dialog is shown, whatever the user then chooses.
            if (Program.GetArgContents(ref token, Environment.GetCommandLineArgs(), "bearerToken="))
            {
                dataManagement.SetBearerToken(token);
            }
        }

        private void button_login_Click(object sender, EventArgs e)
        {
            AuthInfo authInfo = new AuthInfo { id = textBox_id.Text, password = textBox_password.Text };
            // If either field is empty, the form stops here before any request is sent.
            if (authInfo.id.Length == 0 || authInfo.password.Length == 0)
            {
                label_message.Text = "IDとパスワードを入力してください。";
                return;
            }
            // Login runs on the UI thread, so the wait cursor is the only feedback until it
            // returns.
            Cursor = Cursors.WaitCursor;
            bool result = dataManagement.Login(authInfo);
            Cursor = Cursors.Default;
            if (!result)
            {
                label_message.Text = "IDまたはパスワードが正しくありません。";
                // The dialog stays open after a failed login, with the password selected so it can
                // be typed again.
                textBox_password.SelectAll();
                textBox_password.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InputAuthForm_Load(object sender, EventArgs e)
        {
            Icon = Common.IsBukkenSentakuMode() ? Properties.Resources.CG2000 : Properties.Resources.CGBK;
            Common.SetCenterForm(this);
        }

        private void InitializeComponent()
        {
            this.label_id = new System.Windows.Forms.Label();
            this.label_password = new System.Windows.Forms.Label();
            this.textBox_id = new System.Windows.Forms.TextBox();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.label_message = new System.Windows.Forms.Label();
            this.button_login = new System.Windows.Forms.Button();
            this.button_skip = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_id
            // 
            this.label_id.AutoSize = true;
            this.label_id.Location = new System.Drawing.Point(12, 19);
            this.label_id.Name = "label_id";
            this.label_id.Text = "ログインID";
            // 
            // label_password
            // 
            this.label_password.AutoSize = true;
            this.label_password.Location = new System.Drawing.Point(12, 52);
            this.label_password.Name = "label_password";
            this.label_password.Text = "パスワード";
            // 
            // textBox_id
            // 
            this.textBox_id.Location = new System.Drawing.Point(100, 16);
            this.textBox_id.Name = "textBox_id";
            this.textBox_id.Size = new System.Drawing.Size(230, 23);
            this.textBox_id.TabIndex = 0;
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(100, 49);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(230, 23);
            this.textBox_password.TabIndex = 1;
            this.textBox_password.UseSystemPasswordChar = true;
            // 
            // label_message
            // 
            this.label_message.ForeColor = System.Drawing.Color.Red;
            this.label_message.Location = new System.Drawing.Point(12, 82);
            this.label_message.Name = "label_message";
            this.label_message.Size = new System.Drawing.Size(318, 18);
            // 
            // button_login
            // 
            this.button_login.Location = new System.Drawing.Point(12, 108);
            this.button_login.Name = "button_login";
            this.button_login.Size = new System.Drawing.Size(100, 26);
            this.button_login.TabIndex = 2;
            this.button_login.Text = "ログイン";
            this.button_login.UseVisualStyleBackColor = true;
            this.button_login.Click += new System.EventHandler(this.button_login_Click);
            // 
            // button_skip
            // 
            this.button_skip.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.button_skip.Location = new System.Drawing.Point(118, 108);
            this.button_skip.Name = "button_skip";
            this.button_skip.Size = new System.Drawing.Size(130, 26);
            this.button_skip.TabIndex = 3;
            this.button_skip.Text = "ログインせずに続行";
            this.button_skip.UseVisualStyleBackColor = true;
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(254, 108);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(76, 26);
            this.button_cancel.TabIndex = 4;
            this.button_cancel.Text = "キャンセル";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // InputAuthForm
            // 
            this.AcceptButton = this.button_login;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(342, 146);
            this.Controls.Add(this.label_id);
            this.Controls.Add(this.label_password);
            this.Controls.Add(this.textBox_id);
            this.Controls.Add(this.textBox_password);
            this.Controls.Add(this.label_message);
            this.Controls.Add(this.button_login);
            this.Controls.Add(this.button_skip);
            this.Controls.Add(this.button_cancel);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputAuthForm";
            this.Text = "ログイン";
            this.Load += new System.EventHandler(this.InputAuthForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label label_id;
        private Label label_password;
        private TextBox textBox_id;
        private TextBox textBox_password;
        private Label label_message;
        private Button button_login;
        private Button button_skip;
        private Button button_cancel;
    }
}
