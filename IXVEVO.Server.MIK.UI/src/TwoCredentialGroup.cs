/*
 * A WinForms control that shows two credentials side by side, each as an icon with a caption, and
 * lets the host remove the pair. The text properties read and write the caption labels, while the
 * icon properties can only set the pictures. Hovering an icon shows its caption as a tooltip, and
 * a click on the delete button is passed to the host through deleteButtonClick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace IXVEVO.Server.MIK.UI
{
    public partial class TwoCredentialGroup : UserControl
    {
        public TwoCredentialGroup()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which sets Font scaling, so the control scales with
            // its parent instead.
            this.AutoScaleMode = AutoScaleMode.Inherit;
        }

        public string firstCredential
        {
            get
            {
                return firstCredText.Text;
            }
            set
            {
                firstCredText.Text = value;
            }
        }

        public string secondCredential
        {
            get
            {
                return secondCredText.Text;
            }
            set
            {
                secondCredText.Text = value;
            }
        }

        public Image firstCredIcon
        {
            set
            {
                firstCredPic.Image = value;
            }
        }
        public Image secondCredIcon
        {
            set
            {
                secondCredPic.Image = value;
            }
        }

        public event EventHandler deleteButtonClick;


        /// <summary>
        /// Attaches a new ToolTip carrying the current caption to the first icon.
        /// </summary>
        private void firstCredPic_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(this.firstCredPic, firstCredText.Text);
        }

        private void secondCredPic_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(this.secondCredPic, secondCredText.Text);
        }

        private void firstCredText_Click(object sender, EventArgs e)
        {

        }

        private void TwoCredentialGroup_MouseHover(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Raises deleteButtonClick with this control as sender; nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (deleteButtonClick != null)
                this.deleteButtonClick(this,e);
            
        }
    }
}
