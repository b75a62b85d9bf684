// Stand-in for a TM1 server: TurboIntegrator is not rebuilt. A process runs here only where it
// uses what the processes that the data agent generates use: a cube view as its datasource, with
// ViewExtractSkipCalcsSet, ViewExtractSkipRuleValuesSet and ViewExtractSkipZeroesSet; its
// variables (one per cube dimension, then the value); assignments, string literals and |;
// IF / ENDIF with @= and %; DIMIX, DTYPE, STR, TRIM, NUMBR, NumberToString and CHAR;
// SetOutputCharacterSet; and TextOutput into the blob or file that it names. Any other process
// is only recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TM1Server
{
    public partial class Server
    {
        private static readonly Regex Token = new Regex(@"\G\s*(?:('(?:[^']|'')*')|(\d+(?:\.\d+)?)|([A-Za-z_][\w.]*)|(@=|[()=,;|%]))");

        /// <summary>A run that failed, with the reason.</summary>
        private class ProcessAborted : Exception
        {
            public ProcessAborted(string message) : base(message) { }
        }

        /// <summary>A statement: an assignment, IF, ENDIF, or a call of a statement function.</summary>
        private class TiStatement
        {
            public string Kind;
            public string Name;
            public List<Func<TiRun, object>> Arguments = new List<Func<TiRun, object>>();
        }

        /// <summary>The state of one run: its variables, extract settings and output files.</summary>
        private class TiRun
        {
            public Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public bool SkipCalcs = true;
            public bool SkipZeroes = true;
            public Dictionary<string, Encoding> Encodings = new Dictionary<string, Encoding>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs a process that uses only what this stand-in runs, with its parameters' values;
        /// false, running nothing, for any other process.
        /// </summary>
        private bool Execute(Process process, Dictionary<string, string> parameters)
        {
            string source = (string)process.DataSource?["Type"] ?? "None";
            if (source != "None" && source != "TM1CubeView")
                return false;
            var procedures = new List<List<TiStatement>>();
            foreach (string procedure in new[] { process.PrologProcedure, process.MetadataProcedure, process.DataProcedure, process.EpilogProcedure })
            {
                List<TiStatement> statements = Parse(procedure);
                if (statements == null)
                    return false;
                procedures.Add(statements);
            }

            var run = new TiRun();
            foreach (ProcessParameter p in process.Parameters)
                run.Variables[p.Name] = p.Type == "Numeric" ? (object)Number(parameters[p.Name]) : parameters[p.Name];
            try
            {
                Run(procedures[0], run);
                List<object[]> records = source == "TM1CubeView" ? ViewRecords(process, run) : new List<object[]>();
                foreach (List<TiStatement> pass in new[] { procedures[1], procedures[2] }.Where(p => p.Count > 0))
                    foreach (object[] record in records)
                    {
                        for (int i = 0; i < record.Length && i < process.Variables.Count; i++)
                            run.Variables[(string)process.Variables[i]["Name"]] = record[i];
                        Run(pass, run);
                    }
                Run(procedures[3], run);
            }
            catch (Exception e)
            {
                throw new ProcessAborted("Process '" + process.Name + "' aborted: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// The cells of the datasource view, as the process's variables take them: the element
        /// of each cube dimension, then the value (text for a String variable).
        /// </summary>
        private List<object[]> ViewRecords(Process process, TiRun run)
        {
            Cube cube = _model.Cube((string)process.DataSource["dataSourceNameForServer"]) ?? throw NotFound("Cube", (string)process.DataSource["dataSourceNameForServer"]);
            string viewName = (string)process.DataSource["view"];
            View view = cube.View(viewName, false) ?? cube.View(viewName, true) ?? throw NotFound("View", viewName);
            List<ViewAxisEntry> entries = view.Titles.Concat(view.Rows).Concat(view.Columns).ToList();
            List<List<string>> axes = cube.Dimensions.Select(d =>
            {
                ViewAxisEntry entry = entries.FirstOrDefault(e => Model.Same(e.Dimension, d));
                return entry == null ? new List<string> { _model.Dimension(d).Hierarchized().First().Name } : AxisEntrySet(entry).Select(t => t[0].Element.Name).ToList();
            }).ToList();
            bool textValue = process.Variables.Count > cube.Dimensions.Count && (string)process.Variables[cube.Dimensions.Count]["Type"] != "Numeric";

            var records = new List<object[]>();
            var index = new int[axes.Count];
            while (axes.All(a => a.Count > 0))
            {
                string[] elements = axes.Select((a, i) => a[index[i]]).ToArray();
                JToken value = cube.Value(_model, elements);
                bool calculated = elements.Select((e, i) => _model.Dimension(cube.Dimensions[i]).Element(e)).Any(e => e.Children.Count > 0);
                if (!(run.SkipCalcs && calculated) && !(run.SkipZeroes && IsEmpty(value)))
                {
                    object cell = value.Type == JTokenType.String ? (string)value : textValue ? (object)NumberToString((double)value) : (double)value;
                    records.Add(elements.Cast<object>().Concat(new[] { cell }).ToArray());
                }
                int d = axes.Count - 1;
                while (d >= 0 && ++index[d] == axes[d].Count)
                    index[d--] = 0;
                if (d < 0)
                    break;
            }
            return records;
        }

        private void Run(List<TiStatement> statements, TiRun run)
        {
            for (int i = 0; i < statements.Count; i++)
            {
                TiStatement statement = statements[i];
                switch (statement.Kind)
                {
                    case "=":
                        run.Variables[statement.Name] = statement.Arguments[0](run);
                        break;
                    case "IF":
                        if (Number(statement.Arguments[0](run)) == 0)
                            for (int depth = 1; depth > 0 && ++i < statements.Count; )
                                depth += statements[i].Kind == "IF" ? 1 : statements[i].Kind == "ENDIF" ? -1 : 0;
                        break;
                    case "CALL":
                        Call(statement, statement.Arguments.Select(a => a(run)).ToList(), run);
                        break;
                }
            }
        }

        private void Call(TiStatement statement, List<object> args, TiRun run)
        {
            switch (statement.Name.ToUpperInvariant())
            {
                case "VIEWEXTRACTSKIPCALCSSET":
                    run.SkipCalcs = Number(args[2]) != 0;
                    break;
                case "VIEWEXTRACTSKIPZEROESSET":
                    run.SkipZeroes = Number(args[2]) != 0;
                    break;
                case "VIEWEXTRACTSKIPRULEVALUESSET":
                    // The model has no rules: no cell is rule derived.
                    break;
                case "SETOUTPUTCHARACTERSET":
                    run.Encodings[Text(args[0])] = Text(args[1]).ToUpperInvariant().Contains("UTF8") ? new UTF8Encoding(false) : Encoding.GetEncoding(28591);
                    break;
                case "TEXTOUTPUT":
                    string file = Text(args[0]);
                    object delimiter, quote;
                    string q = run.Variables.TryGetValue("DatasourceASCIIQuoteCharacter", out quote) ? Text(quote) : "\"";
                    string line = String.Join(run.Variables.TryGetValue("DatasourceASCIIDelimiter", out delimiter) ? Text(delimiter) : ",", args.Skip(1).Select(a => q + Text(a) + q)) + "\r\n";
                    string path = OutputPath(file);
                    Encoding encoding;
                    byte[] bytes = (run.Encodings.TryGetValue(file, out encoding) ? encoding : Encoding.GetEncoding(28591)).GetBytes(line);
                    using (var stream = new FileStream(path, run.Written.Add(path) ? FileMode.Create : FileMode.Append))
                        stream.Write(bytes, 0, bytes.Length);
                    break;
            }
        }

        /// <summary>A blob's name with ".blb" is the blob; any other name is a file of the server's folder.</summary>
        private string OutputPath(string name)
        {
            if (name.Contains(".."))
                throw new HttpError(400, "Invalid file name '" + name + "'.");
            string blob = Path.Combine(_files, "Blobs", Path.GetFileNameWithoutExtension(name));
            return name.EndsWith(".blb", StringComparison.OrdinalIgnoreCase) && File.Exists(blob) ? blob : Path.Combine(_files, name);
        }

        private object Function(string name, List<object> args)
        {
            switch (name.ToUpperInvariant())
            {
                case "DIMIX":
                    return (double)(DimensionOf(Text(args[0])).Element(Text(args[1]))?.Index ?? 0);
                case "DTYPE":
                    Element element = DimensionOf(Text(args[0])).Element(Text(args[1])) ?? throw new HttpError(400, "Element '" + Text(args[1]) + "' is not in dimension '" + Text(args[0]) + "'.");
                    return element.Children.Count > 0 || element.Type == "Consolidated" ? "C" : element.Type == "String" ? "S" : "N";
                case "STR":
                    return Number(args[0]).ToString("F" + (int)Number(args[2]), CultureInfo.InvariantCulture).PadLeft((int)Number(args[1]));
                case "TRIM":
                    return Text(args[0]).Trim(' ');
                case "NUMBR":
                    return Number(args[0]);
                case "NUMBERTOSTRING":
                    return NumberToString(Number(args[0]));
                case "CHAR":
                    return ((char)(int)Number(args[0])).ToString();
            }
            return null;
        }

        private static string NumberToString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Text(object value)
        {
            return value as string ?? NumberToString((double)value);
        }

        private static double Number(object value)
        {
            double number;
            return value is double ? (double)value : double.TryParse(value as string, NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>The statements of a procedure, or null where it uses anything that isn't run here.</summary>
        private List<TiStatement> Parse(string procedure)
        {
            var tokens = new List<string>();
            string text = procedure ?? "";
            int at = 0;
            // Tokens stop at the first character the pattern cannot read, such as the # of a
            // comment line, so a procedure with comments fails the check below and Execute runs
            // nothing, unlike TurboIntegrator, which skips comment lines.
            for (Match m = Token.Match(text, 0); m.Success && m.Length > 0; m = Token.Match(text, at))
            {
                tokens.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? "#" + m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value);
                at = m.Index + m.Length;
            }
            if (text.Substring(at).Trim().Length > 0)
                return null;
            var statements = new List<TiStatement>();
            try
            {
                int pos = 0;
                while (pos < tokens.Count)
                {
                    var statement = new TiStatement();
                    string first = tokens[pos];
                    if (first.Equals("ENDIF", StringComparison.OrdinalIgnoreCase))
                    {
                        statement.Kind = "ENDIF";
                        pos++;
                    }
                    else if (first.Equals("IF", StringComparison.OrdinalIgnoreCase))
                    {
                        statement.Kind = "IF";
                        pos++;
                        statement.Arguments.Add(Primary(tokens, ref pos));
                    }
                    else if (pos + 1 < tokens.Count && tokens[pos + 1] == "=" && Char.IsLetter(first[0]))
                    {
                        statement.Kind = "=";
                        statement.Name = first;
                        pos += 2;
                        statement.Arguments.Add(Expression(tokens, ref pos));
                    }
                    else if (new[] { "ViewExtractSkipCalcsSet", "ViewExtractSkipRuleValuesSet", "ViewExtractSkipZeroesSet", "SetOutputCharacterSet", "TextOutput" }.Contains(first, StringComparer.OrdinalIgnoreCase))
                    {
                        statement.Kind = "CALL";
                        statement.Name = first;
                        pos++;
                        statement.Arguments.AddRange(ArgumentList(tokens, ref pos));
                    }
                    else
                        return null;
                    if (pos >= tokens.Count || tokens[pos++] != ";")
                        return null;
                    statements.Add(statement);
                }
            }
            catch (FormatException)
            {
                return null;
            }
            return statements;
        }

        private delegate Func<TiRun, object> TiParser(List<string> tokens, ref int pos);

        private Func<TiRun, object> Expression(List<string> tokens, ref int pos)
        {
            return Binary(tokens, ref pos, "%", Comparison, (l, r) => Number(l) != 0 || Number(r) != 0 ? 1.0 : 0.0);
        }

        private Func<TiRun, object> Comparison(List<string> tokens, ref int pos)
        {
            return Binary(tokens, ref pos, "@=", Concatenation, (l, r) => String.Equals(Text(l), Text(r), StringComparison.OrdinalIgnoreCase) ? 1.0 : 0.0);
        }

        private Func<TiRun, object> Concatenation(List<string> tokens, ref int pos)
        {
            return Binary(tokens, ref pos, "|", Primary, (l, r) => Text(l) + Text(r));
        }

        /// <summary>Operands joined by an operator, left to right.</summary>
        private Func<TiRun, object> Binary(List<string> tokens, ref int pos, string op, TiParser operand, Func<object, object, object> combine)
        {
            Func<TiRun, object> left = operand(tokens, ref pos);
            while (pos < tokens.Count && tokens[pos] == op)
            {
                pos++;
                Func<TiRun, object> l = left, r = operand(tokens, ref pos);
                left = run => combine(l(run), r(run));
            }
            return left;
        }

        private Func<TiRun, object> Primary(List<string> tokens, ref int pos)
        {
            if (pos >= tokens.Count)
                throw new FormatException();
            string token = tokens[pos++];
            if (token.StartsWith("'"))
            {
                string literal = token.Substring(1, token.Length - 2).Replace("''", "'");
                return run => literal;
            }
            if (token.StartsWith("#"))
            {
                double number = double.Parse(token.Substring(1), CultureInfo.InvariantCulture);
                return run => number;
            }
            if (token == "(")
            {
                Func<TiRun, object> inner = Expression(tokens, ref pos);
                if (pos >= tokens.Count || tokens[pos++] != ")")
                    throw new FormatException();
                return inner;
            }
            if (!Char.IsLetter(token[0]) && token[0] != '_')
                throw new FormatException();
            if (pos < tokens.Count && tokens[pos] == "(")
            {
                if (!new[] { "DIMIX", "DTYPE", "STR", "TRIM", "NUMBR", "NumberToString", "CHAR" }.Contains(token, StringComparer.OrdinalIgnoreCase))
                    throw new FormatException();
                List<Func<TiRun, object>> args = ArgumentList(tokens, ref pos);
                return run => Function(token, args.Select(a => a(run)).ToList());
            }
            return run =>
            {
                object value;
                if (!run.Variables.TryGetValue(token, out value))
                    throw new HttpError(400, "Variable '" + token + "' is not defined.");
                return value;
            };
        }

        private List<Func<TiRun, object>> ArgumentList(List<string> tokens, ref int pos)
        {
            if (pos >= tokens.Count || tokens[pos++] != "(")
                throw new FormatException();
            var args = new List<Func<TiRun, object>>();
            while (pos < tokens.Count && tokens[pos] != ")")
            {
                args.Add(Expression(tokens, ref pos));
                if (pos < tokens.Count && tokens[pos] == ",")
                    pos++;
            }
            if (pos++ >= tokens.Count)
                throw new FormatException();
            return args;
        }
    }
}
