/*
 * Reads and writes typed shared-preference values, with an optional cache dictionary supplied by
 * the caller. Each supported type maps to one preference kind: bool, int and long map directly,
 * and DateTimeOffset, DateTime and TimeSpan are stored as tick counts in a long. double is stored
 * as a float, string[] as a string set, and string as a string. GetSetting reads the cache first
 * and fills it on a miss, SetSetting writes preferences and then the cache, and CheckSetting
 * writes only keys absent from preferences. All cache access locks on Tools.Prefs.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeltaRo
{
   public static class SettingsHelper
   {
      /// <summary>
      /// Returns a setting of the specified type. If settingsCache is provided, it will be used.
      /// </summary>
      public static T GetSetting<T>(string key, Dictionary<string, object> settingsCache)
      {
         object value = null;
         bool cached = false;
         // A cached entry wins even if preferences changed since. A null entry stored by
         // SetSetting also counts as a hit.
         if (settingsCache != null)
            lock (Tools.Prefs)
               cached = settingsCache.TryGetValue(key, out value);
         if (!cached)
         {
            if (typeof(T) == typeof(bool))
            {
               value = Tools.Prefs.GetBoolean(key, false);
            }
            else if (typeof(T) == typeof(int))
            {
               value = Tools.Prefs.GetInt(key, 0);
            }
            else if (typeof(T) == typeof(long))
            {
               value = Tools.Prefs.GetLong(key, 0);
            }
            else if (typeof(T) == typeof(DateTimeOffset))
            {
               // Stored as UTC ticks, so the original offset is not restored, and a missing key
               // gives MinValue at offset zero.
               value = new DateTimeOffset(Tools.Prefs.GetLong(key, 0), TimeSpan.Zero);
            }
            else if (typeof(T) == typeof(DateTime))
            {
               // The Kind is not stored, so values come back Unspecified, and a missing key gives
               // DateTime.MinValue.
               value = new DateTime(Tools.Prefs.GetLong(key, 0));
            }
            else if (typeof(T) == typeof(TimeSpan))
            {
               value = new TimeSpan(Tools.Prefs.GetLong(key, 0));
            }
            else if (typeof(T) == typeof(double))
            {
               // Stored as a float, so a double loses precision: 0.1 reads back as
               // 0.10000000149011612.
               value = Convert.ToDouble(Tools.Prefs.GetFloat(key, 0));
            }
            else if (typeof(T) == typeof(string[]))
            {
               // A string set has no order and no duplicates, so the array can differ from the one
               // written.
               value = Tools.Prefs.GetStringSet(key, new string[0]).ToArray();
            }
            else if (typeof(T) == typeof(string))
            {
               value = Tools.Prefs.GetString(key, null);
            }
            else
            {
               // Any other T is unsupported.
               throw new Exception();
            }
            if (settingsCache != null)
            {
               lock (Tools.Prefs)
               {
                  settingsCache[key] = value;
               }
            }
         }
         // This is an unboxing cast, so a value cached as int and read as long throws
         // InvalidCastException here.
         return (T)value;
      }

      /// <summary>
      /// Write the specified setting of the specified type into local storage. If settingsCache is provided, it will be updated as well.
      /// </summary>
      public static void SetSetting<T>(string key, T value, Dictionary<string, object> settingsCache)
      {
         // Null removes the key from preferences, while the cache below keeps a null entry.
         if (value == null)
         {
            Tools.Prefs.Edit().Remove(key).Apply();
         }
         else if (value is bool vBool)
         {
            Tools.Prefs.Edit().PutBoolean(key, vBool).Apply();
         }
         else if (value is int vInt)
         {
            Tools.Prefs.Edit().PutInt(key, vInt).Apply();
         }
         else if (value is long vLong)
         {
            Tools.Prefs.Edit().PutLong(key, vLong).Apply();
         }
         else if (value is DateTimeOffset vDT)
         {
            // Only the UTC ticks are written, and the offset is dropped.
            Tools.Prefs.Edit().PutLong(key, vDT.UtcTicks).Apply();
         }
         else if (value is DateTime vD)
         {
            Tools.Prefs.Edit().PutLong(key, vD.Ticks).Apply();
         }
         else if (value is TimeSpan vTS)
         {
            Tools.Prefs.Edit().PutLong(key, vTS.Ticks).Apply();
         }
         else if (value is double vDouble)
         {
            Tools.Prefs.Edit().PutFloat(key, Convert.ToSingle(vDouble)).Apply();
         }
         else if (value is string[] vStrArr)
         {
            Tools.Prefs.Edit().PutStringSet(key, vStrArr).Apply();
         }
         else if (value is string vStr)
         {
            Tools.Prefs.Edit().PutString(key, vStr).Apply();
         }
         else
         {
            throw new Exception();
         }
         if (settingsCache != null)
         {
            lock (Tools.Prefs)
            {
               settingsCache[key] = value;
            }
         }
      }

      /// <summary>
      /// Checks if the setting isn't defined and uses the given value if the settings is undefined.
      /// </summary>
      public static void CheckSetting<T>(string key, T value, Dictionary<string, object> settingsCache)
      {
         // Existence is checked in preferences only, not in the cache, and a present key is left
         // untouched.
         if (!Tools.Prefs.Contains(key))
         {
            SetSetting(key, value, settingsCache);
         }
      }
   }
}
