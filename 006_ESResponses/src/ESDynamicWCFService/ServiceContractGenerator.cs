using ESDynamicWCFService.Core;
using ESObjects;
using System;

namespace ESDynamicWCFService
{
    /// <summary>
    /// Builds the response types of the published objects at run time and registers their
    /// mappings, so Mapper.Map turns an ESResponse into the type a method answers with.
    /// </summary>
    public static class ServiceContractGenerator
    {
        /// <summary>
        /// Namespace of the flattened response types.
        /// </summary>
        public static readonly string FlattenedNamespace = "ESDynamicWCFService.Flattened";

        private static readonly object _generatorLock = new object();

        public static Type GenerateResponseType(ESPublishedView publishedView)
        {
            return GenerateResponseType(publishedView, true);
        }

        /// <summary>
        /// A flattened view (ViewDefn.IsFlattened) answers with one property per row dimension,
        /// attribute and column; any other view with the ESView itself. With useCache false the
        /// type is built anew, as when a view is published again.
        /// </summary>
        public static Type GenerateResponseType(ESPublishedView publishedView, bool useCache)
        {
            string methodName = publishedView.ViewDefn.GetMethodName();
            ESGenerator generator = publishedView.ViewDefn.IsFlattened
                ? (ESGenerator)new FlattenedViewGenerator(publishedView)
                : new DefaultResponseGenerator(publishedView.Results, methodName);
            return Generate(generator, useCache);
        }

        public static Type GenerateResponseType(string methodName, ESResponse response)
        {
            return Generate(new DefaultResponseGenerator(response, methodName), true);
        }

        public static Type GenerateResponseType(ESPublishedSQL publishedSQL)
        {
            return Generate(new SQLResponseGenerator(publishedSQL.Results, publishedSQL.ODBCDefn.MethodName), false);
        }

        public static Type GenerateResponseType(ESPublishedStoredProc publishedStoredProc)
        {
            return Generate(new SQLResponseGenerator(publishedStoredProc.Results, publishedStoredProc.StoredProcDefn.MethodName), false);
        }

        private static Type Generate(ESGenerator generator, bool useCache)
        {
            lock (_generatorLock)
            {
                Type responseType;
                if (useCache && BaseTypeBuilder.TryGetType(generator.GetFullName(), out responseType))
                {
                    return responseType;
                }

                responseType = generator.CreateType(generator.GetFullName());
                generator.SetMapping(responseType);
                return responseType;
            }
        }
    }
}
