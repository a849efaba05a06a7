using System;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The fundamental data providers the program finds beside it and the items each provides.
	/// </summary>
	public partial class FundamentalsForm : ListWindow
	{
		public FundamentalsForm()
			: base("Fundamentals", "Item", "Kind", "Description")
		{
			Instance = this;
			list.Columns[2].Width = 300;
			AssemblyLoader loader = new AssemblyLoader { BaseClass = "FundamentalDataProvider", Path = MainModule.Instance.AppPath };
			foreach (Type type in loader.Types)
			{
				FundamentalDataProvider provider = (FundamentalDataProvider)loader.CreateInstance(type);
				provider.Initialize(MainModule.Instance.DataSources);
				ListViewGroup group = new ListViewGroup(provider.FriendlyName);
				list.Groups.Add(group);
				foreach (string item in provider.SymbolSpecificItemsProvided)
					AddRow(provider, item, "Symbol", provider.ItemDescription(item)).Group = group;
				foreach (string item in provider.NonSymbolSpecificItemsProvided)
					AddRow(provider, item, "General", provider.ItemDescription(item)).Group = group;
			}
			statusText.Text = list.Groups.Count + " Providers";
			FormClosed += delegate { Instance = null; };
		}

		public static FundamentalsForm Instance { get; private set; }
	}
}
