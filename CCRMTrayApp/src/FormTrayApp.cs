/*
 * Runs as a hidden tray window that takes commands from another window through WM_COPYDATA,
 * downloads the named document over a REST API, writes it to disk and opens it. Files whose
 * extension is on PositiveList get a task in CCRMTasks and a folder of their own; a one-second
 * timer then watches each task file for becoming locked and for write-time changes, uploads new
 * content, and removes the task and queues its folder for deletion once the file is unlocked
 * again. Other extensions are written to the user temp folder without tracking, and signing
 * requests go to an external starter program. The window handle is stored in the registry so a
 * sender can look it up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using RestSharp;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Web;
using System.Threading;
using System.Drawing;
using System.Collections.Specialized;
using Microsoft.Win32;

namespace CCRMTrayApp
{
    public class FormTrayApp : Form
    {
        /// <summary>
        /// Taken around each CCRMTasks change together with the following Write call, so the saved
        /// list reflects the change just made.
        /// </summary>
        private static object lockAddTask = new object();
        private static object lockFileChanged = new object();
        private CCRMTasks CCRMTasks = new CCRMTasks();
        private PositiveList PositiveList = new PositiveList();
        /// <summary>
        /// Log trims the text box back to this many lines once it grows past it.
        /// </summary>
        private int maxLogLines = 5000;
        /// <summary>
        /// While a file stays locked, a changed write time must be more than this many seconds old
        /// before it is uploaded; a save at 10:00:00 is uploaded on the first tick after 10:00:30.
        /// </summary>
        private int SecondsBeforeSave = 30;
        /// <summary>
        /// Folders of finished tasks waiting to be deleted; an entry stays here and is retried
        /// every tick until the folder is really gone.
        /// </summary>
        private List<string> DeleteDirectories = new List<string>();

        private IContainer components;
        private TextBox logTextBox;
        private System.Windows.Forms.Timer timerHandleTasks;
        private NotifyIcon notifyIconTrayApp;
        private ContextMenuStrip contextMenuTrayPopup;
        private ToolStripMenuItem toolStripMenuShow;
        private ToolStripMenuItem toolStripMenuLogin;
        private ToolStripMenuItem toolStripMenuExit;
        private ToolStripMenuItem toolStripMenuClearTask;

        /// <summary>
        /// Reads and writes values under one fixed HKCU key, creating the key when missing; both
        /// methods swallow every exception.
        /// </summary>
        public class RegistryHelper
        {
            public static void Write(string Name, object Value)
            {
                try
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Alrania\CCRM.TrayApp", true);
                    if (key == null)
                    {
                        /* Assume it hasn't been created so do so now */
                        key = Registry.CurrentUser.CreateSubKey(@"Software\Alrania\CCRM.TrayApp");
                    }
                    using (key) key.SetValue(Name, Value);
                }
                catch
                {

                }
            }

            /// <summary>
            /// Returns 0 when the value is missing, is not an int, or any error occurs (casting a
            /// null value throws and is caught), and SendWMCopyMessage treats 0 as no target
            /// window.
            /// </summary>
            public static int ReadInt(string Name)
            {
                try
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Alrania\CCRM.TrayApp");
                    if (key == null)
                    {
                        /* Assume it hasn't been created so do so now */
                        key = Registry.CurrentUser.CreateSubKey(@"Software\Alrania\CCRM.TrayApp");
                    }
                    using (key) return (int)key.GetValue(Name);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Window-message constants and user32 imports, with window handles passed as 32-bit ints.
        /// </summary>
        public class Win32
        {
            public const Int32 WM_COPYDATA = 0x004A;
            public const Int32 WM_SYSCOMMAND = 0x0112;
            public const Int32 SC_CLOSE = 0xF060;
            [DllImport("User32.dll")]
            public static extern Int32 FindWindow(String lpClassName, String lpWindowName);
            [DllImport("user32.dll")]
            public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);
        }

        /// <summary>
        /// Layout handed over with WM_COPYDATA: cbData is the byte length of the buffer at lpData.
        /// </summary>
        struct COPYDATASTRUCT
        {
            public Int32 dwData;
            public Int32 cbData;
            public Int32 lpData;
        }

        /// <summary>
        /// SetVisibleCore forces the form invisible while this is false, so the window stays hidden
        /// in the tray even when the framework asks to show it, until ShowForm sets it.
        /// </summary>
        private bool allowShowDisplay = false;
        private int MainHandle = 0;
        private int LastHandle = 0;

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(allowShowDisplay ? value : allowShowDisplay);
        }

        public int VarPtr(object e)
        {
            GCHandle GCH = GCHandle.Alloc(e, GCHandleType.Pinned);
            int ret = GCH.AddrOfPinnedObject().ToInt32();
            GCH.Free();
            return ret;
        }

        /// <summary>
        /// Reads the target handle from the "Handle" value the constructor writes, copies Message
        /// into unmanaged UTF-16 memory and sends it with a synchronous SendMessage; the pinned
        /// struct and the buffer are freed only after SendMessage returns. Nothing is sent when the
        /// handle reads as 0.
        /// </summary>
        public void SendWMCopyMessage(string Message)
        {
            MainHandle = RegistryHelper.ReadInt("Handle");

            if (LastHandle != MainHandle) LastHandle = MainHandle;

            if (MainHandle != 0)
            {
                COPYDATASTRUCT cds;
                cds.dwData = 0;
                cds.lpData = (Int32)Marshal.StringToHGlobalUni(Message);
                // Byte count is two per UTF-16 char with no terminator, so "abc" gives 6; WndProc
                // decodes exactly this many bytes.
                cds.cbData = Message.Length * 2;

                GCHandle pinnedCds = GCHandle.Alloc(cds, GCHandleType.Pinned);
                Win32.SendMessage(MainHandle, Win32.WM_COPYDATA, (Int32)this.Handle, pinnedCds.AddrOfPinnedObject().ToInt32());
                pinnedCds.Free();
                Marshal.FreeHGlobal((IntPtr)cds.lpData);

            }
        }

        /// <summary>
        /// WM_COPYDATA data is only valid while the message is being handled, so the bytes are
        /// copied out at once and parsing is deferred with BeginInvoke; the sender's SendMessage
        /// then returns before any download starts.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case Win32.WM_COPYDATA:
                    COPYDATASTRUCT cds = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
                    Byte[] data = new Byte[cds.cbData];
                    Marshal.Copy((IntPtr)cds.lpData, data, 0, cds.cbData);
                    string strData = Encoding.Unicode.GetString(data);
                    this.BeginInvoke(new MethodInvoker(() => DoParseCommand(strData)));
                    break;

                case Win32.SC_CLOSE:
                    Application.Exit();
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Writing Handle creates the window handle and publishes it in the registry; Read restores
        /// tasks saved by an earlier run so the timer keeps watching their files.
        /// </summary>
        public FormTrayApp()
        {
            InitializeComponent();

            var info = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);

            Log("Welcome to CCRM Tray Application ver. " + info.FileVersion);

            RegistryHelper.Write("Handle", Handle.ToInt32());

            CCRMTasks.Read();
            PositiveList.Read();
        }

        /// <summary>
        /// Shortens an accessPackage tag longer than 32 chars to its first 16 chars, "..." and its
        /// last 4, so a 100-char value is logged as 23 chars.
        /// </summary>
        public void Log(string message)
        {
            string accessPackage = message.GetTag("accessPackage");
            if (!string.IsNullOrEmpty(accessPackage) && accessPackage.Length > 32)
            {
                message = message.SetTag("accessPackage", accessPackage.Substring(0, 16) + "..." + accessPackage.Substring(accessPackage.Length - 4));
            }
            logTextBox.AppendText(DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HH':'mm'.'ss") + ": " + message + Environment.NewLine);
            // When the box exceeds maxLogLines, everything before line (Lines.Length -
            // maxLogLines) is selected and deleted; with 5003 lines and a limit of 5000 the first
            // 3 lines go.
            if (logTextBox.Lines.Length > maxLogLines)
            {
                logTextBox.Select(0, logTextBox.GetFirstCharIndexFromLine(logTextBox.Lines.Length - maxLogLines));
                logTextBox.SelectedText = "";
            }
        }

        public void FileRenamed(string FullFileName, string NewFullFileName)
        {
            Log("File renamed from: " + FullFileName + " to: " + NewFullFileName);
        }

        /// <summary>
        /// MD5 of the bytes as lowercase hex, always 32 chars; used for the task's
        /// OriginalChecksum.
        /// </summary>
        private string getCheckSum(byte[] bytes)
        {
            var md5 = MD5.Create();
            byte[] checkSum = md5.ComputeHash(bytes);
            return string.Concat(checkSum.Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// Starts the file by its bare name with its folder as working directory, the same way
        /// DoParseCommand opens tracked files inline.
        /// </summary>
        private void OS_OpenFile(string DirectoryName, string FileName)
        {
            Process process = new Process();
            process.StartInfo.WorkingDirectory = DirectoryName;
            process.StartInfo.FileName = FileName;
            process.Start();
        }

        /// <summary>
        /// Expects a command with a '?' followed by a query string holding documentId and a
        /// base64url-encoded JSON accessPackage (BaseUrl, access_token, sign_file). Nothing is
        /// checked, so a command without '?' or without these keys throws. It fetches document
        /// metadata, then the document store holding the base64 content and type, and routes the
        /// file to signing, tracked editing or an untracked temp copy.
        /// </summary>
        public void DoParseCommand(string command)
        {
            Log("Command recieved: " + command);
            NameValueCollection queryString = HttpUtility.ParseQueryString(command.Split('?')[1]);

            // Uppercased so the duplicate check and the API paths do not depend on the case the
            // sender used.
            string documentId = queryString["documentId"].ToUpper();
            if (CCRMTasks.HasDocumentId(documentId)) return;  /* User double clicked on open, so do not re-open the file */
            AccessPackage accessPackage = JsonConvert.DeserializeObject<AccessPackage>(Base64UrlEncoder.Decode(queryString["accessPackage"]));

            bool signFile = accessPackage.sign_file ?? false;

            IRestClient client = new RestClient(accessPackage.BaseUrl);

            var request = new RestRequest("api/documents/" + documentId);
            request.AddHeader("Authorization", "Bearer " + accessPackage.access_token);
            // Both GETs use the same bearer token; the store id comes from the document's
            // documentStore field.
            dynamic documentObj = JsonConvert.DeserializeObject(client.ExecuteGet(request).Content);
            string documentStoreId = (string)documentObj.documentStore;
            documentStoreId = documentStoreId.ToUpper();

            request = new RestRequest("api/documentstores/" + documentStoreId);
            request.AddHeader("Authorization", "Bearer " + accessPackage.access_token);
            dynamic documentStoreObj = JsonConvert.DeserializeObject(client.ExecuteGet(request).Content);

            // Only the base name is kept, since the extension comes from the store's type; invalid
            // file-name chars become '_', so "Offer*v2.pdf" gives "Offer_v2".
            string FileName = Path.GetFileNameWithoutExtension((string)documentObj.name);

            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
            {
                FileName = FileName.Replace(invalidChar, '_');
            }

            byte[] fileData = Convert.FromBase64String((string)documentStoreObj.fileData);
            // Content is cleared so DocumentStoreStr keeps only the metadata; SaveFile puts fresh
            // content back before uploading.
            documentStoreObj.fileData = "";

            // Signing requests use the original document name and create no task.
            if (signFile)
            {
                addToOSD((string)documentObj.name, (string)documentStoreObj.type, fileData);
            }
            else
            {

                // Trailing dots are trimmed and the type gets exactly one leading dot, so
                // "Report." with "docx" or ".docx" both give "Report.docx" rather than
                // "Report..docx".
                FileName = FileName.TrimEnd('.');
                string _extension = (string)documentStoreObj.type;
                _extension = "." + _extension.TrimStart('.');

                if (PositiveList.IsOnPositiveList(_extension))
                {
                    FileName = FileName + _extension;

                    CCRMTask task = new CCRMTask
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        Command = command,
                        DocumentId = documentId,
                        DocumentStoreId = documentStoreId,
                        FileName = FileName,
                        ReadOnly = false,
                        OriginalChecksum = getCheckSum(fileData),
                        DocumentStoreStr = JsonConvert.SerializeObject(documentStoreObj),
                        Extension = _extension,
                        HasBeenLocked = false,
                    };

                    // Each task gets a folder named by its TaskId under TrayPath, so two documents
                    // with the same name never collide.
                    string Directory = Path.Combine(CCRMTasks.TrayPath, task.TaskId);
                    System.IO.Directory.CreateDirectory(Directory);

                    string fullFileName = Path.Combine(Directory, FileName);
                    task.FullFileName = fullFileName;
                    File.WriteAllBytes(fullFileName, fileData);

                    Process process = new Process();
                    process.StartInfo.WorkingDirectory = Directory;
                    process.StartInfo.FileName = FileName;
                    process.Start();

                    // Recorded after the file is written and started; the timer compares against
                    // this value to spot a save.
                    task.LastWriteTime = System.IO.File.GetLastWriteTime(fullFileName);

                    lock (lockAddTask)
                    {
                        CCRMTasks.AddTask(task);
                        CCRMTasks.Write();
                    }

                    Log("File added to tasks: " + task.FullFileName);
                }
                else
                {

                    // Untracked copy: tries "Name.ext", then "Name(1).ext", "Name(2).ext" and so
                    // on, but only while the write fails and that file already exists; a file that
                    // exists and can be written is overwritten, and other failures propagate.
                    string userTempDirPath = Path.GetTempPath();
                    int n = 1;
                    string _fileName = FileName;
                    string temp_fullFileName;
                    while (true)
                    {
                        temp_fullFileName = Path.Combine(userTempDirPath, _fileName) + _extension;
                        try
                        {
                            File.WriteAllBytes(temp_fullFileName, fileData);
                            break;
                        }
                        catch when (File.Exists(temp_fullFileName))
                        {
                            _fileName = FileName + string.Format("({0})", n++);
                            continue;
                        }
                    }

                    FileName = _fileName + _extension;
                    OS_OpenFile(userTempDirPath, FileName);
                    Log("File has been written to temporary folder and opened, full file name: " + temp_fullFileName);
                }

            }
        }

        /// <summary>
        /// GUID-named folder in the user temp folder, created before returning its full path.
        /// </summary>
        public string CreateUniqueTempDirectory()
        {
            var uniqueTempDir = Path.GetFullPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Directory.CreateDirectory(uniqueTempDir);
            return uniqueTempDir;
        }

        /// <summary>
        /// Reads the program folder from the ProgDir value of an HKLM key; if the key or value is
        /// missing the file is only logged and dropped. Otherwise the bytes go into a fresh temp
        /// folder under the file's own name and the starter executable is run from that program
        /// folder.
        /// </summary>
        private void addToOSD(string Filename, string Type, byte[] FileData)
        {
            Log("Add file to OSD: " + Filename);
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Alrania\Online Signature Desktop");
            if (rk == null || rk.GetValue("ProgDir") == null)
            {
                Log("Online Signature Desktop not found. Ignore file.");
                rk?.Close();
                return;
            }

            string TempFolder = CreateUniqueTempDirectory();
            // GetFileName drops any folder part of the name; the original extension is kept here,
            // unlike the tracked path.
            string FullFileName = Path.Combine(TempFolder, Path.GetFileName(Filename));
            File.WriteAllBytes(FullFileName, FileData);

            Log("Copy file to: " + FullFileName);
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "OSDStarter.exe";
            processStartInfo.WorkingDirectory = (string)rk.GetValue("ProgDir");
            rk.Close();

            // Quoted so a path containing spaces reaches the program as one argument.
            processStartInfo.Arguments = "\"" + FullFileName + "\"";
            Log("Start process; file name: " + processStartInfo.FileName + ", working directory: " + processStartInfo.WorkingDirectory + ", arguments: " + processStartInfo.Arguments + " ");
            Process.Start(processStartInfo);
        }
        /// <summary>
        /// Any exception on opening for read counts as locked, including a missing file or denied
        /// access; an editor that holds the file exclusively makes the open fail.
        /// </summary>
        private bool IsFileLocked(string FileName)
        {
            try
            {
                FileStream stream = File.OpenRead(FileName);
                stream.Close();
                stream.Dispose();
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Random name with the given extension in the temp folder; FileMode.CreateNew fails when
        /// the name exists, so a returned name is reserved as an empty file. After 100 IOExceptions
        /// it gives up; other exception types propagate at once.
        /// </summary>
        public string GetTempFileName(string extension)
        {
            int attempt = 0;
            while (true)
            {
                string fileName = Path.GetRandomFileName();
                fileName = Path.ChangeExtension(fileName, extension);
                fileName = Path.Combine(Path.GetTempPath(), fileName);

                try
                {
                    using (new FileStream(fileName, FileMode.CreateNew)) { }
                    return fileName;
                }
                catch (IOException ex)
                {
                    if (++attempt == 100)
                        throw new IOException("No unique temporary file name is available.", ex);
                }
            }
        }

        /// <summary>
        /// Reads the current bytes from a temp copy of the task file, puts them as base64 into the
        /// stored store JSON and PUTs it with the token from the command saved when the document
        /// was opened. A failed response throws, so the caller's catch logs it and the task stays
        /// for a retry on the next tick.
        /// </summary>
        private void SaveFile(CCRMTask task)
        {
            string tempFileName = GetTempFileName(task.Extension);
            File.Copy(task.FullFileName, tempFileName, true);
            byte[] fileData = File.ReadAllBytes(tempFileName);          
            File.Delete(tempFileName);

            dynamic documentStoreObj = JsonConvert.DeserializeObject(task.DocumentStoreStr);
            documentStoreObj.fileData = Convert.ToBase64String(fileData);

            NameValueCollection queryString = HttpUtility.ParseQueryString(task.Command.Split('?')[1]);
            AccessPackage accessPackage = JsonConvert.DeserializeObject<AccessPackage>(Base64UrlEncoder.Decode(queryString["accessPackage"]));

            IRestClient client = new RestClient(accessPackage.BaseUrl);
            var request = new RestRequest("api/documentstores/", Method.Put);
            request.AddHeader("Authorization", "Bearer " + accessPackage.access_token);
            string jsonBody = JsonConvert.SerializeObject(documentStoreObj);
            request.AddJsonBody(jsonBody);
            var response = client.Execute(request);
            documentStoreObj.fileData = "";
            if (!response.IsSuccessful) throw new Exception("Upload failed: " + (response.ErrorMessage ?? response.StatusCode.ToString()));
            Log("File uploaded: " + task.FileName);
        }

        /// <summary>
        /// The timer is stopped for the whole pass and restarted at the end. Queued folders are
        /// deleted first, then each task moves through its states: file missing drops the task; not
        /// yet locked waits for the editor to lock it; locked and now unlocked means closed, so it
        /// uploads if the write time changed and drops the task; still locked with a changed write
        /// time uploads once that write is older than SecondsBeforeSave.
        /// </summary>
        private void timerHandleTasks_Tick(object sender, EventArgs e)
        {
            timerHandleTasks.Enabled = false;

            // Walked backwards so RemoveAt does not shift entries not yet visited; an entry is
            // removed only when the folder is confirmed gone or already missing.
            for (int i = DeleteDirectories.Count - 1; i >= 0; i--)
            {
                string Directory = DeleteDirectories[i];
                if (System.IO.Directory.Exists(Directory))
                {
                    try
                    {
                        System.IO.Directory.Delete(Directory, true);
                        if (!System.IO.Directory.Exists(Directory))
                        {
                            Log("Directory and files deleted: " + Directory);
                            DeleteDirectories.RemoveAt(i);
                        }
                    }
                    catch
                    {

                    }
                }
                else DeleteDirectories.RemoveAt(i);
            }


            for (int i = CCRMTasks.AllTasks.Count - 1; i >= 0; i--)
            {
                CCRMTask task = CCRMTasks.AllTasks[i];

                try
                {
                    // A deleted task file ends the task without an upload.
                    if (!File.Exists(task.FullFileName))
                    {
                        /* File not exists, remove from list */
                        string Directory = Path.GetDirectoryName(task.FullFileName);
                        Log("File has been removed manually. Remove task: " + task.FileName + " Add Directory for delete: " + Directory);
                        DeleteDirectories.Add(Directory);
                        lock (lockAddTask)
                        {
                            CCRMTasks.RemoveTask(task);
                            CCRMTasks.Write();
                        }
                    }
                    else
                    {
                        bool locked = IsFileLocked(task.FullFileName);
                        // HasBeenLocked is saved with the list so a restart keeps the state; a
                        // file that is never locked keeps its task until the file is deleted.
                        if (!task.HasBeenLocked)
                        {
                            /*Has not been locked yet, so check if it has become locked*/
                            if (locked)
                            {
                                lock (lockAddTask)
                                {
                                    task.HasBeenLocked = true;
                                    CCRMTasks.Write();
                                }
                            }
                        }
                        else
                        {
                            DateTime LastWriteTime = System.IO.File.GetLastWriteTime(task.FullFileName);

                            bool writeTimeChanged = task.LastWriteTime != LastWriteTime;

                            // Unlocked after having been locked is taken as the editor closing the
                            // file; the task is dropped after the upload, or directly when the
                            // write time did not change.
                            if (!locked)
                            {
                                /* We have been locked and file is not locked anymore*/
                                if (writeTimeChanged)
                                {
                                    /* It was the close event, so now save file */
                                    SaveFile(task);

                                }
                                string Directory = Path.GetDirectoryName(task.FullFileName);
                                Log("Remove task: " + task.FileName + " Add Directory for delete: " + Directory);
                                DeleteDirectories.Add(Directory);
                                lock (lockAddTask)
                                {
                                    CCRMTasks.RemoveTask(task);
                                    CCRMTasks.Write();
                                }
                            }
                            else if (writeTimeChanged)
                            {
                                /* We are locked, but the file is saved, so wait some seconds before updating*/
                                if ((DateTime.Now - LastWriteTime).TotalSeconds > SecondsBeforeSave)
                                {
                                    SaveFile(task);
                                    /* It was not the close event, so save it and update task with new save time */
                                    lock (lockAddTask)
                                    {
                                        task.LastWriteTime = LastWriteTime;
                                        CCRMTasks.Write();
                                    }
                                }
                            }
                        }


                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged per task and leave the task unchanged, so the remaining
                    // tasks are still handled and this one is retried next tick.
                    Log("Error while handling task: " + task.FileName + ", " + ex.Message);
                }
            }
            timerHandleTasks.Enabled = true;
        }

        /// <summary>
        /// A user close only hides the window to the tray; other close reasons close the form.
        /// </summary>
        private void FormTrayApp_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                HideForm();
                e.Cancel = true;
            }
        }

        private void toolStripMenuLogin_Click(object sender, EventArgs e)
        {
            Process.Start("https://login.crm.example");
        }

        private void toolStripMenuShow_Click(object sender, EventArgs e)
        {
            ShowForm();
        }

        private void toolStripMenuExit_Click(object sender, EventArgs e)
        {
            // The tray icon is hidden before Environment.Exit ends the process.
            notifyIconTrayApp.Visible = false;
            Environment.Exit(0);
        }

        /// <summary>
        /// The tray icon is visible only while the form is hidden, and allowShowDisplay lets
        /// SetVisibleCore follow Hide and Show.
        /// </summary>
        private void HideForm()
        {
            notifyIconTrayApp.Visible = true;
            allowShowDisplay = false;
            Hide();
        }

        private void ShowForm()
        {
            notifyIconTrayApp.Visible = false;
            allowShowDisplay = true;
            Show();
        }

        /// <summary>
        /// Deletes every file and subfolder under the fixed LocalApplicationData folder, stopping
        /// at the first failure. The task list is not changed here; the timer's missing-file check
        /// drops tasks whose files have disappeared.
        /// </summary>
        private void toolStripMenuClearTask_Click(object sender, EventArgs e)
        {
            string TempDir = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Alrania", "CCRM Tray Extension");
            if (System.IO.Directory.Exists(TempDir))
            {
                try
                {
                    foreach (string fileName in System.IO.Directory.GetFiles(TempDir))  /* get all Files first */
                    {
                        System.IO.File.Delete(fileName);  /* Then Files */
                    }
                    foreach (string directoryPath in System.IO.Directory.GetDirectories(TempDir))  /* Then get Directories */
                    {
                        System.IO.Directory.Delete(directoryPath, true);  /* Finally Directories */
                    }
                    this.Log("Clearing all tasks in temp folder (" + TempDir + ")");
                }
                catch (Exception ex)
                {
                    Log("Error while deleting: " + ex.Message);
                }
            }
            else
            {
                Log("Directory does not exist.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout for the log box, the tray icon and its menu (Login, Show, Clear tasks, Exit); the
        /// 1000 ms timer and the tray icon are both enabled from the start.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTrayApp));
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.timerHandleTasks = new System.Windows.Forms.Timer(this.components);
            this.notifyIconTrayApp = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuTrayPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuLogin = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuShow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuClearTask = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuTrayPopup.SuspendLayout();
            this.SuspendLayout();
            // 
            // logTextBox
            // 
            this.logTextBox.AcceptsReturn = true;
            this.logTextBox.AcceptsTab = true;
            this.logTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.logTextBox.Location = new System.Drawing.Point(11, 11);
            this.logTextBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logTextBox.Size = new System.Drawing.Size(815, 527);
            this.logTextBox.TabIndex = 2;
            // 
            // timerHandleTasks
            // 
            this.timerHandleTasks.Enabled = true;
            this.timerHandleTasks.Interval = 1000;
            this.timerHandleTasks.Tick += new System.EventHandler(this.timerHandleTasks_Tick);
            // 
            // notifyIconTrayApp
            // 
            this.notifyIconTrayApp.ContextMenuStrip = this.contextMenuTrayPopup;
            this.notifyIconTrayApp.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconTrayApp.Icon")));
            this.notifyIconTrayApp.Text = "ChannelCRM Doc Controller";
            this.notifyIconTrayApp.Visible = true;
            // 
            // contextMenuTrayPopup
            // 
            this.contextMenuTrayPopup.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuTrayPopup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuLogin,
            this.toolStripMenuShow,
            this.toolStripMenuClearTask,
            this.toolStripMenuExit});
            this.contextMenuTrayPopup.Name = "contextMenuStrip1";
            this.contextMenuTrayPopup.Size = new System.Drawing.Size(181, 114);
            // 
            // toolStripMenuLogin
            // 
            this.toolStripMenuLogin.Name = "toolStripMenuLogin";
            this.toolStripMenuLogin.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuLogin.Text = "Login";
            this.toolStripMenuLogin.Click += new System.EventHandler(this.toolStripMenuLogin_Click);
            // 
            // toolStripMenuShow
            // 
            this.toolStripMenuShow.Name = "toolStripMenuShow";
            this.toolStripMenuShow.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuShow.Text = "Show";
            this.toolStripMenuShow.Click += new System.EventHandler(this.toolStripMenuShow_Click);
            // 
            // toolStripMenuExit
            // 
            this.toolStripMenuExit.Name = "toolStripMenuExit";
            this.toolStripMenuExit.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuExit.Text = "Exit";
            this.toolStripMenuExit.Click += new System.EventHandler(this.toolStripMenuExit_Click);
            // 
            // toolStripMenuClearTask
            // 
            this.toolStripMenuClearTask.Name = "toolStripMenuClearTask";
            this.toolStripMenuClearTask.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuClearTask.Text = "Clear tasks";
            this.toolStripMenuClearTask.Click += new System.EventHandler(this.toolStripMenuClearTask_Click);
            // 
            // FormTrayApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(837, 549);
            this.Controls.Add(this.logTextBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormTrayApp";
            this.Text = "ChannelCRM Doc Controller";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormTrayApp_FormClosing);
            this.contextMenuTrayPopup.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
