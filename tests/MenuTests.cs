/*
 * Tests the tray menu and sign links. Click finds a private ToolStripMenuItem field of FormTrayApp
 * by its exact name through reflection and calls PerformClick. A wrong name makes GetField return
 * null and then throws a NullReferenceException. The sign tests point the signature program's
 * registry key under HKLM at Bin, where a copy of OSDStarter records each file it receives in
 * received.txt.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CCRMTests
{
    public class MenuTests : TrayTest
    {
        private const string OsdKey = @"Software\Alrania\Online Signature Desktop";

        private void Click(string item)
        {
            ((ToolStripMenuItem)typeof(CCRMTrayApp.FormTrayApp).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form)).PerformClick();
        }

        [Fact]
        public void SignLinkHandsTheDocumentToTheSignatureProgram()
        {
            // OSDStarter.exe is expected beside the test assembly; the copy in Bin writes
            // received.txt into Bin because it uses its own folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OSDStarter.exe"), Path.Combine(Bin, "OSDStarter.exe"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OsdKey))
                key.SetValue("ProgDir", Bin);
            string received = Path.Combine(Bin, "received.txt");

            Form.DoParseCommand(Document("Contract.docx", "sign me", true));

            // Each line ends with a newline, so waiting for it avoids reading a line that is still
            // being written.
            Assert.True(Pump(() => File.Exists(received) && File.ReadAllText(received).EndsWith("\n")));
            string path = File.ReadAllText(received).Trim();
            // 7 is the byte length of "sign me", the size OSDStarter appends after the path.
            Assert.EndsWith(Path.DirectorySeparatorChar + "Contract.docx 7", path);
            // The file to sign goes under the system temp folder, not TrayPath, and no task is
            // kept for it.
            Assert.StartsWith(Path.GetTempPath(), path);
            Assert.Contains("Add file to OSD: Contract.docx", Log);
            Assert.Contains("Start process; file name: OSDStarter.exe, working directory: " + Bin, Log);
            Assert.Empty(SavedTasks());
            // Cuts off the " 7" size and deletes the temp folder that holds the copy, since it
            // lies outside Root.
            Directory.Delete(Path.GetDirectoryName(path.Substring(0, path.LastIndexOf(' '))), true);

            /* A name with a folder in it still lands in the new temp folder */
            Api.Changes["Contract"] = new JObject { ["name"] = "Contracts/Contract.docx" };
            // The same document, whose answers now carry the changed name.
            Form.DoParseCommand(Api.Link("Contract", true));
            Assert.True(Pump(() => File.ReadAllLines(received).Length == 2));
            path = File.ReadAllLines(received)[1];
            // The paths are equal only if the file sits in a folder directly under the temp
            // folder, so "Contracts/" was dropped.
            Assert.Equal(Path.Combine(Path.GetTempPath(), Path.GetFileName(Path.GetDirectoryName(path)), "Contract.docx 7"), path);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void SignLinkWithoutTheSignatureProgramIsIgnored()
        {
            // With false, no exception is thrown when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(OsdKey, false);

            Form.DoParseCommand(Document("Contract.docx", "sign me", true));

            Assert.Contains("Online Signature Desktop not found. Ignore file.", Log);
            Assert.DoesNotContain("Start process", Log);
        }

        [Fact]
        public void ShowOpensTheLogWindowAndClosingItHidesIt()
        {
            // The form starts hidden; closing it should hide it again, not dispose it.
            Assert.False(Form.Visible);
            Click("toolStripMenuShow");
            Assert.True(Pump(() => Form.Visible));

            Form.Close();
            Assert.True(Pump(() => !Form.Visible));
            Assert.False(Form.IsDisposed);
        }

        [Fact]
        public void LoginOpensTheLoginPageInTheBrowser()
        {
            // On Unix a doubled slash counts as one, so the login address, read as a path relative
            // to Root, names this script. With the current directory at Root, starting the address
            // runs the script, which creates visited.
            string browser = Path.Combine(Root, "https:", "login.crm.example"), visited = Path.Combine(Root, "visited");
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            Executable(browser, "touch '" + visited + "'");
            // The current directory is process-wide, so it is put back in finally for the tests
            // that follow.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Root;
            try
            {
                Click("toolStripMenuLogin");
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.True(Pump(() => File.Exists(visited)));
        }

        [Fact]
        public void ClearTasksEmptiesTheTrayFolder()
        {
            // Before any task the tray folder does not exist yet.
            Click("toolStripMenuClearTask");
            Assert.Contains("Directory does not exist.", Log);

            // Adds a task folder with a file and a tasks file; the click must remove all of them
            // while leaving TrayPath itself in place.
            Directory.CreateDirectory(Path.Combine(TrayPath, "t1"));
            File.WriteAllText(Path.Combine(TrayPath, "t1", "Report.docx"), "x");
            File.WriteAllText(Path.Combine(TrayPath, "tasks.xml"), "<Tasks/>");
            Click("toolStripMenuClearTask");

            Assert.Empty(Directory.GetFileSystemEntries(TrayPath));
            Assert.Contains("Clearing all tasks in temp folder (" + TrayPath + ")", Log);
        }
    }
}
