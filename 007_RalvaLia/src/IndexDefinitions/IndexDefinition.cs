using System;
using System.Collections.Generic;
using System.IO;
using RalvaLia.Config;

namespace RalvaLia.IndexDefinitions
{
	/// <summary>
	/// An index the user defines over the symbols of a data set. Each is a file "&lt;name&gt;.txt" of
	/// "key=value" lines (DataSet, Symbols separated by commas) in the indexes folder.
	/// </summary>
	public partial class IndexDefinition
	{
		public IndexDefinition()
		{
			Name = DataSetName = "";
			Symbols = new List<string>();
		}

		public string Name { get; set; }
		public string DataSetName { get; set; }
		public List<string> Symbols { get; set; }

		public static List<IndexDefinition> Load(string folder)
		{
			List<IndexDefinition> list = new List<IndexDefinition>();
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, "*.txt"))
				{
					Dictionary<string, string> values = new Dictionary<string, string>();
					KeyValueFile.Read(file, values);
					string text;
					IndexDefinition index = new IndexDefinition();
					index.Name = SymbolFileNameConverter.FileNameToSymbol(Path.GetFileNameWithoutExtension(file));
					index.DataSetName = values.TryGetValue("DataSet", out text) ? text : "";
					if (values.TryGetValue("Symbols", out text))
						index.Symbols.AddRange(text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
					list.Add(index);
				}
			return list;
		}

		public void Save(string folder)
		{
			Directory.CreateDirectory(folder);
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["DataSet"] = DataSetName;
			values["Symbols"] = string.Join(",", Symbols);
			KeyValueFile.Write(Path.Combine(folder, FileName), values);
		}

		public void Delete(string folder)
		{
			File.Delete(Path.Combine(folder, FileName));
		}

		private string FileName
		{
			get { return SymbolFileNameConverter.SymbolToFileName(Name) + ".txt"; }
		}
	}
}
