// Stand-in for the host build tool's Razor wrapper; it hands the rendering on to RazorLight.
using System.IO;
using System.Linq;
using NAnt.Core;
using NAnt.Core.Util;
using DRASANEX.FrameworkTasks.Model;
using RazorLight;

namespace DRASANEX.Razor
{
	public abstract class RazorTemplate<TModel> : TemplatePage<TModel> { }

	public class Razor<TTemplate, TModel> where TTemplate : RazorTemplate<TModel>
	{
		private static readonly RazorLightEngine sEngine = new RazorLightEngineBuilder()
			.SetOperatingAssembly(typeof(TModel).Assembly)
			.UseMemoryCachingProvider()
			.Build();

		public Razor(Project project) { }

		/// <summary>Renders the template file with the model; the compiled template is reused until it or a dependency changes.</summary>
		public string RenderTemplate(PathString template, TModel model, Module module, FileSet dependencies)
		{
			string key = string.Join("|", dependencies.Includes.Prepend(template.Path).Select(f => f + "@" + File.GetLastWriteTimeUtc(f).Ticks));
			return sEngine.CompileRenderStringAsync(key, File.ReadAllText(template.Path), model).GetAwaiter().GetResult();
		}
	}
}
