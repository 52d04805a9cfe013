// Stand-in of Android.Views menus for the Android host stand-in: a menu holds its items (id, group,
// title, icon, visible, enabled, checked, sub-menu); MenuInflater fills one from the app's
// Resources/menu/<name>.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    /// <summary>
    /// Menus are lists of items sorted by order and filled from menu XML. Items only record their
    /// state, and nothing here draws them or dispatches clicks.
    /// </summary>
    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface ISubMenu : IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        string Title { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        ISubMenu SubMenu { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool @checked);
    }

    /// <summary>The host's menu: options menus, navigation-drawer menus and their sub-menus.</summary>
    internal class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id)
        {
            foreach (var item in Items)
            {
                if (item.ItemId == id)
                    return item;
                if (item.SubMenu?.FindItem(id) is IMenuItem found)
                    return found;
            }
            return null;
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, groupId, order, title);
            int at = Items.FindLastIndex(i => i.Order <= order) + 1;
            Items.Insert(at, item);
            return item;
        }
    }

    internal sealed class SubMenu : Menu, ISubMenu
    {
        internal SubMenu(IMenuItem item) { Item = item; }
        public IMenuItem Item { get; }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int id, int groupId, int order, string title) { ItemId = id; GroupId = groupId; Order = order; SetTitle(title); }

        internal int Order { get; }
        public int ItemId { get; }
        public int GroupId { get; }
        public string Title { get; private set; }
        internal int IconRes { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; internal set; }
        public ISubMenu SubMenu { get; internal set; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
        public IMenuItem SetTitle(string title) { Title = title; TitleFormatted = title == null ? null : new Java.Lang.String(title); return this; }
        public IMenuItem SetTitle(Java.Lang.ICharSequence title) { Title = title?.ToString(); TitleFormatted = title; return this; }
        public Java.Lang.ICharSequence TitleFormatted { get; private set; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        /// <summary>
        /// Checking an item does not uncheck the other items of a group whose checkableBehavior is
        /// single, as Android does.
        /// </summary>
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public override string ToString() => Title;
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>Adds the items of Resources/menu/&lt;name&gt;.xml to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu) => Fill(XDocument.Load(ResourceTable.File("menu", menuRes)).Root, menu, 0);

        static void Fill(XElement parent, IMenu menu, int groupId)
        {
            foreach (var element in parent.Elements())
            {
                if (element.Name.LocalName == "group")
                {
                    // Only the group's id is used here; its android:visible and android:enabled
                    // are not passed on to its items as they are in Android.
                    Fill(element, menu, Reference("id", (string)element.Attribute(android + "id")));
                    continue;
                }
                if (element.Name.LocalName != "item")
                    continue;
                var title = (string)element.Attribute(android + "title");
                var item = (MenuItem)menu.Add(groupId, Reference("id", (string)element.Attribute(android + "id")),
                    int.TryParse((string)element.Attribute(android + "orderInCategory"), out var order) ? order : 0,
                    title == null ? null : ResourceTable.Text(title));
                var icon = (string)element.Attribute(android + "icon");
                if (icon != null)
                    item.SetIcon(Reference("drawable", icon));
                if ((string)element.Attribute(android + "visible") == "false")
                    item.SetVisible(false);
                if ((string)element.Attribute(android + "enabled") == "false")
                    item.SetEnabled(false);
                item.IsCheckable = (string)element.Attribute(android + "checkable") == "true" || (string)parent.Attribute(android + "checkableBehavior") is "single" or "all";
                if ((string)element.Attribute(android + "checked") == "true")
                    item.SetChecked(true);
                var sub = element.Element("menu");
                if (sub != null)
                {
                    var subMenu = new SubMenu(item);
                    item.SubMenu = subMenu;
                    Fill(sub, subMenu, 0);
                }
            }
        }

        // "@+id/x", "@id/x", "@drawable/x" -> the id of that resource (Android.Resource ids for "@android:...").
        internal static int Reference(string kind, string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:"))
                return Android.Resource.Lookup(kind, name);
            return ResourceTable.Id(kind, name);
        }
    }
}
