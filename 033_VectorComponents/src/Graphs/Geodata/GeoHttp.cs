/*
 * Wraps one shared HttpClient for blocking downloads with up to three retries and a two-minute
 * timeout. It also offers helpers for reading JSON as an XML tree. Callers get bytes or UTF-8
 * text, parse JSON with ParseJson, walk the result with Child and Text, and convert numbers with
 * Number and Format in the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace VectorComponents.Graphs.Geodata
{
    // Downloads geodata with retries, converts its JSON/XML responses for easy reading.
    internal static class GeoHttp
    {
        /// <summary>
        /// One client is shared by every call, so connections are reused.
        /// </summary>
        static readonly HttpClient Client = CreateClient();

        static HttpClient CreateClient()
        {
            var client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Grasshopper2-RoadDownload/1.0 (+https://www.roads.example)");
            return client;
        }

        // Reads the whole response in chunks; progress is the received fraction (0..1) when the length is known.
        public static byte[] GetBytes(string url, CancellationToken token, Action<double> progress = null)
        {
            // Attempts run from 0 to 3. Failures wait 1, 2 and then 3 seconds before retrying, and
            // the fourth failure propagates. A wait ends early when the token is cancelled, and
            // the next pass then throws.
            for (int attempt = 0; ; attempt++)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body can
                    // be read in chunks with progress.
                    using (var response = Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token)
                        .GetAwaiter().GetResult())
                    {
                        response.EnsureSuccessStatusCode();
                        // A missing Content-Length gives -1, which sizes the buffer at 64 KiB and
                        // turns off progress reporting.
                        long length = response.Content.Headers.ContentLength ?? -1;
                        using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                        using (var bytes = new System.IO.MemoryStream(length > 0 ? (int)length : 65536))
                        using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                        {
                            // Bounds the body read by the same span as the client timeout. When
                            // this fires, the caller's token is still live, so the exception
                            // reaches the timeout branch below.
                            timeout.CancelAfter(Client.Timeout);
                            var buffer = new byte[65536];
                            int read;
                            while ((read = stream.ReadAsync(buffer, 0, buffer.Length, timeout.Token).GetAwaiter().GetResult()) > 0)
                            {
                                token.ThrowIfCancellationRequested();
                                bytes.Write(buffer, 0, read);
                                if (progress != null && length > 0) progress(Math.Min(1, (double)bytes.Length / length));
                            }
                            return bytes.ToArray();
                        }
                    }
                }
                catch (Exception e) when (attempt < 3 && (e is HttpRequestException || e is System.IO.IOException))
                {
                    token.WaitHandle.WaitOne(1000 * (attempt + 1));
                }
                catch (OperationCanceledException e) when (!token.IsCancellationRequested)
                {
                    // The default timeout (whole response) elapsed; retry, then report a readable error.
                    if (attempt >= 3) throw new TimeoutException(
                        $"The server did not respond within {Client.Timeout.TotalSeconds:0} seconds.", e);
                    token.WaitHandle.WaitOne(1000 * (attempt + 1));
                }
            }
        }

        public static string GetString(string url, CancellationToken token, Action<double> progress = null) =>
            Encoding.UTF8.GetString(GetBytes(url, token, progress));

        // Parses JSON into an XML tree with element names equal to the JSON keys (optional in array elements),
        // so it can be searched with LINQ to XML without depending on a JSON library.
        public static XElement ParseJson(string json)
        {
            // The JSON reader maps objects and arrays to elements under a root element. Array
            // entries are named item, and keys that are not valid XML names are kept in an item
            // attribute, which is why Text and Child match both forms.
            using (var reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(
                Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }

        /// <summary>
        /// Returns the trimmed text of the first child whose name or item attribute equals name, or
        /// an empty string when that child is absent. A null element is accepted, so calls can be
        /// chained.
        /// </summary>
        public static string Text(XElement element, string name) =>
            element?.Elements().FirstOrDefault(e => e.Name.LocalName == name || (string)e.Attribute("item") == name)?.Value.Trim()
            ?? string.Empty;

        public static XElement Child(XElement element, string name) =>
            element?.Elements().FirstOrDefault(e => e.Name.LocalName == name || (string)e.Attribute("item") == name);

        public static double Number(string text)
        {
            // Unparsable or empty text becomes NaN rather than throwing.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
        }

        /// <summary>
        /// Keeps at most three decimals with a dot. For example, 12.34567 gives 12.346 and 5.0
        /// gives 5.
        /// </summary>
        public static string Format(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
