// The start: a small host that does the build tool's part for one plug-in task.
// Usage: example [-D:name=value ...] <task-name> [attribute=value ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;

public static class Host
{
	static readonly Assembly[] sPlugins = { typeof(NAnt.GetXdkVersion.GetKettleSDKVersion).Assembly };

	public static int Main(string[] args) { return Run(args, Console.Out); }

	public static int Run(string[] args, TextWriter output)
	{
		var project = new Project();
		int i = 0;
		for (; i < args.Length && args[i].StartsWith("-D:"); i++)
		{
			var pair = args[i].Substring(3).Split('=', 2);
			project.Properties[pair[0]] = pair[1];
		}
		if (i == args.Length)
		{
			output.WriteLine("Usage: example [-D:name=value ...] <task-name> [attribute=value ...]");
			return 2;
		}
		var values = args.Skip(i + 1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
		try
		{
			var type = sPlugins.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.GetCustomAttribute<TaskNameAttribute>()?.Name == args[i])
				?? throw new BuildException(String.Format("Unknown task '{0}'.", args[i]));
			var task = (Task)Activator.CreateInstance(type);
			task.Project = project;
			foreach (var property in type.GetProperties())
			{
				var attribute = property.GetCustomAttribute<TaskAttributeAttribute>();
				if (attribute == null) continue;
				if (values.TryGetValue(attribute.Name, out var value)) property.SetValue(task, value);
				else if (attribute.Required) throw new BuildException(String.Format("'{0}' is a required attribute of <{1}>.", attribute.Name, args[i]));
			}
			task.Execute();
		}
		catch (BuildException e)
		{
			output.WriteLine("BUILD FAILED: " + e.Message);
			return 1;
		}
		foreach (var property in project.Properties.OrderBy(p => p.Key))
		{
			output.WriteLine("{0}={1}", property.Key, property.Value);
		}
		return 0;
	}
}
