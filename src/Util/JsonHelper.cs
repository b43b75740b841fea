/*
 * Reformats a JSON string in one left-to-right pass over its characters, tracking the nesting
 * depth and whether the scan is inside a string literal. FormatJson writes line breaks and
 * indentation around brackets and commas through NewLine, and uses NextNonSpace to look past
 * whitespace so an empty object or array is written on one line. The depth and string state last
 * only for a single call.
 */
using System.Text;

namespace Util
{
    /// <summary>
    /// JSON text helpers.
    /// </summary>
    public static class JsonHelper
    {
        const string indent = "    ";

        /// <summary>
        /// Pretty-prints compact JSON: one member or element per line, indented by four spaces per
        /// level, with ": " after keys. Text inside strings is copied as it is; empty objects and
        /// arrays stay as {} and [].
        /// </summary>
        public static string FormatJson(string json)
        {
            StringBuilder builder = new StringBuilder(json.Length * 2);
            int depth = 0;
            bool inString = false;

            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    builder.Append(c);
                    // A backslash and the character after it are copied as a pair, so an escaped
                    // quote such as \" does not end the string.
                    if (c == '\\' && i + 1 < json.Length)
                    {
                        builder.Append(json[++i]);
                    }
                    else if (c == '"')
                    {
                        inString = false;
                    }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        inString = true;
                        builder.Append(c);
                        break;
                    case '{':
                    case '[':
                        builder.Append(c);
                        // When the next non-space character closes a container, both characters
                        // are written and i jumps past it without changing depth, so "{ }" becomes
                        // "{}".
                        int next = NextNonSpace(json, i + 1);
                        if (next < json.Length && (json[next] == '}' || json[next] == ']'))
                        {
                            builder.Append(json[next]);
                            i = next;
                        }
                        else
                        {
                            depth++;
                            NewLine(builder, depth);
                        }
                        break;
                    case '}':
                    case ']':
                        // Depth drops before the line break so the closing bracket lines up with
                        // its opener's line: {"a":1} becomes {, then a line of four spaces and
                        // "a": 1, then }.
                        depth--;
                        NewLine(builder, depth);
                        builder.Append(c);
                        break;
                    case ',':
                        builder.Append(c);
                        NewLine(builder, depth);
                        break;
                    case ':':
                        builder.Append(": ");
                        break;
                    default:
                        // Whitespace outside strings is dropped, since the layout is rebuilt from
                        // the brackets, commas and colons.
                        if (!char.IsWhiteSpace(c))
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            return builder.ToString();
        }

        static int NextNonSpace(string json, int index)
        {
            while (index < json.Length && char.IsWhiteSpace(json[index]))
            {
                index++;
            }
            return index;
        }

        static void NewLine(StringBuilder builder, int depth)
        {
            builder.Append('\n');
            for (int i = 0; i < depth; i++)
            {
                builder.Append(indent);
            }
        }
    }
}
