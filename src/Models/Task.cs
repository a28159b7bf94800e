/*
 * Holds one scheduled task as Database stores and loads it. The day sits in When, which may be
 * null for an undated task, and the time of day sits apart in Hour and Minute.
 */
using System;

namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// A scheduled task; a row of the Tasks table
    /// </summary>
    public class Task
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime? When { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public bool AskBefore { get; set; }
        public AutoShutdownAction Action { get; set; }
        public int Timer { get; set; }
        public bool Active { get; set; }
        public string FilePath { get; set; }
        public string Message { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Update leaves the stored value as it was, so changing this on a loaded task saves
        /// nothing.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime LastModified { get; set; }
        public Recurrences Recurrence { get; set; }
    }
}
