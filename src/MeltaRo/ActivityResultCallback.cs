/*
 * Adapts the Java activity-result callback interface to C# delegates for three result shapes: a
 * full ActivityResult, a single permission grant, and a map of permission grants. Each class
 * stores the delegate it is given at construction. When the result arrives, it converts the Java
 * object and invokes that delegate.
 */
using AndroidX.Activity.Result;
using Google.Android.Material.Snackbar;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace MeltaRo
{
    public class ActivityResultCallback : Java.Lang.Object, IActivityResultCallback
    {
        Action<ActivityResult> callback;

        public ActivityResultCallback(Action<ActivityResult> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// The result is cast directly to ActivityResult, so this adapter must be registered only
        /// with a contract whose output is that type.
        /// </summary>
        public void OnActivityResult(Java.Lang.Object p0)
        {
            callback.Invoke((ActivityResult)p0);
        }
    }
    public class RequestPermissionCallback : Java.Lang.Object, IActivityResultCallback
    {
        Action<bool> callback;

        public RequestPermissionCallback(Action<bool> callback)
        {
            this.callback = callback;
        }

        public void OnActivityResult(Java.Lang.Object p0)
        {
            // Unboxes the Java result into a bool, which fits only the single-permission contract.
            callback.Invoke((bool)p0);
        }
    }

    public class RequestMultiplePermissionCallback : Java.Lang.Object, IActivityResultCallback
    {
        Action<Dictionary<string, bool>> callback;

        public RequestMultiplePermissionCallback(Action<Dictionary<string, bool>> callback)
        {
            this.callback = callback;
        }

        public void OnActivityResult(Java.Lang.Object p0)
        {
            // The map may arrive as a Java map or as a bound JavaDictionary, and both are copied
            // into a plain dictionary keyed by permission name. Any other input, or null, yields
            // an empty dictionary, and the callback still runs.
            var dicString2Bool = new Dictionary<string, bool>();
            if (p0 is Java.Util.IMap map && map != null)
            {
                foreach (string key in (System.Collections.IEnumerable)map.KeySet())
                {
                    var value = map.Get(key);
                    // Values are unwrapped from Java.Lang.Boolean where possible. A repeated key
                    // would overwrite the earlier entry.
                    dicString2Bool[key] = (value as Java.Lang.Boolean)?.BooleanValue() ?? (bool)value;
                }
            }
            else if (p0 is Android.Runtime.JavaDictionary dictionary && dictionary != null)
            {
                foreach (string key in dictionary.Keys)
                {
                    var value = dictionary[key];
                    dicString2Bool[key] = (value as Java.Lang.Boolean)?.BooleanValue() ?? (bool)value;
                }
            }
            
           
            callback.Invoke(dicString2Bool);
        }
    }
}
