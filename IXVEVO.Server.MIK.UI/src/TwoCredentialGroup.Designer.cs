namespace IXVEVO.Server.MIK.UI
{
    partial class TwoCredentialGroup
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TwoCredentialGroup));
            this.twoCredPanel = new System.Windows.Forms.Panel();
            this.deleteButton = new System.Windows.Forms.Button();
            this.andText = new System.Windows.Forms.Label();
            this.secondCredText = new System.Windows.Forms.Label();
            this.secondCredPic = new System.Windows.Forms.PictureBox();
            this.firstCredText = new System.Windows.Forms.Label();
            this.firstCredPic = new System.Windows.Forms.PictureBox();
            this.twoCredPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.secondCredPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.firstCredPic)).BeginInit();
            this.SuspendLayout();
            // 
            // twoCredPanel
            // 
            this.twoCredPanel.BackColor = System.Drawing.Color.White;
            this.twoCredPanel.Controls.Add(this.deleteButton);
            this.twoCredPanel.Controls.Add(this.andText);
            this.twoCredPanel.Controls.Add(this.secondCredText);
            this.twoCredPanel.Controls.Add(this.secondCredPic);
            this.twoCredPanel.Controls.Add(this.firstCredText);
            this.twoCredPanel.Controls.Add(this.firstCredPic);
            this.twoCredPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.twoCredPanel.Location = new System.Drawing.Point(1, 1);
            this.twoCredPanel.Name = "twoCredPanel";
            this.twoCredPanel.Size = new System.Drawing.Size(284, 67);
            this.twoCredPanel.TabIndex = 0;
            // 
            // deleteButton
            // 
            this.deleteButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("deleteButton.BackgroundImage")));
            this.deleteButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.deleteButton.FlatAppearance.BorderSize = 0;
            this.deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.deleteButton.Location = new System.Drawing.Point(262, 3);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(20, 20);
            this.deleteButton.TabIndex = 5;
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // andText
            // 
            this.andText.AutoSize = true;
            this.andText.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.andText.Location = new System.Drawing.Point(117, 18);
            this.andText.Name = "andText";
            this.andText.Size = new System.Drawing.Size(36, 17);
            this.andText.TabIndex = 4;
            this.andText.Text = "AND";
            // 
            // secondCredText
            // 
            this.secondCredText.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.secondCredText.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.secondCredText.ForeColor = System.Drawing.Color.Black;
            this.secondCredText.Location = new System.Drawing.Point(140, 48);
            this.secondCredText.Name = "secondCredText";
            this.secondCredText.Size = new System.Drawing.Size(135, 18);
            this.secondCredText.TabIndex = 3;
            this.secondCredText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // secondCredPic
            // 
            this.secondCredPic.Image = global::IXVEVO.Server.MIK.UI.Properties.Resources.audit_log_icon;
            this.secondCredPic.Location = new System.Drawing.Point(186, 8);
            this.secondCredPic.Name = "secondCredPic";
            this.secondCredPic.Size = new System.Drawing.Size(40, 40);
            this.secondCredPic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.secondCredPic.TabIndex = 2;
            this.secondCredPic.TabStop = false;
            this.secondCredPic.MouseHover += new System.EventHandler(this.secondCredPic_MouseHover);
            // 
            // firstCredText
            // 
            this.firstCredText.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.firstCredText.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.firstCredText.ForeColor = System.Drawing.Color.Black;
            this.firstCredText.Location = new System.Drawing.Point(4, 48);
            this.firstCredText.Name = "firstCredText";
            this.firstCredText.Size = new System.Drawing.Size(130, 18);
            this.firstCredText.TabIndex = 1;
            this.firstCredText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.firstCredText.Click += new System.EventHandler(this.firstCredText_Click);
            // 
            // firstCredPic
            // 
            this.firstCredPic.Image = global::IXVEVO.Server.MIK.UI.Properties.Resources.in_pin;
            this.firstCredPic.Location = new System.Drawing.Point(47, 8);
            this.firstCredPic.Name = "firstCredPic";
            this.firstCredPic.Size = new System.Drawing.Size(40, 40);
            this.firstCredPic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.firstCredPic.TabIndex = 0;
            this.firstCredPic.TabStop = false;
            this.firstCredPic.MouseHover += new System.EventHandler(this.firstCredPic_MouseHover);
            // 
            // TwoCredentialGroup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.CornflowerBlue;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.twoCredPanel);
            this.Name = "TwoCredentialGroup";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(286, 69);
            this.MouseHover += new System.EventHandler(this.TwoCredentialGroup_MouseHover);
            this.twoCredPanel.ResumeLayout(false);
            this.twoCredPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.secondCredPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.firstCredPic)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel twoCredPanel;
        private System.Windows.Forms.PictureBox firstCredPic;
        private System.Windows.Forms.Label firstCredText;
        private System.Windows.Forms.Label andText;
        private System.Windows.Forms.Label secondCredText;
        private System.Windows.Forms.PictureBox secondCredPic;
        private System.Windows.Forms.Button deleteButton;
    }
}
