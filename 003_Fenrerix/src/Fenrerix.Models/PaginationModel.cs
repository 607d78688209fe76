/*
 * Paging state with 1-based pages, derived from total count and page size.
 */
using System;

namespace Fenrerix.Models;

public class PaginationModel
{
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    /// <summary>
    /// Rounds up: 45 items at page size 10 give 5 pages. 0 items give 0 pages, so HasNext is false.
    /// </summary>
    public int TotalPages => (int)Math.Ceiling(TotalCount / (double)PageSize);
    public bool HasPrevious => CurrentPage > 1;
    public bool HasNext => CurrentPage < TotalPages;
}
