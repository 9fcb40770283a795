namespace DevicePanelUI.Controls
{
    partial class ComboArea
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.m_oCombo = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_oCombo
            // 
            this.m_oCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_oCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_oCombo.FormattingEnabled = true;
            this.m_oCombo.Location = new System.Drawing.Point(194, 3);
            this.m_oCombo.Name = "m_oCombo";
            this.m_oCombo.Size = new System.Drawing.Size(327, 21);
            this.m_oCombo.TabIndex = 2;
            this.m_oCombo.SelectedIndexChanged += new System.EventHandler(this.m_oCombo_SelectedIndexChanged);
            // 
            // ComboArea
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_oCombo);
            this.Name = "ComboArea";
            this.Controls.SetChildIndex(this.m_oCombo, 0);
            this.Controls.SetChildIndex(this.m_oLabel, 0);
            this.Controls.SetChildIndex(this.m_oResetButton, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.ComboBox m_oCombo;
    }
}
