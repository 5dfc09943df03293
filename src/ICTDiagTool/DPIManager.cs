/*
 * Scales sizes laid out at 96 dpi to the screen's DPI, which the constructor reads once from a
 * Graphics for the null window handle.
 */
namespace ICTDiagTool
{
    /// <summary>
    /// 画面のDPIに合わせてサイズを変換する（96dpiを基準とする）
    /// </summary>
    public class DPIManager
    {
        private float DpiX { get; set; }
        private float DpiY { get; set; }

        public DPIManager()
        {
            using Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            DpiX = graphics.DpiX;
            DpiY = graphics.DpiY;
        }

        /// <summary>
        /// 96dpiでの横方向のサイズを画面のDPIでのサイズに変換する
        /// </summary>
        public int ScaleX(int x)
        {
            // At 144 dpi, 100 gives 150; the cast drops any fraction.
            return (int)(x * DpiX / 96F);
        }

        /// <summary>
        /// 96dpiでの縦方向のサイズを画面のDPIでのサイズに変換する
        /// </summary>
        public int ScaleY(int y)
        {
            return (int)(y * DpiY / 96F);
        }
    }
}
