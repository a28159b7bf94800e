using System;

namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// What a task did; a row of the History table
    /// </summary>
    public class History
    {
        /// <summary>
        /// The task's id; 0 means no task
        /// </summary>
        public int TaskId { get; set; }
        public AutoShutdownAction Action { get; set; }
        public DateTime When { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public bool Succeed { get; set; }
        public string FilePath { get; set; }
        public string Comment { get; set; }
    }
}
