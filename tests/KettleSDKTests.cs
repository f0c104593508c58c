/*
 * Runs the Kettle SDK version tasks through Host in a fresh temporary folder and checks the
 * properties and failure messages that Host prints. Fake tools are small shell scripts written to
 * that folder and marked executable, so each test controls exactly what version text a tool
 * prints.
 */
using System;
using System.IO;
using NAnt.GetSdkVersion;
using Xunit;

public class KettleSDKTests : IDisposable
{
	readonly string _dir = Directory.CreateTempSubdirectory().FullName;

	public KettleSDKTests()
	{
		// These are static fields, so they outlive each test instance. Clearing them stops one
		// test's values from reaching the next.
		GetKettleSDKBuildToolsVersion.sCompilerVersion = GetKettleSDKBuildToolsVersion.sAssemblerVersion = null;
		GetKettleSDKBuildToolsVersion.sArchiverVersion = GetKettleSDKBuildToolsVersion.sLinkerVersion = null;
	}

	public void Dispose() { Directory.Delete(_dir, true); }

	internal static string Run(params string[] args)
	{
		var output = new StringWriter();
		Host.Run(args, output);
		return output.ToString();
	}

	string Write(string name, string text)
	{
		string path = Path.Combine(_dir, name);
		File.WriteAllText(path, text);
		// Mode 0b111_101_101 is rwxr-xr-x, which lets the shell scripts run as programs.
		File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
		return path;
	}

	/// <summary>
	/// The assembler, archiver and linker are always the same fake scripts, so only the compiler
	/// changes between tests. The short property names keep the expected output small.
	/// </summary>
	string RunTools(string compiler)
	{
		return Run("GetKettleSDKBuildToolsVersion", "compiler=" + compiler,
			"assembler=" + Write("as", "#!/bin/sh\necho 'GNU assembler (GNU Binutils) 2.25.1 20150101'\n"),
			"archiver=" + Write("ar", "#!/bin/sh\necho 'GNU ar (GNU Binutils) 2.26'\n"),
			"linker=" + Write("ld", "#!/bin/sh\necho 'orbis-ld 5.0.8.1'\n"),
			"compiler-version-property=cc", "assembler-version-property=as", "archiver-version-property=ar", "linker-version-property=ld");
	}

	[Fact]
	public void SdkVersionIsReadFromHeader()
	{
		string output = Run("GetKettleSDKVersion", "SdkVersionHeaderFile=" + Write("v.h", "#define SCE_ORBIS_SDK_VERSION (0x05008001u)\n"));
		Assert.Contains("package.kettlesdk.InstalledVersion=5.008\n", output);
		Assert.Contains("package.kettlesdk.FullInstalledVersion=5.008.001\n", output);
	}

	[Fact]
	public void SdkVersionWithoutDefineKeepsDefaults()
	{
		string output = Run("GetKettleSDKVersion", "SdkVersionHeaderFile=" + Write("v.h", "#define OTHER_VERSION (0x05008001u)\n"));
		Assert.Contains("package.kettlesdk.InstalledVersion=0.0\n", output);
		Assert.Contains("package.kettlesdk.FullInstalledVersion=0.0.0\n", output);
	}

	[Fact]
	public void ToolVersionsAreStoredInProperties()
	{
		// This compiler prints its version only when called with --version.
		string output = RunTools(Write("cc", "#!/bin/sh\n[ \"$1\" = --version ] && echo 'clang version 3.6.1 (tags/RELEASE_361)'\n"));
		// The whole output is compared, since Host prints the sorted properties and these four are
		// the only ones set.
		Assert.Equal("ar=2.26\nas=2.25\ncc=3.6.1\nld=5.0.8.1\n", output);
	}

	[Fact]
	public void MissingToolFails()
	{
		string missing = Path.Combine(_dir, "missing");
		// A compiler path that does not exist fails the run, and Host adds "BUILD FAILED: " in
		// front of the message.
		Assert.Equal("BUILD FAILED: ERROR: Unable to find program: " + missing + "\n", RunTools(missing));
	}

	[Fact]
	public void ToolWithoutVersionFails()
	{
		Assert.Equal("BUILD FAILED: ERROR: Unable to retrieve ps4 compiler version info!\n", RunTools(Write("cc", "#!/bin/sh\necho 'no version here'\n")));
	}
}
