/*
 * Runs the compiler, assembler, archiver and linker with --version, pulls a version number out of
 * each one's standard output with a regular expression, and stores the four results in project
 * properties whose names the build passes in. The parsed versions live in static fields shared by
 * every instance of the task in the process. A tool is run again only while its version is still
 * unparsed; after that the cached string is reused.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

using NAnt.Core;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;
using NAnt.Core.Attributes;

namespace NAnt.GetSdkVersion
{
	/// <summary>
	/// Get Kettle SDK Version information for build tools on PS4.
	/// </summary>
	[TaskName("GetKettleSDKBuildToolsVersion")]
	public class GetKettleSDKBuildToolsVersion : Task
	{
		/// <summary>
		/// Process-wide caches, written only inside sGlobalLock; null means the tool has not yet
		/// yielded a version, so the next execution runs it again.
		/// </summary>
		public static string sCompilerVersion = null;
		public static string sAssemblerVersion = null;
		public static string sArchiverVersion = null;
		public static string sLinkerVersion = null;

		[TaskAttribute("compiler", Required = true)]
		public string Compiler { get; set; }

		[TaskAttribute("assembler", Required = true)]
		public string Assembler { get; set; }

		[TaskAttribute("archiver", Required = true)]
		public string Archiver { get; set; }

		[TaskAttribute("linker", Required = true)]
		public string Linker { get; set; }

		[TaskAttribute("compiler-version-property", Required = true)]
		public string CompilerVersionProperty { get; set; }

		[TaskAttribute("assembler-version-property", Required = true)]
		public string AssemblerVersionProperty { get; set; }

		[TaskAttribute("archiver-version-property", Required = true)]
		public string ArchiverVersionProperty { get; set; }

		[TaskAttribute("linker-version-property", Required = true)]
		public string LinkerVersionProperty { get; set; }
		
		static readonly object sGlobalLock = new object();

		/// <summary>
		/// Runs fname to completion and returns its standard output, one line per non-empty output
		/// line; standard error is not captured and the exit code is not checked. fname is tested
		/// with File.Exists, so it must name an existing file rather than a program found on the
		/// PATH.
		/// </summary>
		private string RunCommand(string fname, string arguments)
		{
			var output = new System.Text.StringBuilder();

			if (!File.Exists(fname))
			{
				throw new BuildException(String.Format("ERROR: Unable to find program: {0}", fname), BuildException.StackTraceType.ShowFullIfVerbose);
			}

			Process p = new System.Diagnostics.Process();
			p.StartInfo.FileName               = fname;
			p.StartInfo.Arguments              = arguments;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.CreateNoWindow         = true;
			p.StartInfo.UseShellExecute        = false;
			p.OutputDataReceived              += (sender, e) => { if (!String.IsNullOrEmpty(e.Data)) output.AppendLine(e.Data); };
			p.Start();
			p.BeginOutputReadLine();
			// Calling WaitForExit after BeginOutputReadLine lets the asynchronous reader finish
			// delivering output before the buffer is returned.
			p.WaitForExit();
			p.Close();

			return output.ToString();
		}

		protected override void ExecuteTask()
		{
			// Holding the lock across all four probes keeps concurrent executions from running the
			// same tools at once or writing the caches together.
			lock (sGlobalLock)
			{
				if (sCompilerVersion == null)
				{
					var output = RunCommand(Compiler, "--version");
					// For output containing "clang version 3.6.1 (...)", group 1 is "3.6.1"; only
					// three numeric parts are kept.
					var regex  = new System.Text.RegularExpressions.Regex(@"clang version (\d+\.\d+\.\d+)");
					var match  = regex.Match(output);
					if (match.Groups.Count >= 2)
					{
						// this leaves us with the optimal number of version groups
						sCompilerVersion = match.Groups[1].Value;
					}
				}

				if (sAssemblerVersion == null)
				{
					var output = RunCommand(Assembler, "--version");
					// The greedy .* makes group 1 the last space-preceded "digits.digits" on that
					// line, e.g. "2.24" from "GNU assembler (GNU Binutils) 2.24".
					var regex  = new System.Text.RegularExpressions.Regex(@"GNU assembler .* (\d+\.\d+)");
					var match  = regex.Match(output);
					if (match.Groups.Count >= 2)
					{
						// this leaves us with the optimal number of version groups
						sAssemblerVersion = match.Groups[1].Value;
					}
				}

				if (sArchiverVersion == null)
				{
					var output = RunCommand(Archiver, "--version");
					var regex  = new System.Text.RegularExpressions.Regex(@"GNU ar .* (\d+\.\d+)");
					var match  = regex.Match(output);
					if (match.Groups.Count >= 2)
					{
						// this leaves us with the optimal number of version groups
						sArchiverVersion = match.Groups[1].Value;
					}
				}

				if (sLinkerVersion == null)
				{
					var output = RunCommand(Linker, "--version");
					var regex  = new System.Text.RegularExpressions.Regex(@"orbis-ld (\d+\.\d+\.\d+\.\d+)");
					var match  = regex.Match(output);
					if (match.Groups.Count >= 2)
					{
						// this leaves us with the optimal number of version groups
						sLinkerVersion = match.Groups[1].Value;
					}
				}
			}

			// These checks run outside the lock in a fixed order, so when a later tool failed, the
			// properties for earlier tools are already set when the exception is thrown.
			if (sCompilerVersion == null)
			{
				throw new BuildException("ERROR: Unable to retrieve ps4 compiler version info!", BuildException.StackTraceType.ShowFullIfVerbose);
			}
			Project.Properties[CompilerVersionProperty] = sCompilerVersion;

			if (sAssemblerVersion == null)
			{
				throw new BuildException("ERROR: Unable to retrieve ps4 assembler version info!", BuildException.StackTraceType.ShowFullIfVerbose);
			}
			Project.Properties[AssemblerVersionProperty] = sAssemblerVersion;

			if (sArchiverVersion == null)
			{
				throw new BuildException("ERROR: Unable to retrieve ps4 archiver version info!", BuildException.StackTraceType.ShowFullIfVerbose);
			}
			Project.Properties[ArchiverVersionProperty] = sArchiverVersion;

			if (sLinkerVersion == null)
			{
				throw new BuildException("ERROR: Unable to retrieve ps4 linker version info!", BuildException.StackTraceType.ShowFullIfVerbose);
			}
			Project.Properties[LinkerVersionProperty] = sLinkerVersion;
		}
	}
}
