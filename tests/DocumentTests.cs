/*
 * Feeds document links from CrmApiServer to the form's DoParseCommand and checks the results on
 * disk, in the saved tasks and in the log. Document writes the file into Docs and puts a shell
 * script on PATH that appends its working directory to Opened, so a line in Opened shows a file
 * was started. Pump runs the message loop, and with it the task timer, until a condition holds or
 * time runs out. Open is the common first step for a tracked .docx. SaveAndClose then locks,
 * rewrites and releases that file, as an editor saving it would.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CCRMTrayApp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CCRMTests
{
    public class DocumentTests : TrayTest
    {
        /// <summary>
        /// Expects exactly one saved task once the opener has run; Single throws if there are none
        /// or several.
        /// </summary>
        private CCRMTask Open(string name, string content)
        {
            Form.DoParseCommand(Document(name, content));
            Assert.True(Pump(() => File.Exists(Opened)));
            return SavedTasks().Single();
        }

        [Fact]
        public void EditableDocumentIsWrittenToTheTrayFolderOpenedAndTracked()
        {
            CCRMTask task = Open("Report.docx", "report v1");

            // The copy goes into a folder under TrayPath named by the task's own id.
            Assert.Equal(Path.Combine(TrayPath, task.TaskId, "Report.docx"), task.FullFileName);
            // The link carries "Report", yet the task is expected to keep the id upper-cased.
            Assert.Equal("REPORT", task.DocumentId);
            Assert.Equal("report v1", File.ReadAllText(task.FullFileName));
            // The opener printed its working directory with pwd, and that directory must be the
            // task folder.
            Assert.Equal(Path.GetDirectoryName(task.FullFileName), File.ReadAllText(Opened).Trim());
            Assert.Contains("File added to tasks: " + task.FullFileName, Log);
        }

        [Fact]
        public void SameLinkWhileTheTaskIsOpenDoesNothingMore()
        {
            Open("Report.docx", "report v1");
            // The same document under another casing of its id; the server finds files ignoring
            // case.
            Form.DoParseCommand(Api.Link("report", false));

            // One task, one folder and one opener run show that the second link added nothing.
            Assert.Single(SavedTasks());
            Assert.Single(Directory.GetDirectories(TrayPath));
            Assert.Single(File.ReadAllLines(Opened));
        }

        [Fact]
        public void UnlistedTypeIsOpenedAsAnUntrackedTempCopyUnderTheNextFreeName()
        {
            // Copies go to the shared system temp folder rather than under Root, where a fixed
            // name could already exist, so the name is made unique.
            string name = "Scan" + Guid.NewGuid().ToString("N");
            // Openers are made for both names, since the second copy is started under the "(1)"
            // name.
            string link = Document(name + ".pdf", "pdf v1", false, name + ".pdf", name + "(1).pdf");
            string first = Path.Combine(Path.GetTempPath(), name + ".pdf"), next = Path.Combine(Path.GetTempPath(), name + "(1).pdf");
            try
            {
                Form.DoParseCommand(link);
                Assert.Equal("pdf v1", File.ReadAllText(first));
                Assert.True(Pump(() => File.Exists(Opened)));

                // An exclusive lock on the first copy keeps it from being overwritten, so the
                // second parse must write name(1).pdf.
                using (new FileStream(first, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Form.DoParseCommand(link);
                Assert.Equal("pdf v1", File.ReadAllText(next));
                Assert.Contains("File has been written to temporary folder and opened, full file name: " + next, Log);
                Assert.True(Pump(() => File.ReadAllLines(Opened).Length == 2));
                // .pdf is not on the positive list, so neither copy becomes a task.
                Assert.Empty(SavedTasks());
            }
            finally
            {
                // These files lie outside Root, which Dispose removes, so they are deleted here.
                File.Delete(first);
                File.Delete(next);
            }
        }

        [Fact]
        public void UnlistedTypeThatCannotBeWrittenFailsInsteadOfRetrying()
        {
            string link = Document("Scan.pdf", "pdf v1");
            // The store's type becomes a MIME type instead of an extension such as ".pdf".
            Api.Changes["Scan"] = new JObject { ["type"] = "application/pdf" };
            Assert.NotNull(Form); /* made on this thread */
            Exception error = null;
            // A parse stuck retrying then fails the 10-second Join instead of hanging the run, and
            // a background thread keeps it from holding the process open; Record.Exception
            // captures what the parse throws.
            Thread parse = new Thread(() => error = Record.Exception(() => Form.DoParseCommand(link))) { IsBackground = true };
            parse.Start();

            Assert.True(parse.Join(10000));
            Assert.IsType<DirectoryNotFoundException>(error);
        }

        private CCRMTask SaveAndClose(Action beforeClose = null)
        {
            CCRMTask task = Open("Report.docx", "report v1");
            // The exclusive stream holds the file as an editor would: the timer runs for 2.5
            // seconds while the file is locked, then the content becomes "report v2", and
            // beforeClose runs before the lock is released.
            using (FileStream editor = new FileStream(task.FullFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Pump(() => false, 2.5);
                byte[] saved = Encoding.UTF8.GetBytes("report v2");
                editor.SetLength(0);
                editor.Write(saved, 0, saved.Length);
                beforeClose?.Invoke();
            }
            return task;
        }

        [Fact]
        public void DocumentSavedAndClosedIsUploadedAndItsTaskDropped()
        {
            CCRMTask task = SaveAndClose();

            // The task folder is gone once handling ends; the server's PUT wrote the upload over
            // the file in Docs.
            Assert.True(Pump(() => !Directory.Exists(Path.GetDirectoryName(task.FullFileName))));
            Assert.Equal("report v2", File.ReadAllText(Path.Combine(Docs, "Report.docx")));
            Assert.Empty(SavedTasks());
            Assert.Contains("File uploaded: Report.docx", Log);
        }

        [Fact]
        public void FailedUploadKeepsTheTaskAndItsEditsAndTheTimerGoesOn()
        {
            // Stopping the server before the file is released makes every upload attempt fail.
            CCRMTask task = SaveAndClose(() => Api.Stop());

            // Splitting on the message gives more than two parts only if it was logged at least
            // twice; two failures give three parts, which shows the timer tried again.
            Assert.True(Pump(() => Log.Split(new[] { "Error while handling task: Report.docx, Upload failed: " }, StringSplitOptions.None).Length > 2));
            Assert.Equal("report v2", File.ReadAllText(task.FullFileName));
            Assert.Single(SavedTasks());
            Assert.DoesNotContain("File uploaded", Log);
        }

        [Fact]
        public void DocumentClosedUnchangedIsDroppedWithoutUpload()
        {
            CCRMTask task = Open("Report.docx", "report v1");
            // The file is locked and released without writing, so its content still matches what
            // was downloaded.
            using (new FileStream(task.FullFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Pump(() => false, 2.5);

            Assert.True(Pump(() => !Directory.Exists(Path.GetDirectoryName(task.FullFileName))));
            Assert.Empty(SavedTasks());
            Assert.Contains("Remove task: Report.docx", Log);
            Assert.DoesNotContain("File uploaded", Log);
        }

        [Fact]
        public void DocumentDeletedByTheUserDropsItsTaskAndFolder()
        {
            CCRMTask task = Open("Report.docx", "report v1");
            // The file is deleted while no one holds it, as a user removing it would.
            File.Delete(task.FullFileName);

            Assert.True(Pump(() => !Directory.Exists(Path.GetDirectoryName(task.FullFileName))));
            Assert.Empty(SavedTasks());
            Assert.Contains("File has been removed manually. Remove task: Report.docx", Log);
        }
    }
}
