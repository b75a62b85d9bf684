/*
 * Provides reflection helpers that read and write members along dotted, bracket-indexed paths,
 * plus file and JSON serialization and the launching of a headless browser script.
 * GetPropertyValue resolves each segment to a property or field, and each bracketed key to an item
 * by position or by a key property. SetObjectProperty reuses it to reach the owner of the last
 * member. The CAM sign-in methods pass escaped JSON to RunHeadlessBrowserScript through
 * RunAuthScript and read the passport and cookies back from the script's output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace RenneNia
{
    public static class MiscUtils
    {
        /// <summary>
        /// Splits one segment into a name and an optional bracketed key. "Attributes[Caption]"
        /// gives name Attributes and key Caption, and "[0]" gives an empty name and key 0; any text
        /// after the closing bracket makes the match fail.
        /// </summary>
        private static readonly Regex PathSegment = new Regex(@"^(?<name>[^\[\]]*)(\[(?<key>[^\]]*)\])?$");

        /// <summary>
        /// The folder of the program's own assemblies (not a shadow copy).
        /// </summary>
        public static string GetCurrentDirectory()
        {
            Assembly assembly = typeof(MiscUtils).Assembly;
            try
            {
                // CodeBase keeps the assembly's original location even when it runs from a shadow
                // copy; Location is used whenever reading or parsing it throws.
                return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
            }
            catch (Exception)
            {
                return Path.GetDirectoryName(assembly.Location);
            }
        }

        public static void SerializeToBytes<T>(T obj, string filePath)
        {
            string folder = Path.GetDirectoryName(filePath);
            // A bare file name has no folder, so a folder is created only when the path names one;
            // CreateDirectory does nothing for a folder that already exists.
            if (!String.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(filePath))
                new BinaryFormatter().Serialize(stream, obj);
        }

        public static T DeserializeFromBytes<T>(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
                return (T)new BinaryFormatter().Deserialize(stream);
        }

        public static string SerializeToString(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        public static object GetValue(this object obj, MemberInfo memberInfo)
        {
            if (memberInfo is PropertyInfo property)
                return property.GetValue(obj, null);
            if (memberInfo is FieldInfo field)
                return field.GetValue(obj);
            throw new ArgumentException("Member [" + memberInfo.Name + "] is neither a property nor a field.");
        }

        public static Type GetMemberType(this MemberInfo memberInfo)
        {
            if (memberInfo is PropertyInfo property)
                return property.PropertyType;
            if (memberInfo is FieldInfo field)
                return field.FieldType;
            if (memberInfo is MethodInfo method)
                return method.ReturnType;
            return null;
        }

        /// <summary>
        /// The index N of "collectionName[N]" in a property path, or -1.
        /// </summary>
        public static int GetCollectionIndex(string collectionName, string path)
        {
            if (String.IsNullOrEmpty(path))
                return -1;
            // The name is escaped but the pattern is not anchored, so "Rows" finds 12 in
            // "Dims.Rows[12]" and also in "MyRows[12]". A number too big for int makes int.Parse
            // throw OverflowException.
            Match match = Regex.Match(path, Regex.Escape(collectionName) + @"\[(\d+)\]");
            return match.Success ? int.Parse(match.Groups[1].Value) : -1;
        }

        /// <summary>
        /// Sets the property that a dotted path names on obj ("Attributes[0].Value"), converting
        /// the value to the property's type.
        /// </summary>
        public static void SetObjectProperty(string path, object obj, object value)
        {
            if (obj == null || String.IsNullOrEmpty(path))
                return;
            string fixedPath = "";
            object target = null;
            // Leading and trailing dots are dropped, and every segment but the last is walked by
            // GetPropertyValue to find the owner.
            string[] segments = path.Trim('.').Split('.');
            object owner = obj;
            if (segments.Length > 1)
                owner = GetPropertyValue(obj, String.Join(".", segments.Take(segments.Length - 1)), ref fixedPath, ref target);
            if (owner == null)
                return;
            // The last segment is looked up as a plain public property, ignoring case, so a
            // bracketed key or a field in that position finds nothing and the call sets nothing.
            PropertyInfo property = owner.GetType().GetProperty(segments.Last(), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                return;
            object converted = value;
            // A value not already of the property's type goes through ToString and
            // Converter.FromString, so "5" sets an int to 5 and "" sets it to 0.
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
                converted = Converter.FromString(property.PropertyType, value.ToString());
            property.SetValue(owner, converted, null);
        }

        public static object GetPropertyValue(object obj, string path)
        {
            string fixedPath = "";
            object target = null;
            return GetPropertyValue(obj, path, ref fixedPath, ref target);
        }

        /// <summary>
        /// Follows a dotted path ("RowDimensions[0].Attributes[Caption].Value") from obj. A key
        /// in brackets is an index, or the Name, ID, DimName or ColumnName of an item. fixedPath
        /// is the path with every key turned into its index; targetObj is the object that holds
        /// the last member.
        /// </summary>
        public static object GetPropertyValue(object obj, string path, ref string fixedPath, ref object targetObj)
        {
            fixedPath = "";
            object current = obj;
            if (String.IsNullOrEmpty(path))
                return current;
            foreach (string segment in path.Trim('.').Split('.'))
            {
                if (current == null)
                    return null;
                Match match = PathSegment.Match(segment);
                if (!match.Success)
                    return null;
                string name = match.Groups["name"].Value;
                // targetObj moves to each object before its member is read, so at the end it holds
                // the owner of the last member, or the found item when the path ends in a key.
                targetObj = current;
                if (name != "")
                {
                    PropertyInfo property = current.GetType().GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                    if (property != null)
                    {
                        current = property.GetValue(current, null);
                        // fixedPath takes the declared name rather than the typed one:
                        // "rowdimensions[Region]" becomes "RowDimensions[2]" when Region is the
                        // third item.
                        fixedPath += "." + property.Name;
                    }
                    else
                    {
                        FieldInfo field = current.GetType().GetField(name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                        if (field == null)
                            return null;
                        current = field.GetValue(current);
                        fixedPath += "." + field.Name;
                    }
                }
                if (match.Groups["key"].Success)
                {
                    int index;
                    // A key on a value that is not IEnumerable, or a key that no item matches,
                    // ends the walk with null.
                    current = FindItem(current as IEnumerable, match.Groups["key"].Value, out index);
                    if (current == null)
                        return null;
                    fixedPath += "[" + index + "]";
                    targetObj = current;
                }
            }
            fixedPath = fixedPath.TrimStart('.');
            return current;
        }

        private static object FindItem(IEnumerable items, string key, out int index)
        {
            index = -1;
            if (items == null)
                return null;
            List<object> list = items.Cast<object>().ToList();
            if (int.TryParse(key, out index))
                return index >= 0 && index < list.Count ? list[index] : null;
            string[] keyNames = { "Name", "ID", "DimName", "ColumnName" };
            for (int i = 0; i < list.Count; i++)
            {
                object item = list[i];
                if (item == null)
                    continue;
                // Items are checked in order, and for each one Name, ID, DimName and ColumnName
                // are tried in turn, comparing ToString without regard to case; the first hit
                // wins.
                foreach (string keyName in keyNames)
                {
                    PropertyInfo keyProperty = item.GetType().GetProperty(keyName);
                    object keyValue = keyProperty?.GetValue(item, null);
                    if (keyValue != null && String.Equals(keyValue.ToString(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        index = i;
                        return item;
                    }
                }
            }
            // TryParse set index to 0 for a non-numeric key, so it is set back to -1 when no item
            // matches.
            index = -1;
            return null;
        }

        /// <summary>
        /// Runs the headless browser (ProcessInfo.ExePath) on a script with its arguments, hands
        /// each line it writes to the callbacks and waits up to ProcessInfo.Timeout ms.
        /// </summary>
        public static int RunHeadlessBrowserScript(HeadlessBrowserData data)
        {
            // ProcessInfo is RenneNia's own settings type, holding ExePath, Timeout, credentials
            // and callbacks, and the System.Diagnostics start info is built from it.
            ProcessStartInfo info = data.ProcessInfo ?? new ProcessStartInfo();
            // The script path is both escaped and quoted, while ScriptArgs is only wrapped in
            // quotes, so C:\s\a.js with {\"u\":1} gives "C:\s\a.js" "{\"u\":1}". Without
            // CurrentDirectory, the script's folder becomes the working directory.
            var start = new System.Diagnostics.ProcessStartInfo(info.ExePath)
            {
                // The script's arguments come escaped for the command line, as Application.aspx writes them.
                Arguments = Quote(data.ScriptPath) + " \"" + (data.ScriptArgs ?? "") + "\"" + (String.IsNullOrEmpty(info.Arguments) ? "" : " " + info.Arguments),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = String.IsNullOrEmpty(info.CurrentDirectory) ? Path.GetDirectoryName(data.ScriptPath) : info.CurrentDirectory
            };
            // Credentials apply only when RunAsUser is set and a user name is given; the password
            // is copied character by character into a SecureString, and a null password gives an
            // empty one.
            if (info.RunAsUser && !String.IsNullOrEmpty(info.Username))
            {
                start.UserName = info.Username;
                start.Domain = info.Domain;
                var password = new System.Security.SecureString();
                foreach (char c in info.Password ?? "")
                    password.AppendChar(c);
                start.Password = password;
            }
            using (Process process = new Process { StartInfo = start })
            {
                // The lines reach the callbacks on the caller's thread (Application.aspx writes
                // them to its response), the output's as they come and the errors' at the end.
                var errors = new List<string>();
                // Standard error is read asynchronously so that a full error pipe cannot stall the
                // process while output is read below; the lock is needed because the handler runs
                // on another thread.
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
                process.Start();
                process.BeginErrorReadLine();
                bool timedOut = false;
                // The timer fires once after Timeout ms, or never when Timeout is 0 or less.
                // Killing the process closes its output, which ends the ReadLine loop, and Kill
                // throwing InvalidOperationException after the process has already exited is
                // ignored.
                using (new System.Threading.Timer(_ => { timedOut = true; try { process.Kill(); } catch (InvalidOperationException) { } }, null, info.Timeout > 0 ? info.Timeout : System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                        info.OutputDataReceived?.Invoke(line);
                    process.WaitForExit();
                }
                lock (errors)
                    errors.ForEach(line => info.ErrorDataReceived?.Invoke(line));
                // The error lines are handed over before the timeout is thrown, so a run that
                // timed out still reports them.
                if (timedOut)
                    throw new TimeoutException("The headless browser script [" + data.ScriptPath + "] did not finish in time.");
                return process.ExitCode;
            }
        }

        private static string Quote(string arg)
        {
            return "\"" + Escape(arg) + "\"";
        }

        /// <summary>
        /// Text as one quoted command-line argument holds it: each quote escaped, and the
        /// backslashes before a quote or the end doubled.
        /// </summary>
        private static string Escape(string arg)
        {
            // Each run of backslashes before a quote or at the end is doubled, and each quote
            // becomes \": 'a"b\' becomes 'a\"b\\', while 'a\b' stays as it is, and null gives an
            // empty string.
            return Regex.Replace(arg ?? "", @"(\\*)(""|$)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value == "\"" ? "\\\"" : ""));
        }

        public static CAMAuthData CAMPassportGet(TM1Connection connection)
        {
            return CAMPassportGet(connection, null);
        }

        /// <summary>
        /// Signs in to the CAM dispatcher through the connection's auth script, run by the
        /// headless browser; the script prints a JSON object with the passport and cookies.
        /// </summary>
        public static CAMAuthData CAMPassportGet(TM1Connection connection, ProcessStartInfo psi)
        {
            var scriptData = new AuthScriptData
            {
                UserAgent = connection.UserAgent,
                CamDispatchUri = connection.CamUri,
                CamNamespace = connection.CamNamespace,
                UsernameInputSelector = connection.PAUsernameInputSelector,
                PasswordInputSelector = connection.PAPasswordInputSelector,
                SigninBtnSelector = connection.PASigninBtnSelector,
                Username = connection.UserName,
                Password = connection.Password,
                Proxy = new Proxy(connection.Proxy),
                HeadlessBrowserPath = connection.HeadlessBrowserPath,
                ScriptPath = connection.AuthScript,
                Timeout = connection.AuthScriptTimeout
            };
            if (connection.AuthScriptWriteToFile)
                scriptData.AuthScriptOutputFile = Path.Combine(connection.AuthScriptWriteDirectory ?? Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            psi = psi ?? new ProcessStartInfo();
            // The caller's psi is filled in place, and only where it is empty, so its own ExePath
            // and a positive Timeout are kept.
            if (String.IsNullOrEmpty(psi.ExePath))
                psi.ExePath = connection.HeadlessBrowserPath;
            if (psi.Timeout <= 0)
                psi.Timeout = connection.AuthScriptTimeout;
            // Escape turns each quote in the JSON into \", so the whole object survives as the
            // single quoted argument that RunHeadlessBrowserScript adds.
            return RunAuthScript(new HeadlessBrowserData { ProcessInfo = psi, ScriptPath = connection.AuthScript, ScriptArgs = Escape(JsonConvert.SerializeObject(scriptData)) }, scriptData.AuthScriptOutputFile, connection.AuthScriptDeleteOutputFile);
        }

        /// <summary>
        /// SAML sign-in: the same auth script run, with the caller's browser data.
        /// </summary>
        public static CAMAuthData CAMPassportGetSAML(TM1Connection connection, HeadlessBrowserData data)
        {
            // Each gap in the caller's data is filled from the connection, which changes the
            // passed object; values the caller already gave are kept.
            if (String.IsNullOrEmpty(data.ScriptPath))
                data.ScriptPath = connection.AuthScript;
            if (data.ProcessInfo == null)
                data.ProcessInfo = new ProcessStartInfo();
            if (String.IsNullOrEmpty(data.ProcessInfo.ExePath))
                data.ProcessInfo.ExePath = connection.HeadlessBrowserPath;
            // The default arguments carry no user name or password. ProcessInfo.Timeout is left as
            // given, and 0 there means no process time limit.
            if (String.IsNullOrEmpty(data.ScriptArgs))
                data.ScriptArgs = Escape(JsonConvert.SerializeObject(new AuthScriptData { CamDispatchUri = connection.CamUri, CamNamespace = connection.CamNamespace, UserAgent = connection.UserAgent, Timeout = connection.AuthScriptTimeout }));
            return RunAuthScript(data, null, true);
        }

        private static CAMAuthData RunAuthScript(HeadlessBrowserData data, string outputFile, bool deleteOutputFile)
        {
            var output = new System.Text.StringBuilder();
            // The caller's callback is wrapped so that each line is collected and still passed on;
            // the finally block restores it even when the run times out or fails.
            Action<string> callerOutput = data.ProcessInfo.OutputDataReceived;
            data.ProcessInfo.OutputDataReceived = line => { output.AppendLine(line); callerOutput?.Invoke(line); };
            try
            {
                RunHeadlessBrowserScript(data);
            }
            finally
            {
                data.ProcessInfo.OutputDataReceived = callerOutput;
            }
            string text = output.ToString();
            // A result file, when one exists, replaces the collected output entirely and is
            // deleted after reading if that was asked for.
            if (!String.IsNullOrEmpty(outputFile) && File.Exists(outputFile))
            {
                text = File.ReadAllText(outputFile);
                if (deleteOutputFile)
                    File.Delete(outputFile);
            }
            var result = new CAMAuthData { Cookies = new Dictionary<string, string>() };
            // Only the text from the first '{' to the last '}' is parsed, so 'ready
            // {"passport":"p1","cookies":{"a":"1"}}' gives Passport p1 and cookie a=1. Output
            // without a '{' yields no passport and an empty cookie map.
            int start = text.IndexOf('{');
            if (start == -1)
                return result;
            var parsed = JsonConvert.DeserializeObject<Dictionary<string, object>>(text.Substring(start, text.LastIndexOf('}') - start + 1));
            if (parsed.TryGetValue("passport", out object passport) && passport != null)
                result.Passport = passport.ToString();
            if (parsed.TryGetValue("cookies", out object cookies) && cookies is Newtonsoft.Json.Linq.JObject cookieObject)
                foreach (var cookie in cookieObject)
                    result.Cookies[cookie.Key] = cookie.Value.ToString();
            return result;
        }
    }
}
