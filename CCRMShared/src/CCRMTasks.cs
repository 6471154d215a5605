/*
 * Holds an in-memory list of CCRMTask objects and saves or loads it as tasks.xml inside the
 * TrayPath folder. Write replaces that file with a Tasks root holding one Task element per entry.
 * Read appends the Task elements it finds to the current list without clearing it, so calling Read
 * twice, or after AddTask, duplicates entries unless Clear runs first. TrayPath may be changed
 * before either call; neither call creates the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CCRMShared
{
    public class CCRMTasks
    {
        private List<CCRMTask> tasks { get; set; }

        public string TrayPath { get; set; }

        public CCRMTasks()
        {
            tasks = new List<CCRMTask>();
            // Per-user folder, so each Windows user keeps a separate task file.
            TrayPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belranor365", "CCRM Tray Extension");
        }

        /// <summary>
        /// Returns the live list itself, so changes made through it change what Write saves.
        /// </summary>
        public List<CCRMTask> AllTasks { get { return tasks; } }

        public void AddTask(CCRMTask task)
        {
            tasks.Add(task);
        }
        public void RemoveTask(CCRMTask task)
        {
            // CCRMTask does not override Equals, so only the same instance is removed; a different
            // object with equal values stays.
            tasks.Remove(task);
        }

        public void Clear()
        {
            tasks.Clear();
        }

        public bool HasDocumentId(string documentId)
        {
            // Case-sensitive match; tasks loaded by Read carry "" rather than null for missing
            // elements.
            foreach (CCRMTask task in tasks)
                if (task.DocumentId == documentId)
                    return true;

            return false;
        }

        public void Write()
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "\t";
            xmlWriterSettings.CloseOutput = true;
            xmlWriterSettings.OmitXmlDeclaration = true;
            // Overwrites any existing tasks.xml and throws if the TrayPath folder does not exist.
            using (XmlWriter xmlWriter = XmlWriter.Create(Path.Combine(TrayPath, "tasks.xml"), xmlWriterSettings))
            {
                xmlWriter.WriteStartElement("Tasks");

                foreach (CCRMTask task in tasks)
                {
                    xmlWriter.WriteStartElement("Task");
                    // A null property is written as an empty element, which Read turns into "", so
                    // null never round-trips.
                    xmlWriter.WriteElementString("TaskId", task.TaskId);
                    xmlWriter.WriteElementString("Command", task.Command);
                    xmlWriter.WriteElementString("DocumentId", task.DocumentId);
                    xmlWriter.WriteElementString("DocumentStoreId", task.DocumentStoreId);
                    xmlWriter.WriteElementString("FileName", task.FileName);
                    // Written in lower case to match the comparison in GetBool.
                    xmlWriter.WriteElementString("ReadOnly", task.ReadOnly ? "true" : "false");
                    xmlWriter.WriteElementString("OriginalChecksum", task.OriginalChecksum);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
            }
        }

        private string GetStr(XmlNode Node, string Name, string Default = "")
        {
            // The indexer finds the first child element with that name, so a missing element gives
            // Default rather than throwing.
            if (Node[Name] == null)
                return Default;
            else
                return Node[Name].InnerText;
        }
        private int GetInt(XmlNode Node, string Name, int Default = 0)
        {
            try
            {
                return Convert.ToInt32(Node[Name].InnerText);
            }
            catch
            {
                return Default;
            }
        }
        private bool GetBool(System.Xml.XmlNode node, string name, bool Default = false)
        {
            if (node[name] == null)
                return Default;
            else
                return node[name].InnerText.ToLower() == "true";
        }
        public void Read()
        {
            string FilePath = Path.Combine(TrayPath, "tasks.xml");

            // A missing file leaves the list unchanged and raises no error.
            if (File.Exists(FilePath))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(FilePath);

                // The absolute path needs a root named Tasks; any other root yields no tasks.
                XmlNodeList nodes = xmlDocument.SelectNodes("/Tasks/Task");
                foreach (XmlNode node in nodes)
                {
                    CCRMTask task = new CCRMTask();
                    task.TaskId = GetStr(node, "TaskId", "");
                    task.Command = GetStr(node, "Command", "");
                    task.DocumentId = GetStr(node, "DocumentId", "");
                    task.DocumentStoreId = GetStr(node, "DocumentStoreId", "");
                    task.FileName = GetStr(node, "FileName", "");
                    task.ReadOnly = GetBool(node, "ReadOnly", false);
                    task.OriginalChecksum = GetStr(node, "OriginalChecksum", "");
                    AddTask(task);
                }
            }
        }
    }
}
