// Stand-in for a TM1 server: evaluates the MDX set expressions and SELECT queries that the
// product generates, on the in-memory model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TM1Server
{
    /// <summary>A member of a set: an element of a dimension.</summary>
    public class Member
    {
        public Dimension Dimension;
        public Element Element;
        public Member(Dimension dimension, Element element) { Dimension = dimension; Element = element; }
        public override string ToString() { return "[" + Dimension.Name + "].[" + Element.Name + "]"; }
    }

    public class MdxQuery
    {
        public string Cube;
        public List<List<Member[]>> Axes = new List<List<Member[]>>();
        public Member[] Slicer = new Member[0];
    }

    public class MdxException : Exception
    {
        public MdxException(string message) : base(message) { }
    }

    public class Mdx
    {
        private readonly Model _model;
        private readonly Dimension _defaultDimension;
        private List<string> _tokens;
        private int _pos;

        public Mdx(Model model, Dimension defaultDimension = null)
        {
            _model = model;
            _defaultDimension = defaultDimension;
        }

        // ---------------------------------------------------------------- tokens

        private static readonly Regex TokenRegex = new Regex(
            @"\s*(?:(\[(?:[^\]]|\]\])*\])|(""(?:[^""]|"""")*""|'(?:[^']|'')*')|(\d+(?:\.\d+)?)|(<=|>=|<>|[{}(),.*=<>+\-/:&])|([A-Za-z_][A-Za-z0-9_]*))",
            RegexOptions.Compiled);

        private void Tokenize(string text)
        {
            _tokens = new List<string>();
            _pos = 0;
            int i = 0;
            while (i < text.Length)
            {
                if (Char.IsWhiteSpace(text[i])) { i++; continue; }
                Match m = TokenRegex.Match(text, i);
                if (!m.Success || m.Index != i && text.Substring(i, m.Index - i).Trim().Length > 0)
                    throw new MdxException("Syntax error in MDX at: " + text.Substring(i));
                _tokens.Add(m.Value.Trim());
                i = m.Index + m.Length;
            }
        }

        private string Peek(int ahead = 0) { return _pos + ahead < _tokens.Count ? _tokens[_pos + ahead] : null; }
        private string Next() { return _pos < _tokens.Count ? _tokens[_pos++] : null; }
        private bool Is(string token, int ahead = 0) { return String.Equals(Peek(ahead), token, StringComparison.OrdinalIgnoreCase); }
        private bool Accept(string token) { if (Is(token)) { _pos++; return true; } return false; }
        private void Expect(string token)
        {
            if (!Accept(token))
                throw new MdxException("Expected '" + token + "' but found '" + (Peek() ?? "end of query") + "'");
        }

        private static string Unbracket(string token)
        {
            return token.StartsWith("[") ? token.Substring(1, token.Length - 2).Replace("]]", "]") : token;
        }

        private static string Unquote(string token)
        {
            char q = token[0];
            return token.Substring(1, token.Length - 2).Replace(new string(q, 2), q.ToString());
        }

        // ---------------------------------------------------------------- entry points

        public List<Member[]> EvaluateSet(string expression)
        {
            Tokenize(expression);
            List<Member[]> set = ParseSet();
            if (_pos != _tokens.Count)
                throw new MdxException("Unexpected '" + Peek() + "' in MDX");
            return set;
        }

        public MdxQuery EvaluateQuery(string query)
        {
            Tokenize(query);
            var result = new MdxQuery();
            Expect("SELECT");
            var axes = new List<KeyValuePair<int, List<Member[]>>>();
            do
            {
                bool nonEmpty = false;
                if (Is("NON") && Is("EMPTY", 1)) { _pos += 2; nonEmpty = true; }
                List<Member[]> set = ParseSet();
                Expect("ON");
                string axis = Next();
                // Only COLUMNS and ROWS are recognised as axis names. Any other word, such as
                // PAGES or the AXIS(n) form that MDX accepts, goes to int.Parse and fails with a
                // FormatException.
                int number = axis.Equals("COLUMNS", StringComparison.OrdinalIgnoreCase) ? 0 : axis.Equals("ROWS", StringComparison.OrdinalIgnoreCase) ? 1 : int.Parse(axis);
                axes.Add(new KeyValuePair<int, List<Member[]>>(number, set));
                // An MDX server drops empty tuples from a NON EMPTY axis. This evaluator keeps
                // every tuple in the returned axis and only records the axis number in
                // NonEmptyAxes.
                if (nonEmpty) NonEmptyAxes.Add(number);
            } while (Accept(","));
            Expect("FROM");
            result.Cube = Unbracket(Next());
            if (Accept("WHERE"))
                result.Slicer = ParseSet().SelectMany(t => t).ToArray();
            result.Axes = axes.OrderBy(a => a.Key).Select(a => a.Value).ToList();
            return result;
        }

        /// <summary>The axes of the last query that were asked NON EMPTY.</summary>
        public HashSet<int> NonEmptyAxes = new HashSet<int>();

        // ---------------------------------------------------------------- sets

        private List<Member[]> ParseSet()
        {
            List<Member[]> set = ParseTerm();
            while (true)
            {
                // Here + concatenates the two sets and keeps repeated tuples, whereas MDX's + is a
                // union that removes them.
                if (Accept("*")) set = CrossJoin(set, ParseTerm());
                else if (Accept("+")) set = set.Concat(ParseTerm()).ToList();
                else if (Is("-")) { _pos++; set = Except(set, ParseTerm()); }
                else return set;
            }
        }

        private List<Member[]> ParseTerm()
        {
            List<Member[]> set;
            if (Accept("{"))
            {
                set = new List<Member[]>();
                if (!Is("}"))
                    do set.AddRange(ParseSet()); while (Accept(","));
                Expect("}");
            }
            else if (Accept("("))
            {
                set = ParseSet();
                while (Accept(","))
                    set = CrossJoin(set, ParseSet());
                Expect(")");
            }
            else if (Peek() != null && Peek().StartsWith("["))
                set = ParseMemberReference();
            else if (Peek() != null && Is("(", 1))
                set = ParseFunction(Next());
            else
                throw new MdxException("Unexpected '" + (Peek() ?? "end of query") + "' in MDX");
            return ParseSuffixes(set);
        }

        private List<string> ParseNameParts()
        {
            var parts = new List<string> { Unbracket(Next()) };
            while (Is(".") && Peek(1) != null && Peek(1).StartsWith("["))
            {
                _pos++;
                parts.Add(Unbracket(Next()));
            }
            return parts;
        }

        private List<Member[]> ParseMemberReference()
        {
            List<string> parts = ParseNameParts();
            Dimension dim = _model.Dimension(parts[0]);
            if (dim == null)
            {
                if (_defaultDimension == null || _defaultDimension.Element(parts[0]) == null)
                    throw new MdxException("Unknown dimension [" + parts[0] + "]");
                dim = _defaultDimension;
                parts.Insert(0, dim.Name);
            }
            if (parts.Count >= 3 && Model.Same(parts[1], dim.Name))
                parts.RemoveAt(1);
            if (parts.Count == 1)
            {
                _pendingDimension = dim;
                return new List<Member[]>();
            }
            string name = parts[parts.Count - 1];
            Element element = dim.Element(name);
            if (element != null)
                return One(dim, element);
            Subset subset = dim.Subset(name, false) ?? dim.Subset(name, true);
            if (subset != null)
                return SubsetSet(dim, subset);
            throw new MdxException("Unknown member [" + name + "] in dimension [" + dim.Name + "]");
        }

        private Dimension _pendingDimension;

        private List<Member[]> ParseSuffixes(List<Member[]> set)
        {
            while (Is(".") && Peek(1) != null && !Peek(1).StartsWith("["))
            {
                _pos++;
                string suffix = Next();
                switch (suffix.ToUpperInvariant())
                {
                    case "MEMBERS":
                    case "ALLMEMBERS":
                        set = Members(TakeDimension(set));
                        break;
                    case "CHILDREN":
                        set = set.SelectMany(t => Children(t[0])).ToList();
                        break;
                    case "PARENT":
                        set = set.Where(t => t[0].Element.Parents.Count > 0)
                                 .Select(t => new[] { new Member(t[0].Dimension, t[0].Dimension.Element(t[0].Element.Parents[0])) }).ToList();
                        break;
                    default:
                        throw new MdxException("Unsupported MDX function ." + suffix);
                }
            }
            if (_pendingDimension != null && set.Count == 0)
            {
                // A bare dimension stands for its members.
                set = Members(_pendingDimension);
                _pendingDimension = null;
            }
            return set;
        }

        private Dimension TakeDimension(List<Member[]> set)
        {
            if (_pendingDimension != null)
            {
                Dimension d = _pendingDimension;
                _pendingDimension = null;
                return d;
            }
            if (set.Count > 0)
                return set[0][0].Dimension;
            throw new MdxException(".Members needs a dimension");
        }

        private List<Member[]> ParseFunction(string name)
        {
            Expect("(");
            List<Member[]> set;
            switch (name.ToUpperInvariant())
            {
                case "HIERARCHIZE":
                    set = ParseSet();
                    // The optional second argument, such as POST, is read and ignored, so parents
                    // always come before their children. With POST, MDX puts children ahead of
                    // their parents.
                    if (Accept(",")) Next();
                    set = Hierarchize(set);
                    break;
                case "TM1SUBSETALL":
                    set = Members(TakeDimension(ParseSet()));
                    break;
                case "TM1SUBSETTOSET":
                    {
                        Dimension dim = TakeDimension(ParseSet());
                        Expect(",");
                        string subsetName = Unquote(Next());
                        Subset subset = dim.Subset(subsetName, false) ?? dim.Subset(subsetName, true);
                        if (subset == null) throw new MdxException("Unknown subset [" + subsetName + "]");
                        set = SubsetSet(dim, subset);
                        break;
                    }
                case "TM1FILTERBYLEVEL":
                    {
                        set = ParseSet();
                        var levels = new List<int>();
                        while (Accept(",")) levels.Add(int.Parse(Next()));
                        set = set.Where(t => levels.Contains(t[0].Element.Level)).ToList();
                        break;
                    }
                case "TM1DRILLDOWNMEMBER":
                    {
                        set = ParseSet();
                        Expect(",");
                        List<Member[]> drill = null;
                        if (!Accept("ALL")) drill = ParseSet();
                        bool recursive = false;
                        if (Accept(",")) recursive = Next().Equals("RECURSIVE", StringComparison.OrdinalIgnoreCase);
                        var result = new List<Member[]>();
                        foreach (Member[] t in set)
                        {
                            result.Add(t);
                            if (drill == null || drill.Any(d => d[0].Element == t[0].Element))
                                result.AddRange(recursive ? Descendants(t[0]).Skip(1) : Children(t[0]));
                        }
                        set = result;
                        break;
                    }
                case "DESCENDANTS":
                    // Any level or flag arguments after the set are skipped, so each member comes
                    // back with all of its descendants. MDX uses those arguments to limit which
                    // levels are returned.
                    set = ParseSet().SelectMany(t => Descendants(t[0])).ToList();
                    while (Accept(",")) Next();
                    break;
                case "FILTER":
                    {
                        set = ParseSet();
                        Expect(",");
                        int start = _pos;
                        var condition = ParseCondition();
                        set = set.Where(t => Truthy(condition(t))).ToList();
                        break;
                    }
                case "ORDER":
                    {
                        set = ParseSet();
                        Expect(",");
                        var key = ParseValue();
                        bool desc = false;
                        // Any word ending in DESC gives descending order, and both ASC and DESC
                        // sort the set flat, as BASC and BDESC do. In MDX, ASC and DESC keep
                        // members grouped under their parents.
                        if (Accept(",")) desc = Next().ToUpperInvariant().EndsWith("DESC");
                        set = SortBy(set, key, desc);
                        break;
                    }
                case "TM1SORT":
                    {
                        set = ParseSet();
                        bool desc = false;
                        if (Accept(",")) desc = Next().ToUpperInvariant().EndsWith("DESC");
                        set = SortBy(set, t => t[0].Element.Name, desc);
                        break;
                    }
                case "TOPCOUNT":
                case "HEAD":
                    {
                        set = ParseSet();
                        Expect(",");
                        int count = (int)double.Parse(Next(), CultureInfo.InvariantCulture);
                        if (Accept(",")) set = SortBy(set, ParseValue(), true);
                        set = set.Take(count).ToList();
                        break;
                    }
                case "TM1FILTERBYPATTERN":
                    {
                        set = ParseSet();
                        Expect(",");
                        string pattern = Unquote(Next());
                        var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                        set = set.Where(t => regex.IsMatch(t[0].Element.Name)).ToList();
                        break;
                    }
                case "CROSSJOIN":
                    set = ParseSet();
                    while (Accept(",")) set = CrossJoin(set, ParseSet());
                    break;
                case "EXCEPT":
                    set = ParseSet();
                    Expect(",");
                    set = Except(set, ParseSet());
                    break;
                case "UNION":
                    set = ParseSet();
                    while (Accept(",")) set = set.Concat(ParseSet()).ToList();
                    // Duplicates are always removed. A trailing ALL argument, which in MDX keeps
                    // duplicates, is not parsed as a set here and raises an MdxException.
                    set = Distinct(set);
                    break;
                case "DISTINCT":
                    set = Distinct(ParseSet());
                    break;
                default:
                    throw new MdxException("Unsupported MDX function " + name);
            }
            Expect(")");
            return set;
        }

        // ---------------------------------------------------------------- values

        private Func<Member[], object> ParseCondition()
        {
            var left = ParseComparison();
            while (Is("AND") || Is("OR"))
            {
                bool and = Next().Equals("AND", StringComparison.OrdinalIgnoreCase);
                var l = left;
                var r = ParseComparison();
                left = and ? (Func<Member[], object>)(t => Truthy(l(t)) && Truthy(r(t))) : (t => Truthy(l(t)) || Truthy(r(t)));
            }
            return left;
        }

        private Func<Member[], object> ParseComparison()
        {
            if (Accept("NOT"))
            {
                var inner = ParseComparison();
                return t => !Truthy(inner(t));
            }
            var left = ParseValue();
            string op = Peek();
            if (op == "=" || op == "<>" || op == "<" || op == ">" || op == "<=" || op == ">=")
            {
                _pos++;
                var right = ParseValue();
                return t => Compare(left(t), right(t), op);
            }
            return left;
        }

        private Func<Member[], object> ParseValue()
        {
            string token = Peek();
            if (token == null)
                throw new MdxException("Unexpected end of MDX");
            if (token.StartsWith("\"") || token.StartsWith("'"))
            {
                _pos++;
                string text = Unquote(token);
                return t => text;
            }
            if (Char.IsDigit(token[0]) || token == "-")
            {
                _pos++;
                double number = token == "-" ? -double.Parse(Next(), CultureInfo.InvariantCulture) : double.Parse(token, CultureInfo.InvariantCulture);
                return t => number;
            }
            if (Accept("("))
            {
                var inner = ParseCondition();
                Expect(")");
                return inner;
            }
            if (token.StartsWith("["))
            {
                List<string> parts = ParseNameParts();
                Dimension dim = _model.Dimension(parts[0]) ?? _defaultDimension;
                if (dim != null && !Model.Same(parts[0], dim.Name))
                    parts.Insert(0, dim.Name);
                if (dim == null)
                    throw new MdxException("Unknown dimension [" + parts[0] + "]");
                if (Accept("."))
                {
                    string word = Next();
                    if (word.Equals("CurrentMember", StringComparison.OrdinalIgnoreCase))
                    {
                        Expect(".");
                        string what = Next();
                        if (what.Equals("Properties", StringComparison.OrdinalIgnoreCase))
                        {
                            Expect("(");
                            string attribute = Unquote(Next());
                            Expect(")");
                            return t => AttributeOf(t, dim, attribute);
                        }
                        if (what.Equals("Name", StringComparison.OrdinalIgnoreCase) || what.Equals("UniqueName", StringComparison.OrdinalIgnoreCase))
                            return t => CurrentOf(t, dim)?.Element.Name;
                        if (what.Equals("Level", StringComparison.OrdinalIgnoreCase) && Accept(".") && Next() != null)
                            return t => (double)(CurrentOf(t, dim)?.Element.Level ?? 0);
                        throw new MdxException("Unsupported CurrentMember." + what);
                    }
                    throw new MdxException("Unsupported MDX value ." + word);
                }
                string attr = parts[parts.Count - 1];
                return t => AttributeOf(t, dim, attr);
            }
            throw new MdxException("Unexpected '" + token + "' in MDX");
        }

        private static Member CurrentOf(Member[] tuple, Dimension dim)
        {
            return tuple.FirstOrDefault(m => m.Dimension == dim);
        }

        private static object AttributeOf(Member[] tuple, Dimension dim, string attribute)
        {
            Member member = CurrentOf(tuple, dim);
            if (member == null) return null;
            JToken value = dim.AttributeValue(member.Element, attribute);
            if (value == null) return null;
            return value.Type == JTokenType.Integer || value.Type == JTokenType.Float ? (object)(double)value : (string)value;
        }

        private static bool Truthy(object value)
        {
            if (value is bool b) return b;
            if (value is double d) return d != 0;
            return value != null && (string)value != "";
        }

        private static object Compare(object left, object right, string op)
        {
            int c;
            if (left is double l && (right is double || double.TryParse(right as string, NumberStyles.Any, CultureInfo.InvariantCulture, out _)))
                c = l.CompareTo(right is double r ? r : double.Parse((string)right, CultureInfo.InvariantCulture));
            else
                c = String.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }

        // ---------------------------------------------------------------- set helpers

        private static List<Member[]> One(Dimension dim, Element element)
        {
            return new List<Member[]> { new[] { new Member(dim, element) } };
        }

        public List<Member[]> Members(Dimension dim)
        {
            return dim.Hierarchized().Select(e => new[] { new Member(dim, e) }).ToList();
        }

        public List<Member[]> SubsetSet(Dimension dim, Subset subset)
        {
            if (!String.IsNullOrEmpty(subset.Expression))
                return new Mdx(_model, dim).EvaluateSet(subset.Expression);
            return subset.Elements.Select(dim.Element).Where(e => e != null).Select(e => new[] { new Member(dim, e) }).ToList();
        }

        private static IEnumerable<Member[]> Children(Member member)
        {
            return member.Element.Children.Select(member.Dimension.Element).Where(e => e != null).Select(e => new[] { new Member(member.Dimension, e) });
        }

        private static IEnumerable<Member[]> Descendants(Member member)
        {
            var list = new List<Element>();
            member.Dimension.AddTree(member.Element, list, new HashSet<string>());
            return list.Select(e => new[] { new Member(member.Dimension, e) });
        }

        private static List<Member[]> Hierarchize(List<Member[]> set)
        {
            if (set.Count == 0) return set;
            var order = new Dictionary<Element, int>();
            foreach (Dimension dim in set[0].Select(m => m.Dimension).Distinct())
            {
                var all = dim.Hierarchized();
                for (int i = 0; i < all.Count; i++) order[all[i]] = i;
            }
            return Distinct(set).OrderBy(t => t.Select(m => order.TryGetValue(m.Element, out int i) ? i : int.MaxValue).ToArray(), new ArrayComparer()).ToList();
        }

        private static List<Member[]> SortBy(List<Member[]> set, Func<Member[], object> key, bool desc)
        {
            var sorted = set.Select((t, i) => new { t, i, k = key(t) })
                .OrderBy(x => x.k is double ? 0 : 1)
                .ThenBy(x => x.k is double d ? d : 0)
                .ThenBy(x => x.k as string ?? "", StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.i).Select(x => x.t).ToList();
            if (desc) sorted.Reverse();
            return sorted;
        }

        private static List<Member[]> CrossJoin(List<Member[]> a, List<Member[]> b)
        {
            return a.SelectMany(x => b.Select(y => x.Concat(y).ToArray())).ToList();
        }

        private static string TupleKey(Member[] t)
        {
            return String.Join("|", t.Select(m => m.Dimension.Name + ":" + m.Element.Name));
        }

        private static List<Member[]> Except(List<Member[]> a, List<Member[]> b)
        {
            var remove = new HashSet<string>(b.Select(TupleKey));
            return a.Where(t => !remove.Contains(TupleKey(t))).ToList();
        }

        private static List<Member[]> Distinct(List<Member[]> set)
        {
            var seen = new HashSet<string>();
            return set.Where(t => seen.Add(TupleKey(t))).ToList();
        }

        private class ArrayComparer : IComparer<int[]>
        {
            public int Compare(int[] x, int[] y)
            {
                for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
                    if (x[i] != y[i]) return x[i].CompareTo(y[i]);
                return x.Length.CompareTo(y.Length);
            }
        }
    }
}
