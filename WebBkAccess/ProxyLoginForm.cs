/*
 * A dialog with no logic of its own. The caller sets Message, and optionally UserName and
 * Password, before showing it, and reads UserName and Password after it closes with OK. Both
 * buttons close it through their DialogResult values, and Enter and Esc map to OK and Cancel.
 */
using System;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// プロキシ認証画面。サーバーからのメッセージを表示し、ユーザー名とパスワードを入力させる。
    /// </summary>
    public class ProxyLoginForm : Form
    {
        public ProxyLoginForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 表示するメッセージ
        /// </summary>
        public string Message
        {
            // These properties read and write the controls directly, which exist from the
            // constructor on.
            get { return label_message.Text; }
            set { label_message.Text = value; }
        }

        public string UserName
        {
            get { return textBox_user.Text; }
            set { textBox_user.Text = value; }
        }

        public string Password
        {
            get { return textBox_password.Text; }
            set { textBox_password.Text = value; }
        }

        private void InitializeComponent()
        {
            this.label_message = new System.Windows.Forms.Label();
            this.label_user = new System.Windows.Forms.Label();
            this.label_password = new System.Windows.Forms.Label();
            this.textBox_user = new System.Windows.Forms.TextBox();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_message
            // 
            this.label_message.Location = new System.Drawing.Point(12, 12);
            this.label_message.Name = "label_message";
            this.label_message.Size = new System.Drawing.Size(318, 48);
            // 
            // label_user
            // 
            this.label_user.AutoSize = true;
            this.label_user.Location = new System.Drawing.Point(12, 71);
            this.label_user.Name = "label_user";
            this.label_user.Text = "ユーザー名";
            // 
            // label_password
            // 
            this.label_password.AutoSize = true;
            this.label_password.Location = new System.Drawing.Point(12, 104);
            this.label_password.Name = "label_password";
            this.label_password.Text = "パスワード";
            // 
            // textBox_user
            // 
            this.textBox_user.Location = new System.Drawing.Point(100, 68);
            this.textBox_user.Name = "textBox_user";
            this.textBox_user.Size = new System.Drawing.Size(230, 23);
            this.textBox_user.TabIndex = 0;
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(100, 101);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(230, 23);
            this.textBox_password.TabIndex = 1;
            this.textBox_password.UseSystemPasswordChar = true;
            // 
            // button_ok
            // 
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Location = new System.Drawing.Point(174, 136);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 26);
            this.button_ok.TabIndex = 2;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(255, 136);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 26);
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "キャンセル";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // ProxyLoginForm
            // 
            this.AcceptButton = this.button_ok;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(342, 174);
            this.Controls.Add(this.label_message);
            this.Controls.Add(this.label_user);
            this.Controls.Add(this.label_password);
            this.Controls.Add(this.textBox_user);
            this.Controls.Add(this.textBox_password);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.button_cancel);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxyLoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "プロキシの認証";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label label_message;
        private Label label_user;
        private Label label_password;
        private TextBox textBox_user;
        private TextBox textBox_password;
        private Button button_ok;
        private Button button_cancel;
    }
}
