namespace AutoShutdownDotNet.Models
{
    /// <summary>
    /// How a task recurs; stored in the Recur column
    /// </summary>
    public enum Recurrences
    {
    }
}
