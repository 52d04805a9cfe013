// Stand-in of the Android resource table for the Android host stand-in: resource ids and names come
// from the app's generated Resource class (Host.ResourceClass) by reflection, and values from the
// app's Resources/values*/*.xml (the folder of the current locale first, then the default one).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;

namespace Android.Content.Res
{
    internal static class ResourceTable
    {
        // Resource-type names as written in XML and GetIdentifier -> nested classes of Resource.
        static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
        {
            ["anim"] = "Animation", ["animator"] = "Animator", ["array"] = "Array", ["attr"] = "Attribute", ["bool"] = "Boolean",
            ["color"] = "Color", ["dimen"] = "Dimension", ["drawable"] = "Drawable", ["id"] = "Id", ["integer"] = "Integer",
            ["layout"] = "Layout", ["menu"] = "Menu", ["mipmap"] = "Mipmap", ["raw"] = "Raw", ["string"] = "String",
            ["style"] = "Style", ["xml"] = "Xml", ["font"] = "Font",
        };

        static readonly object gate = new object();
        static Type tableOf;
        static readonly Dictionary<string, (Dictionary<string, int> Ids, Dictionary<int, string> Names)> tables = new Dictionary<string, (Dictionary<string, int>, Dictionary<int, string>)>();

        /// <summary>The nested class of Resource for a type name ("string" or "String").</summary>
        internal static string Kind(string type) => kinds.TryGetValue(type, out var kind) ? kind : type;

        /// <summary>The folder of Resources/ a kind lives in ("Animation" -> "anim").</summary>
        internal static string Folder(string kind) => kinds.FirstOrDefault(k => k.Value == kind).Key ?? kind.ToLowerInvariant();

        static (Dictionary<string, int> Ids, Dictionary<int, string> Names) Table(string kind)
        {
            lock (gate)
            {
                if (tableOf != Host.ResourceClass)
                {
                    tables.Clear();
                    tableOf = Host.ResourceClass;
                }
                if (!tables.TryGetValue(kind, out var table))
                {
                    table = (new Dictionary<string, int>(), new Dictionary<int, string>());
                    var nested = tableOf?.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
                    if (nested != null)
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetValue(null);
                            table.Item1[field.Name] = id;
                            table.Item2.TryAdd(id, field.Name);
                        }
                    tables[kind] = table;
                }
                return table;
            }
        }

        /// <summary>The id of a named resource; 0 when there is none.</summary>
        internal static int Id(string kind, string name) => Table(Kind(kind)).Ids.TryGetValue(name, out var id) ? id : 0;

        /// <summary>The name of the resource with this id, or null.</summary>
        internal static string Name(string kind, int id) => Table(Kind(kind)).Names.TryGetValue(id, out var name) ? name : null;

        internal static string NameOrThrow(string kind, int id) =>
            Name(kind, id) ?? throw new Resources.NotFoundException($"{Kind(kind)} resource ID #0x{id:x}");

        /// <summary>The file of a layout, menu, anim ... resource.</summary>
        internal static string File(string kind, int id)
        {
            var name = NameOrThrow(kind, id);
            var folder = Path.Combine(Host.ResourcesDir, Folder(Kind(kind)));
            var path = Path.Combine(folder, name + ".xml");
            if (System.IO.File.Exists(path))
                return path;
            // aapt lower-cases file names; the Resource field keeps the file's own case.
            var found = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            return found ?? throw new Resources.NotFoundException($"File res/{Folder(Kind(kind))}/{name}.xml from resource ID #0x{id:x}");
        }

        // Values of one folder set (default + locale), keyed "string/name" -> element.
        static string valuesKey;
        static Dictionary<string, XElement> values;

        internal static XElement Value(string type, string name)
        {
            lock (gate)
            {
                var language = Resources.Instance.Configuration.Locale?.Language;
                var key = Host.ResourcesDir + "|" + language;
                if (values == null || valuesKey != key)
                {
                    values = new Dictionary<string, XElement>();
                    valuesKey = key;
                    Load(Path.Combine(Host.ResourcesDir, "values"));
                    if (!string.IsNullOrEmpty(language))
                        Load(Path.Combine(Host.ResourcesDir, "values-" + language));
                }
                return values.TryGetValue(type + "/" + name, out var element) ? element : null;
            }
        }

        static void Load(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var name = (string)element.Attribute("name");
                    if (name == null)
                        continue;
                    var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    values[type + "/" + name] = element;
                    if (type == "integer-array" || type == "string-array")
                        values["array/" + name] = element;
                }
        }

        internal static XElement ValueOrThrow(string type, int id)
        {
            var name = NameOrThrow(type, id);
            return Value(type, name) ?? throw new Resources.NotFoundException($"{Kind(type)} resource ID #0x{id:x} ({name})");
        }

        /// <summary>Resolves "@string/x", "@color/x" ... to the text of that value; other text is returned as is.</summary>
        internal static string Text(string value)
        {
            for (int depth = 0; depth < 8 && value != null && value.StartsWith("@") && value.Contains('/'); depth++)
            {
                var reference = value.Substring(1).Replace("+", "");
                if (reference.StartsWith("android:"))
                    return value;
                var slash = reference.IndexOf('/');
                var element = Value(reference.Substring(0, slash), reference.Substring(slash + 1))
                    ?? throw new Resources.NotFoundException("Resource " + value);
                value = Unescape(element.Value);
            }
            return value;
        }

        /// <summary>The text of a string resource as aapt compiles it (quotes and escapes).</summary>
        internal static string Unescape(string raw)
        {
            var text = new System.Text.StringBuilder();
            bool quoted = false;
            var trimmed = raw.Trim();
            for (int i = 0; i < trimmed.Length; i++)
            {
                var c = trimmed[i];
                if (c == '\\' && i + 1 < trimmed.Length)
                {
                    var next = trimmed[++i];
                    text.Append(next switch { 'n' => '\n', 't' => '\t', _ => next });
                }
                else if (c == '"')
                    quoted = !quoted;
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (text.Length == 0 || text[text.Length - 1] != ' ')
                        text.Append(' ');
                }
                else
                    text.Append(c);
            }
            return text.ToString();
        }

        /// <summary>Parses "#rgb", "#argb", "#rrggbb", "#aarrggbb" or a reference to a colour.</summary>
        internal static int Color(string value)
        {
            value = Text(value).Trim().TrimStart('#');
            if (value.Length == 3 || value.Length == 4)
                value = string.Concat(value.Select(ch => new string(ch, 2)));
            var argb = Convert.ToUInt32(value, 16);
            if (value.Length == 6)
                argb |= 0xFF000000;
            return unchecked((int)argb);
        }
    }
}
