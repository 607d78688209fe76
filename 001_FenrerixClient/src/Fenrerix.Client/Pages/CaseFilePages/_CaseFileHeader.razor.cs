/*
 * Renders a sticky header strip with the case file number, damage location and insurance policy
 * number of the case file cascaded from the surrounding layout. It renders nothing while that case
 * file is null.
 */
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Layout(typeof(CaseFileLayout))]
public class CaseFileHeader : ComponentBase
{
    /// <summary>
    /// Filled by the layout's CascadingValue&lt;CaseFileModel&gt;, which is not fixed, so the
    /// header re-renders when the layout swaps in a new case file.
    /// </summary>
    [CascadingParameter]
    public CaseFileModel CaseFile { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CaseFile != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid header sticky-top py-2");
            // The explicit z-index keeps the sticky header above page content that scrolls beneath
            // it.
            builder.AddAttribute(2, "style", "z-index: 12;");
            builder.AddAttribute(3, "b-pi0q3899qw");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-row justify-content-between");
            builder.AddAttribute(6, "b-pi0q3899qw");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class");
            builder.AddAttribute(9, "b-pi0q3899qw");
            builder.AddContent(10, "Sagsnr. ");
            builder.AddContent(11, CaseFile.CaseFileNumber);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n            ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class");
            builder.AddAttribute(15, "b-pi0q3899qw");
            builder.AddContent(16, CaseFile.DamageLocation);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", " text-end");
            builder.AddAttribute(20, "b-pi0q3899qw");
            builder.AddContent(21, "Policenr.: ");
            builder.AddContent(22, CaseFile.InsurancePolicyNumber);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
