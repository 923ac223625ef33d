using Microsoft.Graph;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Diarium
{
    public static partial class OneDriveHelper
    {
        /// <summary>
        /// Downloads a file of the app folder and decrypts it. Null when the file does not exist.
        /// Content that does not decrypt (it may still be being written) is tried 5 times in all,
        /// waiting 1, 2, 3 and then 4 seconds, and is null after that.
        /// </summary>
        private static async Task<byte[]> DownloadFile(GraphServiceClient graphClient, string filePath, int attempt = 1)
        {
            try
            {
                using (var stream = await Root(graphClient).ItemWithPath(filePath).Content.Request().GetAsync().ConfigureAwait(false))
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms).ConfigureAwait(false);
                    var decryptedBytes = SyncManager.Decrypt(ms.ToArray(), mark: true);

                    if (decryptedBytes == null && attempt < 5)
                    {
                        await Task.Delay(1000 * attempt).ConfigureAwait(false);
                        return await DownloadFile(graphClient, filePath, attempt + 1).ConfigureAwait(false);
                    }
                    return decryptedBytes;
                }
            }
            catch (ServiceException e) when (e.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
            {
                return null;
            }
        }

        /// <summary>
        /// Names of the files in the media folder, page by page until the listing ends or the sync
        /// is cancelled. Empty when the folder does not exist yet.
        /// </summary>
        private static async Task<List<string>> GetRemoteMedia(GraphServiceClient graphClient, CancellationToken cancellationToken)
        {
            var names = new List<string>();

            try
            {
                var page = await Root(graphClient).ItemWithPath(MediaFolder.TrimEnd('/')).Children.Request().GetAsync().ConfigureAwait(false);
                while (page != null)
                {
                    names.AddRange(page.Select(x => x.Name));

                    if (cancellationToken.IsCancellationRequested || page.NextPageRequest == null)
                        break;

                    page = await page.NextPageRequest.GetAsync().ConfigureAwait(false);
                }
            }
            catch (ServiceException e) when (e.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
            {
            }
            return names;
        }
    }
}
