/*
 * Generic tree node pairing a value and an optional query parameter with child nodes and an
 * expanded flag.
 */
namespace Fenrerix.Client.Shared.Search;

public class Node<T>
{
    public T Value { get; set; }
    public string? QueryParameter { get; set; }
    public List<Node<T>>? Children { get; set; }

    /// <summary>
    /// False for both a null and an empty child list.
    /// </summary>
    public bool HasChildren => Children is not null && Children.Count > 0;
    public bool IsExpanded { get; set; } = false;

    public Node(T value, string? queryParameter, List<Node<T>>? children = null)
    {
        Value = value;
        QueryParameter = queryParameter;
        Children = children;
    }
}
