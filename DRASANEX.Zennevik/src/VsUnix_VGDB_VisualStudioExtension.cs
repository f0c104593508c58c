/*
 * Generates a VisualGDB settings file for a Visual Studio C++ project when the project property
 * "unix-enable-visualgdb" is true and the module is of the tested kind. WriteExtensionTool checks
 * both conditions and calls WriteVisualGdbSettings. That method builds a Razor model from this
 * extension instance and renders the template named by a project property into a cached writer.
 * The public properties read project properties with defaults, and the make-command properties
 * fill in module-specific placeholders. A handler on the writer's CacheFlushed event logs whether
 * the file on disk was updated.
 */
using System;
using DRASANEX.Zennevik.Core;
using DRASANEX.Razor;
using DRASANEX.Zennevik.Build;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Events;
using NAnt.Core.Util;
using System.IO;
using NAnt.Core.Writers;
using NAnt.Core.Logging;
using DRASANEX.FrameworkTasks.Model;
using NAnt.Core.Reflection;

namespace DRASANEX.Zennevik
{
    /// <summary>
    /// Perform VGDB specific processing for VisualStudio projects
    /// </summary>
    [TaskName("unix-vgdb-visualstudio-extension")]
    public class VsUnix_VGDB_VisualStudioExtension
        : IMCPPVisualStudioExtension
    {
        #region private variables
        /// <summary>
        /// Kind value passed to Module.IsKindOf in WriteExtensionTool; together with IsVisualGDB it
        /// decides whether any settings file is produced.
        /// </summary>
        private const uint VisualGdbModuleKind = 32768;

        /// <summary>
        /// Reads "unix-enable-visualgdb" and is false when the property is not set.
        /// </summary>
        private bool IsVisualGDB
        {
            get
            {
                return Module.Package.Project.Properties.GetBooleanPropertyOrDefault( "unix-enable-visualgdb", false );
            }
        }
        #endregion private variables

        #region public properties

        /// <summary>
        /// Deployment host for the remote target; an empty string when the property is not set.
        /// </summary>
        public string RemoteDeployHostName 
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault( "unix-vgdb-deploymenthost", "" );
            }
        }
        public string RemoteDeployUserName
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault( "unix-vgdb-deploymentusername", "" );
            }
        }
        public string RemoteDeployPath
        {
            get
            {
                // Falls back to "/tmp" when no deployment path is configured; the other remote and
                // toolchain settings fall back to an empty string.
                return Module.Package.Project.Properties.GetPropertyOrDefault( "unix-vgdb-deploymentpath", "/tmp" );
            }
        }
        public string ToolPath
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault( "unix-vgdb-toolchain-bindir", "" );
            }
        }
        /// <summary>
        /// This is the same intermediate directory that the make command properties substitute for
        /// &lt;makefile_dir&gt;.
        /// </summary>
        public string BuildDir
        {
            get
            {
                return Module.IntermediateDir.NormalizedPath;
            }
        }
        public string MakeExe
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault( "zennevik.build.vgdb.unix.make.exe", "" );
            }
        }
        public string BuildArgs
        {
            get
            {
                // The makefile name is built from the module name, so module "core" gives
                // "core.nant.mak".
                var moduleMakefileName = string.Format( "{0}.nant.mak", Module.Name );             
                // Placeholders are replaced by plain text. For example, with the template "-C
                // <makefile_dir> -f <makefile_name>", intermediate directory "/obj/core" and
                // module "core", the result is "-C /obj/core -f core.nant.mak". An unset property
                // gives an empty string.
                return Module.Package.Project.Properties.GetPropertyOrDefault( "zennevik.build.vgdb.unix.make.buildcmd", "" )
                    .Replace( "<makefile_dir>", Module.IntermediateDir.NormalizedPath )
                    .Replace( "<makefile_name>", moduleMakefileName );

            }
        }
        public string RebuildArgs
        {
            get
            {
                var moduleMakefileName = string.Format( "{0}.nant.mak", Module.Name );
                // Same placeholder substitution as BuildArgs, applied to the rebuild command
                // property.
                return Module.Package.Project.Properties.GetPropertyOrDefault( "zennevik.build.vgdb.unix.make.rebuildcmd", "" )
                    .Replace( "<makefile_dir>", Module.IntermediateDir.NormalizedPath )
                    .Replace( "<makefile_name>", moduleMakefileName );

            }
        }
        public string CleanArgs
        {
            get
            {
                var moduleMakefileName = string.Format( "{0}.nant.mak", Module.Name );
                // Same placeholder substitution as BuildArgs, applied to the clean command
                // property.
                return Module.Package.Project.Properties.GetPropertyOrDefault( "zennevik.build.vgdb.unix.make.cleancmd", "" )
                    .Replace( "<makefile_dir>", Module.IntermediateDir.NormalizedPath )
                    .Replace( "<makefile_name>", moduleMakefileName );

            }
        }
        public string PrimaryOutput
        {
            get
            {
                // <module_output> becomes the module's output directory joined by Path.Combine
                // with its primary output file name. A template without the placeholder is
                // returned unchanged.
                return Module.Package.Project.Properties.GetPropertyOrDefault( "zennevik.build.vgdb.unix.make.output", "" )
                    .Replace( "<module_output>", Path.Combine( Module.OutputDir.NormalizedPath, Module.PrimaryOutput() ) );

            }
        }
        /// <summary>
        /// Toolchain executable locations, each read from its own property; an empty string when
        /// the property is not set.
        /// </summary>
        public string GdbExe
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault("unix-vgdb-gdb-path", "");
            }
        }
        public string GccExe
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault("unix-vgdb-gcc-path", "");
            }
        }
        public string GxxExe
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault("unix-vgdb-gxx-path", "");
            }
        }
        public string ArExe
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault("unix-vgdb-ar-path", "");
            }
        }
        public string ObjCopyExe
        {
            get
            {
                return Module.Package.Project.Properties.GetPropertyOrDefault("unix-vgdb-objcopy-path", "");
            }
        }
        #endregion public properties

        #region Public Override IMCPPVisualStudioExtension implementation

        /// <summary>
        /// Writes the VisualGDB settings when VisualGDB is enabled and the module is of the supported kind.
        /// </summary>
        public override void WriteExtensionTool( IXmlWriter writer )
        {
            // Both conditions must hold; if either fails, the method writes nothing and ignores
            // the writer it was given.
            if ( IsVisualGDB 
                && Module.IsKindOf( VisualGdbModuleKind ) )
            {
                WriteVisualGdbSettings();
            }
        }
        #endregion Public Override IMCPPVisualStudioExtension implementation

        public string VCProjConfigName
        {
            get
            {
                // Applies the same configuration mapping that WriteVisualGdbSettings uses to name
                // the settings file.
                return Generator.GetVSProjTargetConfiguration( Module.Configuration );
            }
        }

        #region private methods

        /// <summary>
        /// Writes .vgdbsettings file which contains a list of project runtime settings, configuration mapping etc.
        /// </summary>
        void WriteVisualGdbSettings()
        {
            // The model receives this extension instance, so the rendered template has access to
            // the values exposed by the public properties above.
            var model = new RazorModel_Unix_VgdbSettings( this );
            // The Razor engine is created for the module's project.
            var razor = new Razor<RazorTemplate<RazorModel_Unix_VgdbSettings>, RazorModel_Unix_VgdbSettings>( Module.Package.Project );
                        
            // Get the Visual Studio .vgdbsettings filename.                        
            using ( var writer = new MakeWriter( false ) )
            {
                string vsProjectFilename = Path.GetFileNameWithoutExtension( Generator.Interface.ProjectFileName );
                string vsConfigName = Generator.GetVSProjTargetConfiguration( Module.Configuration );
                // One settings file per project and configuration, e.g. project file
                // "Game.vcxproj" with configuration "Debug|x64" mapped to "Debug" gives
                // "Game-Debug.vgdbsettings".
                string filename = string.Format( "{0}-{1}.vgdbsettings", vsProjectFilename, vsConfigName );
                // The settings file goes into the generator's output directory, next to the
                // project file whose name it reuses.
                writer.FileName = Path.Combine( Generator.Interface.OutputDir.Path, filename );
                // The handler is attached before any content is written, so the flush of this
                // writer is reported by OnVgdbSettingsFileUpdate.
                writer.CacheFlushed += OnVgdbSettingsFileUpdate;

                AssemblyLoader.AssemblyCacheInfo assemblyCacheInfo;
                // When zennevik.dll is not in the assembly cache no content is written, only a
                // warning is logged.
                if ( AssemblyLoader.TryGetCached( "zennevik.dll", out assemblyCacheInfo ) )
                {
                    // The dependency set holds only the cached assembly path.
                    var razorTemplateDependencies = new FileSet();
                    razorTemplateDependencies.Include( assemblyCacheInfo.Path );
                    // The template path property is read with its second argument true, and the
                    // zennevik.dll path is passed as a dependency so the rendered output is tied
                    // to that assembly as well as the template.
                    writer.Write( razor.RenderTemplate( PathString.MakeNormalized( Module.Package.Project.GetPropertyValue( "__zennevik.UnixVgdbVsExtension.data", true ) ), model, Module, razorTemplateDependencies ) );
                }
                else
                {
                    // In this case the writer is disposed without content, and only this warning
                    // records the failure.
                    Log.Warning.WriteLine( "Can't find path for zennevik.dll assembly" );
                }
            }
        }

        /// <summary>
        /// Used for logging purposes.
        /// </summary>
        void OnVgdbSettingsFileUpdate( object sender, CachedWriterEventArgs e )
        {
            // When the event arguments are null, nothing is logged.
            if(e != null )
            {
                // Both labels are twelve characters wide, so status lines align. For example, an
                // update of "Game-Debug.vgdbsettings" logs the prefix, then "    Updating file
                // 'Game-Debug.vgdbsettings'". Only the file name is shown, not the directory.
                Log.Status.WriteLine( @"{0}{1} file '{2}'", 
                    LogPrefix,                                        
                    e.IsUpdatingFile ? "    Updating" : "NOT Updating",
                    Path.GetFileName( e.FileName ) );
            }
        }
        
        #endregion private methods
    }
}
