// Stand-in of Android.Views.LayoutInflater for the Android host stand-in: reads the app's
// Resources/layout/<name>.xml (the name of the Resource.Layout field with the id) and creates one
// view per element: Android widget names, or any view class by its full (Java or C#) name; ids come
// from Resource.Id; <include> and <merge> are inlined; a few common attributes are applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Builds a view tree from a layout XML file read at run time. Each element's class is found by
    /// reflection and constructed with the context and the element's attributes. A fixed set of
    /// common attributes is then applied to it, and its children are added with sizes parsed here.
    /// Android lets each view read its own attributes, so in this stub any attribute that Apply
    /// does not handle has no effect.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal LayoutInflater(Context context) { Context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public Context Context { get; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = XDocument.Load(ResourceTable.File("layout", resource)).Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(element, root);
                return root;
            }
            var view = CreateTree(element);
            view.LayoutParameters = LayoutParams(element, root != null);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View CreateTree(XElement element)
        {
            var view = CreateView(element);
            if (view is ViewGroup group)
                AddChildren(element, group);
            else if (element.Elements().Any(e => e.Name.LocalName != "requestFocus" && e.Name.LocalName != "tag"))
                throw new InflateException($"Binary XML file: <{element.Name.LocalName}> is not a ViewGroup and cannot hold child views");
            return view;
        }

        void AddChildren(XElement parent, ViewGroup group)
        {
            foreach (var element in parent.Elements())
            {
                switch (element.Name.LocalName)
                {
                    // Android makes the parent take focus for requestFocus; this stub skips it.
                    case "requestFocus":
                        continue;
                    // Android sets a keyed tag on the parent from a tag element; this stub ignores
                    // it.
                    case "tag":
                        continue;
                    case "include":
                        Include(element, group);
                        continue;
                    case "merge":
                        throw new InflateException("<merge /> must be the root element");
                }
                var child = CreateTree(element);
                group.AddView(child, LayoutParams(element, true));
            }
        }

        void Include(XElement include, ViewGroup group)
        {
            var layout = (string)include.Attribute("layout") ?? throw new InflateException("You must specify a layout in the include tag: <include layout=\"@layout/layoutID\" />");
            var id = ResourceTable.Id("layout", layout.Substring(layout.IndexOf('/') + 1));
            if (id == 0)
                throw new InflateException("You must specify a valid layout reference. The layout ID " + layout + " is not valid.");
            var element = XDocument.Load(ResourceTable.File("layout", id)).Root;
            if (element.Name.LocalName == "merge")
            {
                AddChildren(element, group);
                return;
            }
            var view = CreateTree(element);
            // Attributes of <include> override those of the included root.
            if (include.Attribute(android + "id") != null)
                view.Id = ViewId((string)include.Attribute(android + "id"));
            if (include.Attribute(android + "visibility") != null)
                view.Visibility = Visibility((string)include.Attribute(android + "visibility"));
            group.AddView(view, include.Attribute(android + "layout_width") != null ? LayoutParams(include, true) : LayoutParams(element, true));
        }

        View CreateView(XElement element)
        {
            var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = ViewType(name) ?? throw new InflateException($"Binary XML file: Error inflating class {name}");
            var attrs = new XmlAttributeSet(element);
            View view;
            try
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var withAttrs = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
                // A view with only a Context constructor is accepted here. Android fails to
                // inflate a class that lacks the (Context, AttributeSet) constructor.
                view = withAttrs != null ? (View)withAttrs.Invoke(new object[] { Context, attrs })
                    : (View)(type.GetConstructor(flags, null, new[] { typeof(Context) }, null)
                        ?? throw new InflateException($"Binary XML file: Error inflating class {name}: no (Context, IAttributeSet) constructor")).Invoke(new object[] { Context });
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException($"Binary XML file: Error inflating class {name}", e.InnerException);
            }
            Apply(view, element);
            return view;
        }

        /// <summary>The view class of an element name: an Android widget name, or a full Java or C# class name.</summary>
        internal static Type ViewType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out var known))
                    return known;
                var candidates = name.Contains('.') ? new[] { name.Replace('$', '+') }
                    : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                Type found = null;
                foreach (var candidate in candidates)
                    if ((found = FindType(candidate)) != null)
                        break;
                if (found == null || !typeof(View).IsAssignableFrom(found))
                    return null;
                return types[name] = found;
            }
        }

        static Type FindType(string fullName)
        {
            var exact = typeof(View).Assembly.GetType(fullName);
            if (exact != null)
                return exact;
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    Type[] all;
                    try { all = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                    // Names match without regard to case here, while Android's class lookup is
                    // case-sensitive.
                    var match = all.FirstOrDefault(t => string.Equals(t.FullName, fullName, StringComparison.OrdinalIgnoreCase))
                        ?? all.FirstOrDefault(t => t.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false)?.Name?.Replace('/', '.') == fullName);
                    if (match != null)
                        return match;
                }
                LoadAppReferences();
            }
            return null;
        }

        // Views of assemblies the app references but has not used yet.
        static void LoadAppReferences()
        {
            var app = Android.App.Host.ResourceClass?.Assembly;
            if (app == null)
                return;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var pending = new Queue<Assembly>(new[] { app });
            while (pending.Count > 0)
                foreach (var reference in pending.Dequeue().GetReferencedAssemblies())
                    if (loaded.Add(reference.Name))
                        try { pending.Enqueue(Assembly.Load(reference)); } catch (System.IO.IOException) { } catch (BadImageFormatException) { }
        }

        static void Apply(View view, XElement element)
        {
            string A(string name) => (string)element.Attribute(android + name);
            if (A("id") is string id)
                view.Id = ViewId(id);
            if (A("visibility") is string visibility)
                view.Visibility = Visibility(visibility);
            if (A("enabled") is string enabled)
                view.Enabled = enabled == "true";
            if (A("focusable") == "false")
                view.FocusableInTouchMode = false;
            if (A("tag") is string tag)
                view.Tag = new Java.Lang.String(ResourceTable.Text(tag));
            if (view is TextView text)
            {
                if (A("text") is string value)
                    text.Text = ResourceTable.Text(value);
                if (A("hint") is string hint)
                    text.Hint = ResourceTable.Text(hint);
            }
            if (view is CompoundButton compound && A("checked") is string isChecked)
                compound.Checked = isChecked == "true";
            if (view is ImageView image && A("src") is string src && src.StartsWith("@drawable/"))
                image.SetImageResource(ResourceTable.Id("drawable", src.Substring(10)));
            if (view is ProgressBar progress)
            {
                if (int.TryParse(A("max"), out var max))
                    progress.Max = max;
                if (int.TryParse(A("progress"), out var value))
                    progress.Progress = value;
                if (A("indeterminate") is string indeterminate)
                    progress.Indeterminate = indeterminate == "true";
            }
            if (view is RadioGroup radioGroup && A("checkedButton") is string checkedButton)
                radioGroup.InitialCheckedId = ViewId(checkedButton);
        }

        static int ViewId(string value)
        {
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:"))
                return Android.Resource.Lookup("id", name);
            var id = ResourceTable.Id("id", name);
            return id == 0 ? -1 : id;
        }

        static ViewStates Visibility(string value) => value switch
        {
            "visible" => ViewStates.Visible,
            "invisible" => ViewStates.Invisible,
            "gone" => ViewStates.Gone,
            _ => throw new InflateException("Binary XML file: bad visibility " + value),
        };

        /// <summary>
        /// This always gives the base ViewGroup.LayoutParams, with width and height only. Android
        /// asks the parent for its own kind, so margins, weights and gravity are lost here.
        /// </summary>
        static ViewGroup.LayoutParams LayoutParams(XElement element, bool hasParent)
        {
            if (!hasParent)
                return null;
            // A weighted side of 0dp takes the space its parent has left: the parent's size here.
            bool weighted = element.Attribute(android + "layout_weight") != null;
            int Side(string name) { var size = Dimension((string)element.Attribute(android + name)); return weighted && size == 0 ? ViewGroup.LayoutParams.MatchParent : size; }
            return new ViewGroup.LayoutParams(Side("layout_width"), Side("layout_height"));
        }

        static int Dimension(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
            }
            // A reference to a dimension resource is not resolved and gives wrap_content, unlike
            // Android, which reads the resource's value.
            if (value.StartsWith("@"))
                return ViewGroup.LayoutParams.WrapContent;
            var density = Resources.Instance.DisplayMetrics.Density;
            // sp is scaled by density alone, without the font scale Android applies. Units such as
            // pt, in or mm fall through to wrap_content.
            foreach (var (unit, scale) in new[] { ("dip", density), ("dp", density), ("sp", density), ("px", 1f) })
                if (value.EndsWith(unit) && float.TryParse(value.Substring(0, value.Length - unit.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    return (int)Math.Round(number * scale);
            return ViewGroup.LayoutParams.WrapContent;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
        /// <summary>
        /// The inner exception is folded into the message text; Android keeps it as the cause.
        /// </summary>
        public InflateException(string message, System.Exception inner) : base(message + ": " + inner) { }
    }
}
