/*
 * Runs xUnit tests against FormMain and TaskCleaner by starting throwaway copies of /bin/sleep
 * under unique names, listing those names, and checking that the processes exit and the log
 * reports them. Private controls and members of FormMain are reached through reflection by field
 * name, so renaming those fields breaks the tests. Each test makes its own temp folder and
 * process. The Auto test also writes a list file into the app's base directory and deletes it
 * after the click.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The Auto test writes ProcessesToKill.txt beside the app, and the window tests share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskCleanerNS.Tests
{
    public class TaskCleanerTests
    {
        /// <summary>
        /// The log is searched for these exact strings, so they must match it character for
        /// character, spelling included.
        /// </summary>
        const string Killed = "Some processes were succesfully killed";
        const string NotFound = "Some processes weren't found";

        // Starts a copy of /bin/sleep under a unique name of at most 15 characters, so that a
        // listed name matches only the process this test started.
        static Process StartOwnProcess(string folder)
        {
            // Gives 2 + 12 = 14 characters, within the 15-character limit above.
            string name = "tc" + Guid.NewGuid().ToString("N").Substring(0, 12);
            string path = Path.Combine(folder, name);
            File.Copy("/bin/sleep", path);
            // Sleeps 30 seconds, far longer than the 5-second WaitForExit checks, so an exit
            // within them shows that the process was killed.
            return Process.Start(new ProcessStartInfo(path, "30") { UseShellExecute = false });
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// If the name is wrong, GetField returns null and the call throws instead of returning a
        /// default.
        /// </summary>
        static T Field<T>(FormMain form, string name) =>
            (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Recovers the generated name from the start path, which is the name the tests write into
        /// lists.
        /// </summary>
        static string NameOf(Process own) => Path.GetFileName(own.StartInfo.FileName);

        [Fact]
        public void MainWindowStartsWithTitleTooltipAndIcon()
        {
            using (var form = new FormMain())
            {
                form.Show();
                Assert.Equal("LorraTra - Task Cleaner", form.Text);
                string tip = Field<ToolTip>(form, "tltAuto").GetToolTip(Field<Button>(form, "btnAuto"));
                Assert.Contains("ProcessesToKill.txt", tip);
                Assert.Equal(16, form.Icon.Width);
            }
        }

        [Fact]
        public void AutoReadsListBesideAppKillsAndLogs()
        {
            Process own = StartOwnProcess(NewFolder());
            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProcessesToKill.txt");
            // One name per line: the running copy and a name that matches no process, so both
            // outcomes appear in the log.
            File.WriteAllText(list, NameOf(own) + "\ntcNoSuchProcess");
            using (var form = new FormMain())
            {
                form.Show();
                try
                {
                    Field<Button>(form, "btnAuto").PerformClick();
                }
                finally
                {
                    // Deleting in finally removes the shared list file even if the click throws,
                    // so it cannot leak into later tests.
                    File.Delete(list);
                }
                Assert.True(own.WaitForExit(5000));
                Assert.Contains(NameOf(own), Field<RichTextBox>(form, "rtbProcessToKil").Text);
                string log = Field<RichTextBox>(form, "rtbLog").Text;
                // The killed heading must come first and the not-found heading after it. The
                // test's own name must sit between them, and the missing name must come after the
                // second heading.
                int killed = log.IndexOf(Killed), notFound = log.IndexOf(NotFound);
                Assert.True(killed >= 0 && notFound > killed, log);
                Assert.InRange(log.IndexOf(NameOf(own)), killed, notFound);
                Assert.True(log.IndexOf("tcNoSuchProcess") > notFound, log);
            }
        }

        [Fact]
        public void LoadedCrlfListFillsListAndKillProcessesKillsIt()
        {
            string folder = NewFolder();
            Process own = StartOwnProcess(folder);
            string list = Path.Combine(folder, "list.txt");
            // The CRLF line ending checks that a trailing carriage return still lets the name
            // match.
            File.WriteAllText(list, NameOf(own) + "\r\n");
            using (var form = new FormMain())
            {
                form.Show();
                // Stands in for the modal OpenFileDialog only: btnLoad_Click hands FillList this reader.
                typeof(FormMain).GetField("_sr", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(form, new StreamReader(list));
                typeof(FormMain).GetMethod("FillList", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, null);
                Assert.Contains(NameOf(own), Field<RichTextBox>(form, "rtbProcessToKil").Text);
                Button kill = Field<Button>(form, "btnKill");
                // PerformClick raises Click only on a button that can be selected, so the button
                // is enabled first.
                kill.Enabled = true;
                kill.PerformClick();
                Assert.True(own.WaitForExit(5000));
                string log = Field<RichTextBox>(form, "rtbLog").Text;
                Assert.True(log.IndexOf(Killed) >= 0 && log.IndexOf(NameOf(own)) > log.IndexOf(Killed), log);
            }
        }

        [Fact]
        public void KillProcessesTrimsNamesAndReportsDeadOrMissed()
        {
            Process own = StartOwnProcess(NewFolder());
            // Surrounding spaces and a trailing carriage return must not stop the kill.
            string given = " " + NameOf(own) + " \r";
            List<ProcessStatus> report = TaskCleaner.KillProcesses(new List<string> { given, "tcNoSuchProcess" });
            Assert.True(own.WaitForExit(5000));
            // The report keeps each name exactly as given and follows input order, which the
            // indexes rely on.
            Assert.Equal(given, report[0].ProcessName);
            Assert.Equal(PStatus.Dead, report[0].Status);
            Assert.Equal(PStatus.Missed, report[1].Status);
        }
    }
}
