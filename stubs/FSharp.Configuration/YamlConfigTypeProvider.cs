// Stand-in for FSharp.Configuration's YAML type provider runtime, which no registry here serves.
// Only what SetPassword's ConfigurationFile calls: Root(bool), Load, Save and
// Helper.CreateResizeArray. Reading and writing go through YamlDotNet over the derived class's own
// public properties (section classes, lists, strings, ints, Uris).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using YamlDotNet.RepresentationModel;

namespace FSharp.Configuration
{
    /// <summary>
    /// Fills and saves the configuration object by reflecting over its public properties with
    /// YamlDotNet. Unlike the library, which also converts bools, floats, dates, time spans and
    /// Guids, this stub converts only ints, Uris, lists typed IList and nested sections. A property
    /// of any other scalar type is given the raw text, which SetValue rejects unless the property
    /// takes a string.
    /// </summary>
    public static class YamlConfigTypeProvider
    {
        public static class Helper
        {
            public static List<T> CreateResizeArray<T>(IEnumerable<T> items) => new List<T>(items);
        }

        public abstract class Root
        {
            private string filePath;

            /// <param name="readOnly">Kept for the generated constructor; Save writes either way.</param>
            protected Root(bool readOnly)
            {
            }

            /// <summary>
            /// Reads the YAML file and sets this object's properties by name; keys the file lacks
            /// keep their defaults, and lists are replaced as a whole.
            /// </summary>
            public void Load(string path)
            {
                var stream = new YamlStream();
                using (var reader = new StreamReader(path))
                {
                    stream.Load(reader);
                }
                filePath = path;
                if (stream.Documents.Count > 0 && stream.Documents[0].RootNode is YamlMappingNode mapping)
                {
                    Fill(this, mapping);
                }
            }

            /// <summary>Writes the whole object back to the file it was loaded from.</summary>
            public void Save()
            {
                var stream = new YamlStream(new YamlDocument(ToNode(this)));
                using (var writer = new StreamWriter(filePath))
                {
                    stream.Save(writer, false);
                }
            }

            private static IEnumerable<PropertyInfo> Properties(object target) =>
                target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

            private static void Fill(object target, YamlMappingNode mapping)
            {
                foreach (var property in Properties(target))
                {
                    if (!mapping.Children.TryGetValue(new YamlScalarNode(property.Name), out var node))
                    {
                        continue;
                    }
                    if (node is YamlMappingNode section && !property.CanWrite)
                    {
                        Fill(property.GetValue(target), section);
                    }
                    else if (property.CanWrite)
                    {
                        property.SetValue(target, Read(property.PropertyType, node));
                    }
                }
            }

            private static object Read(Type type, YamlNode node)
            {
                var itemType = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>) ? type.GetGenericArguments()[0] : null;
                if (itemType != null)
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                    if (node is YamlSequenceNode sequence)
                    {
                        foreach (var item in sequence.Children)
                        {
                            list.Add(Read(itemType, item));
                        }
                    }
                    return list;
                }
                if (node is YamlMappingNode mapping)
                {
                    var section = Activator.CreateInstance(type);
                    Fill(section, mapping);
                    return section;
                }
                var text = ((YamlScalarNode)node).Value ?? "";
                if (type == typeof(int))
                {
                    return int.Parse(text, CultureInfo.InvariantCulture);
                }
                if (type == typeof(Uri))
                {
                    return new Uri(text);
                }
                return text;
            }

            private static YamlNode ToNode(object value)
            {
                switch (value)
                {
                    case string text:
                        return new YamlScalarNode(text) { Style = text.Length == 0 ? YamlDotNet.Core.ScalarStyle.DoubleQuoted : YamlDotNet.Core.ScalarStyle.Any };
                    case int number:
                        return new YamlScalarNode(number.ToString(CultureInfo.InvariantCulture));
                    case Uri uri:
                        return new YamlScalarNode(uri.OriginalString);
                    case IEnumerable items:
                        return new YamlSequenceNode(items.Cast<object>().Select(ToNode));
                    default:
                        var mapping = new YamlMappingNode();
                        foreach (var property in Properties(value))
                        {
                            mapping.Add(property.Name, ToNode(property.GetValue(value)));
                        }
                        return mapping;
                }
            }
        }
    }
}
