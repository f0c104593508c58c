// Stand-in for the host build tool's DRASANEX types that the Visual Studio extension calls; not the build tool itself.
using NAnt.Core;
using NAnt.Core.Logging;
using NAnt.Core.Util;
using NAnt.Core.Writers;
using DRASANEX.FrameworkTasks.Model;
using DRASANEX.Zennevik.Build;

namespace DRASANEX.FrameworkTasks.Model
{
	public class Package
	{
		public Project Project { get; set; }
	}

	public class Module
	{
		public string Name { get; set; }
		public uint Kind { get; set; }
		public string Configuration { get; set; }
		public PathString IntermediateDir { get; set; }
		public PathString OutputDir { get; set; }
		public string PrimaryOutputName { get; set; }
		public Package Package { get; set; }

		public bool IsKindOf(uint kind) { return (Kind & kind) == kind; }

		public string PrimaryOutput() { return PrimaryOutputName; }
	}
}

namespace DRASANEX.Zennevik.Build
{
	public class GeneratorInterface
	{
		public string ProjectFileName { get; set; }
		public PathString OutputDir { get; set; }
	}

	public class Generator
	{
		public GeneratorInterface Interface { get; set; }

		/// <summary>The Visual Studio configuration name of a build configuration, e.g. "Debug|x64" gives "Debug".</summary>
		public string GetVSProjTargetConfiguration(string configuration) { return configuration.Split('|')[0]; }
	}
}

namespace DRASANEX.Zennevik.Core
{
	/// <summary>Base of the extensions that the Visual Studio generator calls for each module.</summary>
	public abstract class IMCPPVisualStudioExtension
	{
		public Module Module { get; set; }
		public Generator Generator { get; set; }
		public Log Log { get; set; } = new Log();
		public string LogPrefix { get; set; } = "";

		public virtual void WriteExtensionTool(IXmlWriter writer) { }
	}
}
