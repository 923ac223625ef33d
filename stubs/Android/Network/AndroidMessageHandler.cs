// Stand-in for Xamarin.Android.Net.AndroidMessageHandler, the device's network stack. Requests to a
// host that has a stand-in server on this machine (see Servers) go to it; all others go out through
// the ordinary .NET handler.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    public class AndroidMessageHandler : HttpMessageHandler
    {
        /// <summary>Stand-in servers by host name.</summary>
        public static readonly Dictionary<string, Func<HttpRequestMessage, Task<HttpResponseMessage>>> Servers =
            new Dictionary<string, Func<HttpRequestMessage, Task<HttpResponseMessage>>>(StringComparer.OrdinalIgnoreCase)
            {
                [LicenceServer.Host] = LicenceServer.HandleAsync,
                [PlacesServer.Host] = PlacesServer.HandleAsync,
            };

        private readonly HttpMessageInvoker network = new HttpMessageInvoker(new SocketsHttpHandler());

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Func<HttpRequestMessage, Task<HttpResponseMessage>> server;
            lock (Servers)
            {
                Servers.TryGetValue(request.RequestUri.Host, out server);
            }
            return server != null ? server(request) : network.SendAsync(request, cancellationToken);
        }
    }
}
