using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DocumentationPlatform
{
    /// <summary>
    /// A micro server, which serves the images of a <see cref="Database"/>'s inventory.
    /// </summary>
    public sealed class ImageServer : IDisposable
    {
        private bool _disposed;
        private readonly HttpListener _listener;

        /// <summary>
        /// Initializes new instance of <see cref="ImageServer"/>.
        /// </summary>
        public ImageServer()
        {
            // Try the fixed port first. If it cannot be bound, fall back to random ports from the
            // dynamic range.
            Port = 51870;
            // random also serves as a flag: it stays non-null until a listener has started.
            Random? random = new Random();

            for (int i = 0; i < 1000; i++)
            {
                try
                {
                    // HTTP listener for serving image resources.
                    _listener = new HttpListener();
                    _listener.Prefixes.Add("http://localhost:" + Port + "/");
                    _listener.Start();
                    _listener.BeginGetContext(new AsyncCallback(ListenerCallback), null);
                    // Clearing random marks success for the check after the loop.
                    random = null;
                }
                catch
                {
                    _listener.Close();
                    // The upper bound is exclusive, so ports fall in 49152..65535.
                    Port = random.Next(49152, 65536);
                    continue;
                }
                break;
            }

            if(random != null)
            {
                // -1 tells callers that none of the 1000 attempts could bind a port.
                Port = -1;
            }
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing.
            if(_disposed)
            {
                return;
            }
            // Set before Abort so that the pending ListenerCallback, whose EndGetContext then
            // throws, returns quietly through its exception filter.
            _disposed = true;

            // Dispose the HTTP listener.
            _listener.Abort();
            _listener.Close();
        }

        /// <summary>
        /// The port of the server.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Occurs if an image resource could not be found by the server.
        /// </summary>
        public static event EventHandler<string>? ImageResolutionFailed;

        /// <summary>
        /// Occurs when a listener receives a context.
        /// </summary>
        /// <param name="ar">The <see cref="IAsyncResult"/> of the operation.</param>
        private void ListenerCallback(IAsyncResult ar)
        {
            HttpListenerContext context;
            // The next BeginGetContext is issued before this request is handled, so new requests
            // are accepted while a slow file read runs.
            try
            {
                // Re-invoke the method in order to receive the next context.
                _listener.BeginGetContext(new AsyncCallback(ListenerCallback), null);

                // Wait for the context.
                context = _listener.EndGetContext(ar);
            }
            catch(Exception) when (_disposed)
            {
                return;
            }

            // Get the requested relative URI.
            var userPath = context.Request.RawUrl;

            // Cut off the unnecessary forward slash of the string encoded URI. A new one will be inserted on the client side.
            userPath = userPath.Substring(1);
            // Client paths arrive in the Encrypt form, and Decrypt restores the file system path.
            userPath = Decrypt(userPath);

            // Get the server's response.
            var response = context.Response;

            try
            {
                // Check if the path leads to an image.
                if (!File.Exists(userPath))
                {
                    ImageResolutionFailed?.Invoke(this, "Error 404: " + userPath);

                    Error404(response);
                    return;
                }

                byte[] imgData = null;
                try
                {
                    // Serves a merged PNG from the temporary directory when the
                    // JPEG has a matching '.alpha.jpg' sibling. Falls back to the
                    // original file otherwise.
                    string? mergedPath = MergeAlphaIntoJpeg(userPath);
                    // The merged PNG replaces userPath, so ResolveContentType below sees the .png
                    // extension and sends image/png.
                    if(mergedPath != null && File.Exists(mergedPath))
                    {
                        userPath = mergedPath;
                    }

                    // The whole file is buffered so ContentLength64 can be set before the body is
                    // written.
                    imgData = File.ReadAllBytes(userPath);
                }
                catch
                {
                    ImageResolutionFailed?.Invoke(this, "Error 500: " + userPath);

                    // Internal Server Error.
                    Error500(response);
                    return;
                }
                response.ContentType = ResolveContentType(userPath);
                response.ContentLength64 = imgData.Length;
                response.OutputStream.Write(imgData, 0, imgData.Length);
                response.OutputStream.Close();
            }
            catch
            {
                // Unelegant way to deal with errors.
                response.Abort();
            }
        }

        /// <summary>
        /// Merges the colour image at <paramref name="imageUri"/> with the
        /// matching <c>.alpha.jpg</c> sibling, writing the combined PNG
        /// into the temporary directory. Returns the path of the merged PNG,
        /// or <c>null</c> when the image is no JPEG, no alpha sibling exists
        /// or the merge failed.
        /// </summary>
        private static string? MergeAlphaIntoJpeg(string imageUri)
        {
            // Only the .jpg extension, in any case, is merged. .jpeg files are served unchanged.
            if(Path.GetExtension(imageUri).ToLowerInvariant() != ".jpg")
            {
                return null;
            }

            string sourceDir = Path.GetDirectoryName(imageUri);
            string baseSource = Path.GetFileNameWithoutExtension(imageUri);
            // Example: dir/photo.jpg looks for dir/photo.alpha.jpg.
            string alphaPath = sourceDir + Path.DirectorySeparatorChar + baseSource + ".alpha.jpg";
            if(!File.Exists(alphaPath))
            {
                return null;
            }

            // The content type is resolved from the file extension, so the
            // merged file is written as a .png. An existing merged file is
            // re-used as long as it is newer than the original.
            string outputPath = Path.GetTempPath() + baseSource + "."
                + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(imageUri)))) + ".png";
            // The file name carries the 64-character SHA-256 hex of the full source path, so
            // equally named images from different folders get separate files in the shared temp
            // directory.
            if(File.Exists(outputPath)
                && File.GetLastWriteTime(outputPath) > File.GetLastWriteTime(imageUri))
            {
                return outputPath;
            }

            // On failure null is returned and the caller serves the unmerged JPEG.
            if(Database.CombineJpegChannels(imageUri, alphaPath, outputPath))
            {
                return outputPath;
            }

            return null;
        }

        private static void Error404(HttpListenerResponse response)
        {
            // Status, headers and length must be set before the first Write, because that Write
            // sends the headers.
            response.StatusCode = (int)HttpStatusCode.NotFound;
            response.StatusDescription = response.StatusCode + " Image Not Found";
            response.ContentType = "text/html";
            response.ContentEncoding = Encoding.UTF8;
            var buffer = Encoding.UTF8.GetBytes("<p>404 Image Not Found</p>");
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
            response.OutputStream.Close();
        }

        private static void Error500(HttpListenerResponse response)
        {
            response.StatusCode = (int)HttpStatusCode.InternalServerError;
            response.StatusDescription = response.StatusCode + " Internal Server Error";
            response.ContentType = "text/html";
            response.ContentEncoding = Encoding.UTF8;
            var buffer = Encoding.UTF8.GetBytes("<p>500 Internal Server Error</p>");
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
            response.OutputStream.Close();
        }

        /// <summary>
        /// Examines the file extension and returns content type.
        /// </summary>
        /// <param name="file">Name of a image file.</param>
        /// <returns>The content type.</returns>
        private static string ResolveContentType(string file)
        {
            // Matching ignores case. Unmapped extensions fall back to application/octet-stream.
            return Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".svg" => "image/svg+xml",
                ".gif" => "image/gif",
                ".tiff" => "image/tiff",
                _ => "application/octet-stream",
            };
        }

        #region Simple cryptography. Making the URI more dynamical.

        /// <summary>
        /// Position i of Key0 maps to position i of Key1. Both keys must keep the same length and
        /// the same characters, each used once, or Decrypt stops undoing Encrypt.
        /// </summary>
        private const string Key0 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789:./";
        private const string Key1 = "JMLuoh04TnU6EcgCIRqp:P7FiwWV.OB35HrxvN/t2z8yamkQdXSlKAGZj91YbesfD";

        public static string Encrypt(string text)
        {
            return Xxcrypt(text, Key0, Key1);
        }

        public static string Decrypt(string text)
        {
            // Percent escapes added by the client are removed before mapping. '%' itself is not in
            // the keys.
            if(text.Contains('%'))
            {
                text = Uri.UnescapeDataString(text);
            }

            // The keys are swapped relative to Encrypt. Reversal and per-character mapping
            // commute, so this undoes Encrypt.
            return Xxcrypt(text, Key1, Key0);
        }

        private static string Xxcrypt(string text, string from, string to)
        {
            var crypted = text.ToCharArray();
            // Example: "ab/" becomes "/ba" before mapping. Characters absent from from, such as
            // spaces, pass through unchanged.
            Array.Reverse(crypted);

            for(int i = 0; i < crypted.Length; i++)
            {
                int a = from.IndexOf(crypted[i]);
                if(a >= 0)
                {
                    crypted[i] = to[a];
                }
            }

            return new string(crypted);
        }

        #endregion
    }
}
