/*
 * Writes an in-memory Project back to its MSBuild project file. Save loads a fresh copy of the
 * file, and UpdateProject compares the source against that copy's items in three pairs of passes
 * (files as Compile, references, resources as EmbeddedResource), adding what is missing and
 * removing what is gone before saving. File and resource paths are matched as relative strings
 * from MakeRelativePath against EvaluatedInclude, while references are matched by the name
 * ExtractReferenceName returns. Save does nothing when HasProject is false.
 */
using System.IO;
using System.Collections.Generic;

using Microsoft.Build.Evaluation;
using ProjectCollection = Microsoft.Build.Evaluation.ProjectCollection;

namespace Veldevik.Common.UI
{
	public static class ProjectExtension
	{
		public static void Save(this Project project)
		{
			if (project.HasProject)
			{
				// A fresh collection loads the project file from disk. Changes are applied to that
				// copy and saved.
				using (ProjectCollection projCol = new ProjectCollection())
				{
					Microsoft.Build.Evaluation.Project proj =
						projCol.LoadProject(project.ProjectFileName);
					UpdateProject(proj, project);
					proj.Save();
				}
				// Cleared only after Save returns, so a failed save leaves the project marked
				// modified.
				project.IsModified = false;
			}
		}

		private static void UpdateProject(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			// Each list is computed from the items as they stand at that moment. Files added here
			// already match the source, so the removal pass keeps them.
			foreach (string item in GetAddedFiles(dest, source))
				AddProjectItem(dest, item, "Compile");
			// Each removal list is filled completely before any item is removed, so
			// RemoveProjectItem never changes dest.Items while it is being enumerated.
			foreach (ProjectItem item in GetRemovedFiles(dest, source))
				RemoveProjectItem(dest, item);
			// The reference's HintPath is passed on, so a referenced DLL keeps its location in the
			// saved file.
			foreach (Project.AssemblyReference item in GetAddedReferences(dest, source))
				AddProjectItem(dest, item.FullName, "Reference", item.HintPath);
			foreach (ProjectItem item in GetRemovedReferences(dest, source))
				RemoveProjectItem(dest, item);
			foreach (string item in GetAddedResources(dest, source))
				AddProjectItem(dest, item, "EmbeddedResource");
			foreach (ProjectItem item in GetRemovedResources(dest, source))
				RemoveProjectItem(dest, item);
		}

		/// <summary>
		/// Relative to the folder of fromPath. For C:/p/App.csproj and C:/p/Forms/Main.cs the
		/// result is Forms\Main.cs, with backslashes so it compares equal to EvaluatedInclude.
		/// </summary>
		private static string MakeRelativePath(string fromPath, string toPath)
		{
			System.Uri fromUri = new System.Uri(fromPath);
			System.Uri toUri = new System.Uri(toPath);
			// When the schemes differ, toPath comes back unchanged and stays absolute, so it will
			// not match a relative EvaluatedInclude.
			if (fromUri.Scheme != toUri.Scheme)
				return toPath;
			string relativePath = System.Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());
			// Only file URIs get backslashes. Other schemes keep the forward slashes from
			// MakeRelativeUri.
			if (toUri.Scheme.Equals("file", System.StringComparison.InvariantCultureIgnoreCase))
				relativePath = relativePath.Replace(
					'/',
					'\\');
			return relativePath;
		}

		private static IList<string> GetAddedFiles(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			IList<string> list = new List<string>();

			foreach (string file in source.Files)
			{
				bool found = false;
				string relative = MakeRelativePath(source.ProjectFileName, file);
				foreach (ProjectItem item in dest.Items)
				{
					// The comparison is case-sensitive. A file already included as Compile, Page
					// or ApplicationDefinition is not added again as Compile.
					if (string.Compare(relative, item.EvaluatedInclude) == 0)
					{
						// An item with the same path but a different type, such as None, does not
						// count as found, so the file is still added as Compile.
						string itemType = item.ItemType;
						if (itemType == "Compile" ||
							itemType == "Page" ||
							itemType == "ApplicationDefinition")
						{
							found = true;
						}
					}
				}
				if (!found)
					list.Add(relative);
			}
			return list;
		}

		private static IList<ProjectItem> GetRemovedFiles(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			IList<ProjectItem> list = new List<ProjectItem>();

			// Only Compile, Page and ApplicationDefinition items are candidates for removal. Items
			// of any other type are never removed here, even when no source file matches them.
			foreach (ProjectItem item in dest.Items)
			{
				string itemType = item.ItemType;
				if (itemType == "Compile" ||
					itemType == "Page" ||
					itemType == "ApplicationDefinition")
				{
					bool found = false;
					foreach (string file in source.Files)
					{
						if (string.Compare(MakeRelativePath(source.ProjectFileName, file), item.EvaluatedInclude) == 0)
						{
							found = true;
							break;
						}
					}
					if (!found)
						list.Add(item);
				}
			}
			return list;
		}

		private static IList<string> GetAddedResources(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			IList<string> list = new List<string>();

			foreach (string file in source.Resources)
			{
				bool found = false;
				string relative = MakeRelativePath(source.ProjectFileName, file);
				foreach (ProjectItem item in dest.Items)
				{
					if (string.Compare(relative, item.EvaluatedInclude) == 0)
					{
						string itemType = item.ItemType;
						// A matching path under any other item type, such as Content, still leads
						// to a new EmbeddedResource being added.
						if (itemType == "EmbeddedResource")
							found = true;
					}
				}
				if (!found)
					list.Add(relative);
			}
			return list;
		}

		private static IList<ProjectItem> GetRemovedResources(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			IList<ProjectItem> list = new List<ProjectItem>();

			foreach (ProjectItem item in dest.Items)
			{
				string itemType = item.ItemType;
				// AssemblyResources only protects existing items from removal. GetAddedResources
				// never adds entries from it.
				if (itemType == "EmbeddedResource")
				{
					bool found = false;
					foreach (string file in source.Resources)
					{
						if (string.Compare(MakeRelativePath(source.ProjectFileName, file), item.EvaluatedInclude) == 0)
						{
							found = true;
							break;
						}
					}
					// A resource is kept if it appears in either Resources or AssemblyResources.
					foreach (string file in source.AssemblyResources)
					{
						if (string.Compare(MakeRelativePath(source.ProjectFileName, file), item.EvaluatedInclude) == 0)
						{
							found = true;
							break;
						}
					}
					if (!found)
						list.Add(item);
				}
			}
			return list;
		}

		private static string ExtractReferenceName(string reference)
		{
			int position = reference.IndexOf(',');
			if (position >= 0)
				reference = reference.Substring(0, position);
			if (reference.EndsWith(".dll"))
				reference = Path.Combine(Path.GetDirectoryName(reference), Path.GetFileNameWithoutExtension(reference));
			return reference;
		}

		private static IList<Project.AssemblyReference> GetAddedReferences(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			IList<Project.AssemblyReference> list = new List<Project.AssemblyReference>();

			foreach (Project.AssemblyReference item in source.References)
			{
				bool found = false;
				string newItem = ExtractReferenceName(item.FullName);
				foreach (ProjectItem projectItem in dest.Items)
				{
					string projectItemRef = ExtractReferenceName(projectItem.EvaluatedInclude);
					// Both the name and the Reference item type must match, and the search stops
					// at the first such item.
					if (string.Compare(newItem, projectItemRef) == 0 && string.Compare("Reference", projectItem.ItemType) == 0)
					{
						found = true;
						break;
					}
				}
				if (!found)
					list.Add(item);
			}
			return list;
		}

		private static IList<ProjectItem> GetRemovedReferences(Microsoft.Build.Evaluation.Project dest, Project source)
		{
			IList<ProjectItem> list = new List<ProjectItem>();

			foreach (ProjectItem projectItem in dest.Items)
			{
				// The name is extracted for every item, but it is used only when the item is a
				// Reference.
				string projectItemRef = ExtractReferenceName(projectItem.EvaluatedInclude);
				if (string.Compare("Reference", projectItem.ItemType) == 0)
				{
					bool found = false;
					foreach (Project.AssemblyReference item in source.References)
					{
						if (string.Compare(ExtractReferenceName(item.FullName), projectItemRef) == 0)
						{
							found = true;
							break;
						}
					}
					if (!found)
						list.Add(projectItem);
				}
			}
			return list;
		}

		static void AddProjectItem(Microsoft.Build.Evaluation.Project project,
			string file, string itemType, string hintPath = null)
		{
			// HintPath metadata is written only when a path is given.
			if (!string.IsNullOrEmpty(hintPath))
			{
				// The metadata is passed as a single HintPath pair when the item is created.
				project.AddItem(itemType, file, new[] {
					new KeyValuePair<string,string>("HintPath", hintPath)
				});
			}
			else
				project.AddItem(itemType, file);
		}

		static void RemoveProjectItem(Microsoft.Build.Evaluation.Project project,
			ProjectItem item)
		{
			project.RemoveItem(item);
		}
	}
}
