/*
 * Layout that owns the case file state shared by the case file pages and passes it down through
 * cascading values. The case file, the current URI (named CurrentUri) and the loaded flag (named
 * CaseFileLoaded) flow down to the header, the menu and the page body. Three fixed setter
 * callbacks let a page push a case file, a loaded flag or its notifications back up. Each setter
 * skips unchanged input and otherwise calls StateHasChanged, so the next render cascades the new
 * values down. The browser title shows the case file number once one is set.
 */
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Layout(typeof(MainLayout))]
public class CaseFileLayout : LayoutComponentBase
{
    private CaseFileModel? _caseFile;
    /// <summary>
    /// Passed to CaseFileMenu; null until CaseFileNotificationsSetter first runs.
    /// </summary>
    private IDictionary<string, IList<NotificationInfo>>? _caseFileNotifications;
    private bool _caseFileLoaded;

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Read at every render, so each render cascades the URI current at that moment.
    /// </summary>
    private string CurrentUri
    {
        get
        {
            return NavigationManager.Uri;
        } 
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Fenrerix | ");
            // Before a case file is set this adds null, so the title is just the prefix.
            title.AddContent(3, _caseFile?.CaseFileNumber);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-column h-100");
        builder.AddAttribute(7, "b-4384gbtbt3");
        builder.OpenComponent<CascadingValue<CaseFileModel>>(8);
        // Not fixed, so a new _caseFile reaches the header and pages on the next render.
        builder.AddComponentParameter(9, "Value", _caseFile);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<CaseFileHeader>(11);
            content.CloseComponent();
            content.AddMarkupContent(12, "\r\n        ");
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "d-flex flex-row h-100");
            content.AddAttribute(15, "b-4384gbtbt3");
            content.OpenComponent<CascadingValue<string>>(16);
            content.AddComponentParameter(17, "Name", "CurrentUri");
            content.AddComponentParameter(18, "Value", CurrentUri);
            content.AddAttribute(19, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<CaseFileMenu>(20);
                menu.AddComponentParameter(21, "CaseFileNotifications", _caseFileNotifications);
                menu.CloseComponent();
            }));
            content.CloseComponent();
            content.AddMarkupContent(22, "\r\n            ");
            content.OpenElement(23, "div");
            content.AddAttribute(24, "class", "container my-4 d-flex flex-column gap-4");
            content.AddAttribute(25, "b-4384gbtbt3");
            content.OpenComponent<CascadingValue<Action<CaseFileModel>>>(26);
            // A new delegate is built on each render, but with IsFixed the children keep the first
            // one; both point at this layout instance, so they behave the same.
            content.AddComponentParameter(27, "Value", new Action<CaseFileModel>(CaseFileSetter));
            content.AddComponentParameter(28, "IsFixed", true);
            content.AddAttribute(29, "ChildContent", (RenderFragment)(caseFileSetterContent =>
            {
                caseFileSetterContent.OpenComponent<CascadingValue<Action<bool>>>(30);
                caseFileSetterContent.AddComponentParameter(31, "Value", new Action<bool>(CaseFileLoadedSetter));
                caseFileSetterContent.AddComponentParameter(32, "IsFixed", true);
                caseFileSetterContent.AddAttribute(33, "ChildContent", (RenderFragment)(loadedSetterContent =>
                {
                    loadedSetterContent.OpenComponent<CascadingValue<Action<IDictionary<string, IList<NotificationInfo>>>>>(34);
                    loadedSetterContent.AddComponentParameter(35, "Value", new Action<IDictionary<string, IList<NotificationInfo>>>(CaseFileNotificationsSetter));
                    loadedSetterContent.AddComponentParameter(36, "IsFixed", true);
                    loadedSetterContent.AddAttribute(37, "ChildContent", (RenderFragment)(notificationsSetterContent =>
                    {
                        notificationsSetterContent.OpenComponent<CascadingValue<bool>>(38);
                        notificationsSetterContent.AddComponentParameter(39, "Name", "CaseFileLoaded");
                        notificationsSetterContent.AddComponentParameter(40, "Value", _caseFileLoaded);
                        // Body sits innermost so the page receives every cascade above it.
                        notificationsSetterContent.AddAttribute(41, "ChildContent", (RenderFragment)(body => body.AddContent(42, Body)));
                        notificationsSetterContent.CloseComponent();
                    }));
                    loadedSetterContent.CloseComponent();
                }));
                caseFileSetterContent.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void CaseFileSetter(CaseFileModel caseFile)
    {
        // Passing the value already held returns early and skips a re-render of the layout and
        // everything under it.
        if (caseFile == _caseFile)
        {
            return;
        }

        _caseFile = caseFile;
        // StateHasChanged is what pushes the new case file down; assigning the field alone changes
        // nothing on screen.
        this.StateHasChanged();
    }

    private void CaseFileLoadedSetter(bool caseFileLoaded)
    {
        if (_caseFileLoaded == caseFileLoaded){
            return;
        }

        _caseFileLoaded = caseFileLoaded;
        this.StateHasChanged(); 
    }
    
    private void CaseFileNotificationsSetter(IDictionary<string, IList<NotificationInfo>> caseFileNotifications)
    {
        if (_caseFileNotifications != null && _caseFileNotifications.Equals(caseFileNotifications))
        {
            return;
        }

        // Stores a copy of the dictionary's entries, so later key changes in the caller's
        // dictionary do not affect the layout, though the lists themselves are shared. A null
        // argument makes the copy constructor throw.
        _caseFileNotifications = new Dictionary<string, IList<NotificationInfo>>(caseFileNotifications);
        this.StateHasChanged();
    }
}
