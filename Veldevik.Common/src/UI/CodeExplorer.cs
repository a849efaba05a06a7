/*
 * Fills a WinForms TreeView with the syntax nodes of a Roslyn document, C# or Visual Basic, and
 * keeps the user's view across rebuilds. UpdateExplorer leads to BuildSyntaxTree, which records
 * the expanded node paths and the selected and top node paths, then clears the tree. It rebuilds
 * the tree recursively from the syntax root, then re-expands and reselects nodes by matching full
 * paths. CSUtils and VBUtils decide which nodes appear and supply their names and base images. The
 * saved selected and top paths live in fields shared by the before and after passes.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion Imports

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SC = Microsoft.CodeAnalysis.CSharp.Syntax;
using VB = Microsoft.CodeAnalysis.VisualBasic;

using Veldevik.Common.RichScriptEdit.Roslyn;

namespace Veldevik.Common.UI
{
    /// <summary>
    /// A TreeView Class allow to display the syntax of code document
    /// </summary>
    public class CodeExplorer
    {
        /// <summary>
        /// Base images above this value count as scoped and get ImageDelta added.
        /// </summary>
        internal const int NameSpaceImage = 2;

        private const int ImageDelta = 10;

        private TreeView explorer;

        /// <summary>
        /// Full path of the selected node, saved before a rebuild and matched against the new nodes
        /// after it.
        /// </summary>
        private string selectedNode = String.Empty;

        /// <summary>
        /// Full path of the first visible node, saved and matched the same way as selectedNode.
        /// </summary>
        private string topNode = String.Empty;

        /// <summary>
        /// Construct a TreeView to display the code document as a syntax tree
        /// </summary>
        public CodeExplorer()
        {
        }

        /// <summary>
        /// Gets or sets the TreeView used to explore the code
        /// </summary>
        public TreeView ExplorerTree { get => explorer; set => explorer = value; }

        /// <summary>
        /// Gets the depth of the current node based on of its image index
        /// </summary>
        public static int ScopeImageIndex(SyntaxNode node, bool isScopedImage)
        {
            // Returns 10 when scoped and 0 otherwise. BuildNode adds the result, so a base image
            // of 5 becomes 15.
            if (!isScopedImage)
                return 0;

            return ImageDelta;
        }

        /// <summary>
        /// Updates Explorer using semantic info from the document
        /// </summary>
        public void UpdateExplorer(object document)
        {
            if (explorer == null)
                return;

            BuildSyntaxTree(document, explorer);
        }

        /// <summary>
        /// Only expanded nodes are recorded and descended into. A child left expanded under a
        /// collapsed parent is therefore not recorded and comes back collapsed.
        /// </summary>
        private void BeforeRefresh(IList<string> list, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.IsExpanded)
                {
                    list.Add(node.FullPath);
                    BeforeRefresh(list, node.Nodes);
                }
            }
        }

        private void BeforeRefresh(IList<string> list)
        {
            // Paths are captured before the nodes are cleared, because FullPath is the only
            // identity that carries over to the rebuilt nodes.
            topNode = explorer.TopNode != null ? explorer.TopNode.FullPath : String.Empty;
            selectedNode = explorer.SelectedNode != null ? explorer.SelectedNode.FullPath : String.Empty;
            list.Clear();
            BeforeRefresh(list, explorer.Nodes);
        }

        private void AfterRefresh(
            IList<string> list,
            TreeNodeCollection nodes,
            ref TreeNode selNode,
            ref TreeNode topTreeNode)
        {
            foreach (TreeNode node in nodes)
            {
                string nodePath = node.FullPath;

                // The first match wins, and later nodes with the same path are ignored.
                if (selNode == null && nodePath == selectedNode)
                    selNode = node;

                if (topTreeNode == null && nodePath == topNode)
                    topTreeNode = node;

                // Only nodes with children are expanded. FullPath joins node texts, so siblings
                // with identical text share one path and both get expanded.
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
        /// Searches depth-first by display text across all levels and stops at the first match.
        /// </summary>
        private bool IsNodeExist(TreeNodeCollection nodes, string nodeName)
        {
            foreach (TreeNode nd in nodes)
            {
                if (nd.Text == nodeName)
                    return true;
                if (IsNodeExist(nd.Nodes, nodeName))
                    return true;
            }

            return false;
        }

        private bool IsCSharpNode(SyntaxNode snode)
        {
            // The C# Kind() extension returns None for raw kinds outside the C# enum, and Visual
            // Basic nodes are told apart this way.
            return snode.Kind() != SyntaxKind.None;
        }

        private void BuildNode(TreeNodeCollection nodes, SyntaxNode snode)
        {
            // tnode stays null for a node that is filtered out, so its children attach to the same
            // parent collection, flattening the skipped level.
            TreeNode tnode = null;
            int imageIndex = -1;

            bool isCSharp = IsCSharpNode(snode);
            bool isValid = isCSharp ? CSUtils.IsValidNode(snode, out imageIndex) :
                VBUtils.IsValidNode(snode, out imageIndex);
            if (isValid)
            {
                string name = isCSharp ? CSUtils.GetNodeName(snode) :
                    VBUtils.GetNodeName(snode);
                string nodeText = isCSharp ?
                                  snode.Kind().ToString() + " : " + name :
                                  VB.VisualBasicExtensions.Kind(snode).ToString() + " : " + name;
                // The node is added under its bare name, then its Text becomes "Kind : name", for
                // example "ClassDeclaration : Foo". Tag keeps the syntax node.
                tnode = nodes.Add(name);
                tnode.Text = nodeText;
                // Only indexes above NameSpaceImage get the offset, so a namespace image of 2
                // keeps its index.
                imageIndex += ScopeImageIndex(snode, imageIndex > NameSpaceImage);
                tnode.ImageIndex = imageIndex;
                tnode.SelectedImageIndex = imageIndex;
                tnode.Tag = snode;
            }

            foreach (SyntaxNode node in snode.ChildNodes())
                BuildNode(tnode != null ? tnode.Nodes : nodes, node);
        }

        private void BuildSyntaxTree(object document, TreeView treeView)
        {
            IList<string> list = new List<string>();
            Document doc;
            SemanticModel model;
            SyntaxTree tree;
            // BeginUpdate pairs with EndUpdate in the finally block, so the tree repaints once
            // even when GetModel fails and the method returns early.
            treeView.BeginUpdate();
            BeforeRefresh(list);
            try
            {
                treeView.Nodes.Clear();

                // If the object is not a Document, the tree stays empty, and AfterRefresh still
                // runs over no nodes.
                doc = document as Document;
                if (doc != null)
                {
                    if (!GetModel(doc, out model, out tree))
                        return;

                    if (tree != null)
                        BuildNode(treeView.Nodes, tree.GetRoot());
                }
            }
            finally
            {
                AfterRefresh(list);
                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Returns true only when both the model and the tree are non-null. Any other outcome,
        /// including a null document, traces an error.
        /// </summary>
        private bool GetModel(
            Document document,
            out SemanticModel model,
            out SyntaxTree tree)
        {
            bool result = false;
            model = null;
            tree = null;
            if (document != null)
            {
                // Result blocks the calling thread until the model is built, and a faulted task
                // surfaces here as an AggregateException.
                model = document.GetSemanticModelAsync().Result;
                tree = document.GetSyntaxTreeAsync().Result;
                result = model != null && tree != null;
            }

            if (!result)
            {
                System.Diagnostics.Trace.TraceError(
                    "Failed try to get semantic model and syntax tree");
            }

            return result;
        }
    }
}
