// Stand-in for the management server's SDK, written from the project's callers: the WQL engine
// of the in-memory server. It answers the forms the code sends:
//   SELECT * | column, Class.column ... FROM Class [[INNER] JOIN Class ON a.x = b.y]... [WHERE condition]
// with =, !=, LIKE (% and _), AND, OR, NOT and parentheses, on properties, quoted strings and
// unsigned numbers. String comparison ignores case, as WQL does; true/false compare equal to 1/0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    internal sealed class Wql
    {
        private readonly string text;
        private readonly List<string> tokens;
        private readonly List<string> classNames = new List<string>();
        private readonly List<Func<Dictionary<string, WqlResultObject>, bool>> joins = new List<Func<Dictionary<string, WqlResultObject>, bool>>();
        private readonly List<string> columns;
        private readonly Func<Dictionary<string, WqlResultObject>, bool> where = row => true;
        private int pos;

        internal Wql(string query)
        {
            text = query;
            tokens = Tokenize(query);
            Expect("SELECT");
            if (!Accept("*"))
            {
                columns = new List<string>();
                do
                {
                    string column = Next();
                    columns.Add(column.Substring(column.LastIndexOf('.') + 1));
                }
                while (Accept(","));
            }
            Expect("FROM");
            classNames.Add(Next());
            while (Accept("INNER") || Peek("JOIN"))
            {
                Expect("JOIN");
                classNames.Add(Next());
                Expect("ON");
                joins.Add(ParseOr());
            }
            if (Accept("WHERE"))
            {
                where = ParseOr();
            }
            if (pos != tokens.Count)
            {
                throw Invalid();
            }
        }

        internal List<WqlResultObject> Run(ConnectionManagerBase connection)
        {
            List<Dictionary<string, WqlResultObject>> rows = new List<Dictionary<string, WqlResultObject>> { new Dictionary<string, WqlResultObject>(StringComparer.OrdinalIgnoreCase) };
            for (int i = 0; i < classNames.Count; i++)
            {
                string className = classNames[i];
                Func<Dictionary<string, WqlResultObject>, bool> on = i == 0 ? null : joins[i - 1];
                List<WqlResultObject> records = connection.Store.Of(className);
                rows = rows.SelectMany(row => records.Select(record => new Dictionary<string, WqlResultObject>(row, StringComparer.OrdinalIgnoreCase) { [className] = record }))
                    .Where(row => on == null || on(row)).ToList();
            }
            return rows.Where(where)
                .Select(row => row[classNames[0]].Project(connection, columns, classNames.Count > 1 ? classNames.Select(c => row[c]).ToList() : null))
                .ToList();
        }

        /// <summary>The text a value compares as: booleans as 1/0, numbers in invariant form.</summary>
        internal static string Normalize(object value)
        {
            if (value is bool flag)
            {
                return flag ? "1" : "0";
            }
            string textValue = value as string;
            if (textValue != null && (textValue.Equals("true", StringComparison.OrdinalIgnoreCase) || textValue.Equals("false", StringComparison.OrdinalIgnoreCase)))
            {
                return textValue.Length == 4 ? "1" : "0";
            }
            return value == null ? null : Format(value);
        }

        /// <summary>The text a property shows in PropertyList and StringValue.</summary>
        internal static string Format(object value)
        {
            if (value is DateTime date)
            {
                return date.ToString(CultureInfo.CurrentCulture);
            }
            if (value is Array items && !(value is byte[]))
            {
                return string.Join(",", items.Cast<object>().Select(Format));
            }
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private Func<Dictionary<string, WqlResultObject>, bool> ParseOr()
        {
            Func<Dictionary<string, WqlResultObject>, bool> left = ParseAnd();
            while (Accept("OR"))
            {
                Func<Dictionary<string, WqlResultObject>, bool> first = left, second = ParseAnd();
                left = row => first(row) || second(row);
            }
            return left;
        }

        private Func<Dictionary<string, WqlResultObject>, bool> ParseAnd()
        {
            Func<Dictionary<string, WqlResultObject>, bool> left = ParsePrimary();
            while (Accept("AND"))
            {
                Func<Dictionary<string, WqlResultObject>, bool> first = left, second = ParsePrimary();
                left = row => first(row) && second(row);
            }
            return left;
        }

        private Func<Dictionary<string, WqlResultObject>, bool> ParsePrimary()
        {
            if (Accept("NOT"))
            {
                Func<Dictionary<string, WqlResultObject>, bool> inner = ParsePrimary();
                return row => !inner(row);
            }
            if (Accept("("))
            {
                Func<Dictionary<string, WqlResultObject>, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            string left = Next();
            string op = Next().ToUpperInvariant();
            string right = Next();
            return row => Compare(op, Normalize(Operand(row, left)), Normalize(Operand(row, right)));
        }

        private object Operand(Dictionary<string, WqlResultObject> row, string token)
        {
            if (token.StartsWith("'", StringComparison.Ordinal))
            {
                return token.Substring(1);
            }
            if (char.IsDigit(token[0]))
            {
                return token;
            }
            int dot = token.LastIndexOf('.');
            if (dot > 0)
            {
                WqlResultObject record;
                return row.TryGetValue(token.Substring(0, dot), out record) ? record.Value(token.Substring(dot + 1)) : null;
            }
            return classNames.Select(c => row[c].Value(token)).FirstOrDefault(v => v != null);
        }

        /// <summary>Whether two values are equal as '=' compares them: as numbers when both are, else as text ignoring case.</summary>
        internal static bool Equal(object left, object right)
        {
            string a = Normalize(left), b = Normalize(right);
            double x, y;
            bool numbers = double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) & double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            return numbers ? x.Equals(y) : string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private bool Compare(string op, string left, string right)
        {
            switch (op)
            {
                case "=": return Equal(left, right);
                case "!=": return !Equal(left, right);
                case "LIKE":
                    // Square brackets in a LIKE pattern are escaped and match only themselves
                    // here, unlike WQL, where [abc] or [a-z] matches one character of a set.
                    string pattern = "^" + Regex.Escape(right ?? string.Empty).Replace("%", ".*").Replace("_", ".") + "$";
                    return left != null && Regex.IsMatch(left, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // Operators other than =, != and LIKE throw here, unlike WQL, which also has <, >,
                // <=, >=, <> and IS.
                default: throw Invalid();
            }
        }

        private static List<string> Tokenize(string query)
        {
            List<string> list = new List<string>();
            int i = 0;
            while (i < query.Length)
            {
                char c = query[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder literal = new StringBuilder("'");
                    for (i++; i < query.Length && query[i] != c; i++)
                    {
                        i += query[i] == '\\' && i + 1 < query.Length ? 1 : 0;
                        literal.Append(query[i]);
                    }
                    i++;
                    list.Add(literal.ToString());
                }
                else if (c == '=' || c == '!')
                {
                    i += c == '!' ? 2 : 1;
                    list.Add(query.Substring(start, i - start));
                }
                else if ("(),*".IndexOf(c) >= 0)
                {
                    list.Add(c.ToString());
                    i++;
                }
                else
                {
                    while (i < query.Length && (char.IsLetterOrDigit(query[i]) || "_.".IndexOf(query[i]) >= 0))
                    {
                        i++;
                    }
                    if (i == start)
                    {
                        throw new SmsException("Invalid query: " + query);
                    }
                    list.Add(query.Substring(start, i - start));
                }
            }
            return list;
        }

        private bool Peek(string keyword)
        {
            return pos < tokens.Count && tokens[pos].Equals(keyword, StringComparison.OrdinalIgnoreCase);
        }

        private bool Accept(string keyword)
        {
            bool found = Peek(keyword);
            pos += found ? 1 : 0;
            return found;
        }

        private void Expect(string keyword)
        {
            if (!Accept(keyword))
            {
                throw Invalid();
            }
        }

        private string Next()
        {
            if (pos >= tokens.Count)
            {
                throw Invalid();
            }
            return tokens[pos++];
        }

        private SmsException Invalid()
        {
            return new SmsException("Invalid query: " + text);
        }
    }
}
