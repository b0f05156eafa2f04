/*
 * Builds a fixed-size, centred dialog in code with a three-line label and an OK button that closes
 * it, whether the button is clicked or Enter is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AgentFacade
{
    /// <summary>
    /// The about dialog: the program's name, its maker and its version.
    /// </summary>
    public class AboutWindow : Form
    {
        private Label lblAbout;
        private Button btnOK;

        public AboutWindow ()
        {
            this.lblAbout = new Label ();
            this.btnOK = new Button ();
            this.lblAbout.Name = "lblAbout";
            // The version is read from the assembly that holds this class, so the label follows
            // that assembly's version; the tray-menu test expects it as 1.0.0.0.
            this.lblAbout.Text = "ZalsaLin\nAlriRo Media\nVersion " + typeof (AboutWindow).Assembly.GetName ().Version;
            this.lblAbout.Bounds = new Rectangle (12, 12, 236, 60);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            // With DialogResult set, a click ends ShowDialog with OK and needs no handler.
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Bounds = new Rectangle (173, 80, 75, 25);
            this.AcceptButton = this.btnOK;
            this.ClientSize = new Size (260, 117);
            this.Controls.AddRange (new Control[] { this.lblAbout, this.btnOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About ZalsaLin";
        }
    }
}
