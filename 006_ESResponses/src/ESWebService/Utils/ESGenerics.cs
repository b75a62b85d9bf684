using System;
using System.Collections.Generic;
using System.Linq;
using ESDynamicWCFService;
using ESDynamicWCFService.Core;
using ESObjects;

namespace ESWebService.Utils
{
    /// <summary>
    /// The response types of the table-mapping route of ESViewBySql.
    /// </summary>
    public static class ESGenerics
    {
        /// <summary>
        /// The published view whose columns TableMapper asks for, on its thread.
        /// </summary>
        [ThreadStatic]
        internal static ESPublishedView View;

        private static readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();

        /// <summary>
        /// A response type, named typeName when first built for a view's row type, whose
        /// Results.RowSet.Rows.Row properties are the columns of the view's rows, as its
        /// published response type (ServiceContractGenerator) has them; with no view, a row of
        /// no columns.
        /// </summary>
        public static Type PublishedViewResponseType(string typeName)
        {
            Type row = typeof(object);
            if (View != null)
            {
                Type response = View.ResponseType ?? ServiceContractGenerator.GenerateResponseType(View);
                Type rows = response.GetProperty("Results").PropertyType.GetProperty("RowSet").PropertyType.GetProperty("Rows").PropertyType;
                row = rows.GetElementType() ?? rows.GetGenericArguments().First();
            }
            lock (_types)
            {
                Type type;
                if (!_types.TryGetValue(row, out type))
                    _types[row] = type = Wrap(typeName, "Results", Wrap(typeName + "Results", "RowSet", Wrap(typeName + "RowSet", "Rows", Wrap(typeName + "Rows", "Row", row))));
                return type;
            }
        }

        private static Type Wrap(string typeName, string propertyName, Type propertyType)
        {
            return DataContractBuilder.GetBuilder(typeName).AddProperty(propertyName, propertyType, null).Build();
        }
    }
}
