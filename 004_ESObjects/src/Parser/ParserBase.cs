/*
 * Gives SQL parsers a shared base. CleanSql flattens statement text onto one line. FindTopLevel
 * and SplitTopLevel walk the text one character at a time, tracking quotes and parenthesis depth
 * so that only keywords and separators at the outer level count. Both walkers treat '...' and
 * "..." as quoted, and take '[' as opening a quote that ends at ']'. SqlParser runs CleanSql
 * before the walkers and implements Parse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Parser
{
    /// <summary>
    /// Splits statement text at keywords that stand outside quotes, brackets and parentheses.
    /// </summary>
    public abstract class ParserBase
    {
        /// <summary>
        /// The statement on one line: line breaks and tabs become spaces, runs of spaces outside
        /// quotes become one, and trailing semicolons go.
        /// </summary>
        public static string CleanSql(string sql)
        {
            if (String.IsNullOrEmpty(sql))
                return "";
            var sb = new StringBuilder();
            // Holds the character that opened the current quoted run, or '\0' outside quotes.
            // Inside quotes, line breaks, tabs and repeated spaces are kept as written.
            char quote = '\0';
            foreach (char c in sql)
            {
                char ch = quote == '\0' && (c == '\r' || c == '\n' || c == '\t') ? ' ' : c;
                // Drops a space that follows a space, so a line break followed by two spaces
                // collapses to one space.
                if (quote == '\0' && ch == ' ' && sb.Length > 0 && sb[sb.Length - 1] == ' ')
                    continue;
                if (quote == '\0' && (ch == '\'' || ch == '"'))
                    quote = ch;
                else if (ch == quote)
                    quote = '\0';
                sb.Append(ch);
            }
            // TrimEnd removes every trailing semicolon, and the last Trim drops a space left
            // before them: "select a from t ;" gives "select a from t".
            return sb.ToString().Trim().TrimEnd(';').Trim();
        }

        public abstract void Parse(string sql);

        /// <summary>
        /// The positions where each keyword (a regex) starts at nesting depth 0, in text order.
        /// </summary>
        protected static List<KeyValuePair<int, string>> FindTopLevel(string text, string[] keywords)
        {
            var found = new List<KeyValuePair<int, string>>();
            // Counts open parentheses. An unmatched ')' takes it below zero, and after that no
            // keyword is found.
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                    continue;
                }
                if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '[')
                    quote = ']';
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (depth == 0 && (i == 0 || !IsWordChar(text[i - 1])))
                {
                    foreach (string keyword in keywords)
                    {
                        // \G anchors the match at i, and the lookahead rejects a longer word, so
                        // "from" matches in "from t" but not in "fromage". The check above already
                        // rejects "myfrom". The first keyword in the array that matches wins, and
                        // match.Value keeps the text as written.
                        Match match = new Regex(@"\G" + keyword + @"(?![\w])", RegexOptions.IgnoreCase).Match(text, i);
                        if (match.Success)
                        {
                            found.Add(new KeyValuePair<int, string>(i, match.Value));
                            break;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Splits at the separator where it stands at nesting depth 0 and outside quotes.
        /// </summary>
        protected static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '[')
                    quote = ']';
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (c == separator && depth == 0)
                {
                    // For example, "a, f(b, c), 'x,y'" splits into a, f(b, c) and 'x,y'.
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            // The last part is always added, so empty text gives one empty string, and a trailing
            // separator gives an empty last part.
            parts.Add(text.Substring(start).Trim());
            return parts;
        }

        protected static bool IsWordChar(char c)
        {
            return Char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
