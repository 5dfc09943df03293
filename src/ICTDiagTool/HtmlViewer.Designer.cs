namespace ICTDiagTool
{
    partial class HtmlViewer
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlViewer));
            this.panel_header = new System.Windows.Forms.Panel();
            this.label_title = new System.Windows.Forms.Label();
            this.panel_footer = new System.Windows.Forms.Panel();
            this.LayoutPanel_Contents = new System.Windows.Forms.TableLayoutPanel();
            this.webView2_Contents = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.panel_header.SuspendLayout();
            this.LayoutPanel_Contents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView2_Contents)).BeginInit();
            this.SuspendLayout();
            // 
            // panel_header
            // 
            this.panel_header.Controls.Add(this.label_title);
            this.panel_header.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_header.Location = new System.Drawing.Point(0, 0);
            this.panel_header.MinimumSize = new System.Drawing.Size(480, 64);
            this.panel_header.Name = "panel_header";
            this.panel_header.Size = new System.Drawing.Size(1264, 64);
            this.panel_header.TabIndex = 0;
            // 
            // label_title
            // 
            this.label_title.AutoSize = true;
            this.label_title.Font = new System.Drawing.Font("Yu Gothic UI", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_title.Location = new System.Drawing.Point(553, 16);
            this.label_title.Name = "label_title";
            this.label_title.Size = new System.Drawing.Size(159, 32);
            this.label_title.TabIndex = 0;
            this.label_title.Text = "ヘッダータイトル";
            // 
            // panel_footer
            // 
            this.panel_footer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_footer.Location = new System.Drawing.Point(0, 681);
            this.panel_footer.MinimumSize = new System.Drawing.Size(480, 48);
            this.panel_footer.Name = "panel_footer";
            this.panel_footer.Size = new System.Drawing.Size(1264, 48);
            this.panel_footer.TabIndex = 2;
            // 
            // LayoutPanel_Contents
            // 
            this.LayoutPanel_Contents.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.LayoutPanel_Contents.ColumnCount = 1;
            this.LayoutPanel_Contents.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanel_Contents.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.LayoutPanel_Contents.Controls.Add(this.webView2_Contents, 0, 0);
            this.LayoutPanel_Contents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanel_Contents.Location = new System.Drawing.Point(0, 64);
            this.LayoutPanel_Contents.Name = "LayoutPanel_Contents";
            this.LayoutPanel_Contents.RowCount = 1;
            this.LayoutPanel_Contents.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanel_Contents.Size = new System.Drawing.Size(1264, 617);
            this.LayoutPanel_Contents.TabIndex = 3;
            // 
            // webView2_Contents
            // 
            this.webView2_Contents.AllowExternalDrop = true;
            this.webView2_Contents.CreationProperties = null;
            this.webView2_Contents.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView2_Contents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView2_Contents.Location = new System.Drawing.Point(4, 4);
            this.webView2_Contents.Name = "webView2_Contents";
            this.webView2_Contents.Size = new System.Drawing.Size(1256, 609);
            this.webView2_Contents.TabIndex = 0;
            this.webView2_Contents.ZoomFactor = 1D;
            this.webView2_Contents.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.webView2_Contents_NavigationStarting);
            this.webView2_Contents.WebMessageReceived += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs>(this.webView2_Contents_WebMessageReceived);
            // 
            // HtmlViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1264, 729);
            this.Controls.Add(this.LayoutPanel_Contents);
            this.Controls.Add(this.panel_header);
            this.Controls.Add(this.panel_footer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "HtmlViewer";
            this.Text = "おまかせICT診断\u3000セルフ診断ツール Ver.2.0.0";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HtmlViewer_FormClosing);
            this.Load += new System.EventHandler(this.HtmlViewer_Load);
            this.SizeChanged += new System.EventHandler(this.HtmlViewer_SizeChanged);
            this.panel_header.ResumeLayout(false);
            this.panel_header.PerformLayout();
            this.LayoutPanel_Contents.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webView2_Contents)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel_header;
        private System.Windows.Forms.Panel panel_footer;
        private System.Windows.Forms.TableLayoutPanel LayoutPanel_Contents;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView2_Contents;
        private System.Windows.Forms.Label label_title;
    }
}
