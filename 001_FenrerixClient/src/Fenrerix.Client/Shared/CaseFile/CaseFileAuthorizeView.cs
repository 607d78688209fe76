/*
 * Shows its child content only when the cascaded case file passes an optional role filter and an
 * optional loss-event-type filter. The decision is recomputed in OnParametersSet, so it is
 * refreshed before each render that follows a parameter change.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared.CaseFile;

public class CaseFileAuthorizeView : LayoutComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		if (_isAuthorized && ChildContent != null)
		{
			__builder.AddContent(0, ChildContent);
		}
	}

	[CascadingParameter]
	public CaseFileModel? CaseFile { get; set; }

	[Parameter]
	[EditorRequired]
	public CaseFileRole? CaseFileRoles { get; set; }

	[Parameter]
	public IList<LossEventType> LossEventTypes { get; set; } = new List<LossEventType>();

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	private bool _isAuthorized { get; set; }

	protected override void OnParametersSet()
	{
		base.OnParametersSet();
		// A null CaseFile always hides the content. A null role filter or an empty type list means
		// no restriction. HasFlag requires every bit of the case file's role to be set in
		// CaseFileRoles.
		_isAuthorized = CaseFile is not null &&
			(!CaseFileRoles.HasValue || CaseFileRoles.Value.HasFlag(CaseFile.CaseFileRole)) &&
			(!LossEventTypes.Any() || LossEventTypes.Contains(CaseFile.LossEventType));
	}
}
