// Stand-in for the host build tool's NAnt.Core types that the plug-ins call; not the build tool itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NAnt.Core.Events;
using NAnt.Core.Types;

namespace NAnt.Core
{
	public class BuildException : Exception
	{
		public enum StackTraceType { ShowFullIfVerbose }

		public BuildException(string message, StackTraceType stackTrace = StackTraceType.ShowFullIfVerbose) : base(message) { }
	}

	public class FileSet
	{
		public List<string> Includes { get; } = new List<string>();

		public void Include(string pattern) { Includes.Add(pattern); }
	}

	public class Project
	{
		public PropertyDictionary Properties { get; } = new PropertyDictionary();

		public string GetPropertyValue(string name, bool required)
		{
			if (required && Properties[name] == null)
			{
				throw new BuildException(String.Format("Property '{0}' is not set.", name));
			}
			return Properties[name];
		}
	}
}

namespace NAnt.Core.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskNameAttribute : Attribute
	{
		public TaskNameAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class TaskAttributeAttribute : Attribute
	{
		public TaskAttributeAttribute(string name) { Name = name; }
		public string Name { get; }
		public bool Required { get; set; }
	}
}

namespace NAnt.Core.Tasks
{
	public abstract class Task
	{
		public Project Project { get; set; }

		/// <summary>
		/// Execute here only calls ExecuteTask. NAnt's Task.Execute also checks the task's if and
		/// unless conditions before running it.
		/// </summary>
		public void Execute() { ExecuteTask(); }

		protected abstract void ExecuteTask();
	}
}

namespace NAnt.Core.Types
{
	public class PropertyDictionary : Dictionary<string, string>
	{
		public new string this[string name]
		{
			get { return TryGetValue(name, out var value) ? value : null; }
			set { base[name] = value; }
		}

		public string GetPropertyOrDefault(string name, string defaultValue)
		{
			return this[name] ?? defaultValue;
		}

		public bool GetBooleanPropertyOrDefault(string name, bool defaultValue)
		{
			return this[name] == null ? defaultValue : bool.Parse(this[name]);
		}
	}
}

namespace NAnt.Core.Util
{
	public class PathString
	{
		public PathString(string path) { Path = path; }

		public string Path { get; }
		public string NormalizedPath { get { return System.IO.Path.GetFullPath(Path).TrimEnd('/'); } }

		public static PathString MakeNormalized(string path) { return new PathString(new PathString(path).NormalizedPath); }
	}
}

namespace NAnt.Core.Logging
{
	public class Log
	{
		public TextWriter Status { get; set; } = Console.Out;
		public TextWriter Warning { get; set; } = Console.Error;
	}
}

namespace NAnt.Core.Reflection
{
	public static class AssemblyLoader
	{
		public class AssemblyCacheInfo
		{
			public string Path { get; set; }
		}

		/// <summary>Finds an assembly that this process has loaded by its file name.</summary>
		public static bool TryGetCached(string fileName, out AssemblyCacheInfo info)
		{
			var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && String.Equals(Path.GetFileName(a.Location), fileName, StringComparison.OrdinalIgnoreCase));
			info = assembly == null ? null : new AssemblyCacheInfo { Path = assembly.Location };
			return info != null;
		}
	}
}

namespace NAnt.Core.Events
{
	public class CachedWriterEventArgs : EventArgs
	{
		public CachedWriterEventArgs(bool isUpdatingFile, string fileName) { IsUpdatingFile = isUpdatingFile; FileName = fileName; }
		public bool IsUpdatingFile { get; }
		public string FileName { get; }
	}
}

namespace NAnt.Core.Writers
{
	public interface IXmlWriter { }

	/// <summary>Keeps what is written; on dispose writes FileName only where the text differs from the file on disk.</summary>
	public class MakeWriter : StringWriter
	{
		private readonly bool _writeBOM;

		public MakeWriter(bool writeBOM) { _writeBOM = writeBOM; }

		public string FileName { get; set; }

		public event EventHandler<CachedWriterEventArgs> CacheFlushed;

		protected override void Dispose(bool disposing)
		{
			if (disposing && FileName != null)
			{
				string text = ToString();
				bool updating = !File.Exists(FileName) || File.ReadAllText(FileName) != text;
				if (updating)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
					File.WriteAllText(FileName, text, new UTF8Encoding(_writeBOM));
				}
				CacheFlushed?.Invoke(this, new CachedWriterEventArgs(updating, FileName));
			}
			base.Dispose(disposing);
		}
	}
}
