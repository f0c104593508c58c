/*
 * Reads a C header, finds the SCE_ORBIS_SDK_VERSION define written as a hex literal, and publishes
 * a short and a full SDK version as project properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using NAnt.Core;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;
using NAnt.Core.Attributes;

namespace NAnt.GetXdkVersion
{
	/// <summary>
	/// Task to extract Kettle SDK version from header.
	/// </summary>
	[TaskName("GetKettleSDKVersion")]
	public class GetKettleSDKVersion : Task
	{
		private string _versionheaderfile;

		[TaskAttribute("SdkVersionHeaderFile", Required = true)]
		public string VersionHeaderFile
		{
			set { _versionheaderfile = value; }
		}

		protected override void ExecuteTask()
		{
			string contents   = File.ReadAllText(_versionheaderfile);
			var    regex      = new System.Text.RegularExpressions.Regex(@"#define\s+SCE_ORBIS_SDK_VERSION\s+\(0x(\d{2})(\d{3})(\d{3})u\)");
			var    match      = regex.Match(contents);

			// Defaults are set first so both properties exist even when the define is not found.
			Project.Properties["package.kettlesdk.InstalledVersion"]     = "0.0";
			Project.Properties["package.kettlesdk.FullInstalledVersion"] = "0.0.0";


			if (match.Groups.Count >= 3)
			{
				string major = match.Groups[1].Value;

				// Only one leading zero is dropped, so "04" becomes "4" but "00" becomes "0".
				if (major.StartsWith("0"))
				{
					major = major.Remove(0, 1);
				}

				// For "(0x04508001u)" the groups are "04", "508" and "001", giving "4.508" here
				// and "4.508.001" below; minor and patch keep their leading zeros.
				Project.Properties["package.kettlesdk.InstalledVersion"] = major + "." + match.Groups[2].Value;

				if (match.Groups.Count >= 4)
				{
					Project.Properties["package.kettlesdk.FullInstalledVersion"] = major + "." + match.Groups[2].Value + "." + match.Groups[3].Value;
				}
			}
		}
	}
}
