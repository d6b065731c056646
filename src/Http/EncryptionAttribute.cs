/*
 * Marks properties for encryption and walks an object graph by reflection, rewriting every
 * reachable marked string in place with a supplied function. Parse chooses between the collection
 * path and the object path. ParseObject looks only at public properties carrying the attribute: it
 * rewrites a writable string, hands a collection to ParseCollection, or recurses into the value.
 * ParseCollection rewrites string arrays and IList<string> element by element, and otherwise sends
 * each element back to ParseObject or ParseCollection. Nothing is returned; the instance passed in
 * is mutated.
 */
using System.Collections;
using System.Reflection;

namespace SelreDex.Crypto.Http
{
    /// <summary>
    /// 加解密
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class EncryptionAttribute : Attribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public EncryptionAttribute()
        {
        }
    }

    /// <summary>
    /// Holds only the attribute type to look for, so one parser can be reused across calls and
    /// objects.
    /// </summary>
    internal sealed class AttributeParser
    {
        private readonly Type _attributeType;

        public AttributeParser(Type attributeType)
        {
            _attributeType = attributeType ?? throw new ArgumentNullException(nameof(attributeType));
        }

        /// <summary>
        /// Any IEnumerable root goes to ParseCollection, so a root List&lt;string&gt; has all its
        /// strings rewritten without any attribute. A bare string root reaches the last branch of
        /// ParseCollection and throws NotSupportedException.
        /// </summary>
        public void Parse(object instance, Func<string, string> action)
        {
            if (instance == null)
            {
                return;
            }

            if (typeof(IEnumerable).IsAssignableFrom(instance.GetType()))
            {
                ParseCollection(instance, action);
            }
            else
            {
                ParseObject(instance, action);
            }
        }

        private void ParseObject(object instance, Func<string, string> action)
        {
            if (instance == null)
            {
                return;
            }

            // Inherited attributes are not considered because inherit is false. Indexers are
            // excluded because reading them needs index arguments. Static properties are included
            // and read through the same GetValue call.
            PropertyInfo[] encryptProperties = instance.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .Where(x =>
                {
                    return x != null && x.IsDefined(_attributeType, false) && x.GetIndexParameters().Length == 0;
                }).ToArray();

            foreach (var property in encryptProperties)
            {
                Type propType = property.PropertyType;
                // Primitive values such as int or bool are never transformed. Other value types,
                // like decimal, are walked as objects but carry no marked properties of their own.
                if (propType == null || propType.IsPrimitive)
                {
                    continue;
                }

                if (propType.IsArray && propType.GetArrayRank() > 1)
                {
                    continue;
                }

                object? obj = property.GetValue(instance);
                if (obj == null)
                {
                    continue;
                }

                // Only a settable string property can be replaced, since the string itself is
                // immutable; a read-only one is skipped silently.
                if (propType == typeof(string))
                {
                    // 处理 string 类型
                    if (!property.CanWrite)
                    {
                        continue;
                    }

                    string? propStr = obj as string;
                    if (propStr != null)
                    {
                        property.SetValue(instance, action.Invoke(propStr));
                    }
                }
                else if (typeof(IEnumerable).IsAssignableFrom(propType))
                {
                    // Nested collections and objects are visited only when the property holding
                    // them is itself marked.
                    ParseCollection(obj, action);
                }
                else
                {
                    ParseObject(obj, action);
                }
            }
        }

        private void ParseCollection(object instance, Func<string, string> action)
        {
            if (instance == null)
            {
                return;
            }

            var instanceType = instance.GetType();
            Type? elementType;

            // One-dimensional string arrays are rewritten slot by slot. For a jagged string[][]
            // the element type is string[], so each inner array comes back here and is rewritten
            // too.
            if (instanceType.IsArray)
            {
                // 二维数组不解析
                if (instanceType.GetArrayRank() > 1)
                {
                    return;
                }

                elementType = instanceType.GetElementType();
                if (elementType == null || elementType.IsPrimitive
                    || (elementType.IsArray && elementType.GetArrayRank() > 1))
                {
                    return;
                }

                string[]? strs = instance as string[];
                if (strs != null)
                {
                    for (int i = 0; i < strs.Length; ++i)
                    {
                        strs[i] = action.Invoke(strs[i]);
                    }
                    return;
                }

                var collection = instance as IEnumerable;
                if (collection == null)
                {
                    throw new NotSupportedException("Unkown array collection!!!");
                }

                foreach (var obj in collection)
                {
                    if (typeof(IEnumerable).IsAssignableFrom(elementType))
                    {
                        ParseCollection(obj, action);
                        continue;
                    }
                    ParseObject(obj, action);
                }
            }
            else if (instanceType.IsGenericType)
            {
                // For generic types only the first type argument is checked. A Dictionary<string,
                // T> takes the string path, fails the IList<string> cast and is left unchanged,
                // while a List<Foo> walks each Foo.
                elementType = instanceType.GetGenericArguments().FirstOrDefault();
                if (elementType == null || elementType.IsPrimitive
                    || (elementType.IsArray && elementType.GetArrayRank() > 1))
                {
                    return;
                }

                if (elementType == typeof(string))
                {
                    var strs = instance as IList<string>;
                    if (strs != null)
                    {
                        for (int i = 0; i < strs.Count; ++i)
                        {
                            strs[i] = action.Invoke(strs[i]);
                        }
                        return;
                    }
                    return;
                }

                var collection = instance as IEnumerable;
                if (collection == null)
                {
                    throw new NotSupportedException("Unkown generic collection!!!");
                }

                foreach (var obj in collection)
                {
                    if (typeof(IEnumerable).IsAssignableFrom(elementType))
                    {
                        ParseCollection(obj, action);
                        continue;
                    }
                    ParseObject(obj, action);
                }
            }
            else
            {
                // Any other IEnumerable, such as a non-generic ArrayList, is rejected with
                // NotSupportedException, which propagates out of Parse.
                throw new NotSupportedException("Unkown collection!!!");
            }
        }
    }
}
