/*
 * Turns one group from a LINQ GroupBy over content items into a named list that can be enumerated
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    /// <summary>
    /// Items that share one category name, in the order they came.
    /// </summary>
    public class Category<T> : IEnumerable<Content<T>>
    {
        public string Key { get; }
        public List<Content<T>> Items { get; }

        public Category(IGrouping<string, Content<T>> grouping)
        {
            Key = grouping.Key;
            // ToList copies the group once, so enumerating the category later does not run the
            // grouping query again.
            Items = grouping.ToList();
        }

        public IEnumerator<Content<T>> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
