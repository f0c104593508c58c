/*
 * Runs the unix-vgdb-visualstudio-extension through Host, writing into a fresh temporary folder.
 * The tests check that a settings file appears only when the enable property is true and the
 * module kind is 32768, and that the make command templates come out with the module's paths
 * filled in.
 */
using System;
using System.IO;
using Xunit;

public class VgdbExtensionTests : IDisposable
{
	readonly string _dir = Directory.CreateTempSubdirectory().FullName;

	public void Dispose() { Directory.Delete(_dir, true); }

	string Run(string enabled, string kind)
	{
		// The -D: templates hold placeholders. The assertions expect <makefile_dir> to become the
		// intermediate dir, <makefile_name> to become core.nant.mak, and <module_output> to become
		// the output dir joined with core.elf.
		return KettleSDKTests.Run("-D:unix-enable-visualgdb=" + enabled,
			"-D:zennevik.build.vgdb.unix.make.buildcmd=-C <makefile_dir> -f <makefile_name> all",
			"-D:zennevik.build.vgdb.unix.make.cleancmd=-f <makefile_dir>/<makefile_name> clean",
			"-D:zennevik.build.vgdb.unix.make.output=<module_output>",
			"unix-vgdb-visualstudio-extension", "module=core", "module-kind=" + kind, "configuration=Debug|x64",
			"intermediate-dir=" + _dir + "/obj", "output-dir=" + _dir + "/bin", "primary-output=core.elf",
			"project-file=Game.vcxproj", "project-output-dir=" + _dir);
	}

	[Fact]
	public void EnabledWritesSettingsFile()
	{
		// The file name comes from the project file's base name and the configuration before the
		// '|', giving Game-Debug.vgdbsettings.
		Assert.StartsWith("    Updating file 'Game-Debug.vgdbsettings'\n", Run("true", "32768"));
		string settings = File.ReadAllText(Path.Combine(_dir, "Game-Debug.vgdbsettings"));
		Assert.Contains("<ConfigurationName>Debug</ConfigurationName>", settings);
		Assert.Contains("<BuildArguments>-C " + _dir + "/obj -f core.nant.mak all</BuildArguments>", settings);
		Assert.Contains("<CleanArguments>-f " + _dir + "/obj/core.nant.mak clean</CleanArguments>", settings);
		Assert.Contains("<MainTargetPath>" + _dir + "/bin/core.elf</MainTargetPath>", settings);
		Assert.Contains("<DeploymentTargetPath>/tmp</DeploymentTargetPath>", settings);
	}

	/// <summary>
	/// Turning the property off, or using kind 16384, leaves the project output folder empty.
	/// </summary>
	[Theory]
	[InlineData("false", "32768")]
	[InlineData("true", "16384")]
	public void DisabledOrOtherKindWritesNoFile(string enabled, string kind)
	{
		Run(enabled, kind);
		Assert.Empty(Directory.GetFiles(_dir));
	}
}
