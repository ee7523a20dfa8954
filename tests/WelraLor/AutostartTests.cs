/*
 * Tests how AutostartManager and ScheduleTask make an application start at logon: through a
 * scheduled task on Windows versions after XP, and through a value in the machine Run key on XP.
 * xUnit creates a new instance for each test. The constructor therefore points
 * ScheduledTasks.Folder at that test's own temp folder and sets the version to Win10, and Dispose
 * restores both statics and deletes the folder. The tests cover creating, keeping, replacing and
 * removing entries, the task fields written, the month mask and the name checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlbeLix;
using Microsoft.Win32;
using TaskScheduler;
using WelraLor;
using Xunit;

namespace Security.Tests.WelraLor
{
    /// <summary>
    /// Start at logon: the scheduled task (any Windows but XP) and the machine Run key (XP). Tasks go to a
    /// temp folder; WindowsVersionInfo.Version is static, so these tests share one collection.
    /// </summary>
    [Collection("WindowsVersionInfo")]
    public class AutostartTests : IDisposable
    {
        private const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        private readonly string oldFolder = ScheduledTasks.Folder;
        private readonly WindowsVersion oldVersion = WindowsVersionInfo.Version;
        /// <summary>
        /// The folder is only named here; the tests or the code under test create it, which is why
        /// Dispose checks that it exists.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A unique name keeps these tasks and Run values from clashing with real ones or with
        /// other runs.
        /// </summary>
        private readonly string name = "App" + Guid.NewGuid().ToString("N");

        public AutostartTests()
        {
            ScheduledTasks.Folder = dir;
            WindowsVersionInfo.Version = WindowsVersion.Win10;
        }

        public void Dispose()
        {
            ScheduledTasks.Folder = oldFolder;
            WindowsVersionInfo.Version = oldVersion;
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SyncAutostartCreatesKeepsAndRemovesTheLogonTask()
        {
            var manager = new AutostartManager(name, Path.Combine(dir, name + ".exe"));
            // With no parameters given, the manager writes a task with -m as its parameters,
            // RunOnlyIfLoggedOn as its flags and one logon trigger.
            manager.SyncAutostart(true);
            Assert.True(manager.AutostartEnabled);
            var task = new ScheduledTasks().OpenTask(name);
            Assert.Equal(Path.Combine(dir, name + ".exe"), task.ApplicationName);
            Assert.Equal("-m", task.Parameters);
            Assert.Equal(TaskFlags.RunOnlyIfLoggedOn, task.Flags);
            Assert.IsType<OnLogonTrigger>(Assert.Single(task.Triggers));

            // An existing task is left as it is.
            var own = new AutostartManager(name, "/opt/other", "-x");
            own.SyncAutostart(true);
            Assert.Equal("-m", new ScheduledTasks().OpenTask(name).Parameters);

            own.SyncAutostart(false);
            Assert.False(own.AutostartEnabled);
            Assert.Null(new ScheduledTasks().OpenTask(name));

            // Once the task is gone, enabling creates it from this manager's own path and
            // parameters.
            own.SyncAutostart(true);
            task = new ScheduledTasks().OpenTask(name);
            Assert.Equal("/opt/other", task.ApplicationName);
            Assert.Equal("-x", task.Parameters);
        }

        [Fact]
        public void OnXpTheRunKeyIsSetAndClearedButAnExistingValueIsKept()
        {
            WindowsVersionInfo.Version = WindowsVersion.WinXP;
            // True when the Run key did not exist beforehand, so the finally block removes the key
            // only if this test made it.
            var created = Registry.LocalMachine.OpenSubKey(RunKey) == null;
            using (var key = Registry.LocalMachine.CreateSubKey(RunKey))
            {
                // This value is set before any manager exists, so old reports itself enabled from
                // the start and enabling it keeps the text kept.
                key.SetValue(name + "Old", "kept");
            }
            try
            {
                var old = new AutostartManager(name + "Old", Path.Combine(dir, "x.exe"));
                Assert.True(old.AutostartEnabled);
                old.SyncAutostart(true);
                var manager = new AutostartManager(name, Path.Combine(dir, name + ".exe"));
                Assert.False(manager.AutostartEnabled);
                manager.SyncAutostart(true);
                var own = new AutostartManager(name + "Own", "/opt/own.exe", "-x");
                own.SyncAutostart(true);
                using (var key = Registry.LocalMachine.OpenSubKey(RunKey))
                {
                    Assert.Equal("kept", key.GetValue(name + "Old"));
                    // The Run value is the quoted executable path, a space, then the parameters,
                    // with -m when none are given.
                    Assert.Equal("\"" + Path.Combine(dir, name + ".exe") + "\" -m", key.GetValue(name));
                    Assert.Equal("\"/opt/own.exe\" -x", key.GetValue(name + "Own"));
                }
                Assert.True(manager.AutostartEnabled);
                // On XP nothing is written to the task folder, so the folder is never created.
                Assert.False(Directory.Exists(dir));

                manager.SyncAutostart(false);
                own.SyncAutostart(false);
                old.SyncAutostart(false);
                Assert.False(manager.AutostartEnabled || own.AutostartEnabled || old.AutostartEnabled);
            }
            finally
            {
                using (var key = Registry.LocalMachine.OpenSubKey(RunKey, true))
                {
                    // Passing false keeps DeleteValue from throwing when the test failed before a
                    // value was written.
                    key.DeleteValue(name + "Old", false);
                    key.DeleteValue(name, false);
                    key.DeleteValue(name + "Own", false);
                    // The key is removed only if this test created it and no other values remain
                    // in it.
                    created &= key.ValueCount == 0;
                }
                if (created)
                {
                    Registry.LocalMachine.DeleteSubKey(RunKey, false);
                }
            }
        }

        [Fact]
        public void CreateTaskReplacesTriggersAndFlagsOfAnExistingTask()
        {
            var scheduleTask = new ScheduleTask("/opt/app.exe", name, "-m");
            Assert.Null(scheduleTask.GetTaskInfo());
            Assert.Null(scheduleTask.GetNextRunTime());
            Assert.False(scheduleTask.JobIsScheduled);

            // RunOnlyIfLoggedOn is added to the flags passed in, so the task ends up with both
            // flags.
            scheduleTask.CreateTask(new List<Trigger> { new OnLogonTrigger(), new OnLogonTrigger() }, TaskFlags.DontStartIfOnBatteries);
            Assert.Equal(2, new ScheduledTasks().OpenTask(name).Triggers.Count);
            Assert.Equal(TaskFlags.RunOnlyIfLoggedOn | TaskFlags.DontStartIfOnBatteries, new ScheduledTasks().OpenTask(name).Flags);

            // On an existing task, this replaces both triggers with a single logon trigger, resets
            // the flags and runs the task under the current user.
            scheduleTask.CreateLogonTask();
            var task = new ScheduledTasks().OpenTask(name);
            Assert.Single(task.Triggers);
            Assert.Equal(TaskFlags.RunOnlyIfLoggedOn, task.Flags);
            Assert.Equal(Environment.UserName, task.AccountName);
            Assert.True(scheduleTask.JobIsScheduled);
            Assert.Equal("Run at user logon", scheduleTask.GetTaskInfo());
            // A logon trigger has no fixed time, so there is no next run time.
            Assert.Null(scheduleTask.GetNextRunTime());

            scheduleTask.RemoveScheduleJob();
            Assert.False(ScheduleTask.StaticJobIsScheduled(name));
        }

        [Fact]
        public void CreateTaskThatCannotBeSavedThrows()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "file"), "");
            // A folder path beneath a regular file cannot be created, so saving the task fails
            // with an IOException or one of its subclasses.
            ScheduledTasks.Folder = Path.Combine(dir, "file", "Tasks");
            Assert.ThrowsAny<IOException>(() => new ScheduleTask("/opt/app.exe", name, "-m").CreateLogonTask());
        }

        [Theory]
        [InlineData(3)]
        [InlineData(5)]
        [InlineData(0)]
        public void MonthsByPeriodicityStepFromNowAcrossTheYearEnd(int periodicity)
        {
            MonthsOfTheYear expected = 0;
            var now = DateTime.Now.Month;
            for (var month = 1; month <= 12; month++)
            {
                // Counts the months forward from now to month, from 0 to 11; adding 12 keeps the
                // left operand non-negative, because % keeps the sign of the dividend. For
                // example, with now at 11 and periodicity 3, offsets 0, 3, 6 and 9 select
                // November, February, May and August.
                var offset = (month - now + 12) % 12;
                // The current month is always included; periodicity 0 yields only the current
                // month and avoids a modulo by zero.
                if (offset == 0 || (periodicity > 0 && offset % periodicity == 0))
                {
                    // January maps to bit 0 and December to bit 11.
                    expected |= (MonthsOfTheYear)(1 << (month - 1));
                }
            }
            Assert.Equal(expected, new ScheduleTask("/opt/app.exe", name, null).GetMonthsByPeriodicity(periodicity));
        }

        [Fact]
        public void NamesEndingInExeAreRefused()
        {
            // A name ending in .exe is refused by every constructor overload.
            Assert.Throws<ArgumentException>(() => new ScheduleTask("/opt/app.exe", "app.exe", null));
            Assert.Throws<ArgumentException>(() => new AutostartManager("app.exe", "/opt/app.exe"));
            Assert.Throws<ArgumentException>(() => new AutostartManager("app.exe", "/opt/app.exe", "-m"));
        }
    }
}
