/*
 * Registers a FileProvider whose path rules come from an XML resource, and turns a path or Java
 * file into a content URI that can be granted to other apps. The authority built at runtime has to
 * match the one declared in the attribute.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using System;
using Application = Android.App.Application;
using Java.IO;
using Uri = Android.Net.Uri;
using System.IO.Compression;
using Java.Net;
using Xamarin.Essentials;

namespace MeltaRo
{
    [ContentProvider(new string[] { "${applicationId}.fileProvider" }, Name = "xamarin.essentials.fileProvider", Exported = false, GrantUriPermissions = true)]
    [Android.App.MetaData("android.support.FILE_PROVIDER_PATHS", Resource = "@xml/xamarin_essentials_fileprovider_file_paths")]
    public class MyFileProvider : FileProvider
    {
        public static Android.Net.Uri GetUriForPath(string path)
        {
            return GetUriForFile(new Java.IO.File(path));
        }

        public static Android.Net.Uri GetUriForFile(Java.IO.File file)
        {
            var context = Platform.AppContext;
            // Must equal the ${applicationId}.fileProvider authority declared above; files outside
            // the configured paths make the lookup throw.
            var authority = context.PackageName + ".fileProvider";
            return GetUriForFile(context, authority, file);
        }
    }
}
