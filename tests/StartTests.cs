/*
 * Checks start-up and the stores the form relies on. The Form property creates FormTrayApp on
 * first use, so StartLogsWelcomeWritesHandleAndLoadsSavedTasks writes its tasks before touching
 * Log, and the new form reads them at start. Another test runs the built program under mono as a
 * child process. The child inherits this process's PATH and XDG_DATA_HOME and so uses the same
 * test folders. The rest exercise CCRMTasks, the shared task store, PositiveList and how Log
 * shortens an access package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CCRMTrayApp;
using Microsoft.Win32;
using Xunit;
using Shared = CCRMShared;

namespace CCRMTests
{
    public class StartTests : TrayTest
    {
        [Fact]
        public void StartLogsWelcomeWritesHandleAndLoadsSavedTasks()
        {
            Directory.CreateDirectory(TrayPath);
            CCRMTasks saved = new CCRMTasks();
            // The file is never created, so after loading, the timer should drop the task as
            // removed by the user.
            saved.AddTask(new CCRMTask { DocumentId = "D1", FileName = "Gone.docx", FullFileName = Path.Combine(TrayPath, "t1", "Gone.docx") });
            saved.Write();

            Assert.Contains("Welcome to CCRM Tray Application ver. ", Log);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Alrania\CCRM.TrayApp"))
                Assert.Equal(Form.Handle.ToInt32(), (int)key.GetValue("Handle"));
            Assert.True(Pump(() => Log.Contains("File has been removed manually. Remove task: Gone.docx")));
        }

        [Fact]
        public void ProgramHandsOnItsLinksAndRunsTheTaskTimer()
        {
            string link = Document("Report.docx", "report v1");
            // The link is one quoted argument, so Main passes it whole to DoParseCommand.
            Process app = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CCRMTrayApp.exe") + "\" \"" + link + "\"") { UseShellExecute = false });
            try
            {
                // 30 seconds allows for the child program to start.
                Assert.True(Pump(() => File.Exists(Opened), 30));
                string folder = Directory.GetDirectories(TrayPath).Single();
                // Deleting the file and waiting for its folder to go shows that the child's task
                // timer ticks under Application.Run without a main form.
                File.Delete(Path.Combine(folder, "Report.docx"));
                Assert.True(Pump(() => !Directory.Exists(folder)));
                Assert.False(app.HasExited);
            }
            finally
            {
                // Kill stops the child, which is otherwise left running.
                app.Kill();
            }
        }

        [Fact]
        public void TasksWriteThenReadKeepEveryFieldAndFindByFileNameIgnoresCase()
        {
            Directory.CreateDirectory(TrayPath);
            // LastWriteTime carries 4567 ticks beyond the milliseconds, so the round trip must
            // keep full tick precision.
            CCRMTask task = new CCRMTask
            {
                TaskId = "t1", Command = "ccrm://open?documentId=D1&accessPackage=AP", DocumentId = "D1", DocumentStoreId = "S1",
                FileName = "Report.docx", Extension = ".docx", ReadOnly = true, OriginalChecksum = "c0ffee",
                FullFileName = Path.Combine(TrayPath, "t1", "Report.docx"), DocumentStoreStr = "{\"type\":\".docx\"}",
                LastWriteTime = new DateTime(2026, 5, 6, 7, 8, 9, 123).AddTicks(4567),
            };
            CCRMTasks tasks = new CCRMTasks();
            tasks.AddTask(task);
            tasks.Write();

            CCRMTasks read = new CCRMTasks();
            read.Read();
            // Upper-casing the path shows that FindByFileName ignores case; strict Equivalent
            // compares every field.
            Assert.Equivalent(task, read.FindByFileName(task.FullFileName.ToUpper()), strict: true);
            // The same file name in another task folder finds nothing.
            Assert.Null(read.FindByFileName(Path.Combine(TrayPath, "t2", "Report.docx")));
        }

        [Fact]
        public void PositiveListReadsTheShippedTypesIgnoringCase()
        {
            PositiveList list = new PositiveList();
            // Reads PositiveList.xml from the test's base directory.
            list.Read();
            Assert.True(list.IsOnPositiveList(".DocX"));
            Assert.True(list.IsOnPositiveList(".txt"));
            Assert.False(list.IsOnPositiveList(".pdf"));
            // ".docxx" fails because the whole extension must match, not just a prefix.
            Assert.False(list.IsOnPositiveList(".docxx"));
        }

        [Fact]
        public void SharedTasksWriteThenReadKeepTheTasks()
        {
            Shared.CCRMTasks tasks = new Shared.CCRMTasks { TrayPath = Root };
            tasks.AddTask(new Shared.CCRMTask { TaskId = "t1", Command = "c", DocumentId = "D1", DocumentStoreId = "S1", FileName = "a.docx", ReadOnly = true, OriginalChecksum = "x" });
            // The empty strings check that empty values come back as empty values.
            tasks.AddTask(new Shared.CCRMTask { TaskId = "t2", Command = "", DocumentId = "D2", DocumentStoreId = "", FileName = "", OriginalChecksum = "" });
            tasks.Write();

            Shared.CCRMTasks read = new Shared.CCRMTasks { TrayPath = Root };
            read.Read();
            Assert.Equivalent(tasks.AllTasks, read.AllTasks, strict: true);
            Assert.True(read.HasDocumentId("D2"));
            // HasDocumentId compares case exactly, unlike FindByFileName.
            Assert.False(read.HasDocumentId("d2"));
        }

        [Fact]
        public void LogShortensOnlyALongAccessPackage()
        {
            // 16 a's, 13 b's and "wxyz" make 33 characters; the log should keep the first 16 and
            // the last 4 around "...".
            Form.Log("Command recieved: ccrm://open?documentId=D1&accessPackage=" + new string('a', 16) + new string('b', 13) + "wxyz");
            // A 32-character package followed by another tag stays whole.
            Form.Log("Command recieved: ccrm://open?accessPackage=" + new string('c', 32) + "&documentId=D2");
            Assert.Contains("documentId=D1&accessPackage=aaaaaaaaaaaaaaaa...wxyz" + Environment.NewLine, Log);
            Assert.Contains("accessPackage=" + new string('c', 32) + "&documentId=D2", Log);
        }
    }
}
