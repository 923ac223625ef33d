using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Net;
using Android.Provider;
using Java.IO;
using Java.Nio.Channels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Console = System.Console;
using File = System.IO.File;
using Uri = Android.Net.Uri;

namespace MeltaRo
{
   public class IOUtil
   {
      /// <summary>
      /// The extension is split off the resolved name by Tools.GetFileName.
      /// </summary>
      public static string GetFileName(Uri uri, out string extension)
      {
         var filename = GetName(uri);
         return Tools.GetFileName(filename, out extension);
      }

      /// <summary>
      /// Prefers the provider's display name. If the query throws or yields nothing, it falls back
      /// to the URI's last path segment. It adds .jpg when that segment has no dot but the path
      /// mentions image or jpeg, so a path ending in images/media/42 gives 42.jpg.
      /// </summary>
      private static string GetName(Uri contentUri)
      {
#pragma warning disable CA1031 // Do not catch general exception types
         try
         {
            var proj = new string[] { MediaStore.MediaColumns.DisplayName };
            if (IsMediaStore(contentUri))
            {
               using var cursor = Application.Context.ContentResolver.Query(contentUri, proj, null, null, null);
               if (cursor != null)
               {
                  if (cursor.MoveToFirst())
                  {
                     int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.MediaColumns.DisplayName);
                     var filename = cursor.GetString(columnIndex);
                     if (filename != null)
                        return filename;
                  }
               }
            }
         }
         catch (Java.Lang.RuntimeException) { }
         if (!contentUri.LastPathSegment.Contains('.'))
         {
            if (contentUri.Path.Contains("image") || contentUri.Path.Contains("jpeg"))
            {
               return contentUri.LastPathSegment + ".jpg";
            }
         }
         return contentUri.LastPathSegment;
#pragma warning restore CA1031 // Do not catch general exception types
      }

      public static async Task WriteToUrl(byte[] bytes, Uri data)
      {
         // The whole array is written through the resolver's output stream, and the stream is
         // disposed when the method returns.
         using var outStream = Application.Context.ContentResolver.OpenOutputStream(data);
         await outStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
      }

      public static async Task WriteToUrl(string path, Uri data)
      {
         if (path == null || data == null)
            return;
         // Documents from this provider go straight to the stream-based fallback.
         if(data.Authority == "com.google.android.apps.docs.storage")
         {
            // Google drive fails here without errors, so skip the approach with AssetFileDescriptor
            await WriteToUrlFallback(path, data).ConfigureAwait(false);
            return;
         }
         try
         {
            // Opened in "w" mode. A null descriptor and an IOException both route to the fallback
            // copy.
            using var fd_out = Application.Context.ContentResolver.OpenAssetFileDescriptor(data, "w");
            if (fd_out != null)
            {
               using var outStream = new FileOutputStream(fd_out.FileDescriptor);
               using var inStream = new FileInputStream(path);
               await CopyToAsync(inStream, outStream).ConfigureAwait(false);
               fd_out.Close();
            }
            else
            {
               await WriteToUrlFallback(path, data).ConfigureAwait(false);
            }
         }
         catch (Java.IO.IOException)
         {
            await WriteToUrlFallback(path, data).ConfigureAwait(false);
         }
      }
      public static async Task WriteToUrlFallback(string path, Uri data)
      {
         // NOTE: Eventhough there is working code without AssetFileDescriptor for opening FileOutputStream,
         // the resulting files weren't always updated correctly, so there is one fallback
         // for when AssetFileDescriptor doesn't work.
         using var stream = Application.Context.ContentResolver.OpenOutputStream(data, "w");
         using var javaStream = new BufferedOutputStream(stream);
         using var fileInStream = new FileStream(path, FileMode.Open);
         // Copies in chunks of up to 20,000,000 bytes. The buffer is allocated once per call, so
         // each call holds about 20 MB.
         var buffer = new byte[20_000_000];
         int len;
         while ((len = fileInStream.Read(buffer, 0, buffer.Length)) > 0)
         {
            await javaStream.WriteAsync(buffer, 0, len).ConfigureAwait(false);
            GC.Collect();
         }
         javaStream.Flush();
         javaStream.Close();
      }
      /// <summary>
      /// Copies the whole input channel into the output channel, starting at position 0, and closes
      /// both streams on success.
      /// </summary>
      private static async Task CopyToAsync(FileInputStream inStream, FileOutputStream outStream)
      {
         // NOTE: https://developer.android.com/reference/java/nio/channels/FileChannel#transferTo(long,%20long,%20java.nio.channels.WritableByteChannel) only promises
         //       to transfer at least one byte, so iterate until all is transferred
         var fileSize = inStream.Channel.Size();
         long transferredTotal = 0;
         // NOTE: If we failed 3 times to transfer some bytes, abort to avoid endless loop.
         //       If this limit ever causes problems, you can replace it with WaitHandle.WaitAny([timeout, HandleError])
         //       to check if something timed out or an error occured and then cancel the loop.
         long failedAttempts = 0;
         // Each transfer starts at the bytes already copied: for a 10-byte file where the first
         // call moves 6, the second asks for 4 from offset 6. A zero-byte transfer counts as a
         // failure. The counter is never reset, so three such transfers anywhere in the copy end
         // the loop. An empty file skips the loop entirely.
         while (transferredTotal < fileSize && failedAttempts < 3)
         {
            var transferred = await inStream.Channel.TransferToAsync(transferredTotal, fileSize - transferredTotal, outStream.Channel).ConfigureAwait(false);
            transferredTotal += transferred;
            if (transferred == 0)
               failedAttempts++;
         }
         // A zero transfer leaves the total unchanged, so reaching three failures means the copy
         // is incomplete.
         if (failedAttempts == 3)
            throw new Exception("exceeded max number of copy attempts");
         inStream.Close();
         outStream.Close();
      }

      // HINT: Uri.Scheme can be null in case of user avatars, for which it is content.
      public static bool IsMediaStore(Uri uri) => uri.Scheme?.StartsWith("content", StringComparison.OrdinalIgnoreCase) ?? false;

      public static async Task CopyPickedFile(Uri data, string destination)
      {
         if (IsMediaStore(data))
         {
            using var fd = Application.Context.ContentResolver.OpenAssetFileDescriptor(data, "r");
            using var inStream = new FileInputStream(fd.FileDescriptor);
            using var outStream = new FileOutputStream(destination);
            await CopyToAsync(inStream, outStream).ConfigureAwait(false);
            fd.Close();
         }
         else
            File.Copy(data.Path, destination, true);
      }
      /// <summary>
      /// Content URIs get a live resolver stream. Other URIs are read fully into memory and wrapped
      /// in a MemoryStream.
      /// </summary>
      public static async Task<Stream> GetStream(Uri uri)
      {
         if (IsMediaStore(uri))
            return Application.Context.ContentResolver.OpenInputStream(uri);
         else
            return new MemoryStream(await ReadPickedFile(uri).ConfigureAwait(false));
      }
      /// <summary>
      /// A maxSize of -1 means no limit.
      /// </summary>
      public static async Task<byte[]> ReadPickedFile(Uri uri, long maxSize = -1)
      {
         if (IsMediaStore(uri))
         {
            try
            {
               // Runs on the thread pool because opening the descriptor and copying the stream are
               // blocking calls.
               return await Task.Run(() =>
               {
                  using var fd = Application.Context.ContentResolver.OpenAssetFileDescriptor(uri, "r");
                  if (maxSize != -1 && fd.Length > maxSize)
                     throw new InsufficientMemoryException();
                  using var inStream = fd.CreateInputStream();
                  using var outStream = new MemoryStream();
                  inStream.CopyTo(outStream);
                  fd.Close();
                  return outStream.ToArray();
               });
            }
            catch (OutOfMemoryException)
            {
               throw new InsufficientMemoryException();
            }
         }
         else
         {
            var file = new RandomAccessFile(new Java.IO.File(uri.Path), "r");
            try
            {
               var lengthLong = file.Length();
               // The cast can truncate, so the length check below rejects files too large for an
               // int-sized array, that is 2 GiB and more.
               var length = (int)lengthLong;
               if (maxSize != -1 && length > maxSize)
                  throw new InsufficientMemoryException();
               if (length != lengthLong)
                  throw new Java.IO.IOException("Filesize exceeds allowed size");
               byte[] data = new byte[length];
               await file.ReadFullyAsync(data);
               return data;
            }
            finally
            {
               // The file is closed on every path, including when one of the size exceptions is
               // thrown.
               file.Close();
            }
         }
      }
   }
}
