// Stand-in for the Windows Task Scheduler service as reached through the old "TaskScheduler" (v1) wrapper
// library, which this machine does not have. Only the members WelraLor.ScheduleTask calls are here. Each
// named task (application, parameters, flags, account, idle wait, priority, triggers) is kept as a file
// "<name>.job" in ScheduledTasks.Folder, so create, open, delete and save really persist. The stand-in
// keeps tasks; it does not run them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TaskScheduler
{
    /// <summary>
    /// The scheduled tasks of this user, one file per task.
    /// </summary>
    public class ScheduledTasks
    {
        /// <summary>
        /// The folder the task files are kept in; defaults to a per-user folder.
        /// </summary>
        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler", "Tasks");

        /// <summary>
        /// Opens the task with the given name; null when there is none.
        /// </summary>
        public Task OpenTask(string name)
        {
            var path = Task.PathOf(name);
            return File.Exists(path) ? Task.Load(name, path) : null;
        }

        /// <summary>
        /// Creates a new task that is written by its Save(); throws ArgumentException if the name exists.
        /// </summary>
        public Task CreateTask(string name)
        {
            if (File.Exists(Task.PathOf(name)))
            {
                throw new ArgumentException("A task named \"" + name + "\" already exists.", nameof(name));
            }
            return new Task(name);
        }

        /// <summary>
        /// Deletes the task with the given name; false when there was none.
        /// </summary>
        public bool DeleteTask(string name)
        {
            var path = Task.PathOf(name);
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }
    }

    /// <summary>
    /// One named task.
    /// </summary>
    public class Task
    {
        private readonly string name;

        internal Task(string name)
        {
            this.name = name;
        }

        public string ApplicationName { get; set; }

        public string AccountName { get; private set; }

        public string Parameters { get; set; }

        public TaskFlags Flags { get; set; }

        public int IdleWaitMinutes { get; set; }

        public ProcessPriorityClass Priority { get; set; } = ProcessPriorityClass.Normal;

        public TriggerList Triggers { get; } = new TriggerList();

        /// <summary>
        /// The next time a trigger fires; DateTime.MinValue when no trigger has a fixed time.
        /// </summary>
        public DateTime NextRunTime
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// When the task last ran; DateTime.MinValue as the stand-in never runs tasks.
        /// </summary>
        public DateTime GetMostRecentRunTime()
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Sets the account the task runs as. The password is not kept, as the stand-in runs nothing.
        /// </summary>
        public void SetAccountInformation(string accountName, string password)
        {
            AccountName = accountName;
        }

        /// <summary>
        /// Writes the task to its file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(ScheduledTasks.Folder);
            var lines = new List<string>
            {
                "ApplicationName=" + ApplicationName,
                "Parameters=" + Parameters,
                "Flags=" + (int)Flags,
                "Account=" + AccountName,
                "IdleWaitMinutes=" + IdleWaitMinutes,
                "Priority=" + (int)Priority
            };
            lines.AddRange(Triggers.Select(t => "Trigger=" + t.GetType().Name));
            File.WriteAllLines(PathOf(name), lines);
        }

        /// <summary>
        /// Releases the task; unsaved changes are dropped.
        /// </summary>
        public void Close()
        {
        }

        internal static string PathOf(string name)
        {
            return Path.Combine(ScheduledTasks.Folder, name + ".job");
        }

        internal static Task Load(string name, string path)
        {
            var task = new Task(name);
            foreach (var line in File.ReadAllLines(path))
            {
                var value = line.Substring(line.IndexOf('=') + 1);
                switch (line.Substring(0, line.IndexOf('=')))
                {
                    case "ApplicationName": task.ApplicationName = value; break;
                    case "Parameters": task.Parameters = value; break;
                    case "Flags": task.Flags = (TaskFlags)int.Parse(value); break;
                    case "Account": task.AccountName = value; break;
                    case "IdleWaitMinutes": task.IdleWaitMinutes = int.Parse(value); break;
                    case "Priority": task.Priority = (ProcessPriorityClass)int.Parse(value); break;
                    case "Trigger": task.Triggers.Add((Trigger)Activator.CreateInstance(typeof(Trigger).Assembly.GetType("TaskScheduler." + value))); break;
                }
            }
            return task;
        }
    }

    /// <summary>
    /// The triggers of a task.
    /// </summary>
    public class TriggerList : Collection<Trigger>
    {
    }

    /// <summary>
    /// When a task starts; ToString() describes it.
    /// </summary>
    public abstract class Trigger
    {
    }

    /// <summary>
    /// Starts the task when a user logs on.
    /// </summary>
    public class OnLogonTrigger : Trigger
    {
        public override string ToString()
        {
            return "Run at user logon";
        }
    }

    /// <summary>
    /// Task options, with the values of the Task Scheduler 1.0 interface.
    /// </summary>
    [Flags]
    public enum TaskFlags
    {
        DontStartIfOnBatteries = 0x40,
        RunOnlyIfLoggedOn = 0x2000
    }

    /// <summary>
    /// Months of a monthly trigger, one bit each.
    /// </summary>
    [Flags]
    public enum MonthsOfTheYear : short
    {
        January = 0x1,
        February = 0x2,
        March = 0x4,
        April = 0x8,
        May = 0x10,
        June = 0x20,
        July = 0x40,
        August = 0x80,
        September = 0x100,
        October = 0x200,
        November = 0x400,
        December = 0x800
    }
}
