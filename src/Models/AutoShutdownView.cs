namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// The view of the task list; stored in the ListView column
    /// </summary>
    public enum AutoShutdownView
    {
    }
}
