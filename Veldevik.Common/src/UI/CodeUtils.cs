/*
 * Decides which C# and Visual Basic Roslyn syntax nodes a code explorer shows as declarations.
 * IsValidNode filters a node and yields an image index from a kind table, and GetNodeName then
 * reads a display name from the node's syntax. Both languages use the same index numbers.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using CS = Microsoft.CodeAnalysis.CSharp;
using SC = Microsoft.CodeAnalysis.CSharp.Syntax;
using VB = Microsoft.CodeAnalysis.VisualBasic;
using VS = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Veldevik.Common.UI
{
    /// <summary>
    /// Declarations shown in the code explorer with their image indexes: 0 field, 1 enum member,
    /// 2 namespace, 3 class or module, 4 struct, 5 interface, 6 enum, 7 delegate, 8 method,
    /// 9 property, 10 event.
    /// </summary>
    public static class CSUtils
    {
        /// <summary>
        /// Both namespace forms share 2 and constructors show as methods (8). Events declared with
        /// accessors and events declared as fields both get 10.
        /// </summary>
        private static readonly Dictionary<CS.SyntaxKind, int> Images = new Dictionary<CS.SyntaxKind, int>
        {
            { CS.SyntaxKind.FieldDeclaration, 0 }, { CS.SyntaxKind.EnumMemberDeclaration, 1 },
            { CS.SyntaxKind.NamespaceDeclaration, 2 }, { CS.SyntaxKind.FileScopedNamespaceDeclaration, 2 },
            { CS.SyntaxKind.ClassDeclaration, 3 }, { CS.SyntaxKind.StructDeclaration, 4 },
            { CS.SyntaxKind.InterfaceDeclaration, 5 }, { CS.SyntaxKind.EnumDeclaration, 6 },
            { CS.SyntaxKind.DelegateDeclaration, 7 }, { CS.SyntaxKind.MethodDeclaration, 8 },
            { CS.SyntaxKind.ConstructorDeclaration, 8 }, { CS.SyntaxKind.PropertyDeclaration, 9 },
            { CS.SyntaxKind.EventDeclaration, 10 }, { CS.SyntaxKind.EventFieldDeclaration, 10 },
        };

        public static bool IsValidNode(SyntaxNode node, out int imageIndex)
        {
            // A kind that is not in the table gives false, with imageIndex 0.
            return Images.TryGetValue(CS.CSharpExtensions.Kind(node), out imageIndex);
        }

        public static string GetNodeName(SyntaxNode node)
        {
            switch (node)
            {
                case SC.BaseNamespaceDeclarationSyntax n:
                    return n.Name.ToString();
                // Matches both fields and field-like events: "int a, b;" gives "a, b".
                case SC.BaseFieldDeclarationSyntax f:
                    return string.Join(", ", f.Declaration.Variables.Select(v => v.Identifier.ValueText));
                default:
                    // Only tokens directly under the node count, so a return type, being a child
                    // node, is skipped. "Foo M()" gives "M", and a constructor gives its class
                    // name. ValueText drops a verbatim @, so @class gives "class".
                    return node.ChildTokens().FirstOrDefault(t => CS.CSharpExtensions.Kind(t) == CS.SyntaxKind.IdentifierToken).ValueText;
            }
        }
    }

    public static class VBUtils
    {
        private static readonly Dictionary<VB.SyntaxKind, int> Images = new Dictionary<VB.SyntaxKind, int>
        {
            { VB.SyntaxKind.FieldDeclaration, 0 }, { VB.SyntaxKind.EnumMemberDeclaration, 1 },
            { VB.SyntaxKind.NamespaceBlock, 2 }, { VB.SyntaxKind.ClassBlock, 3 }, { VB.SyntaxKind.ModuleBlock, 3 },
            { VB.SyntaxKind.StructureBlock, 4 }, { VB.SyntaxKind.InterfaceBlock, 5 }, { VB.SyntaxKind.EnumBlock, 6 },
            { VB.SyntaxKind.DelegateSubStatement, 7 }, { VB.SyntaxKind.DelegateFunctionStatement, 7 },
            { VB.SyntaxKind.SubBlock, 8 }, { VB.SyntaxKind.FunctionBlock, 8 }, { VB.SyntaxKind.ConstructorBlock, 8 },
            { VB.SyntaxKind.PropertyBlock, 9 }, { VB.SyntaxKind.PropertyStatement, 9 },
            { VB.SyntaxKind.EventBlock, 10 }, { VB.SyntaxKind.EventStatement, 10 },
        };

        /// <summary>
        /// A property or event statement counts only on its own, not as the head of its block.
        /// </summary>
        public static bool IsValidNode(SyntaxNode node, out int imageIndex)
        {
            // For example, a lone "Property P As Integer" counts with image 9. The Property
            // statement heading a Property ... End Property block is skipped, and only the block
            // counts.
            return Images.TryGetValue(VB.VisualBasicExtensions.Kind(node), out imageIndex) &&
                !(node.Parent is VS.PropertyBlockSyntax || node.Parent is VS.EventBlockSyntax);
        }

        /// <summary>
        /// The name is the first identifier (or New) of the declaration, which for a block is its
        /// first statement.
        /// </summary>
        public static string GetNodeName(SyntaxNode node)
        {
            switch (node)
            {
                case VS.NamespaceBlockSyntax n:
                    return n.NamespaceStatement.Name.ToString();
                case VS.FieldDeclarationSyntax f:
                    // "Dim a, b As Integer, c As String" gives "a, b, c".
                    return string.Join(", ", f.Declarators.SelectMany(d => d.Names).Select(v => v.Identifier.ValueText));
            }
            // A node is treated as a block when its kind's name ends in "Block", as ClassBlock and
            // SubBlock do. Delegate statements and lone property or event statements are read
            // directly.
            SyntaxNode statement = VB.VisualBasicExtensions.Kind(node).ToString().EndsWith("Block") ?
                node.ChildNodes().First() : node;
            // Only direct child tokens count, so names inside parameter lists or As clauses are
            // never picked. "Sub New" gives "New".
            return statement.ChildTokens().FirstOrDefault(t => VB.VisualBasicExtensions.Kind(t) == VB.SyntaxKind.IdentifierToken ||
                VB.VisualBasicExtensions.Kind(t) == VB.SyntaxKind.NewKeyword).ValueText;
        }
    }
}
