/*
 * One page of items with its pagination data. Deconstruct lets callers write var (items,
 * pagination) = response.
 */
using Fenrerix.Models;

namespace Fenrerix.Shared;

public class PagingResponse<T>
{
    public IList<T> Items { get; set; } = [];
    public PaginationModel? Pagination { get; set; }

    public void Deconstruct(out IList<T> items, out PaginationModel? pagination)
    {
        items = Items;
        pagination = Pagination;
    }
}
