// The start: a small host that does the build tool's part for one plug-in task or Visual Studio extension.
// Usage: example [-D:name=value ...] <task-name> [attribute=value ...]
// An extension takes module, module-kind, configuration, intermediate-dir, output-dir, primary-output,
// project-file and project-output-dir as its pairs.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Logging;
using NAnt.Core.Tasks;
using NAnt.Core.Util;
using DRASANEX.FrameworkTasks.Model;
using DRASANEX.Zennevik.Build;
using DRASANEX.Zennevik.Core;

/// <summary>
/// Host stands in for the build tool when running one plug-in, so a plug-in can be tried or tested
/// from the command line or from a TextWriter.
/// </summary>
public static class Host
{
	/// <summary>
	/// Both plug-in assemblies are searched together for a type whose TaskName matches the
	/// requested task, and the first match in this order wins.
	/// </summary>
	static readonly Assembly[] sPlugins = { typeof(NAnt.GetXdkVersion.GetKettleSDKVersion).Assembly, typeof(DRASANEX.Zennevik.VsUnix_VGDB_VisualStudioExtension).Assembly };

	public static int Main(string[] args) { return Run(args, Console.Out); }

	/// <summary>
	/// Returns 2 for a usage error and 1 for any BuildException. On success it returns 0 after
	/// printing every project property, which the tests compare against.
	/// </summary>
	public static int Run(string[] args, TextWriter output)
	{
		var project = new Project();
		int i = 0;
		// Leading -D: arguments become project properties. The split stops at the first '=', so
		// "-D:a=b=c" sets a to "b=c".
		for (; i < args.Length && args[i].StartsWith("-D:"); i++)
		{
			var pair = args[i].Substring(3).Split('=', 2);
			project.Properties[pair[0]] = pair[1];
		}
		// Nothing is left after the -D: options, so there is no task name to run.
		if (i == args.Length)
		{
			output.WriteLine("Usage: example [-D:name=value ...] <task-name> [attribute=value ...]");
			return 2;
		}
		// Every argument after the task name is a name=value pair, split at the first '=' only.
		var values = args.Skip(i + 1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
		try
		{
			var type = sPlugins.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.GetCustomAttribute<TaskNameAttribute>()?.Name == args[i])
				?? throw new BuildException(String.Format("Unknown task '{0}'.", args[i]));
			var plugin = Activator.CreateInstance(type);
			// Extensions get no TaskAttribute properties. Instead the host builds their module,
			// generator and log from the fixed pair names in the header.
			if (plugin is IMCPPVisualStudioExtension extension)
			{
				// As the package's own setup does: the template shipped beside zennevik.dll, unless a -D: names another.
				project.Properties["__zennevik.UnixVgdbVsExtension.data"] ??= Path.Combine(Path.GetDirectoryName(type.Assembly.Location), "UnixVgdbSettings.cshtml");
				extension.Module = new DRASANEX.FrameworkTasks.Model.Module
				{
					Name = values["module"], Kind = uint.Parse(values["module-kind"]), Configuration = values["configuration"],
					IntermediateDir = new PathString(values["intermediate-dir"]), OutputDir = new PathString(values["output-dir"]),
					PrimaryOutputName = values["primary-output"], Package = new Package { Project = project }
				};
				extension.Generator = new Generator { Interface = new GeneratorInterface { ProjectFileName = values["project-file"], OutputDir = new PathString(values["project-output-dir"]) } };
				// Status and warning text both go to the host's writer, so callers see messages
				// such as "Updating file" in the returned output.
				extension.Log = new Log { Status = output, Warning = output };
				extension.WriteExtensionTool(null);
			}
			else
			{
				var task = (Task)plugin;
				task.Project = project;
				// Each public property marked with TaskAttribute is set from the pair of that
				// name. A required one with no pair fails the run before Execute.
				foreach (var property in type.GetProperties())
				{
					var attribute = property.GetCustomAttribute<TaskAttributeAttribute>();
					if (attribute == null) continue;
					if (values.TryGetValue(attribute.Name, out var value)) property.SetValue(task, value);
					else if (attribute.Required) throw new BuildException(String.Format("'{0}' is a required attribute of <{1}>.", attribute.Name, args[i]));
				}
				task.Execute();
			}
		}
		catch (BuildException e)
		{
			output.WriteLine("BUILD FAILED: " + e.Message);
			return 1;
		}
		// Properties are printed only after a successful run, sorted by key, one "name=value" per
		// line.
		foreach (var property in project.Properties.OrderBy(p => p.Key))
		{
			output.WriteLine("{0}={1}", property.Key, property.Value);
		}
		return 0;
	}
}
