/*
 * Stores the scheduler's tasks, their run history and a settings row in a SQLite file beside the
 * executable, through one connection that the constructor opens and the object keeps for its whole
 * life. Create runs the three table scripts and then adds a default settings row, so it expects a
 * new, empty file. Every other method builds a parameterised command on that shared connection,
 * runs it, and copies values column by column between rows and the Task, Setting and History
 * models. Only errors from opening the connection and from the table scripts are caught and kept
 * in LastError; errors from the other methods reach the caller. Task dates are stored without
 * their time of day, and the hour and minute go in separate columns.
 */
using AutoShutdownDotNet.Models;
using FarsiLibrary.Win;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.Windows.Forms;

namespace AutoShutdownDotNet.DataAccess
{
    public class Database
    {
        #region Database Scripts
        /// <summary>
        /// TaskDate holds only a day and may be NULL, while the time of day lives in TaskHour and
        /// TaskMinute. Recur, Prompt, Action, Timer and Active are integers; the mapping code in
        /// Select, SelectAllTasks and Load converts them back with Convert.ToInt32 or
        /// Convert.ToBoolean and then casts to the enum types.
        /// </summary>
        private const string Script_Task_Table = "CREATE TABLE Tasks ([TaskId] INTEGER PRIMARY KEY AUTOINCREMENT " +
                ",[Title] VARCHAR, [TaskDate] DATETIME, [TaskHour] INTEGER NOT NULL, [TaskMinute] INTEGER NOT NULL, [Recur] INTEGER DEFAULT(0), [Prompt] INTEGER DEFAULT(0)," +
                " [Action] INTEGER NOT NULL, [Timer] INTEGER DEFAULT(0), [Active] INTEGER DEFAULT(1), [FilePath] VARCHAR, [Message] VARCHAR," +
                " [Comment] VARCHAR, [CreatedDate] DATETIME NOT NULL, [LastModified] DATETIME NOT NULL)";

        /// <summary>
        /// TaskId is nullable here because Insert(History) writes NULL for a history whose TaskId
        /// is 0. Create runs this script after the Tasks script, which is the table its foreign key
        /// names.
        /// </summary>
        private const string Script_History_Table = "CREATE TABLE History ([HistoryId] INTEGER PRIMARY KEY AUTOINCREMENT"
            + ", [TaskId] INTEGER, [Action] INTEGER," +
            " [ActionDate] DATETIME NOT NULL , [ActionHour] INTEGER NOT NULL, [ActionMinute] INTEGER NOT NULL, [Succeed] INTEGER DEFAULT(1)," +
            " [FilePath] VARCHAR, [Comment] VARCHAR, FOREIGN KEY (TaskId) REFERENCES Tasks(TaskId))";


        /// <summary>
        /// Insert(Setting) does not write ListView or WinState, so a newly inserted row starts with
        /// 0 in both until Update(Setting) writes them. GetDefaultSetting reads only the first row
        /// it gets back.
        /// </summary>
        private const string Script_Settings_Table = "CREATE TABLE Settings ([SettingId] INTEGER PRIMARY KEY AUTOINCREMENT" +
            ", [Startup] INTEGER DEFAULT(0), [Password] VARCHAR, [ListView] INTEGER DEFAULT(0),[WinState] INTEGER DEFAULT(0),[FirstRun] INTEGER DEFAULT(1)," +
            " [FirstRunDate] DATETIME, [LastRunDate] DATETIME )";

        #endregion

        #region Properties

        /// <summary>
        /// Backing field for Filename. The constructor sets it once, from GetDatabasePath, before
        /// it builds the connection string.
        /// </summary>
        string filename;

        /// <summary>
        /// Gets/Sets the file name of the database
        /// </summary>
        public string Filename
        {
            get
            {
                return filename;
            }
            // Setting a new name after construction does not reconnect. The open connection keeps
            // the path it was opened with.
            set
            {
                filename = value;
            }
        }

        /// <summary>
        /// Gets whether the database has got any errors or not
        /// </summary>
        public bool HasError
        {
            get
            {
                // True as soon as any error message has been recorded. Nothing in this class
                // clears _lastError, so once it is set, HasError stays true for the rest of the
                // object's life.
                return _lastError != string.Empty;
            }
        }

        /// <summary>
        /// Gets the last error of the database
        /// </summary>
        public string LastError
        {
            get
            {
                return _lastError;
            }
        }

        private string GetDatabasePath()
        {
            // The path is the startup folder joined with the static DatabaseFilename. With the
            // default value this gives "<startup folder>\database.db". Because DatabaseFilename is
            // read here, changing it affects only Database objects created afterwards.
            return Application.StartupPath + @"\" + DatabaseFilename;
        }

        #endregion

        /// <summary>
        /// The file name of the database
        /// </summary>
        public static string DatabaseFilename = "database.db";

        /// <summary>
        /// The database connection
        /// </summary>
        private SQLiteConnection databaseConnection = new SQLiteConnection();

        /// <summary>
        /// The last error of database
        /// </summary>
        private string _lastError = string.Empty;

        /// <summary>
        /// Ctor
        /// </summary>
        public Database()
        {
            // The path is fixed here, before the connection string is built from it. Later changes
            // to Filename never reach the connection.
            Filename = GetDatabasePath();

            // DefaultTimeout becomes the default timeout for commands created on this connection.
            var cs = new SQLiteConnectionStringBuilder
            {
                DataSource = Filename,
                DefaultTimeout = 10000
            };

            // The charset setting is added as plain text after the builder's output, not set
            // through the builder.
            databaseConnection.ConnectionString = cs.ConnectionString + ";charset=utf8;";
            // A failure to open is not thrown to the caller. It is only recorded, so callers need
            // to check HasError before they use Create or any query method, because all of them
            // run on this same connection.
            try
            {
                databaseConnection.Open();
            }
            catch (Exception ex)
            {
                // GetBaseException returns the innermost exception, so LastError holds the root
                // cause's message instead of a wrapper's.
                _lastError = ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// Dtor
        /// </summary>
        ~Database()
        {
            // The connection is closed only if it is not already closed. At exit its own finalizer
            // may have run first; a connection that is already disposed is left alone.
            try
            {
                if (databaseConnection.State != ConnectionState.Closed)
                    databaseConnection.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Creates the database
        /// </summary>
        /// <returns></returns>
        public bool Create()
        {
            // One command is reused for all three scripts. Each step returns false as soon as it
            // fails, and tables created by earlier steps stay in place. For example, on a file
            // that already has the tables, the first script fails because Settings already exists,
            // so Create returns false with nothing changed.
            using (SQLiteCommand cmd = new SQLiteCommand(databaseConnection))
            {
                cmd.CommandText = Script_Settings_Table;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _lastError = ex.GetBaseException().Message;
                    return false;
                }

                cmd.CommandText = Script_Task_Table;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _lastError = ex.GetBaseException().Message;
                    return false;
                }

                cmd.CommandText = Script_History_Table;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _lastError = ex.GetBaseException().Message;
                    return false;
                }

                // The default settings row is added only after all three tables exist. An
                // exception from this insert is not caught here, so it leaves Create without a
                // return value instead of producing false.
                InsertDefaultSetting();
                return true;
            }
        }



        /// <summary>
        /// Inserts a task object into the database
        /// </summary>
        /// <param name="task">The task object</param>
        public void Insert(Models.Task task)
        {
            // TaskId is not in the column list, so AUTOINCREMENT assigns it. The task object's Id
            // is not updated; GetLastTaskId can read the new id back afterwards.
            var query = "INSERT INTO Tasks (Title, TaskDate, TaskHour, TaskMinute, Prompt, Action, Timer, Active, FilePath, Message, Comment, CreatedDate, LastModified, Recur) " +
                "VALUES (@Title, @TaskDate, @TaskHour, @TaskMinute, @Prompt, @Action, @Timer, @Active, @FilePath, @Message, @Comment, @CreatedDate, @LastModified, @Recur)";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Title",
                    Value = task.Title
                });

                // A null When is stored as NULL in TaskDate. Otherwise only the date part is kept:
                // a When of 14:30 on some day is stored as midnight of that day, and the 14 and 30
                // must come from Hour and Minute.
                if (task.When != null)
                    command.Parameters.Add(new SQLiteParameter
                    {
                        ParameterName = "@TaskDate",
                        Value = task.When.Value.Date
                    });
                else
                    command.Parameters.Add(new SQLiteParameter
                    {
                        ParameterName = "@TaskDate",
                        Value = DBNull.Value
                    });


                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@TaskHour",
                    Value = task.Hour
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@TaskMinute",
                    Value = task.Minute
                });

                // AskBefore is bound as a bool, while Active is turned into 1 or 0 explicitly. The
                // readers convert both columns back with Convert.ToBoolean.
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Prompt",
                    Value = task.AskBefore
                });

                // The enum value is bound here. The readers turn the stored integer back into
                // AutoShutdownAction with Convert.ToInt32 and a cast.
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Action",
                    Value = task.Action
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Timer",
                    Value = task.Timer
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Active",
                    Value = task.Active ? 1 : 0
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@FilePath",
                    Value = task.FilePath
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Message",
                    Value = task.Message
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Comment",
                    Value = task.Comment
                });

                // CreatedDate and LastModified are cut to the day, so their time part is lost. The
                // readers get them back as midnight.
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@CreatedDate",
                    Value = task.CreatedDate.Date
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@LastModified",
                    Value = task.LastModified.Date
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Recur",
                    Value = task.Recurrence
                });

                // There is no try/catch here, so a failed insert throws to the caller and
                // LastError is not set.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates a task object
        /// </summary>
        /// <param name="task">The task object</param>
        public void Update(Models.Task task)
        {
            // Every task column is rewritten except CreatedDate, so the creation day stored by
            // Insert is kept.
            var query = "UPDATE Tasks SET Title = @Title, TaskDate = @TaskDate, TaskHour = @TaskHour, TaskMinute = @TaskMinute, Prompt = @Prompt," +
                " Action = @Action, Timer = @Timer, Active = @Active, FilePath = @FilePath, Message = @Message, Comment = @Comment, LastModified = @LastModified, Recur = @Recur WHERE TaskId = @TaskId";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Title",
                    Value = task.Title
                });

                if (task.When != null)
                    command.Parameters.Add(new SQLiteParameter
                    {
                        ParameterName = "@TaskDate",
                        Value = task.When.Value.Date
                    });
                else
                    command.Parameters.Add(new SQLiteParameter
                    {
                        ParameterName = "@TaskDate",
                        Value = DBNull.Value
                    });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@TaskHour",
                    Value = task.Hour
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@TaskMinute",
                    Value = task.Minute
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Prompt",
                    Value = task.AskBefore
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Action",
                    Value = task.Action
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Timer",
                    Value = task.Timer
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Active",
                    Value = task.Active ? 1 : 0
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@FilePath",
                    Value = task.FilePath
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Message",
                    Value = task.Message
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Comment",
                    Value = task.Comment
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@LastModified",
                    Value = task.LastModified.Date
                });

                // The row is chosen by Id alone. If no row has that id, nothing changes and no
                // error is raised. The parameters are named, so the order in which they are added
                // does not have to follow the query text.
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@TaskId",
                    Value = task.Id
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Recur",
                    Value = task.Recurrence
                });

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes a task from the database
        /// </summary>
        /// <param name="task">The task object</param>
        public void Delete(Models.Task task)
        {
            // Only task.Id is used; the object's other fields are ignored.
            var query = "DELETE FROM Tasks WHERE TaskId = @TaskId";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@TaskId",
                    Value = task.Id
                });

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Selects a task from the databse based on given parameters
        /// </summary>
        /// <param name="title">The title of the task</param>
        /// <param name="taskDate">The date of the task</param>
        /// <param name="action">The action of the task</param>
        /// <param name="active">Whether the task is active or not</param>
        /// <param name="taskId">The Id of the task</param>
        /// <returns>A collection of the tasks</returns>
        public List<Models.Task> Select(string title, DateTime? taskDate, AutoShutdownAction? action, bool? active , int? taskId)
        {
            List<Models.Task> items = new List<Models.Task>();

            var query = "SELECT * FROM Tasks";

            // The filters take priority in this order: a positive taskId, then title alone, then
            // title with date; any other mix gets no WHERE clause and returns every task. For
            // example, ("", null, null, null, 5) selects id 5, while ("abc", null, someAction,
            // null, null) returns all tasks. action and active are only checked for null and are
            // never bound into the query.
            if (taskId != null && taskId.Value > 0)
            {
                query += " WHERE TaskId = @TaskId";
            }
            else if (title != string.Empty && taskDate == null && action == null && active == null)
            {
                // The title is passed to LIKE unchanged, so without a % or _ in it, this matches
                // the whole title, ignoring ASCII letter case as SQLite's LIKE does by default.
                query += " WHERE title like @title";
            }
            else if (title != string.Empty && taskDate != null && action == null && active == null)
            {
                // Stored TaskDate values are whole days, so taskDate is cut to .Date below so that
                // the equality test can match them.
                query += " WHERE title like @title AND TaskDate = @TaskDate";
            }

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                if (taskId != null)
                    command.Parameters.Add(new SQLiteParameter()
                    {
                        ParameterName = "@TaskId",
                        Value = taskId.Value
                    });

                // @title is bound on every path, whether or not the chosen query text refers to
                // it.
                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@title",
                    Value = title
                });

                if (taskDate != null)
                    command.Parameters.Add(new SQLiteParameter()
                    {
                        ParameterName = "@TaskDate",
                        Value = taskDate.Value.Date
                    });

                // Each row is copied into a new Task column by column, by column name. The same
                // mapping is repeated in SelectAllTasks and Load.
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Task item = new Task();

                    item.Action = (AutoShutdownAction)Convert.ToInt32(reader["Action"]);
                    item.Active = Convert.ToBoolean(reader["Active"]);
                    item.AskBefore = Convert.ToBoolean(reader["Prompt"]);
                    item.Comment = Convert.ToString(reader["Comment"]);
                    item.CreatedDate = Convert.ToDateTime(reader["CreatedDate"]);
                    item.FilePath = Convert.ToString(reader["FilePath"]);
                    item.Hour = Convert.ToInt32(reader["TaskHour"]);
                    item.Id = Convert.ToInt32(reader["TaskId"]);
                    item.LastModified = Convert.ToDateTime(reader["LastModified"]);
                    item.Message = Convert.ToString(reader["Message"]);
                    item.Minute = Convert.ToInt32(reader["TaskMinute"]);
                    item.Timer = Convert.ToInt32(reader["Timer"]);
                    item.Title = Convert.ToString(reader["Title"]);
                    item.Recurrence = (Recurrences)Convert.ToInt32(reader["Recur"]);

                    // A NULL TaskDate leaves When at the value a new Task gives it, which matches
                    // how Insert stores a null When.
                    if (reader["TaskDate"] != DBNull.Value)
                        item.When = Convert.ToDateTime(reader["TaskDate"]);

                    items.Add(item);
                }
                reader.Close();
            }

            // When no rows match, this returns an empty list, not null.
            return items;
        }


        /// <summary>
        /// Selects all tasks in a date range
        /// </summary>
        /// <param name="from">The start date</param>
        /// <param name="to">The end date</param>
        /// <returns>A collection of tasks</returns>
        public List<Models.Task> SelectAllTasks(DateTime? from , DateTime? to)
        {
            List<Models.Task> items = new List<Models.Task>();

            var query = "SELECT * FROM Tasks";

            // Only the given bounds are applied, and BETWEEN includes both ends. With both bounds
            // null there is no WHERE clause and every task is returned. With any bound, tasks
            // whose TaskDate is NULL drop out, because a comparison with NULL is never true.
            if (from != null && to == null)
                query += " WHERE TaskDate >= @FromDate";
            else if (from != null && to!= null)
                query += " WHERE TaskDate BETWEEN @FromDate AND @ToDate";
            else if (from == null && to !=null)
                query += " WHERE TaskDate <= @ToDate";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                // Both bounds are cut to the day, like the stored dates. A 'to' of 23:00 becomes
                // midnight of that day, which still includes that day's tasks, since they are
                // stored at midnight.
                if (from != null)
                    command.Parameters.Add(new SQLiteParameter()
                    {
                        ParameterName = "@FromDate",
                        Value = from.Value.Date,
                    });

                if (to != null)
                    command.Parameters.Add(new SQLiteParameter()
                    {
                        ParameterName = "@ToDate",
                        Value = to.Value.Date
                    });

                // Rows are mapped exactly as in Select.
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Task item = new Task();

                    item.Action = (AutoShutdownAction)Convert.ToInt32(reader["Action"]);
                    item.Active = Convert.ToBoolean(reader["Active"]);
                    item.AskBefore = Convert.ToBoolean(reader["Prompt"]);
                    item.Comment = Convert.ToString(reader["Comment"]);
                    item.CreatedDate = Convert.ToDateTime(reader["CreatedDate"]);
                    item.FilePath = Convert.ToString(reader["FilePath"]);
                    item.Hour = Convert.ToInt32(reader["TaskHour"]);
                    item.Id = Convert.ToInt32(reader["TaskId"]);
                    item.LastModified = Convert.ToDateTime(reader["LastModified"]);
                    item.Message = Convert.ToString(reader["Message"]);
                    item.Minute = Convert.ToInt32(reader["TaskMinute"]);
                    item.Timer = Convert.ToInt32(reader["Timer"]);
                    item.Title = Convert.ToString(reader["Title"]);
                    item.Recurrence = (Recurrences)Convert.ToInt32(reader["Recur"]);

                    if (reader["TaskDate"] != DBNull.Value)
                        item.When = Convert.ToDateTime(reader["TaskDate"]);

                    items.Add(item);
                }
                reader.Close();
            }

            return items;
        }

        public bool Exist(int taskId, DateTime? when, int hour, int minute, Recurrences recurrences)
        {
            bool exist = false;

            // Counts other tasks set for the same hour, minute and recurrence. Excluding the given
            // TaskId stops a task being edited from matching itself; a taskId of 0 excludes
            // nothing, because AUTOINCREMENT ids start at 1.
            var query = "SELECT COUNT(TaskId) FROM Tasks WHERE TaskId <> @TaskId AND Recur = @Recur AND (TaskHour = @Hour AND TaskMinute = @Minute)";

            // Without 'when', the date is not compared, so a task at the same time on any date,
            // including one with a NULL date, counts.
            if (when != null)
                query += " AND TaskDate = @TaskDate";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@TaskId",
                    Value = taskId
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@Hour",
                    Value = hour
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@Minute",
                    Value = minute
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@Recur",
                    Value = recurrences
                });

                if (when != null)
                    command.Parameters.Add(new SQLiteParameter()
                    {
                        ParameterName = "@TaskDate",
                        Value = when.Value.Date
                    });

                int value = Convert.ToInt32(command.ExecuteScalar());
                // Any count above zero becomes true. For example, two other tasks at 8:15 with the
                // same recurrence give a count of 2, so the result is true.
                exist = Convert.ToBoolean(value);
            }

            return exist;
        }


        /// <summary>
        /// Loads a task from the database based on given task id
        /// </summary>
        /// <param name="taskId">The id of the task</param>
        /// <returns>If found it will return otherwise null</returns>
        public Task Load(int taskId)
        {
            // Stays null when no row has this id, so callers must expect null.
            Task task = null;

            var query = "SELECT * FROM Tasks WHERE TaskId = @TaskId";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@TaskId",
                    Value = taskId,
                });

                var reader = command.ExecuteReader();
                // TaskId is the primary key, so at most one row comes back and this loop runs at
                // most once.
                while (reader.Read())
                {
                    task = new Task();

                    task.Action = (AutoShutdownAction)Convert.ToInt32(reader["Action"]);
                    task.Active = Convert.ToBoolean(reader["Active"]);
                    task.AskBefore = Convert.ToBoolean(reader["Prompt"]);
                    task.Comment = Convert.ToString(reader["Comment"]);
                    task.CreatedDate = Convert.ToDateTime(reader["CreatedDate"]);
                    task.FilePath = Convert.ToString(reader["FilePath"]);
                    task.Hour = Convert.ToInt32(reader["TaskHour"]);
                    task.Id = Convert.ToInt32(reader["TaskId"]);
                    task.LastModified = Convert.ToDateTime(reader["LastModified"]);
                    task.Message = Convert.ToString(reader["Message"]);
                    task.Minute = Convert.ToInt32(reader["TaskMinute"]);
                    task.Timer = Convert.ToInt32(reader["Timer"]);
                    task.Title = Convert.ToString(reader["Title"]);
                    task.Recurrence = (Recurrences)Convert.ToInt32(reader["Recur"]);

                    if (reader["TaskDate"] != DBNull.Value)
                        task.When = Convert.ToDateTime(reader["TaskDate"]);

                }

                reader.Close();
            }


            return task;
        }

        /// <summary>
        /// Inserts the default settings to the database
        /// </summary>
        public void InsertDefaultSetting()
        {
            // Only FirstRun, FirstRunDate and StartWithWindows are set; the other properties keep
            // the values a new Setting has. Create calls this once. Each further call adds another
            // row, and GetDefaultSetting reads only the first row it gets back.
            Setting setting = new Setting();
            setting.FirstRun = true;
            setting.FirstRunDate = DateTime.Now;
            setting.StartWithWindows = false;
            this.Insert(setting);
        }

        /// <summary>
        /// Insert a setting to the database
        /// </summary>
        /// <param name="setting">The setting object</param>
        public void Insert(Setting setting)
        {
            // ListView and WinState are left out, so the new row takes their column default of 0.
            var query = "INSERT INTO Settings (Startup, Password, FirstRun, FirstRunDate, LastRunDate) " +
                 "VALUES (@Startup, @Password, @FirstRun, @FirstRunDate, @LastRunDate)";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Startup",
                    Value = setting.StartWithWindows ? 1 : 0,
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Password",
                    Value = setting.Password
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@FirstRun",
                    Value = setting.FirstRun ? 1 : 0
                });

                // Both dates are cut to the day. FirstRunDate set from DateTime.Now by
                // InsertDefaultSetting therefore loses its time part.
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@FirstRunDate",
                    Value = setting.FirstRunDate.Date
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@LastRunDate",
                    Value = setting.LastRunDate.Date
                });

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates a setting
        /// </summary>
        /// <param name="setting">The setting object</param>
        public void Update(Setting setting)
        {
            // The row is chosen by SettingId. Unlike Insert(Setting), this also writes ListView
            // and WinState, so the view and window state are saved only through this method.
            var query = "UPDATE Settings SET Startup = @Startup, Password = @Password, FirstRun = @FirstRun, FirstRunDate = @FirstRunDate, LastRunDate = @LastRunDate, ListView = @ListView, WinState = @WinState WHERE SettingId = @SettingId";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Startup",
                    Value = setting.StartWithWindows ? 1 : 0,
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@Password",
                    Value = setting.Password
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@FirstRun",
                    Value = setting.FirstRun ? 1 : 0
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@FirstRunDate",
                    Value = setting.FirstRunDate.Date
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@LastRunDate",
                    Value = setting.LastRunDate.Date
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@ListView",
                    Value = setting.View
                });

                // The enum value is bound here. GetDefaultSetting turns the stored integer back
                // into AutoShutdownWinState with a cast.
                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@WinState",
                    Value = setting.WindowsState
                });

                command.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@SettingId",
                    Value = setting.Id
                });

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the settings of the database
        /// </summary>
        /// <returns>The setting object</returns>
        public Setting GetDefaultSetting()
        {
            // Stays null when the Settings table has no rows.
            Setting setting = null;

            var query = "SELECT * FROM Settings";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;

                var reader = command.ExecuteReader();
                // Only the first row is read. There is no ORDER BY, so if several rows exist,
                // SQLite decides which one comes first.
                if (reader.Read())
                {
                    setting = new Setting();

                    setting.FirstRun = Convert.ToBoolean(reader["FirstRun"]);
                    // Insert(Setting) always writes both dates, so rows added by this class have
                    // them present when they are read here.
                    setting.FirstRunDate = Convert.ToDateTime(reader["FirstRunDate"]);
                    setting.Id = Convert.ToInt32(reader["SettingId"]);
                    setting.LastRunDate = Convert.ToDateTime(reader["LastRunDate"]);
                    setting.Password = Convert.ToString(reader["Password"]);
                    setting.StartWithWindows = Convert.ToBoolean(reader["Startup"]);
                    setting.View = (AutoShutdownView)Convert.ToInt32(reader["ListView"]);
                    setting.WindowsState = (AutoShutdownWinState)Convert.ToInt32(reader["WinState"]);
                }

                reader.Close();
            }

            return setting;
        }

        /// <summary>
        /// Inserts a history to the database
        /// </summary>
        /// <param name="history">The history object</param>
        public void Insert(History history)
        {
            var query = "INSERT INTO History (TaskId, Action, ActionDate, ActionHour, ActionMinute, Succeed, FilePath, Comment) " +
                "VALUES (@TaskId, @Action, @ActionDate, @ActionHour, @ActionMinute, @Succeed, @FilePath, @Comment)";

            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;
                // A TaskId of 0 is stored as NULL, which leaves the history row without a link to
                // any task.
                object taskId = DBNull.Value;
                if (history.TaskId != 0)
                    taskId = history.TaskId;

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@TaskId",
                    Value = taskId
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@Action",
                    Value = history.Action
                });

                // When is bound as it is, time part included, unlike the task dates, which are cut
                // to the day. The hour and minute are also stored in their own columns.
                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@ActionDate",
                    Value = history.When
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@ActionHour",
                    Value = history.Hour
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@ActionMinute",
                    Value = history.Minute
                });

                // Succeed is stored as 1 or 0 and matches the column default of 1 for success.
                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@Succeed",
                    Value = history.Succeed ? 1 : 0
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@FilePath",
                    Value = history.FilePath
                });

                command.Parameters.Add(new SQLiteParameter()
                {
                    ParameterName = "@Comment",
                    Value = history.Comment
                });

                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Gets the last inserted id of the tasks table
        /// </summary>
        /// <returns>The last task id</returns>
        public int GetLastTaskId()
        {
            // MAX gives the highest id still present. With ids 1, 2 and 5 it returns 5; if 5 is
            // then deleted it returns 2, even though AUTOINCREMENT will not give out 5 again.
            var query = "SELECT MAX(TaskId) FROM Tasks";
            int lastId = 0;
            using (SQLiteCommand command = new SQLiteCommand(databaseConnection))
            {
                command.CommandText = query;
                object result = command.ExecuteScalar();
                // On an empty table MAX yields NULL, which arrives as DBNull, and the method
                // returns 0 for it.
                lastId = result != DBNull.Value ? Convert.ToInt32(result) : 0;
            }

            return lastId;
        }
 
    }
}
