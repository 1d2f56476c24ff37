using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper.Types.Colour;

namespace Grasshopper.Imaging
{
    // Base class which allows us to ask for a texture at a given resolution, and
    // if it's not available, we launch a task to construct it.

    /// <summary>
    /// base class for lazily-evaluated texture providers
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public abstract class LazyTextureCache<TKey>
    {
        /// <summary>
        /// the default number of cached functions to reserve for. not a hard limit
        /// </summary>
        public const int DefaultCacheLimit = 512;

        /// <summary>
        /// Textures are kept by processed key; a concurrent dictionary lets background renders and
        /// callers share it.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, IMultiResolutionTexture> _textures;

        private CancellationTokenSource _cancellation;

        /// <summary>
        /// cstor
        /// </summary>
        /// <param name="quickSize"></param>
        /// <param name="prettySize"></param>
        /// <param name="padding"></param>
        protected LazyTextureCache(Size quickSize, Size prettySize, int padding)
            : this(quickSize, prettySize, padding, EqualityComparer<TKey>.Default)
        {
        }

        protected LazyTextureCache(Size quickSize, Size prettySize, int padding, IEqualityComparer<TKey> comparer)
        {
            if (quickSize.IsEmpty)
                throw new ArgumentException("QuickSize may not be empty.");

            if (prettySize.IsEmpty)
                throw new ArgumentException("PrettySize may not be empty.");

            if (padding < 0)
                throw new ArgumentException("padding may not be negative.");

            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            QuickSize = quickSize;
            PrettySize = prettySize;
            Padding = padding;

            _textures = new ConcurrentDictionary<TKey, IMultiResolutionTexture>(comparer);

            CacheLimit = DefaultCacheLimit;
            AutoCancelRendering = false;
        }

        /// <summary>
        /// the size at which to render the low-resolution texture not including padding
        /// </summary>
        public Size QuickSize { get; }

        /// <summary>
        /// the size at which to render the high-resolution texture, not including padding
        /// </summary>
        public Size PrettySize { get; }

        /// <summary>
        /// the amount of blank space to add around the image, width and height is increased by twice this amount
        /// </summary>
        public int Padding { get; }

        /// <summary>
        /// the number of items that have been cached so far
        /// </summary>
        public int Count
        {
            get { return _textures.Count; }
        }

        /// <summary>
        /// optional palette used to post-process rendered textures, every pixel
        /// inside the padding is replaced by the nearest palette colour
        /// </summary>
        public NamedPalette Filter { get; set; }

        /// <summary>
        /// the number of textures to cache. if the cache is full, the cache will be cleared to free memory
        /// </summary>
        public int CacheLimit { get; set; }

        /// <summary>
        /// whether or not calling key[] should cancel rendering ongoing renders that are not needed any longer
        /// </summary>
        public bool AutoCancelRendering { get; set; }

        /// <summary>
        /// clears the cache
        /// </summary>
        public void Clear()
        {
            _textures.Clear();
        }

        /// <summary>
        /// override to post-process tiling requests, keeps us flexible. by default, will
        /// simply return the same key that was provided here
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected virtual TKey ProcessKey(TKey key) => key;

        /// <summary>
        /// cache access operator, if the index is not found in the cache,
        /// CacheHighQualityTexture will be triggered to start a new rendering task,
        /// but only if not QuickNowPrettyNow.
        /// </summary>
        /// <param name="key">the name by which to cache the element</param>
        /// <param name="access">the texture quality to retrieve</param>
        /// <returns>the cached item</returns>
        public IMultiResolutionTexture this[TKey key,
            TextureCacheAccess access = TextureCacheAccess.QuickNowPrettyLater]
        {
            get
            {
                if (key == null)
                    throw new ArgumentNullException(nameof(key));

                // Keys are processed before any lookup, so the cache only ever stores processed
                // keys.
                key = ProcessKey(key);

                // limit the textures to the maximum number of items we want to store, without duplicates at least
                if (Count > CacheLimit)
                    _textures.Clear();

                // just get whatever is there already
                if (TextureCacheAccess.QuickOnly == access)
                {
                    // QuickOnly never renders and returns null when the key is absent.
                    _textures.TryGetValue(key, out var tmpTexture);
                    return tmpTexture;
                }

                // if we are to cancel rendering, then start off doing so
                if (AutoCancelRendering)
                {
                    // if low quality is good enough, use that and do not start a pretty task
                    if (_textures.TryGetValue(key, out var storedTexture) &&
                        (TextureCacheAccess.QuickNowPrettyLater == access ||
                        TextureCacheAccess.QuickOnly == access || TextureCacheAccess.QuickNow == access)
                    )
                    {
                        return storedTexture;
                    }

                    // if a token exists, cancel
                    _cancellation?.Cancel();

                    _cancellation = new CancellationTokenSource();
                }
                else
                    _cancellation = null;

                // The cast relies on this class being the only code that adds entries, and it
                // always adds MultiResolutionTexture.
                var texture = (MultiResolutionTexture)_textures
                    .GetOrAdd(key, key1 => new MultiResolutionTexture(QuickSize, PrettySize, Padding));

                // When both sizes are equal the quick render would already be final, so it renders
                // pretty at once on the calling thread.
                if (TextureCacheAccess.PrettyNow == access || QuickSize == PrettySize)
                {
                    if (texture.Quality != MultiResolutionQuality.Pretty)
                    {
                        texture.State = TextureState.PrettyComputing;
                        // Synchronous render with no token, so it always finishes.
                        texture.SetPrettyTexture(InvokeCreateTexture(PrettySize, Padding, key, CancellationToken.None));
                    }

                    return texture;
                }

                // create quickly if it doesn't exist
                if (texture.Quality == MultiResolutionQuality.None)
                {
                    texture.State = TextureState.QuickComputing;
                    texture.SetQuickTexture(InvokeCreateTexture(QuickSize, Padding, key, CancellationToken.None));
                }

                // then hand over to the creation loop, but not if it should be finished promptly
                if (TextureCacheAccess.QuickNowPrettyLater == access)
                {
                    if (_cancellation != null)
                        CacheHighQualityTexture(texture, key, _cancellation.Token);
                    else
                        CacheHighQualityTexture(texture, key, CancellationToken.None);
                }

                return texture;
            }
        }

        // Do this before returning the object as the value, because a high quality texture may
        // already be in progress for example. If not, start one now, but in a TPL worker.
        private void CacheHighQualityTexture(MultiResolutionTexture texture, TKey key,
            CancellationToken token)
        {
            // The check and the state change happen under one lock so only one background render
            // starts per texture.
            TextureState previousState;
            lock (texture)
            {
                if (texture.State == TextureState.PrettyComputing ||
                    texture.State == TextureState.PrettyCached)
                {
                    return;
                }

                previousState = texture.State;
                texture.State = TextureState.PrettyComputing;
            }

            // The task always runs, so a cancelled request can restore the previous state.
            Task.Factory.StartNew(
                CreateTextureThreaded,
                new object[] { key, token, texture, previousState },
                CancellationToken.None);
        }

        private void CreateTextureThreaded(object argumentArray)
        {
            // assumes 4 elements: key, token, texture and previous state
            var typedArguments = (object[])argumentArray;
            var key = (TKey)typedArguments[0];
            var token = (CancellationToken)typedArguments[1];
            var texture = (MultiResolutionTexture)typedArguments[2];
            var previousState = (TextureState)typedArguments[3];

            var bitmap = InvokeCreateTexture(texture.PrettySize, texture.Padding, key, token);

            // A cancelled render is dropped and the quick texture stays in place.
            if (token.IsCancellationRequested)
            {
                lock (texture)
                {
                    if (texture.State == TextureState.PrettyComputing)
                        texture.State = previousState;
                }

                return;
            }

            texture.SetPrettyTexture(bitmap);
        }

        private Bitmap InvokeCreateTexture(Size size, int padding, TKey key, CancellationToken token)
        {
            var tmpBitmap = CreateTexture(size, padding, key, token);

            // return quickly if we are being cancelled right now
            if (token.IsCancellationRequested)
                return tmpBitmap;

            var palette = Filter;
            if (palette == null)
                return tmpBitmap;

            // Only pixels inside the padding are recoloured, so the blank border stays as
            // rendered.
            using (var bitmapData = tmpBitmap.Lock())
                for (var i = padding; i < tmpBitmap.Width - padding; i++)
                for (var j = padding; j < tmpBitmap.Height - padding; j++)
                {
                    var color = bitmapData.GetPixel(i, j);
                    var newValue = palette.Find(color);

                    bitmapData.SetPixel(i, j, newValue.Colour);
                }

            return tmpBitmap;
        }

        /// <summary>
        /// Must return a bitmap of size plus twice the padding in each direction, or
        /// SetQuickTexture and SetPrettyTexture throw.
        /// </summary>
        protected abstract Bitmap CreateTexture(Size size, int padding, TKey key, CancellationToken token);
    }
}
