/*
 * Declares the display field's parameters. ExtraAttributes collects any caller attribute that
 * matches no declared parameter, for the outer div.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;

namespace Fenrerix.Client.Shared
{
    public partial class SytenexDisplayField
    {
        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool Hidden { get; set; }
        
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object> ExtraAttributes { get; set; }
        
        private readonly string _id = $"{Guid.NewGuid().ToString("N")}";
    }
}
