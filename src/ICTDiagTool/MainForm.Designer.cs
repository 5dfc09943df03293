namespace ICTDiagTool
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private Panel panel_main;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            panel_main = new Panel();
            SuspendLayout();
            // 
            // panel_main
            // 
            panel_main.Dock = DockStyle.Fill;
            panel_main.Location = new Point(0, 0);
            panel_main.MinimumSize = new Size(1264, 728);
            panel_main.Name = "panel_main";
            panel_main.Size = new Size(1264, 729);
            panel_main.TabIndex = 0;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            BackColor = Color.White;
            ClientSize = new Size(1264, 729);
            Controls.Add(panel_main);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "おまかせICT診断\u3000セルフ診断ツール Ver.2.0.0";
            WindowState = FormWindowState.Maximized;
            FormClosing += MainForm_FormClosing;
            Load += FormLoaded;
            SizeChanged += MainForm_SizeChanged;
            ResumeLayout(false);
        }
    }
}
