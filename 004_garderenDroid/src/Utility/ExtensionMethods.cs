/*
 * Small helpers: reflective access to an "Instance" property on a Java object, and clearing every
 * list in an array of lists.
 */
using Android.Content;
using Android.Runtime;
using System;
using System.Collections.Generic;


namespace garderen.Droid.Utility
{
    public static class ExtensionMethods
    {
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            // Reflection on the runtime type returns null when there is no public Instance
            // property or its value is not a T.
            var propInfo = obj.GetType().GetProperty("Instance");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }

        public static void ClearAll(this List<double>[] ts)
        {
            // Each list is cleared in place; the array keeps its length and list objects.
            foreach (var t in ts)
            {
                t.Clear();
            }
        }
    }
}
