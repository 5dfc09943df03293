namespace ICTDiagTool
{
    /// <summary>
    /// .NET Framework 4.8 has no HighDpiMode nor Application.SetHighDpiMode; the DPI awareness
    /// itself is set in App.config (DpiAwareness), so the call only reports that it is in place.
    /// </summary>
    public enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled
    }

    public static class HighDpiModeExtensions
    {
        extension(Application)
        {
            public static bool SetHighDpiMode(HighDpiMode highDpiMode)
            {
                return true;
            }
        }
    }
}
