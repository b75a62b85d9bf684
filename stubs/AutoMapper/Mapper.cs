// Stand-in for the AutoMapper library's old static API (Mapper.CreateMap, ForMember with MapFrom
// and ResolveUsing, ValueResolver), which no served version has. Only the members the web
// service calls are here; they map for real: members by name, nested objects, lists to arrays,
// and the resolvers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AutoMapper
{
    /// <summary>Computes a destination member from the whole source object.</summary>
    public interface IValueResolver
    {
        object Resolve(object source);
    }

    public abstract class ValueResolver<TSource, TDestination> : IValueResolver
    {
        public object Resolve(object source)
        {
            return ResolveCore((TSource)source);
        }

        protected abstract TDestination ResolveCore(TSource source);
    }

    public interface IMemberConfigurationExpression
    {
        void MapFrom(string sourceMember);
        void ResolveUsing(IValueResolver resolver);
    }

    public interface IMappingExpression
    {
        IMappingExpression ForMember(string destinationMember, Action<IMemberConfigurationExpression> options);
    }

    internal class MemberMap : IMemberConfigurationExpression
    {
        public string SourceMember;
        public IValueResolver Resolver;

        public void MapFrom(string sourceMember) { SourceMember = sourceMember; Resolver = null; }
        public void ResolveUsing(IValueResolver resolver) { Resolver = resolver; SourceMember = null; }
    }

    internal class TypeMap : IMappingExpression
    {
        public readonly ConcurrentDictionary<string, MemberMap> Members = new ConcurrentDictionary<string, MemberMap>();

        public IMappingExpression ForMember(string destinationMember, Action<IMemberConfigurationExpression> options)
        {
            var map = new MemberMap();
            options(map);
            Members[destinationMember] = map;
            return this;
        }
    }

    public static class Mapper
    {
        private static readonly ConcurrentDictionary<Tuple<Type, Type>, TypeMap> Maps = new ConcurrentDictionary<Tuple<Type, Type>, TypeMap>();

        /// <summary>The map from one type to another; a second call adds to the same map.</summary>
        public static IMappingExpression CreateMap(Type sourceType, Type destinationType)
        {
            return Maps.GetOrAdd(Tuple.Create(sourceType, destinationType), _ => new TypeMap());
        }

        public static object Map(object source, Type sourceType, Type destinationType)
        {
            if (source == null)
                return null;
            TypeMap map;
            Maps.TryGetValue(Tuple.Create(sourceType, destinationType), out map);
            // Where no map was created for the pair and the source does not already fit, this stub
            // still builds the destination and copies public members by name, whereas AutoMapper
            // throws for a missing type map of complex types.
            if (map == null && destinationType.IsInstanceOfType(source) && !IsCollection(destinationType))
                return source;
            if (map == null && IsCollection(destinationType) && source is IEnumerable items && !(source is string))
                return MapCollection(items, destinationType);
            if (map == null && (destinationType.IsPrimitive || destinationType.IsEnum || destinationType == typeof(string) || destinationType == typeof(decimal)))
                return Convert(source, destinationType);

            object destination = Activator.CreateInstance(destinationType);
            foreach (MemberInfo member in WritableMembers(destinationType))
            {
                MemberMap memberMap = null;
                map?.Members.TryGetValue(member.Name, out memberMap);
                object value;
                if (memberMap?.Resolver != null)
                    value = memberMap.Resolver.Resolve(source);
                else if (!TryRead(source, memberMap?.SourceMember ?? member.Name, out value))
                    continue;
                Type memberType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
                object converted = value == null ? null : memberType.IsInstanceOfType(value) && !IsCollection(memberType) ? value : Map(value, value.GetType(), memberType);
                if (member is PropertyInfo property)
                    property.SetValue(destination, converted, null);
                else
                    ((FieldInfo)member).SetValue(destination, converted);
            }
            return destination;
        }

        private static bool IsCollection(Type type)
        {
            return type.IsArray || type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string);
        }

        private static object MapCollection(IEnumerable items, Type destinationType)
        {
            Type elementType = destinationType.IsArray ? destinationType.GetElementType() : destinationType.GetGenericArguments()[0];
            var mapped = items.Cast<object>().Select(i => i == null ? null : Map(i, i.GetType(), elementType)).ToList();
            if (destinationType.IsArray)
            {
                Array array = Array.CreateInstance(elementType, mapped.Count);
                for (int i = 0; i < mapped.Count; i++)
                    array.SetValue(mapped[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (object item in mapped)
                list.Add(item);
            return list;
        }

        private static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static IEnumerable<MemberInfo> WritableMembers(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsInitOnly));
        }

        private static bool TryRead(object source, string name, out object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            Type type = source.GetType();
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(source, null);
                return true;
            }
            FieldInfo field = type.GetField(name, flags);
            if (field != null)
            {
                value = field.GetValue(source);
                return true;
            }
            value = null;
            return false;
        }
    }
}
