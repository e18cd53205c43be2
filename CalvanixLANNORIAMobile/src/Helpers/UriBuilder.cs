/*
 * Builds System.Uri values fluently by recording changes and replaying them later. Path and Query
 * each queue an action through With. Build, or the implicit conversion to Uri, starts a fresh
 * System.UriBuilder from the base URI and applies the actions in the order they were added. One
 * instance can therefore be built repeatedly, and each later action sees the edits made by earlier
 * ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Action = System.Action<System.UriBuilder>;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    /// <summary>
    /// Create <see cref="System.Uri"/> objects using <see cref="System.UriBuilder"/>.
    /// </summary>
    /// <example>
    /// <code>
    /// var baseUri = new Uri("http://main.example/segment1");
    /// var uri = new UriBuilder(baseUri)
    ///     .Query(new List&lt;(string, object)&gt; { ("a", 1), ("b", "string") })
    ///     .Path("/segment2");
    /// </code>
    /// </example>
    public class UriBuilder
    {
        private readonly Uri _baseUri;

        /// <summary>
        /// Actions run in insertion order on every Build. The list only grows, so a step cannot be
        /// undone.
        /// </summary>
        private readonly List<Action> _actions = new List<Action>();

        public UriBuilder(Uri baseUri)
        {
            _baseUri = baseUri;
        }

        /// <summary>
        /// Each conversion runs Build again rather than reusing an earlier result.
        /// </summary>
        public static implicit operator Uri(UriBuilder builder) => builder.Build();

        public UriBuilder With(Action action)
        {
            _actions.Add(action);
            return this;
        }

        public Uri Build()
        {
            var uriBuilder = new System.UriBuilder(_baseUri);
            foreach (var action in _actions)
            {
                action(uriBuilder);
            }
            return uriBuilder.Uri;
        }

        public UriBuilder Path(string path)
        {
            // Appends to the existing path, so a base path /segment1 plus /segment2 gives
            // /segment1/segment2.
            return With(uriBuilder => uriBuilder.Path += path);
        }

        public UriBuilder Query(List<(string name, object value)> parameters, bool escapeDataString = true)
        {
            // Sets the whole query string, replacing any query in the base URI or from an earlier
            // Query call. A null list leaves the query untouched.
            return With(uriBuilder =>
            {
                if (parameters == null) return;

                // Null values are skipped. A non-string IEnumerable becomes repeated pairs, so
                // ("id", new[] { 1, 2 }) gives id=1&id=2, while a string stays a single value.
                var list = parameters.Where(x => x.value != null)
                    .Select(x =>
                    {
                        if (x.value is IEnumerable enumerable && !(x.value is string))
                            return string.Join("&",
                                enumerable.Cast<object>().Select(value => BuildPair(x.name, value, escapeDataString)));

                        return BuildPair(x.name, x.value, escapeDataString);
                    });

                uriBuilder.Query = string.Join("&", list);
            });
        }

        private static string BuildPair(string name, object value, bool escapeDataString)
        {
            // A null element inside a collection yields just the name. With escaping on, "a b"
            // becomes a%20b.
            return value != null ? $"{name}={(escapeDataString ? Uri.EscapeDataString(value.ToString()) : value.ToString())}" : name;
        }
    }
}
