using System;

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    /// <summary>
    /// Arguments used for <see cref="RoslynSolution"/> ResolveReference event.
    /// </summary>
    public class ResolveReferenceEventArgs : EventArgs
    {
        /// <summary>
        /// Creates an instance of the arguments.
        /// </summary>
        public ResolveReferenceEventArgs(string reference)
        {
            Reference = reference;
        }

        /// <summary>
        /// Set the flag if reference is resolved.
        /// </summary>
        public bool Handled
        {
            // Left false when no handler resolved the reference.
            get;
            set;
        }

        /// <summary>
        /// Gets the reference that is to be resolved.
        /// </summary>
        public string Reference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the assembly for reference.
        /// Can be a full path or short name.
        /// </summary>
        public string AssemblyLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the assembly's image as resolved reference.
        /// Can be set directly without setting <see cref="AssemblyLocation"/>.
        /// </summary>
        public byte[] AssemblyImage
        {
            // When set, the image can serve as the reference without AssemblyLocation pointing to
            // a file.
            get;
            set;
        }
    }
}
