namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// The window state; stored in the WinState column
    /// </summary>
    public enum AutoShutdownWinState
    {
    }
}
