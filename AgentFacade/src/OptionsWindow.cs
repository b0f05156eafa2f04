/*
 * Modal dialog that copies the agent's PlaySound and ShowToast values into two public fields and
 * two check boxes. It copies the boxes back into the fields only when OK is pressed. The dialog
 * itself never writes to the agent: its caller reads playSound and showWindow after ShowDialog,
 * and the options test shows those values reaching the stored settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AgentFacade
{
    /// <summary>
    /// The options dialog. It starts from the agent's settings; playSound and showWindow hold the
    /// choices once OK is pressed, and the settings as they were otherwise.
    /// </summary>
    public class OptionsWindow : Form
    {
        public bool playSound;
        public bool showWindow;
        private CheckBox chkPlaySound;
        private CheckBox chkShowWindow;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// The agent is used only to read its current values, and no reference to it is kept.
        /// </summary>
        public OptionsWindow (AgentTranslation.AgentComponent agent)
        {
            InitializeComponent ();
            // The fields are set before any choice is made, so Cancel or closing the window leaves
            // them equal to the agent's settings.
            playSound = agent.PlaySound;
            showWindow = agent.ShowToast;
            chkPlaySound.Checked = playSound;
            chkShowWindow.Checked = showWindow;
        }

        private void InitializeComponent ()
        {
            this.chkPlaySound = new CheckBox ();
            this.chkShowWindow = new CheckBox ();
            this.btnOK = new Button ();
            this.btnCancel = new Button ();
            this.chkPlaySound.Name = "chkPlaySound";
            this.chkPlaySound.Text = "Play a sound when new content arrives";
            this.chkPlaySound.Bounds = new Rectangle (12, 12, 280, 24);
            this.chkShowWindow.Name = "chkShowWindow";
            this.chkShowWindow.Text = "Show the notification window";
            this.chkShowWindow.Bounds = new Rectangle (12, 40, 280, 24);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Bounds = new Rectangle (136, 76, 75, 25);
            // OK copies the boxes in a handler, while Cancel only sets DialogResult, so the fields
            // change on OK alone.
            this.btnOK.Click += new EventHandler (this.btnOK_Click);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Bounds = new Rectangle (217, 76, 75, 25);
            this.AcceptButton = this.btnOK;
            // CancelButton makes Escape act as Cancel, and AcceptButton makes Enter act as OK.
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size (304, 113);
            this.Controls.AddRange (new Control[] { this.chkPlaySound, this.chkShowWindow, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ZalsaLin - Options";
        }

        private void btnOK_Click (object sender, EventArgs e)
        {
            // The fields are read before DialogResult is set, because setting it closes the dialog
            // and the caller then reads them.
            playSound = chkPlaySound.Checked;
            showWindow = chkShowWindow.Checked;
            this.DialogResult = DialogResult.OK;
        }
    }
}
