using System;

namespace Veldevik.Common.License
{
    /// <summary>
    /// Specifies the kind of the license.
    /// </summary>
    [Flags]
    public enum LicenseKind
    {
        /// <summary>
        /// Undefined value.
        /// </summary>
        None = 0,

        /// <summary>
        /// Code editor for Windows Forms license.
        /// </summary>
        CodeEditor_WinForms = 0x1,

        /// <summary>
        /// Code editor for WPF license.
        /// </summary>
        CodeEditor_Wpf = 0x2,

        /// <summary>
        /// Code editor license.
        /// </summary>
        CodeEditor = 0x4,

        /// <summary>
        /// Scripter for Windows Forms license.
        /// </summary>
        Scripter_WinForms = 0x10,

        /// <summary>
        /// Scripter for WPF license.
        /// </summary>
        Scripter_Wpf = 0x20,

        /// <summary>
        /// Scripter license.
        /// </summary>
        Scripter = 0x40,

        /// <summary>
        /// Designer for Windows Forms license.
        /// </summary>
        Designer_WinForms = 0x100,

        /// <summary>
        /// Designer for WPF license.
        /// </summary>
        Designer_Wpf = 0x200,

        /// <summary>
        /// Designer license.
        /// </summary>
        Designer = 0x400,

        /// <summary>
        /// Studio for Windows Forms license.
        /// </summary>
        Studio_WinForms = 0x1000,

        /// <summary>
        /// Studio for WPF license.
        /// </summary>
        Studio_Wpf = 0x2000,

        /// <summary>
        /// Studio license.
        /// </summary>
        Studio = 0x4000,
    }
}
