/*
 * Keeps an in-memory list of checked-out document tasks and saves it to, or loads it from,
 * tasks.xml in a per-user local application data folder. CCRMTask is a plain record. CCRMTasks
 * owns the list and offers add, remove and lookup methods. Write turns every task into one Task
 * element under a Tasks root. Read parses those elements back through small helpers, which fall
 * back to defaults when an element is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CCRMTrayApp
{
	public class CCRMTask
	{
		public string TaskId { get; set; }
		public string Command { get; set; }
		public string DocumentId { get; set; }
		public string DocumentStoreId { get; set; }
		public string FileName { get; set; }
		public string Extension { get; set; }
		public bool ReadOnly { get; set; }
		public string OriginalChecksum { get; set; }
		public string FullFileName { get; set; }
		public string DocumentStoreStr { get; set; }
		public DateTime LastWriteTime { get; set; }
		/// <summary>
		/// HasBeenLocked is neither written nor read, so after a reload it is always false.
		/// </summary>
		public bool HasBeenLocked { get; set; }
	}

	public class CCRMTasks
	{
		private List<CCRMTask> tasks { get; set; }
		public string TrayPath { get; set; }

		public CCRMTasks()
		{
			tasks = new List<CCRMTask>();
			TrayPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Alrania", "CCRM Tray Extension");

		}

		/// <summary>
		/// Returns the live list rather than a copy, so callers that change it change this
		/// collection directly.
		/// </summary>
		public List<CCRMTask> AllTasks
		{
			get
			{
				return tasks;
			}
		}


		public void AddTask(CCRMTask task)
		{
			tasks.Add(task);
		}

		public void RemoveTask(CCRMTask task)
		{
			tasks.Remove(task);
		}

		public void Clear()
		{
			tasks.Clear();
		}

		/// <summary>
		/// Uses ordinal, case-sensitive string equality and stops at the first match.
		/// </summary>
		public bool HasDocumentId(string documentId)
		{
			foreach (CCRMTask task in tasks)
			{
				if (task.DocumentId == documentId)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches against FullFileName, not FileName, and ignores case. Returns the first match,
		/// or null when nothing matches.
		/// </summary>
		public CCRMTask FindByFileName(string FileName)
		{

			foreach (CCRMTask task in tasks)
			{
				if (String.Compare(task.FullFileName, FileName, true) == 0)
				{
					return task;
				}
			}

			return null;
		}

		#region XML read/write

		/// <summary>
		/// Rewrites tasks.xml from scratch on every call. The output is tab-indented and has no XML
		/// declaration.
		/// </summary>
		public void Write()
		{
			XmlWriterSettings XmlSettings = new XmlWriterSettings();

			XmlSettings.Indent = true;
			XmlSettings.IndentChars = "\t";
			XmlSettings.CloseOutput = true;
			XmlSettings.OmitXmlDeclaration = true;

			string OutPath = Path.Combine(TrayPath, "tasks.xml");


			using (XmlWriter xml = XmlWriter.Create(OutPath, XmlSettings))
			{
				xml.WriteStartElement("Tasks");

				foreach (CCRMTask task in tasks)
				{
					xml.WriteStartElement("Task");

					xml.WriteElementString("TaskId", task.TaskId);
					xml.WriteElementString("Command", task.Command);
					xml.WriteElementString("DocumentId", task.DocumentId);
					xml.WriteElementString("DocumentStoreId", task.DocumentStoreId);
					xml.WriteElementString("FileName", task.FileName);
					xml.WriteElementString("ReadOnly", task.ReadOnly ? "true" : "false");
					xml.WriteElementString("OriginalChecksum", task.OriginalChecksum);
					xml.WriteElementString("FullFileName", task.FullFileName);
					xml.WriteElementString("Extension", task.Extension);
					xml.WriteElementString("DocumentStoreStr", task.DocumentStoreStr);
					// The element name LastTimeWrite differs from the property name. Read looks
					// for this same name, so renaming it here would make existing files load the
					// fallback date. The invariant round-trip format keeps the text parseable on any machine
					// and keeps the fractions of a second that the timer compares.
					xml.WriteElementString("LastTimeWrite", task.LastWriteTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));


					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.Flush();


			}
		}

		/// <summary>
		/// A missing child element yields Default, while an empty element yields an empty string.
		/// </summary>
		private string GetStr(XmlNode Node, string Name, string Default = "")
		{
			if (Node[Name] == null)
			{
				return Default;
			}
			else
			{
				return Node[Name].InnerText;
			}
		}

		/// <summary>
		/// Any exception, whether from a missing element or non-numeric text, returns Default.
		/// </summary>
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

		/// <summary>
		/// Only the text "true", in any letter case, counts as true. Any other text gives false.
		/// </summary>
		private bool GetBool(XmlNode node, string name, bool Default = false)
		{
			if (node[name] == null)
			{
				return Default;
			}
			else
			{
				return node[name].InnerText.ToLower() == "true";
			}


		}

		/// <summary>
		/// A missing element or unparsable text gives 1 January 2000 instead of throwing an
		/// exception.
		/// </summary>
		private DateTime GetDateTime(XmlNode Node, string Name)
		{
			try
			{

				return Convert.ToDateTime(Node[Name].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				return new DateTime(2000, 1, 1);
			}
		}
		/// <summary>
		/// Appends the loaded tasks to the current list rather than replacing it. When the file
		/// does not exist, the list is left unchanged.
		/// </summary>
		public void Read()
		{

			string configPath = Path.Combine(TrayPath, "tasks.xml");
			if (File.Exists(configPath))
			{
				XmlDocument Xml = new XmlDocument();
				Xml.Load(configPath);

				// Only Task elements that sit directly under a root Tasks element are read.
				foreach (XmlNode TaskNode in Xml.SelectNodes("/Tasks/Task"))
				{

					CCRMTask task = new CCRMTask();

					task.TaskId = GetStr(TaskNode, "TaskId");
					task.Command = GetStr(TaskNode, "Command");
					task.DocumentId = GetStr(TaskNode, "DocumentId");
					task.DocumentStoreId = GetStr(TaskNode, "DocumentStoreId");
					task.FileName = GetStr(TaskNode, "FileName");
					task.ReadOnly = GetBool(TaskNode, "ReadOnly");
					task.OriginalChecksum = GetStr(TaskNode, "OriginalChecksum");
					task.FullFileName = GetStr(TaskNode, "FullFileName");
					task.Extension = GetStr(TaskNode, "Extension");
					task.DocumentStoreStr = GetStr(TaskNode, "DocumentStoreStr");
					task.LastWriteTime = GetDateTime(TaskNode, "LastTimeWrite");


					AddTask(task);

				}
			}
		}
	}

	#endregion XML read/write



}
