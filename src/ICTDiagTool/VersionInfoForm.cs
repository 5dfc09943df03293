/*
 * Small fixed-size dialog that shows the app version, with an OK button that closes it and a link
 * that opens the terms of use read-only. Its position comes from InitPos, applied when the form
 * loads.
 */
using System;
using System.Windows.Forms;

namespace ICTDiagTool
{
    public partial class VersionInfoForm : Form
    {
        public VersionInfoForm()
        {
            InitializeComponent();
            // Starts InitPos at the designer location (900, 0). A caller may set InitPos after
            // construction and before showing.
            InitPos = this.Location;
        }
        /// <summary>
        /// 画面初期位置
        /// </summary>
        [System.ComponentModel.DefaultValue((string)null)]
        public System.Drawing.Point InitPos { get; set; } = new System.Drawing.Point { X = 0, Y = 0 };

        private void button_Click(object sender, EventArgs e)
        {
            Close();
            return;
        }
        private void Form_Loaded(object sender, EventArgs e)
        {
            // 画面初期表示位置決定
            this.Location = InitPos;

            return;
        }

        //----------------------------------------------
        /// <summary>
        ///  linkLabel_ToS_LinkClicked
        ///  利用規約リンク用イベント
        /// </summary>
        //-----------------------------------------------
        private void linkLabel_ToS_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using ToSForm tos = new ToSForm();

            // Hides the page's agreement controls; the dialog result is not checked here.
            tos.SetViewOnly(true);
            tos.ShowDialog();
        }
    }
}
