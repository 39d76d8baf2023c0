using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Se7enRedLines {
    /// <summary>
    /// How long an IoC registration keeps its instance.
    /// </summary>
    public enum Lifetime {
        Singleton,
        Transient
    }

    public static class UriHelper {
        /// <summary>URL query string (without '?') of the given name/value pairs.</summary>
        public static string BuildQuery(IDictionary<string, string> values) {
            return string.Join("&", values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }

    public static class StringExtensions {
        /// <summary>string.Format with the string as the format.</summary>
        public static string With(this string format, params object[] args) {
            return string.Format(format, args);
        }

        public static bool Contains(this string source, string value, StringComparison comparison) {
            return source != null && value != null && source.IndexOf(value, comparison) >= 0;
        }
    }

    public static class CollectionExtensions {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items) {
            foreach (var item in items.ToList()) collection.Add(item);
        }

        public static void RemoveRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items) {
            foreach (var item in items.ToList()) collection.Remove(item);
        }

        public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match) {
            var items = collection.Where(match).ToList();
            foreach (var item in items) collection.Remove(item);
            return items.Count;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
            foreach (var item in items.ToList()) action(item);
        }
    }

    public static class TaskEx {
        public static Task Run(Action action) { return Task.Run(action); }
        public static Task<T> Run<T>(Func<T> func) { return Task.Run(func); }
        public static Task<T> FromResult<T>(T result) { return Task.FromResult(result); }
    }
}
