namespace QuareTro.Wpf;

/// <summary>Shared WPF <c>pack://application</c> URIs for icons and the logo.</summary>
internal static class QuareTroPackUris
{
    /// <summary>
    /// The three commas stand for the empty authority that the pack scheme requires; the assembly
    /// name before ";component/" must match the built assembly or resources fail to resolve.
    /// </summary>
    internal const string Base = "pack://application:,,,/QuareTro.Wpf;component/";

    public const string OptimizeIcon = Base + "Assets/Icons/OptimizeIcon.png";
    public const string QuareTroLogo = Base + "Assets/Icons/QuareTro.png";
    /// <summary>
    /// Same URI as the plain logo, so both names load one image.
    /// </summary>
    public const string QuareTroFullLogo = QuareTroLogo;
}
