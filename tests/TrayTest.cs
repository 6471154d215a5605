using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CCRMTrayApp;
using CrmApi;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CCRMTests
{
    /// <summary>
    /// Gives each test its own tray folder (XDG_DATA_HOME), a folder first on PATH for the programs
    /// that open documents, and the CRM API stand-in serving the documents the test makes.
    /// </summary>
    public abstract class TrayTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "ccrm-test-" + Guid.NewGuid().ToString("N"));
        private readonly string oldPath = Environment.GetEnvironmentVariable("PATH");
        private FormTrayApp form;
        private CrmApiServer api;

        protected TrayTest()
        {
            Directory.CreateDirectory(Docs);
            Directory.CreateDirectory(Bin);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("PATH", Bin + Path.PathSeparator + oldPath);
        }

        protected string Docs => Path.Combine(Root, "docs");
        protected string Bin => Path.Combine(Root, "bin");
        protected string Opened => Path.Combine(Root, "opened.txt");
        protected string TrayPath => Path.Combine(Root, "data", "Alrania", "CCRM Tray Extension");
        protected FormTrayApp Form => form ?? (form = new FormTrayApp());
        protected string Log => Form.Controls.OfType<TextBox>().Single().Text;

        protected CrmApiServer Api
        {
            get
            {
                if (api == null)
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    api = new CrmApiServer(Docs, port);
                    api.Start();
                }
                return api;
            }
        }

        /// <summary>
        /// A document the stand-in serves, and openers on PATH named like it (or like openerNames)
        /// that write the folder they run in to Opened. Returns the document's link.
        /// </summary>
        protected string Document(string name, string content, bool signFile = false, params string[] openerNames)
        {
            File.WriteAllText(Path.Combine(Docs, name), content);
            foreach (string opener in openerNames.DefaultIfEmpty(name))
                Executable(Path.Combine(Bin, opener), "pwd >> '" + Opened + "'");
            return Api.Link(Path.GetFileNameWithoutExtension(name), signFile);
        }

        protected static void Executable(string path, string script)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
        }

        protected List<CCRMTask> SavedTasks()
        {
            CCRMTasks tasks = new CCRMTasks();
            tasks.Read();
            return tasks.AllTasks;
        }

        /// <summary>
        /// Runs the form's message loop, and with it the task timer, until done or the time is up.
        /// </summary>
        protected static bool Pump(Func<bool> done, double seconds = 10)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        public void Dispose()
        {
            form?.Dispose();
            api?.Stop();
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Directory.Delete(Root, true);
        }
    }
}
