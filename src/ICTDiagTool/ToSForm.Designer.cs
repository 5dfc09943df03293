namespace ICTDiagTool
{
    partial class ToSForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ICTDiagTool.ToSForm));
            this.webView2_Terms       = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.contents_panel       = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.webView2_Terms)).BeginInit();
            this.contents_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // webView2_Terms
            //
            this.webView2_Terms.AllowExternalDrop            = true;
            this.webView2_Terms.CreationProperties           = null;
            this.webView2_Terms.DefaultBackgroundColor       = System.Drawing.Color.White;
            this.webView2_Terms.Dock                         = System.Windows.Forms.DockStyle.Fill;
            this.webView2_Terms.Location                     = new System.Drawing.Point(0, 0);
            this.webView2_Terms.Name                         = "webView2_Terms";
            this.webView2_Terms.Size                         = new System.Drawing.Size(1264, 729);
            this.webView2_Terms.TabIndex                     = 6;
            this.webView2_Terms.ZoomFactor                   = 1D;
            this.webView2_Terms.NavigationCompleted         += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.webView2_Terms_NavigationCompleted);
            // 
            // contents_panel
            // 
            this.contents_panel.AutoScroll = true;
            this.contents_panel.Controls.Add(this.webView2_Terms);
            this.contents_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contents_panel.Location = new System.Drawing.Point(0, 0);
            this.contents_panel.Name = "contents_panel";
            this.contents_panel.Size = new System.Drawing.Size(1264, 729);
            this.contents_panel.TabIndex = 10;
            // 
            // ToSForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1264, 729);
            this.Controls.Add(this.contents_panel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "ToSForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "おまかせICT診断\u3000セルフ診断ツール Ver.2.0.0";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ToSForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.webView2_Terms)).EndInit();
            this.contents_panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private Microsoft.Web.WebView2.WinForms.WebView2 webView2_Terms;
        private System.Windows.Forms.Panel contents_panel;
    }
}
