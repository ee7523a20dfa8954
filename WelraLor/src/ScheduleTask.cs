/*
 * Wraps the TaskScheduler library to create, inspect and delete one named scheduled task that runs
 * a given application with optional parameters. Instance members share the ScheduledTasks object
 * built in the constructor, while the static members build their own, so a task can be checked or
 * removed by name alone. Each query opens the task by name, reads from it and closes it, and
 * treats an ArgumentException or a null task as no task. Every CreateTask overload funnels into
 * the list version, which creates or reopens the task, overwrites its settings and triggers, then
 * saves; CreateLogonTask uses that path with a logon trigger.
 */
using System;
using System.Collections.Generic;
using TaskScheduler;



namespace WelraLor
{
    class TaskInfo
    {
        public DateTime time;
    }

    public class ScheduleTask
    {

        /// <summary>
        /// Created once in the constructor and used by every instance member.
        /// </summary>
        private TaskScheduler.ScheduledTasks scheduler;
        private String applicationPath;
        private String taskName;
        private String parameters;

        public bool JobIsScheduled
        {
            get
            {
                Task task;
                try
                {
                    // Only an ArgumentException counts as absent here; any other exception reaches
                    // the caller, unlike StaticJobIsScheduled.
                    task = scheduler.OpenTask(taskName);
                }
                catch (ArgumentException)
                {
                    return false;
                }
                if (task != null)
                    task.Close();
                return task != null;
            }
        }

        public static bool StaticJobIsScheduled(string taskName)
        {
            Task task;
            try
            {
                // Any exception, whether from building the scheduler or from opening the task, is
                // reported as not scheduled, so a caller without the needed rights gets false.
                task = (new TaskScheduler.ScheduledTasks()).OpenTask(taskName);
                
            }
            catch
            {
                //No process priviledges
                return false;
            }

            if (task != null)
                task.Close();
            return task != null;
        }

        public static void RemoveJobFromScheduler(string taskName)
        {
            try
            {
                (new TaskScheduler.ScheduledTasks()).DeleteTask(taskName);
            }
            catch
            {
            }
        }

        public void RemoveScheduleJob()
        {
            // Unlike RemoveJobFromScheduler, failures here reach the caller.
            this.scheduler.DeleteTask(taskName);
        }


        public ScheduleTask(string applicationPath, string taskName, string parameters)
        {
            this.applicationPath = applicationPath;
            // The check is case-sensitive, so a name such as "Foo.EXE" is accepted.
            if (taskName.EndsWith(".exe")) {
				throw new ArgumentException("taskName must not end with \".exe\".");
			}
            this.taskName = taskName;
            this.parameters = parameters;


            // If creating the scheduler fails, so does the constructor.
            scheduler = new ScheduledTasks();
        }


        public string GetTaskInfo()
        {
            Task task;
            try
            {
                task = scheduler.OpenTask(taskName);
            }
            catch (ArgumentException)
            {
                return null;
            }

            // Only the first trigger is described; a task with no triggers has no description.
            if (task == null)
                return null;

            string info = task.Triggers.Count == 0 || task.Triggers[0] == null ? null : task.Triggers[0].ToString();
            task.Close();
            return info;
        }

        public DateTime? GetNextRunTime()
        {
            Task task;
            try
            {
                task = scheduler.OpenTask(taskName);
            }
            catch (ArgumentException)
            {
                return null;
            }

            if (task == null)
                return null;

            // A logon trigger has no fixed time, so no run time is reported for it, nor for a task
            // without triggers.
            DateTime? nextRunTime = task.Triggers.Count == 0 || task.Triggers[0].GetType() == typeof(OnLogonTrigger) ? (DateTime?)null : task.NextRunTime;
            task.Close();
            return nextRunTime;
        }

        public DateTime? GetMostRecentRunTime()
        {
            Task task;
            try
            {
                task = scheduler.OpenTask(taskName);
            }
            catch (ArgumentException)
            {
                return null;
            }

            if (task == null)
                return null;


            // Unlike GetNextRunTime, a task with no triggers still reports its most recent run;
            // only a logon first trigger yields null.
            DateTime? mostRecentRunTime = task.Triggers.Count > 0 && task.Triggers[0].GetType() == typeof(OnLogonTrigger) ? (DateTime?)null : task.GetMostRecentRunTime();
            task.Close();
            return mostRecentRunTime;
        }

        public void CreateTask(Trigger trigger)
        {
            this.CreateTask(trigger, null);
        }

        public void CreateTask(Trigger trigger, TaskFlags? taskFlags)
        {

            List<Trigger> triggers = new List<Trigger>();
            triggers.Add(trigger);

            this.CreateTask(triggers, taskFlags);
        }

        public void CreateTask(List<Trigger> triggers, TaskFlags? taskFlags)
        {
            Task task = null;
            try
            {
                task = scheduler.CreateTask(taskName);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from CreateTask is taken to mean the name already exists,
                // so the existing task is opened and every setting below overwrites it.
                task = scheduler.OpenTask(taskName);
            }
            try
            {
                task.ApplicationName = applicationPath;
                // Flags are assigned rather than OR-ed, so flags left on a reopened task are
                // replaced, and RunOnlyIfLoggedOn is part of every saved task.
                task.Flags = TaskFlags.RunOnlyIfLoggedOn;
                
                // add Flags if not null
                if (taskFlags.HasValue) {
                    task.Flags = task.Flags | taskFlags.Value;
                }

                task.SetAccountInformation(Environment.UserName, null);
                task.IdleWaitMinutes = 0;

                task.Priority = System.Diagnostics.ProcessPriorityClass.Normal;
                // With null parameters a reopened task keeps whatever parameters it already had.
                if (parameters != null)
                    task.Parameters = parameters;

                // Clearing first leaves a reopened task with exactly the given triggers.
                task.Triggers.Clear();
                foreach (var trigger in triggers) {
                    task.Triggers.Add(trigger);
                }

                task.Save();
            }
            finally
            {
                // Runs even when a setter or Save throws, so the task handle is always released.
                if (task != null)
                    task.Close();
            }
        }


        public MonthsOfTheYear GetMonthsByPeriodicity(int periodicity)
        {

            // Get the months to run the monthly schedule on
            MonthsOfTheYear runMonths = 0;

            // Run monthly starting "now"
            int month = System.DateTime.Now.Month;
            // Starting count at periodicity makes the first loop pass include the current month.
            int count = periodicity;

            // Go throug each month of the year and determine if
            // it should get run
            for (int i = 0; i < 12; ++i)
            {
                // For periodicity 3 in November, months are picked at passes 0, 3, 6 and 9:
                // November, then 14 wrapped to February, then May, then August.
                if (count >= periodicity)
                {
                    runMonths |= GetMonthOfTheYear(month);

                    // Wrap-around
                    month += periodicity;
                    count = 0;
                }
                // A single subtraction keeps month within 1 to 12 only while periodicity is at
                // most 12.
                if (month > 12)
                {
                    month -= 12;
                }
                ++count;
            }

            return runMonths;
        }


        // Get the proper MonthsOfTheYear enum
        // for the month.
        public MonthsOfTheYear GetMonthOfTheYear(int month)
        {
            switch (month)
            {
                case 1:
                    return MonthsOfTheYear.January;

                case 2:
                    return MonthsOfTheYear.February;

                case 3:
                    return MonthsOfTheYear.March;

                case 4:
                    return MonthsOfTheYear.April;

                case 5:
                    return MonthsOfTheYear.May;

                case 6:
                    return MonthsOfTheYear.June;

                case 7:
                    return MonthsOfTheYear.July;

                case 8:
                    return MonthsOfTheYear.August;

                case 9:
                    return MonthsOfTheYear.September;

                case 10:
                    return MonthsOfTheYear.October;

                case 11:
                    return MonthsOfTheYear.November;

                case 12:
                    return MonthsOfTheYear.December;
            }

            // Any value outside 1 to 12 falls back to January.
            return MonthsOfTheYear.January;
        }


        public void CreateLogonTask()
        {
            CreateLogonTask(false);
        }
        /// <summary>
        /// The task runs applicationPath with the constructor's parameters at logon; passing true
        /// adds DontStartIfOnBatteries to RunOnlyIfLoggedOn.
        /// </summary>
        public void CreateLogonTask(bool dontStartOnBatteries)
        {
            var trigger = new OnLogonTrigger();
            if (dontStartOnBatteries)
            {
                this.CreateTask(trigger, TaskFlags.DontStartIfOnBatteries);
            }
            else
            {
                this.CreateTask(trigger);
            }
        }

    }
}
