namespace ICTDiagTool
{
    partial class DisplayMessageForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayMessageForm));
            webView2_Message = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)webView2_Message).BeginInit();
            SuspendLayout();
            // 
            // webView2_Message
            // 
            webView2_Message.AllowExternalDrop = false;
            webView2_Message.CreationProperties = null;
            webView2_Message.DefaultBackgroundColor = Color.White;
            webView2_Message.Dock = DockStyle.Fill;
            webView2_Message.Location = new Point(0, 0);
            webView2_Message.Name = "webView2_Message";
            webView2_Message.Size = new Size(800, 500);
            webView2_Message.TabIndex = 0;
            webView2_Message.ZoomFactor = 1D;
            webView2_Message.WebMessageReceived += webView2_Message_WebMessageReceived;
            // 
            // DisplayMessageForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.White;
            ClientSize = new Size(800, 500);
            Controls.Add(webView2_Message);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DisplayMessageForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "おまかせICT診断\u3000セルフ診断ツール Ver.2.0.0";
            TopMost = true;
            Shown += DisplayMessageForm_Shown;
            ((System.ComponentModel.ISupportInitialize)webView2_Message).EndInit();
            ResumeLayout(false);
        }

        private Microsoft.Web.WebView2.WinForms.WebView2 webView2_Message;
    }
}
