namespace RunModify
{
    partial class frmGetModify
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



        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetModify));
            this.lblGif = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblGif
            // 
            this.lblGif.BackColor = System.Drawing.Color.White;
            this.lblGif.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblGif.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblGif.Font = new System.Drawing.Font("Cairo", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGif.ForeColor = System.Drawing.Color.Red;
            this.lblGif.Image = ((System.Drawing.Image)(resources.GetObject("lblGif.Image")));
            this.lblGif.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblGif.Location = new System.Drawing.Point(0, 0);
            this.lblGif.Name = "lblGif";
            this.lblGif.Size = new System.Drawing.Size(717, 240);
            this.lblGif.TabIndex = 14;
            this.lblGif.Text = "انتظر قليلا .........";
            this.lblGif.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frmGetModify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 240);
            this.ControlBox = false;
            this.Controls.Add(this.lblGif);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Download Modify And Running";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.Label lblGif;
    }
}
