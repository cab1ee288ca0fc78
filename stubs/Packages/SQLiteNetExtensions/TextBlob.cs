// Stand-in for the SQLiteNetExtensions package (not served here): the [TextBlob] attribute and
// GetAllWithChildren, the two members the app calls.
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Keeps a property out of the table; its value is stored as JSON text in the string property
    /// that <see cref="TextProperty"/> names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TextBlobAttribute : IgnoreAttribute
    {
        public TextBlobAttribute(string textProperty) => TextProperty = textProperty;

        public string TextProperty { get; }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    using SQLiteNetExtensions.Attributes;

    public static class ReadOperations
    {
        /// <summary>
        /// Reads the rows that match the filter, then fills each TextBlob property from the JSON
        /// in its text property. A text property that is missing or not a string holds nothing.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            var query = conn.Table<T>();
            var rows = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var property in typeof(T).GetProperties())
            {
                var blob = property.GetCustomAttribute<TextBlobAttribute>();
                var text = blob == null ? null : typeof(T).GetProperty(blob.TextProperty);
                if (text == null || text.PropertyType != typeof(string) || !property.CanWrite)
                {
                    continue;
                }

                foreach (var row in rows)
                {
                    var json = (string)text.GetValue(row);
                    property.SetValue(row, json == null ? null : JsonConvert.DeserializeObject(json, property.PropertyType));
                }
            }

            return rows;
        }
    }
}
