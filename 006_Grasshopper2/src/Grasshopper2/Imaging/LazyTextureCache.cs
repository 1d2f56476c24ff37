/*
 * Caches textures per key at two resolutions. A quick low-resolution bitmap is rendered
 * synchronously, and depending on the access mode a pretty high-resolution bitmap is rendered
 * either synchronously or on a background task. The indexer normalises keys through `ProcessKey`,
 * clears the whole dictionary once `Count` exceeds `CacheLimit`, and stores
 * `MultiResolutionTexture` objects whose `State` decides whether another render starts. Subclasses
 * supply the pixels through `CreateTexture`, and `InvokeCreateTexture` then maps interior pixels
 * through the optional `Filter` palette.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Imaging
{
    public abstract class LazyTextureCache<TKey>
    {
        /// <summary>
        /// Values are created only by the indexer's `GetOrAdd` as `MultiResolutionTexture`, which
        /// is why the indexer can cast them back.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, IMultiResolutionTexture> _textures;
        /// <summary>
        /// Shared between requests: when `AutoCancelRendering` is on, each request that does not
        /// return early cancels the previous source and replaces it, so only the latest request's
        /// token stays live; otherwise it is set to null.
        /// </summary>
        private CancellationTokenSource _cancellation;
        public const Int32 DefaultCacheLimit = 512;

        protected LazyTextureCache(Size quickSize, Size prettySize, Int32 padding)
          : this(quickSize, prettySize, padding, EqualityComparer<TKey>.Default)
        { }

        protected LazyTextureCache(Size quickSize, Size prettySize, Int32 padding, IEqualityComparer<TKey> comparer)
        {
            if (quickSize.IsEmpty)
            {
                throw new ArgumentException("QuickSize may not be empty.");
            }

            if (prettySize.IsEmpty)
            {
                throw new ArgumentException("PrettySize may not be empty.");
            }

            if (padding < 0)
            {
                throw new ArgumentException("padding may not be negative.");
            }

            if (comparer is null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            QuickSize = quickSize;
            PrettySize = prettySize;
            Padding = padding;
            _textures = new ConcurrentDictionary<TKey, IMultiResolutionTexture>(comparer);
            CacheLimit = DefaultCacheLimit;
            AutoCancelRendering = false; //Auto cancellation of rendering should be coded by the user at UI-level.
        }

        public Size QuickSize { get; }
        public Size PrettySize { get; }
        public Int32 Padding { get; }
        public Int32 Count => _textures.Count;
        public NamedPalette Filter { get; set; }
        public Int32 CacheLimit { get; set; }
        public Boolean AutoCancelRendering { get; set; }

        public void Clear()
        {
            _textures.Clear();
        }

        protected virtual TKey ProcessKey(TKey key)
        {
            return key;
        }

        protected abstract Bitmap CreateTexture(Size size, Int32 padding, TKey key, CancellationToken token);

        public IMultiResolutionTexture this[TKey key, TextureCacheAccess access = TextureCacheAccess.QuickNowPrettyLater]
        {
            get
            {
                if (key is null)
                {
                    throw new ArgumentNullException(nameof(key));
                }

                // The processed key is used for storage and rendering, so a subclass can fold
                // equivalent keys onto one cache entry.
                key = ProcessKey(key);

                // Eviction is all or nothing, and the test is `>` rather than `>=`: with a limit
                // of 512, the dictionary can reach 513 entries and is then emptied on the next
                // access, before the lookup.
                if (Count > CacheLimit)
                {
                    _textures.Clear();
                }

                // With access CachedOnly the cache is only read, so the result is null when the key is
                // absent.
                if (access == TextureCacheAccess.CachedOnly)
                {
                    _textures.TryGetValue(key, out IMultiResolutionTexture texture);
                    return texture;
                }

                MultiResolutionTexture instance;

                if (AutoCancelRendering)
                {
                    // With auto-cancel on, an entry that already exists is returned at once for
                    // the two quick modes, without cancelling anything or starting another pretty
                    // render.
                    if (_textures.TryGetValue(key, out IMultiResolutionTexture mrt) &&
                      (access == TextureCacheAccess.QuickWillDo || access == TextureCacheAccess.QuickNowPrettyLater))
                    {
                        return mrt;
                    }

                    _cancellation?.Cancel();
                    _cancellation = new CancellationTokenSource();
                }
                else
                {
                    _cancellation = null;
                }

                // The factory only builds an empty texture, so if concurrent callers both run it,
                // the discarded instance costs nothing to render.
                instance = (MultiResolutionTexture)_textures.GetOrAdd(key, (key1) =>
                  new MultiResolutionTexture(QuickSize, PrettySize, Padding));

                // When both sizes are equal there is nothing to upgrade, so the pretty image is
                // rendered synchronously with an uncancellable token and no background task is
                // queued.
                if (access == TextureCacheAccess.PrettyNow || QuickSize == PrettySize)
                {
                    if (instance.Quality != MultiResolutionQuality.Pretty)
                    {
                        instance.State = TextureState.PrettyComputing;
                        instance.SetPrettyTexture(InvokeCreateTexture(PrettySize, Padding, key, CancellationToken.None));
                    }

                    return instance;
                }

                // `Quality` `None` means no bitmap is held yet, so a quick image is rendered
                // synchronously before the caller gets the instance.
                if (instance.Quality == MultiResolutionQuality.None)
                {
                    instance.State = TextureState.QuickComputing;
                    instance.SetQuickTexture(InvokeCreateTexture(QuickSize, Padding, key, CancellationToken.None));
                }

                // Only `QuickNowPrettyLater` queues a background pretty render; the other quick
                // mode returns with the quick image alone.
                if (access == TextureCacheAccess.QuickNowPrettyLater)
                {
                    if (_cancellation != null)
                    {
                        CacheHighQualityTexture(instance, key, _cancellation.Token);
                    }
                    else
                    {
                        CacheHighQualityTexture(instance, key, CancellationToken.None);
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The lock and the state check keep a second pretty render from being queued for the same
        /// texture. `PrettyComputing` is set before the task starts, so a repeat request arriving
        /// meanwhile returns early.
        /// </summary>
        private void CacheHighQualityTexture(MultiResolutionTexture texture, TKey key, CancellationToken token)
        {
            TextureState previousState;
            lock (texture)
            {
                if (texture.State == TextureState.PrettyComputing || texture.State == TextureState.PrettyCached)
                {
                    return;
                }

                previousState = texture.State;
                texture.State = TextureState.PrettyComputing;
            }

            // The task always runs, so a cancelled request can restore the previous state.
            Task.Factory.StartNew(CreateTextureThreaded, new Object[]
            {
        key,
        token,
        texture,
        previousState
            }, CancellationToken.None);
        }

        /// <summary>
        /// Runs on a thread-pool task and unpacks the arguments in the order
        /// `CacheHighQualityTexture` packed them: key, token, texture, previous state.
        /// </summary>
        private void CreateTextureThreaded(Object argumentArray)
        {
            var args = (Object[])argumentArray;
            var key = (TKey)args[0];
            var token = (CancellationToken)args[1];
            var texture = (MultiResolutionTexture)args[2];
            var previousState = (TextureState)args[3];

            var prettyTexture = InvokeCreateTexture(texture.PrettySize, texture.Padding, key, token);

            // A cancelled render is discarded, and the texture keeps its quick image and goes back
            // to its previous state, so a later request can start a pretty render again.
            if (token.IsCancellationRequested)
            {
                lock (texture)
                {
                    if (texture.State == TextureState.PrettyComputing)
                        texture.State = previousState;
                }

                return;
            }

            // `SetPrettyTexture` replaces the quick bitmap and marks the entry `PrettyCached`, so
            // readers holding this instance see the pretty image on their next read of `Texture`.
            texture.SetPrettyTexture(prettyTexture);
        }

        private Bitmap InvokeCreateTexture(Size size, Int32 padding, TKey key, CancellationToken token)
        {
            // When the token is already cancelled, the render is returned unfiltered, because
            // `CreateTextureThreaded` discards it anyway.
            var texture = CreateTexture(size, padding, key, token);

            if (token.IsCancellationRequested)
            {
                return texture;
            }

            // `Filter` is read once into a local, so setting the property during the loop does not
            // switch palettes halfway through an image.
            var filter = Filter;

            if (filter != null)
            {
                //memory hungry, but fast runtime.

                using (var lockedTexture = texture.Lock())
                {
                    // Only the interior is filtered: with a width of 68 and padding 2, `x` runs
                    // from 2 to 65 and the two-pixel border is left as rendered.
                    for (var x = padding; x < texture.Width - padding; x++)
                    {
                        for (var y = padding; y < texture.Height - padding; y++)
                        {
                            //unfiltered colour of the texture.
                            var texel = lockedTexture.GetPixel(x, y);
                            var colour = filter.Find(texel);

                            lockedTexture.SetPixel(x, y, colour.Colour);
                        }
                    }
                }
            }

            return texture;
        }
    }
}
