/*
 * Finds an installed RalvaLia Pro executable and starts it, or opens a browser view on the
 * configured info page when it can't be found. LaunchApplication sends an empty request through
 * Request.Invoke with this service, and Execute runs detection, then the launch-or-install step,
 * then completes the request with the Model. Detection reads the install path from a LocalMachine
 * registry value and falls back to a path relative to the application directory. The Model holds
 * the result of the latest detection between calls.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using Dratefen.ATP.Modules.Commons.BusinessObjects;
using Dratefen.ATP.Modules.Commons.Extensions;
using Dratefen.ATP.Modules.Commons.Abstractions;
using Dratefen.ATP.Modules.Commons.Utilities;
using Microsoft.Win32;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Service;
using Dratefen.ATP.Modules.RalvaLiaPro.BusinessObjects;
using System.IO;

namespace Dratefen.ATP.Modules.RalvaLiaPro.Services
{
    /// <summary>
    /// As a shared MEF part, one instance serves every importer, so the Model is shared by all
    /// callers.
    /// </summary>
    [Export(typeof(IRalvaLiaProService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RalvaLiaProService : IRalvaLiaProService, IService<object, RalvaLiaProModel>, IDisposable
    {
        #region - Instance event constructor -
        private const string RalvaLiaProInstallRegistryKey = @"SOFTWARE\Dratefen Investments\RalvaLiaPro";
        private const string WLPLocation = "WLPLOCATION";
        private const string WLPInstallPath = "../../RalvaLia Pro 6/RalvaLiaPro.exe";
        private bool disposed;

        [Import]
        public IViewLocator ViewLocator { get; set; }

        private ILogger logger;
        private const string BrowserView = "Dratefen.ATP.Modules.ComplexBrowser";

        /// <summary>
        /// Holds IsInstalled and WLPExecutablePath from the latest detection; LaunchOrInstall reads
        /// these.
        /// </summary>
        RalvaLiaProModel _model;
        UserConfiguration _userConfigModel;

        [ImportingConstructor]
        public RalvaLiaProService( UserConfiguration userConfigModel, ILogger logger )
        {
            _userConfigModel = userConfigModel;
            this.logger = logger;
            Model = new RalvaLiaProModel();
        }

        public RalvaLiaProModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }
        #endregion
        public void LaunchApplication()
        {
            // The input is null and the completion callback does nothing, so the outcome is seen
            // only through Model.
            var request = new Request<object, RalvaLiaProModel>( null, _ => { } );
            request.Invoke( this );
        }

        /// <summary>
        /// Detection must run first because LaunchOrInstall decides only from the Model values it
        /// sets.
        /// </summary>
        public void Execute( Request<object, RalvaLiaProModel> request )
        {
            CheckIfSoftwareInstalled();
            LaunchOrInstall();
            request.InvokeComplete( Model );
        }

        /// <summary>
        /// The return value is true on both branches, so callers cannot tell a launch from a
        /// redirect by it.
        /// </summary>
        private bool LaunchOrInstall()
        {
            Process p = null;
            // Launch RalvaLia
            if( Model.IsInstalled && File.Exists( Model.WLPExecutablePath ) )
            {
                // The path is checked again here, so a file removed since detection leads to the
                // install page instead of a failed start.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Model.WLPExecutablePath;
                startInfo.UseShellExecute = false;
                startInfo.Verb = string.Empty;
                p = new Process();
                p.StartInfo.WorkingDirectory = string.Empty;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p.StartInfo = startInfo;
                p.EnableRaisingEvents = true;
                p.Start();
                // This releases only the Process object; the started application keeps running.
                p.Dispose();
            }
            // Install RalvaLia
            else
            {
                // Cleared here as well, because the branch is also taken when detection found the
                // file but it is now gone.
                Model.IsInstalled = false;
                var context = new Context();
                // Link to the RalvaLia Pro install page
                context.Url = _userConfigModel.RalvaLiaProInfoUrl;
                ViewLocator.AddViewEx( BrowserView, context, false, null );
                // The logged path is whatever the Model holds, which may be null if nothing was
                // ever found.
                logger.Error( MethodBase.GetCurrentMethod(), "File not found: " + Model.WLPExecutablePath );
            }
            return true;
        }

        private void CheckIfSoftwareInstalled()
        {
            try
            {
                // Reset before each check so a true from an earlier call can't survive, though
                // WLPExecutablePath is not cleared and may keep an older value.
                Model.IsInstalled = false;
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey openSubKey = localMachine.OpenSubKey( RalvaLiaProInstallRegistryKey );
                if( openSubKey != null )
                {
                    object value = openSubKey.GetValue( WLPLocation );
                    if( value != null )
                    {
                        var wlpInstallPath = value.ToString();
                        // A registry value naming a missing file is treated like no value, which
                        // leads to the fallback below.
                        if( File.Exists( wlpInstallPath ) )
                        {
                            Model.IsInstalled = true;
                            Model.WLPExecutablePath = wlpInstallPath;
                        }
                    }
                    openSubKey.Close();
                }
                // Fall back to the install folder relative to the application directory
                if( !Model.IsInstalled )
                {
                    string appSystemDirectory = DirectoryHelper.GetAppSystemDirectory();
                    // Path.Combine appends the relative segments as written, and they are resolved
                    // when the file is checked. For example, C:\A\B\C resolves to C:\A\RalvaLia
                    // Pro 6\RalvaLiaPro.exe.
                    string installPath = Path.Combine( appSystemDirectory, WLPInstallPath );
                    if( File.Exists( installPath ) )
                    {
                        Model.IsInstalled = true;
                        Model.WLPExecutablePath = installPath;
                    }
                }
            }
            catch( Exception ex )
            {
                // Any exception, such as denied registry access, is logged and swallowed, leaving
                // the Model as set up to that point.
                logger.Error( MethodBase.GetCurrentMethod(), ex );
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless; only references are dropped, as this
        /// class holds no handles of its own.
        /// </summary>
        private void Dispose( bool disposing )
        {
            if( !disposed )
            {
                if( disposing )
                {
                    logger = null;
                    Model = null;
                    if( ViewLocator != null )
                    {
                        ViewLocator = null;
                    }
                }
            }
            disposed = true;
        }

        #endregion
    }
}
