/*
 * Runs Database against a real SQLite file: xUnit builds a new instance per test, whose
 * constructor names a fresh file and calls Create, and Dispose deletes that file afterwards. Rows
 * reads the tables through its own connection, so tests can check stored columns that Database's
 * methods do not give back, such as a null TaskId or the ListView default.
 */
using AutoShutdownDotNet.DataAccess;
using AutoShutdownDotNet.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace AutoShutdownDotNet.Tests
{
    /// <summary>
    /// The jobs of Database, each on a new file beside the test host. DatabaseFilename is static,
    /// so every test stays in this one class and none runs in parallel.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly Database db;
        /// <summary>
        /// Result of the constructor's Create call; the first test asserts it.
        /// </summary>
        private readonly bool created;

        public DatabaseTests()
        {
            // The "N" format gives 32 hex digits without hyphens. The name must be set before new
            // Database(), which is why the constructor assigns it first.
            Database.DatabaseFilename = "test-" + Guid.NewGuid().ToString("N") + ".db";
            db = new Database();
            created = db.Create();
        }

        public void Dispose()
        {
            // Deletes db.Filename rather than the static name, because a test may point the static
            // at another path after construction.
            File.Delete(db.Filename);
        }

        /// <summary>
        /// Every task built here runs at 22:30 with Action 2 and Recurrence 1. CreatedDate and
        /// LastModified carry times of day so that tests can see the time dropped on load.
        /// </summary>
        private static Task NewTask(string title, DateTime? when)
        {
            return new Task
            {
                Title = title,
                When = when,
                Hour = 22,
                Minute = 30,
                Action = (AutoShutdownAction)2,
                Active = true,
                CreatedDate = new DateTime(2026, 12, 1, 9, 10, 11),
                LastModified = new DateTime(2026, 12, 2, 14, 35, 0),
                Recurrence = (Recurrences)1
            };
        }

        /// <summary>
        /// Copies each row into an object array. SQLite integers come back as long, which is why
        /// the assertions compare with 0L, 2L and (long) casts.
        /// </summary>
        private List<object[]> Rows(string query)
        {
            var rows = new List<object[]>();
            using (var connection = new SQLiteConnection("Data Source=" + db.Filename))
            {
                connection.Open();
                using (var command = new SQLiteCommand(query, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void CreateMakesTheTablesAndTheDefaultSetting()
        {
            Assert.True(created, db.LastError);
            Assert.False(db.HasError);
            Assert.Equal(string.Empty, db.LastError);
            Assert.True(File.Exists(db.Filename));
            // sqlite_master lists the schema objects, so a count of 3 means Create made all three
            // tables.
            Assert.Equal(3, Rows("SELECT name FROM sqlite_master WHERE name IN ('Settings', 'Tasks', 'History')").Count);
            Assert.Single(Rows("SELECT * FROM Settings"));
        }

        [Fact]
        public void CreateOnAFileWithTheTablesFailsAndAFileThatCannotOpenSetsHasError()
        {
            // The constructor has already run Create on this same file, so this second Create
            // finds the tables in place.
            var again = new Database();
            Assert.False(again.Create());
            Assert.True(again.HasError);
            Assert.Contains("already exists", again.LastError);

            // The folder does not exist, so the constructor itself sets HasError, with no Create
            // call.
            Database.DatabaseFilename = "no-such-folder/test.db";
            var broken = new Database();
            Assert.True(broken.HasError);
            Assert.NotEqual(string.Empty, broken.LastError);
        }

        [Fact]
        public void InsertAndLoadATask()
        {
            var task = NewTask("Nightly", new DateTime(2026, 12, 13, 14, 35, 0));
            task.AskBefore = true;
            task.Timer = 5;
            task.Message = "Bye";
            db.Insert(task);

            int id = db.GetLastTaskId();
            var loaded = db.Load(id);

            // The first insert into an empty table gets id 1.
            Assert.Equal(1, id);
            Assert.Equal(id, loaded.Id);
            Assert.Equal("Nightly", loaded.Title);
            // Load returns dates only: the 14:35 set here and the times in CreatedDate and
            // LastModified are gone.
            Assert.Equal(new DateTime(2026, 12, 13), loaded.When);
            Assert.Equal(new DateTime(2026, 12, 1), loaded.CreatedDate);
            Assert.Equal(new DateTime(2026, 12, 2), loaded.LastModified);
            Assert.Equal(22, loaded.Hour);
            Assert.Equal(30, loaded.Minute);
            Assert.True(loaded.AskBefore);
            Assert.Equal((AutoShutdownAction)2, loaded.Action);
            Assert.Equal(5, loaded.Timer);
            Assert.True(loaded.Active);
            Assert.Equal("Bye", loaded.Message);
            // FilePath and Comment were null on the saved task and load as empty strings.
            Assert.Equal("", loaded.FilePath);
            Assert.Equal("", loaded.Comment);
            Assert.Equal((Recurrences)1, loaded.Recurrence);
        }

        [Fact]
        public void AnUndatedTaskAndAnEmptyTable()
        {
            // On an empty Tasks table, GetLastTaskId gives 0 and Load gives null.
            Assert.Equal(0, db.GetLastTaskId());
            Assert.Null(db.Load(1));

            db.Insert(NewTask("Undated", null));

            Assert.Null(db.Load(db.GetLastTaskId()).When);
        }

        [Fact]
        public void UpdateKeepsCreatedDate()
        {
            db.Insert(NewTask("First", new DateTime(2026, 12, 13)));
            var task = db.Load(db.GetLastTaskId());
            task.Title = "Edited";
            task.When = null;
            task.Active = false;
            // This change is not stored, and the LastModified below is stored without its 08:00
            // time.
            task.CreatedDate = new DateTime(2026, 12, 20);
            task.LastModified = new DateTime(2026, 12, 21, 8, 0, 0);
            db.Update(task);

            var loaded = db.Load(task.Id);

            Assert.Equal("Edited", loaded.Title);
            Assert.Null(loaded.When);
            Assert.False(loaded.Active);
            Assert.Equal(new DateTime(2026, 12, 1), loaded.CreatedDate);
            Assert.Equal(new DateTime(2026, 12, 21), loaded.LastModified);
        }

        [Fact]
        public void DeleteKeepsTheHistoryOfTheTask()
        {
            db.Insert(NewTask("Gone", new DateTime(2026, 12, 13)));
            var task = db.Load(db.GetLastTaskId());
            db.Insert(new History { TaskId = task.Id, When = DateTime.Now, Succeed = true });

            db.Delete(task);

            Assert.Null(db.Load(task.Id));
            // After Delete, the History row still holds the removed task's id, and Single shows
            // that the row count stayed at one.
            Assert.Equal((long)task.Id, Rows("SELECT TaskId FROM History").Single()[0]);
        }

        [Fact]
        public void SelectAllTasksInADateRange()
        {
            db.Insert(NewTask("Dec 1", new DateTime(2026, 12, 1)));
            db.Insert(NewTask("Dec 10", new DateTime(2026, 12, 10)));
            db.Insert(NewTask("Dec 20", new DateTime(2026, 12, 20)));
            db.Insert(NewTask("Undated", null));
            // from falls at 18:00 on Dec 10, yet Dec 10 appears both after from and before it, so
            // the bounds compare by day. The undated task appears only when both bounds are null,
            // and results keep insertion order.
            var from = new DateTime(2026, 12, 10, 18, 0, 0);
            var to = new DateTime(2026, 12, 15);

            Assert.Equal(new[] { "Dec 10", "Dec 20" }, db.SelectAllTasks(from, null).Select(t => t.Title));
            Assert.Equal(new[] { "Dec 1", "Dec 10" }, db.SelectAllTasks(null, from).Select(t => t.Title));
            Assert.Equal(new[] { "Dec 10" }, db.SelectAllTasks(from, to).Select(t => t.Title));
            Assert.Equal(new[] { "Dec 1", "Dec 10", "Dec 20", "Undated" }, db.SelectAllTasks(null, null).Select(t => t.Title));
        }

        [Fact]
        public void SelectFindsTasksByIdTitleAndDay()
        {
            var day = new DateTime(2026, 12, 13);
            db.Insert(NewTask("Other", day));
            db.Insert(NewTask("Edited", day));
            int id = db.GetLastTaskId();

            // The third and fourth arguments stay null in every call here. Empty text puts no
            // limit on the title, so only the id filters.
            Assert.Equal(new[] { id }, db.Select("", null, null, null, id).Select(t => t.Id));
            // The title match ignores case: "edited" and, below, "EDITED" both find "Edited".
            Assert.Equal(new[] { "Edited" }, db.Select("edited", null, null, null, null).Select(t => t.Title));
            // 09:00 on the day still matches the task's day, while the next day finds nothing.
            Assert.Equal(new[] { "Edited" }, db.Select("EDITED", day.AddHours(9), null, null, null).Select(t => t.Title));
            Assert.Empty(db.Select("Edited", day.AddDays(1), null, null, null));
            Assert.Empty(db.Select("Nothing", null, null, null, null));
            Assert.Equal(new[] { "Other", "Edited" }, db.Select("", null, null, null, null).Select(t => t.Title));
        }

        [Fact]
        public void ExistFindsAClashOfHourMinuteAndRecurrence()
        {
            var day = new DateTime(2026, 12, 13);
            db.Insert(NewTask("Nightly", day));
            int id = db.GetLastTaskId();

            // With id 0 any task can clash. Passing the task's own id leaves it out, so a task
            // being edited does not clash with itself. A null date matches, but another day or
            // another recurrence does not.
            Assert.True(db.Exist(0, day.AddHours(9), 22, 30, (Recurrences)1));
            Assert.False(db.Exist(id, day, 22, 30, (Recurrences)1));
            Assert.True(db.Exist(0, null, 22, 30, (Recurrences)1));
            Assert.False(db.Exist(0, day.AddDays(1), 22, 30, (Recurrences)1));
            Assert.False(db.Exist(0, day, 22, 30, (Recurrences)2));
        }

        [Fact]
        public void ReadAndChangeTheSettings()
        {
            var setting = db.GetDefaultSetting();
            Assert.True(setting.FirstRun);
            // The setting written by Create starts as a first run dated today.
            Assert.Equal(DateTime.Today, setting.FirstRunDate);
            Assert.False(setting.StartWithWindows);

            setting.FirstRun = false;
            setting.StartWithWindows = true;
            setting.Password = "secret";
            setting.LastRunDate = new DateTime(2026, 12, 13, 22, 30, 0);
            setting.View = (AutoShutdownView)1;
            setting.WindowsState = (AutoShutdownWinState)2;
            db.Update(setting);

            var loaded = db.GetDefaultSetting();
            Assert.Equal(setting.Id, loaded.Id);
            Assert.False(loaded.FirstRun);
            Assert.True(loaded.StartWithWindows);
            Assert.Equal("secret", loaded.Password);
            // LastRunDate comes back without its 22:30 time.
            Assert.Equal(new DateTime(2026, 12, 13), loaded.LastRunDate);
            Assert.Equal((AutoShutdownView)1, loaded.View);
            Assert.Equal((AutoShutdownWinState)2, loaded.WindowsState);
        }

        [Fact]
        public void InsertSettingLeavesListViewAndWinStateToTheirDefaults()
        {
            // Insert(Setting) does not store View and WindowsState, so their columns read 0.
            db.Insert(new Setting { View = (AutoShutdownView)1, WindowsState = (AutoShutdownWinState)2 });

            // The highest SettingId is the row just inserted, not the default row from Create.
            var row = Rows("SELECT ListView, WinState FROM Settings ORDER BY SettingId DESC").First();
            Assert.Equal(0L, row[0]);
            Assert.Equal(0L, row[1]);
        }

        [Fact]
        public void InsertHistoryStoresTaskIdZeroAsNullAndKeepsTheTime()
        {
            var when = new DateTime(2026, 12, 13, 22, 30, 15);
            db.Insert(new History { TaskId = 0, Action = (AutoShutdownAction)2, When = when, Hour = 22, Minute = 30, Succeed = false, Comment = "Done" });

            var row = Rows("SELECT TaskId, ActionDate, Action, Succeed, Comment FROM History").Single();
            // A TaskId of 0 is stored as NULL and reads back as DBNull.Value.
            Assert.Equal(DBNull.Value, row[0]);
            // Unlike task dates, ActionDate keeps the full time down to the seconds.
            Assert.Equal(when, Convert.ToDateTime(row[1]));
            Assert.Equal(2L, row[2]);
            // false is stored as the integer 0.
            Assert.Equal(0L, row[3]);
            Assert.Equal("Done", row[4]);
        }
    }
}
