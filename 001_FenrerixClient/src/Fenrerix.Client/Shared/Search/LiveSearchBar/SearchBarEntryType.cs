/*
 * Lists the kinds of entry a live search bar can hold, each tagged with a display name.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar {
    public enum SearchBarEntryType {
        [FenrerixDisplayName("fritekst")]
        FreeText = 0,
        [FenrerixDisplayName("sagsbehandler")]
        Caseworker = 1,
        [FenrerixDisplayName("taksator")]
        LocalAssessor = 2,
    }
}
