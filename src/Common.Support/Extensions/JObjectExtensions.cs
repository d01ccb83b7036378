/*
 * Renders a JSON object as an HTML fragment with every value HTML-encoded. The fragment holds an
 * encoded title, an optional header value, and then one line for each property of a given type
 * that the object holds.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Support.Extensions
{
    public static class JObjectExtensions
    {
        public static string ToHTML(this JObject obj, string title, HTMLLayout layout, TypeInfo type, string headerTagPropertyName)
        {
            var html = new StringBuilder($"<div><h1>{WebUtility.HtmlEncode(title)}</h1>");
            if (obj.TryGetValue(headerTagPropertyName, out var header))
            {
                html.Append($"<header>{Encode(header)}</header>");
            }

            foreach (var property in type.GetProperties())
            {
                // The match ignores case, so a JSON key NAME fills property Name; properties that
                // are absent from the object are skipped.
                var value = obj.GetValue(property.Name, StringComparison.OrdinalIgnoreCase);
                if (value != null)
                {
                    html.Append($"<div><b>{WebUtility.HtmlEncode(property.Name)}</b>: {Encode(value)}</div>");
                }
            }

            return html.Append("</div>").ToString();
        }

        private static string Encode(JToken value)
        {
            // Scalars give their bare text; arrays and objects give compact JSON, for example
            // [1,{"a":"b"}].
            return WebUtility.HtmlEncode(value is JValue ? value.ToString() : value.ToString(Formatting.None));
        }
    }
}
