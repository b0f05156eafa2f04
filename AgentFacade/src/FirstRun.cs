/*
 * Sign-in dialog built in code whose OK button decides in its handler whether to close. Each click
 * makes a fresh agent component and asks it for the program ID of the typed email and password. An
 * empty answer puts a message in the status label and keeps the dialog open. Any other answer
 * gives that component the email and password and closes the dialog with OK. The controls carry
 * names so that callers can find them through Controls by name, as the tests do.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AgentFacade
{
    /// <summary>
    /// Shown when no program ID is stored: asks the email and password and gets the program ID for
    /// them from the service, which the agent stores. The dialog closes once an ID comes back.
    /// </summary>
    public class FirstRun : Form
    {
        private Label lblEmail;
        private Label lblPassword;
        private Label lblStatus;
        private TextBox txtEmail;
        private TextBox txtPassword;
        private Button btnOK;

        public FirstRun ()
        {
            InitializeComponent ();
        }

        private void InitializeComponent ()
        {
            this.lblEmail = new Label ();
            this.lblPassword = new Label ();
            this.lblStatus = new Label ();
            this.txtEmail = new TextBox ();
            this.txtPassword = new TextBox ();
            this.btnOK = new Button ();
            this.lblEmail.Text = "Email:";
            this.lblEmail.Bounds = new Rectangle (12, 15, 70, 20);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Bounds = new Rectangle (90, 12, 200, 20);
            this.lblPassword.Text = "Password:";
            this.lblPassword.Bounds = new Rectangle (12, 45, 70, 20);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Bounds = new Rectangle (90, 42, 200, 20);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Bounds = new Rectangle (12, 72, 278, 32);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Bounds = new Rectangle (215, 108, 75, 25);
            // Unlike the other dialogs, OK has no DialogResult of its own, so a refused sign-in
            // does not close the window.
            this.btnOK.Click += new EventHandler (this.btnOK_Click);
            this.AcceptButton = this.btnOK;
            this.ClientSize = new Size (302, 145);
            this.Controls.AddRange (new Control[] { this.lblEmail, this.txtEmail, this.lblPassword, this.txtPassword, this.lblStatus, this.btnOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ZalsaLin - Sign in";
        }

        private void btnOK_Click (object sender, EventArgs e)
        {
            AgentTranslation.AgentComponent agent = new AgentTranslation.AgentComponent ();
            // An empty string is the refusal. Email and Password are set only after a non-empty
            // answer.
            if (agent.getProgramId (txtEmail.Text, txtPassword.Text) == "")
            {
                lblStatus.Text = "The email and password were not accepted. Please try again.";
                return;
            }
            // The first-run test reads the ID, email and password back from a new AgentComponent,
            // so what is set here outlives this instance.
            agent.Email = txtEmail.Text;
            agent.Password = txtPassword.Text;
            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
