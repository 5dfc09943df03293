namespace ICTDiagTool
{
    partial class InitialScreenForm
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

        #region コンポーネント デザイナーで生成されたコード

        private void InitializeComponent()
        {
            webView2_InitialScreen = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)webView2_InitialScreen).BeginInit();
            SuspendLayout();
            // 
            // webView2_InitialScreen
            // 
            webView2_InitialScreen.AllowExternalDrop = true;
            webView2_InitialScreen.CreationProperties = null;
            webView2_InitialScreen.DefaultBackgroundColor = Color.White;
            webView2_InitialScreen.Dock = DockStyle.Fill;
            webView2_InitialScreen.Location = new Point(0, 0);
            webView2_InitialScreen.Name = "webView2_InitialScreen";
            webView2_InitialScreen.Size = new Size(640, 480);
            webView2_InitialScreen.TabIndex = 0;
            webView2_InitialScreen.ZoomFactor = 1D;
            webView2_InitialScreen.NavigationCompleted += webView2_InitialScreen_NavigationCompleted;
            webView2_InitialScreen.WebMessageReceived += webView2_InitialScreen_WebMessageReceived;
            // 
            // InitialScreenForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(webView2_InitialScreen);
            Name = "InitialScreenForm";
            Size = new Size(640, 480);
            Load += InitialScreenForm_Load;
            ((System.ComponentModel.ISupportInitialize)webView2_InitialScreen).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 webView2_InitialScreen;
    }
}
