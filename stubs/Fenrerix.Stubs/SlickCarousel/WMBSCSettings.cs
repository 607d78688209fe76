// Stand-in for the WMBlazorSlickCarousel package, which NuGet does not serve here: only what Fenrerix.Client uses.
// The settings keep the package's lower-case, slick-style names, as the client sets them.
namespace WMBlazorSlickCarousel.WMBSC;

/// <summary>Settings of a carousel at widths above every responsive breakpoint.</summary>
public class WMBSCInitialSettings
{
    public bool arrows { get; set; } = true;
    public bool dots { get; set; }
    public int slidesToShow { get; set; } = 1;
    public int slidesToScroll { get; set; } = 1;
    public bool infinite { get; set; }
    public List<WMBSCResponsiveSettings> responsive { get; set; } = new();
}

/// <summary>Settings in force at window widths up to and including breakpoint (px); the smallest matching one wins.</summary>
public class WMBSCResponsiveSettings
{
    public int breakpoint { get; set; }
    public WMBSCSettings settings { get; set; } = new();
}

public class WMBSCSettings
{
    public int slidesToShow { get; set; } = 1;
    public bool infinite { get; set; }
    public bool arrows { get; set; } = true;
    public bool dots { get; set; }
}
