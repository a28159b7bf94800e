using System;

namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// The program's settings; a row of the Settings table
    /// </summary>
    public class Setting
    {
        public int Id { get; set; }
        public bool FirstRun { get; set; }
        public DateTime FirstRunDate { get; set; }
        public DateTime LastRunDate { get; set; }
        public bool StartWithWindows { get; set; }
        public string Password { get; set; }
        public AutoShutdownView View { get; set; }
        public AutoShutdownWinState WindowsState { get; set; }
    }
}
