namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// The action a task runs; stored in the Action columns
    /// </summary>
    public enum AutoShutdownAction
    {
    }
}
