/*
 * Holds the file types that are opened for editing and tracked. Read loads them from
 * PositiveList.xml beside the program, one Extension element each under a PositiveList root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CCRMTrayApp
{
	public class PositiveList
	{
		private List<string> extensions = new List<string>();

		/// <summary>
		/// A missing file leaves the list empty.
		/// </summary>
		public void Read()
		{
			string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PositiveList.xml");
			if (File.Exists(configPath))
			{
				XmlDocument Xml = new XmlDocument();
				Xml.Load(configPath);

				foreach (XmlNode ExtensionNode in Xml.SelectNodes("/PositiveList/Extension"))
				{
					extensions.Add(ExtensionNode.InnerText.Trim());
				}
			}
		}

		public bool IsOnPositiveList(string extension)
		{
			return extension.HasAnyKeyword(extensions.ToArray());
		}
	}
}
