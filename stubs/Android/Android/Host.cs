// The device stand-in's own state: where the app's data folder is, the app's identity, and what the
// app asked of the system (intents to other apps, toasts). Not an Android API; the device console and
// the tests read and set it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Android
{
    public static class Host
    {
        private static string dataDirectory;

        /// <summary>The app's private data folder (shared preferences, files, cache, documents).</summary>
        public static string DataDirectory
        {
            get
            {
                if (dataDirectory == null)
                {
                    DataDirectory = Path.Combine(Path.GetTempPath(), "android-device-data");
                }
                return dataDirectory;
            }
            set
            {
                dataDirectory = Path.GetFullPath(value);
                Directory.CreateDirectory(dataDirectory);
                // The app's documents folder (Environment.SpecialFolder.MyDocuments) is HOME/Documents.
                Directory.CreateDirectory(Path.Combine(dataDirectory, "Documents"));
                Environment.SetEnvironmentVariable("HOME", dataDirectory);
            }
        }

        private static XElement manifest;

        /// <summary>The app's AndroidManifest.xml, copied beside the app's assembly.</summary>
        internal static XElement Manifest
        {
            get
            {
                if (manifest == null)
                {
                    var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                    manifest = File.Exists(path) ? XElement.Load(path) : new XElement("manifest");
                }
                return manifest;
            }
        }

        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static string PackageName => (string)Manifest.Attribute("package") ?? "com.example.app";

        public static string VersionName => (string)Manifest.Attribute(AndroidNs + "versionName") ?? "1.0";

        public static string Label
        {
            get
            {
                var label = (string)Manifest.Element("application")?.Attribute(AndroidNs + "label") ?? "App";
                return label.StartsWith("@string/") ? Content.Res.ResourceTable.GetValue("string", label.Substring(8)) ?? label : label;
            }
        }

        /// <summary>Intents that the app sent to other apps (browser, mail, share sheet, settings).</summary>
        public static readonly List<Content.Intent> ExternalIntents = new List<Content.Intent>();

        /// <summary>Toasts the app showed, newest last.</summary>
        public static readonly List<string> Toasts = new List<string>();

        /// <summary>Raised whenever the app asked the system for something the device should show.</summary>
        public static event Action<string> Event;

        internal static void Raise(string what) => Event?.Invoke(what);
    }
}
