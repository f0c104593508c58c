namespace DRASANEX.Zennevik
{
    /// <summary>
    /// Model of the .vgdbsettings template: the extension whose values the template writes.
    /// </summary>
    public class RazorModel_Unix_VgdbSettings
    {
        public RazorModel_Unix_VgdbSettings( VsUnix_VGDB_VisualStudioExtension extension )
        {
            Extension = extension;
        }

        public VsUnix_VGDB_VisualStudioExtension Extension { get; }
    }
}
