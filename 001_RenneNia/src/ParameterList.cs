using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenneNia
{
    /// <summary>
    /// The parameters of a web call: named Parameters, and the raw values in call order
    /// (WebParams).
    /// </summary>
    [Serializable]
    public class ParameterList : List<Parameter>
    {
        public ParameterList() { }

        public ParameterList(ParameterInfo[] parameterInfos, object[] values) : this(parameterInfos.Select(p => p.Name).ToArray(), values)
        {
            for (int i = 0; i < parameterInfos.Length && i < Count; i++)
                this[i].ParamType = parameterInfos[i].ParameterType.Name;
        }

        public ParameterList(string[] names, object[] values)
        {
            WebParams = values;
            for (int i = 0; i < names.Length; i++)
                Add(new Parameter { ParamName = names[i], ParamValue = values != null && i < values.Length ? values[i] : null });
        }

        public object[] WebParams { get; set; }

        /// <summary>
        /// The parameter whose cleaned name matches, without regard to case.
        /// </summary>
        public Parameter FindCleanParameter(string name)
        {
            string cleanName = TextUtils.CleanName(name);
            return this.FirstOrDefault(p => p.ParamName != null && String.Equals(TextUtils.CleanName(p.ParamName), cleanName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
