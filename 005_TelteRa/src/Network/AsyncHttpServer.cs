using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TelteRa.Network
{
    /*
     Adapted from the HttpListener documentation.
     https://msdn.microsoft.com/en-us/library/system.net.httplistener_methods%28v=vs.110%29.aspx
    */
  
    public static class AsyncHttpServer
    {
        /// <summary>
        /// Compares only the path part of the URL, so host and port differences are ignored.
        /// </summary>
        private static bool PrefixPathMatces(ICollection<string> prefixes, Uri requestUrl)
        {
            foreach (var p in prefixes)
            {
                var prefixuri = new Uri(p);
                if (prefixuri.AbsolutePath == requestUrl.AbsolutePath)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs a loop that processes incoming http requests and gives them
        /// to a callback function that gets implemented in a higher application
        /// layer. Also allows to stop it with a CancellationToken
        /// </summary>
        public static async Task ListenAsync(ICollection<string> prefixes, Func<HttpListenerContext, Task> responseFn, CancellationToken cancelToken)
        {
            var listener = new HttpListener();
            try
            {
                foreach (var p in prefixes)
                    listener.Prefixes.Add(p);
                listener.Start();
                while (true)
                {
                    // An infinite delay tied to the token, so WhenAny wakes on cancellation even
                    // while no request arrives.
                    var cancelTask = Task.Delay(-1, cancelToken);
                    var contextTask = listener.GetContextAsync(); //start this asynchronous task
                    await Task.WhenAny(cancelTask, contextTask).ConfigureAwait(false); //continue when either one finishes
                    // Cancellation is checked before the context is awaited, so a cancelled wait
                    // throws OperationCanceledException instead of serving a request.
                    cancelToken.ThrowIfCancellationRequested();
                    var context = await contextTask.ConfigureAwait(false);
                    if (PrefixPathMatces(prefixes, context.Request.Url)) //ignore requests to any other urls (such as favicon.ico)
                    {
                        await responseFn(context).ConfigureAwait(false);
                        break;
                    }
                }
            }
            finally
            {
                // Runs on success, cancellation and error alike, so the prefixes are released each
                // time.
                listener.Stop();
                listener.Close();
            }
        }

        /// <summary>
        /// Attempts to start and stop a http listener. If successful it indicates that a
        /// browser can open the url this listener is listening on.
        /// </summary>
        public static bool CanBindToPrefix(string prefix)
        {
            bool canBind;
            try
            {
                var httpListener = new HttpListener { Prefixes = { prefix } };
                httpListener.Start();
                httpListener.Stop();
                canBind = true;
            }
            catch (HttpListenerException)
            {
                canBind = false;
            }
            return canBind;
        }


    }
}
