using AutoShutdownDotNet.DataAccess;
using AutoShutdownDotNet.Models;
using System;

namespace AutoShutdownDotNet.Example
{
    /// <summary>
    /// Saves the task TITLE HOUR MINUTE for today unless another task clashes with it, then lists
    /// every task. With no arguments it only lists.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var db = new Database();
            if (db.HasError)
            {
                Console.WriteLine(db.LastError);
                return 1;
            }

            // Create returns false on a file that already has the tables: every run after the first.
            db.Create();

            if (args.Length == 3)
            {
                var task = new Task
                {
                    Title = args[0],
                    When = DateTime.Today,
                    Hour = int.Parse(args[1]),
                    Minute = int.Parse(args[2]),
                    Active = true,
                    CreatedDate = DateTime.Now,
                    LastModified = DateTime.Now
                };

                if (db.Exist(0, task.When, task.Hour, task.Minute, task.Recurrence))
                    Console.WriteLine("Not saved: another task runs at {0:00}:{1:00} today.", task.Hour, task.Minute);
                else
                    db.Insert(task);
            }

            foreach (var task in db.SelectAllTasks(null, null))
                Console.WriteLine("{0} {1} {2:yyyy-MM-dd} {3:00}:{4:00}", task.Id, task.Title, task.When, task.Hour, task.Minute);

            return 0;
        }
    }
}
