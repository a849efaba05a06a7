/*
 * Builds a Windows Forms TreeView showing a Project: a project node, a References folder, then
 * files and resources placed in folder nodes by their path relative to the project directory. Each
 * rebuild first records the expanded, selected and top nodes by FullPath, clears and refills the
 * tree, then re-expands, reselects and scrolls to whatever paths still match. BuildNode nests
 * related files: in WPF projects code-behind goes under its .xaml node; otherwise designer files
 * go under their code file, .resx files under the matching form, and Resources.Designer under
 * Resources.resx. ExplorerTree must be set before UpdateExplorer, which otherwise returns without
 * doing anything.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace Veldevik.Common.UI
{
	public class ProjectExplorer
	{
		/// <summary>
		/// Values given to each node's ImageIndex and SelectedImageIndex, so they must match the
		/// order of images in the tree's image list.
		/// </summary>
		private const int ProjectImage = 0;
		private const int ReferenceImage = 1;
		private const int PropertiesImage = 2;
		private const int ClassImage = 3;
		private const int FormResourceImage = 4;
		private const int FormClassImage = 5;
		private const int ResourcesImage = 6;
		private const int FolderCloseImage = 7;
		private const int FolderOpenImage = 8;
		private const int ClassImageVB = 9;
		private const int WpfFormClassImage = 10;
		private TreeView explorer = null;
		private Project project = null;
		/// <summary>
		/// FullPath strings captured by BeforeRefresh and matched again by AfterRefresh.
		/// </summary>
		private string selectedNode = string.Empty;
		private string topNode = string.Empty;
		/// <summary>
		/// Extension without the leading dot, such as "cs"; empty when there is no project.
		/// </summary>
		private string langExt = string.Empty;
		private string baseDir = string.Empty;

		public ProjectExplorer()
		{
		}

		public TreeView ExplorerTree
		{
			get
			{
				return explorer;
			}
			set
			{
				explorer = value;
			}
		}

		/// <summary>
		/// A null project still rebuilds, which leaves the tree empty.
		/// </summary>
		public void UpdateExplorer(Project project)
		{
			if (explorer == null)
				return;

			this.project = project;
			langExt = project != null ? project.DefaultExtension : string.Empty;
			BuildProjectTree(explorer);
		}

		/// <summary>
		/// Recursive walk over the new tree: the first node whose FullPath equals a remembered path
		/// becomes the selection or top node. Paths include the project node's text, which gains a
		/// "*" when modified, so state recorded under the other text does not match.
		/// </summary>
		private void AfterRefresh(IList<string> list, TreeNodeCollection nodes, ref TreeNode selNode, ref TreeNode topTreeNode)
		{
			foreach (TreeNode node in nodes)
			{
				string nodePath = node.FullPath;

				if (selNode == null && nodePath == selectedNode)
					selNode = node;
				if (topTreeNode == null && nodePath == topNode)
					topTreeNode = node;
				if (node.Nodes.Count > 0 && list.IndexOf(nodePath) >= 0)
					node.Expand();
				AfterRefresh(list, node.Nodes, ref selNode, ref topTreeNode);
			}
		}

		private void AfterRefresh(IList<string> list)
		{
			TreeNode topTreeNode = null;
			TreeNode selNode = null;

			AfterRefresh(list, explorer.Nodes, ref selNode, ref topTreeNode);
			if (selNode != null)
				explorer.SelectedNode = selNode;
			if (topTreeNode != null)
				topTreeNode.EnsureVisible();
		}

		/// <summary>
		/// Descends only into expanded nodes, so an expanded child under a collapsed parent is not
		/// recorded.
		/// </summary>
		private void BeforeRefresh(System.Collections.Generic.IList<string> list, System.Windows.Forms.TreeNodeCollection nodes)
		{
			foreach (System.Windows.Forms.TreeNode node in nodes)
			{
				if (node.IsExpanded)
				{
					list.Add(node.FullPath);
					BeforeRefresh(list, node.Nodes);
				}
			}
		}

		/// <summary>
		/// Reads the current tree, so it must run before the nodes are cleared.
		/// </summary>
		private void BeforeRefresh(System.Collections.Generic.IList<string> list)
		{
			topNode = (explorer.TopNode != null) ? explorer.TopNode.FullPath : string.Empty;
			selectedNode = (explorer.SelectedNode != null) ? explorer.SelectedNode.FullPath : string.Empty;
			list.Clear();
			BeforeRefresh(list, explorer.Nodes);
		}

		/// <summary>
		/// The designer test comes first because designer names also end in the plain extension:
		/// with "cs", "Form1.Designer.cs" gives FormResourceImage, "Program.cs" gives ClassImage;
		/// with "vb", "Module1.vb" gives ClassImageVB; anything else gives -1.
		/// </summary>
		private int GetImageIndex(string fileName)
		{
			if (fileName.EndsWith(string.Format("Designer.{0}", langExt)))
				return FormResourceImage;
			if (fileName.EndsWith(string.Format(".{0}", langExt)))
			{
				if (langExt.Equals("cs"))
					return ClassImage;
				return ClassImageVB;
			}
			return -1;
		}

		/// <summary>
		/// At most two extensions are stripped, leaving the base name that FindParentFormNode
		/// compares with file names without their extension.
		/// </summary>
		private bool IsResourceNode(string nodeName, ref string newName)
		{
			if (nodeName.EndsWith(".resx"))
			{
				newName = Path.GetFileNameWithoutExtension(nodeName);
				if (newName.Contains(".")) // for example: Form1.en.resx
					newName = Path.GetFileNameWithoutExtension(newName);
				return true;
			}
			return false;
		}

		/// <summary>
		/// For "Form1.Designer.cs" newName becomes "Form1.cs"; Replace removes every occurrence of
		/// the suffix text, not only the last one.
		/// </summary>
		private bool IsDesignerNode(string nodeName, ref string newName)
		{
			string designerExt = string.Format(".Designer.{0}", langExt);
			if (nodeName.EndsWith(designerExt))
			{
				newName = nodeName.Replace(designerExt, "");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the directory with a trailing "/", or empty when the file has no directory part.
		/// </summary>
		private string GetFilePath(string file)
		{
			string path = Path.GetDirectoryName(file);
			if (path != string.Empty)
				path += "/";
			return path;
		}

		private string GetReferenceName(string reference)
		{
			if (!Path.IsPathRooted(reference))
			{
				AssemblyName an = new AssemblyName(Path.GetFileName(reference));
				if (an.Version != null)
					return an.Name;
			}
			if (!reference.EndsWith(".dll"))
				return Path.GetFileName(reference);
			return Path.GetFileNameWithoutExtension(reference);
		}

		/// <summary>
		/// The finally block restores view state, sorts and ends the update even when building
		/// throws, so the tree is never left in BeginUpdate.
		/// </summary>
		private void BuildProjectTree(TreeView treeView)
		{
			IList<string> expandedNodes = new List<string>();

			treeView.BeginUpdate();
			BeforeRefresh(expandedNodes);
			try
			{
				treeView.Nodes.Clear();
				if (project != null)
				{
					baseDir = System.IO.Path.GetDirectoryName(project.ProjectFileName) + "/";
					string projectName = project.IsModified ? project.ProjectName + "*" : project.ProjectName;
					TreeNode projectNode = BuildNode(treeView.Nodes, string.Empty, projectName, ProjectImage);
					projectNode.Tag = project;
					if (project.References.Count > 0)
					{
						TreeNode references = BuildNode(projectNode.Nodes, string.Empty, "References", ProjectExplorer.ReferenceImage);
						foreach (Project.AssemblyReference assembly in project.References)
						{
							string referenceName = GetReferenceName(assembly.FullName);
							TreeNode refNode = BuildNode(references.Nodes, string.Empty, referenceName, ReferenceImage);
							if (refNode.Tag == null)
								refNode.Tag = assembly;
						}
					}
					foreach (string fileName in project.Files)
					{
						string nodeName = Path.GetFileName(fileName);
						string path = GetFilePath(fileName);
						Uri baseUri = new Uri(baseDir);
						Uri pathUri = new Uri(path);
						// With baseDir "C:/proj/" and file "C:/proj/Forms/Main.cs" this gives
						// "Forms/"; files outside the project directory produce "../" and are
						// placed directly under the project node.
						string relativePath = Uri.UnescapeDataString(baseUri.MakeRelativeUri(pathUri).ToString());
						if (relativePath.Contains("../"))
							relativePath = string.Empty;
						TreeNode node = BuildNode(projectNode.Nodes, relativePath, nodeName, this.GetImageIndex(nodeName));
						// BuildNode may already have tagged a nested node with FormNodeData; only
						// untagged nodes get the plain file path, which FindParentFormNode and the
						// WPF branch later read back from Tag.
						if (node.Tag == null)
							node.Tag = fileName;
					}
					// Resources are added after all files so the form node each .resx is nested
					// under already exists.
					foreach (string fileName in project.Resources)
					{
						string nodeName = Path.GetFileName(fileName);
						string path = GetFilePath(fileName);
						Uri baseUri = new Uri(baseDir);
						Uri pathUri = new Uri(path);
						string relativePath = Uri.UnescapeDataString(baseUri.MakeRelativeUri(pathUri).ToString());
						if (relativePath.Contains("../"))
							relativePath = string.Empty;
						BuildNode(projectNode.Nodes, relativePath, nodeName, ProjectExplorer.FormResourceImage);
					}
				}
			}
			finally
			{
				AfterRefresh(expandedNodes);
				treeView.Sort();
				treeView.EndUpdate();
			}
		}

		private int FolderIcon(string folderName)
		{
			if (folderName.Equals("Properties"))
				return ProjectExplorer.PropertiesImage;
			return ProjectExplorer.FolderCloseImage;
		}

		/// <summary>
		/// Folders are matched by Name, so repeated paths reuse one node; new folders are tagged
		/// "FolderNode".
		/// </summary>
		private TreeNodeCollection GetFolder(TreeNodeCollection nodes, string folderName)
		{
			int index = nodes.IndexOfKey(folderName);
			if (index >= 0)
				return nodes[index].Nodes;
			TreeNode node = nodes.Add(folderName);
			node.Name = folderName;
			node.ImageIndex = this.FolderIcon(folderName);
			node.SelectedImageIndex = node.ImageIndex;
			node.Tag = "FolderNode";
			return node.Nodes;
		}

		private TreeNode FindNode(TreeNodeCollection nodes, string nodeName)
		{
			int index = nodes.IndexOfKey(nodeName);
			if (index >= 0)
				return nodes[index];
			return null;
		}

		/// <summary>
		/// Turns the first matching node into a form node: the code child is added only when it has
		/// no children, and the string Tag becomes Design-mode FormNodeData, so a later call finds
		/// no string tag and adds nothing more.
		/// </summary>
		private TreeNode FindParentFormNode(TreeNodeCollection nodes, string nodeName)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				TreeNode node = nodes[i];
				if (Path.GetFileNameWithoutExtension(node.Text).Equals(nodeName))
				{
					node.ImageIndex = FormClassImage;
					node.SelectedImageIndex = FormClassImage;
					string fileName = node.Tag as string;
					if (fileName != null)
					{
						if (node.Nodes.Count == 0)
						{
							TreeNode child = node.Nodes.Add(nodeName);
							child.Tag = new FormNodeData(fileName, fileName, FormOpenMode.Code);
							child.ImageIndex = ProjectExplorer.ClassImage;
							child.SelectedImageIndex = ProjectExplorer.ClassImage;
						}
						node.Tag = new FormNodeData(fileName, fileName, FormOpenMode.Design);
					}
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Only when a Resources.Designer sibling already exists is a Resources.resx node created
		/// and that sibling moved under it; otherwise the caller adds the file normally.
		/// </summary>
		private bool ProcessResourcesNode(TreeNodeCollection nodes, string nodeName, ref TreeNode node)
		{
			if (nodeName.Equals("Resources.resx"))
			{
				TreeNode designerNode = FindNode(nodes, string.Format("Resources.Designer.{0}", langExt));
				if (designerNode != null)
				{
					designerNode.Remove();
					node = nodes.Add(nodeName);
					node.Name = nodeName;
					node.ImageIndex = ProjectExplorer.ResourcesImage;
					node.SelectedImageIndex = ProjectExplorer.ResourcesImage;
					node.Nodes.Add(designerNode);
					designerNode.ImageIndex = FormResourceImage;
					designerNode.SelectedImageIndex = FormResourceImage;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Handles a designer file listed before its code file: when "Form1.cs" is added, an
		/// existing "Form1.Designer.cs" sibling is moved under it.
		/// </summary>
		private void ProcessDesignNode(TreeNodeCollection nodes, TreeNode node)
		{
			if (node.Name.EndsWith(langExt) && !node.Name.Contains("Designer"))
			{
				string fileNameOnly = Path.GetFileNameWithoutExtension(node.Name);
				TreeNode designerNode = FindNode(nodes, 
					$"{fileNameOnly}.Designer.{langExt}");
				if (designerNode != null)
				{
					designerNode.Remove();
					node.Nodes.Add(designerNode);
				}
			}
		}

		/// <summary>
		/// For "Window.xaml" an existing "Window.xaml.cs" sibling is moved under it, covering
		/// code-behind listed first.
		/// </summary>
		private void ProcessWpfDesignNode(TreeNodeCollection nodes, TreeNode xamlNode)
		{
			if (xamlNode.Name.EndsWith(".xaml"))
			{
				TreeNode designerNode = FindNode(nodes, string.Format("{0}.{1}", xamlNode.Name, langExt));
				if (designerNode != null)
				{
					designerNode.Remove();
					xamlNode.Nodes.Add(designerNode);
				}
			}
		}

		/// <summary>
		/// For "Window.xaml.cs" the parent is the sibling named "Window.xaml"; only its ImageIndex
		/// changes.
		/// </summary>
		private TreeNode FindXamlNode(TreeNodeCollection nodes, string nodeName)
		{
			if (nodeName.EndsWith(langExt) && nodeName.Contains(".xaml"))
			{
				string fileNameOnly = Path.GetFileNameWithoutExtension(nodeName);
				TreeNode parentNode = FindNode(nodes, fileNameOnly);
				if (parentNode != null)
				{
					parentNode.ImageIndex = WpfFormClassImage;
					return parentNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Requires a non-null project. Path segments create or reuse folder nodes, stopping at the
		/// first empty one, such as after a trailing "/".
		/// </summary>
		private TreeNode BuildNode(TreeNodeCollection nodes, string path, string nodeName, int index)
		{
			TreeNode node = null;

			if (path != string.Empty)
			{
				string[] parts = path.Split('\\', '/');
				for (int i = 0; i < parts.Length; i++)
				{
					if (parts[i] == string.Empty)
						break;
					nodes = GetFolder(nodes, parts[i]);
				}
			}
			if (!project.IsWpf)
			{
				if (ProcessResourcesNode(nodes, nodeName, ref node))
					return node;
			}
			string newName = nodeName;
			if (project.IsWpf )
			{
				TreeNode parentNode = FindXamlNode(nodes, nodeName);
				if (parentNode != null)
					nodes = parentNode.Nodes;

				node = nodes.Add(nodeName);
				node.Name = nodeName;
				node.ImageIndex = index;
				node.SelectedImageIndex = index;

				if (parentNode != null)
				{
					// The .xaml node's Tag is its file path, set by BuildProjectTree after that
					// node was built; the code-behind path is that directory joined with nodeName.
					string fileName = parentNode.Tag as string;
					node.Tag = new FormNodeData(fileName, Path.Combine(Path.GetDirectoryName(fileName), nodeName), 
						FormOpenMode.Code);
					node.ImageIndex = ProjectExplorer.FormResourceImage;
					node.SelectedImageIndex = ProjectExplorer.FormResourceImage;
				}

				ProcessWpfDesignNode(nodes, node);
			}
			else // Windows Forms app
			{
				TreeNode parentNode = null;
				if (IsResourceNode(nodeName, ref newName) || IsDesignerNode(nodeName, ref newName))
				{
					parentNode = FindParentFormNode(nodes, newName);
					if (parentNode != null)
						nodes = parentNode.Nodes;
				}
				node = nodes.Add(nodeName);
				if (parentNode != null)
				{
					// The cast relies on FindParentFormNode having replaced the parent's string
					// Tag with FormNodeData.
					FormNodeData data = (FormNodeData)parentNode.Tag;
					node.Tag = new FormNodeData(data.FormId, Path.Combine(Path.GetDirectoryName(data.FileName), nodeName), 
						FormOpenMode.Code);
				}
				node.Name = nodeName;
				node.ImageIndex = index;
				node.SelectedImageIndex = index;
				ProcessDesignNode(nodes, node);
			}
			return node;
		}
	}
}
