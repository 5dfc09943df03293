namespace ICTDiagTool
{
    partial class VersionInfoForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ICTDiagTool.VersionInfoForm));
            this.label_version = new System.Windows.Forms.Label();
            this.linkLabel_ToS = new System.Windows.Forms.LinkLabel();
            this.button_close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_version
            // 
            this.label_version.AutoSize = true;
            this.label_version.Location = new System.Drawing.Point(26, 18);
            this.label_version.Name = "label_version";
            this.label_version.Size = new System.Drawing.Size(222, 15);
            this.label_version.TabIndex = 0;
            this.label_version.Text = "おまかせICT診断　セルフ診断ツール Ver.2.0.0";
            // 
            // linkLabel_ToS
            // 
            this.linkLabel_ToS.AutoSize = true;
            this.linkLabel_ToS.Location = new System.Drawing.Point(26, 46);
            this.linkLabel_ToS.Name = "linkLabel_ToS";
            this.linkLabel_ToS.Size = new System.Drawing.Size(124, 15);
            this.linkLabel_ToS.TabIndex = 2;
            this.linkLabel_ToS.TabStop = true;
            this.linkLabel_ToS.Text = "アプリケーション利用規約";
            this.linkLabel_ToS.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_ToS_LinkClicked);
            // 
            // button_close
            // 
            this.button_close.Location = new System.Drawing.Point(287, 53);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(75, 23);
            this.button_close.TabIndex = 3;
            this.button_close.Text = "OK";
            this.button_close.UseVisualStyleBackColor = true;
            this.button_close.Click += new System.EventHandler(this.button_Click);
            // 
            // VersionInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(396, 89);
            this.Controls.Add(this.button_close);
            this.Controls.Add(this.linkLabel_ToS);
            this.Controls.Add(this.label_version);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(900, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VersionInfoForm";
            this.Text = "バージョン情報";
            this.Load += new System.EventHandler(this.Form_Loaded);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_version;
        private System.Windows.Forms.LinkLabel linkLabel_ToS;
        private System.Windows.Forms.Button button_close;
    }
}
