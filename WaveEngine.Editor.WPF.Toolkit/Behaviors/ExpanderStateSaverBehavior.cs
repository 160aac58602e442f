/*
 * Remembers whether an Expander was open, keyed by StateKey, in a static dictionary shared by
 * every instance for the life of the process. Expanded and Collapsed events write the current
 * state under the key. Attaching, or changing the key, reads the saved state back into IsExpanded,
 * so a new Expander with the same key opens or closes the way the previous one was left. Once the
 * cache grows past its limit, it is trimmed by last use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace WaveEngine.Editor.WPF.Toolkit.Behaviors
{
    /// <summary>
    /// Expander behavior for save the isExpanded property state in a cache with a key.
    /// (Remenber that cache duration is in memory life).
    /// </summary>
    public class ExpanderStateSaverBehavior : Behavior<Expander>
    {
        #region Dependency Properties

        public static readonly DependencyProperty StateKeyProperty =
            DependencyProperty.Register(nameof(StateKey), typeof(object), typeof(ExpanderStateSaverBehavior), new PropertyMetadata(null, StateKeyCached));

        #endregion

        #region Private Members

        private static readonly int cacheMaxLength = 10000;
        private static readonly int cacheShrink = 3000;

        /// <summary>
        /// Keys are compared with the key object's own Equals and GetHashCode; a null StateKey is
        /// never stored.
        /// </summary>
        private static readonly Dictionary<object, CacheValue<bool>> expandStateCache = new Dictionary<object, CacheValue<bool>>();
        #endregion

        /// <summary>
        /// Called when StateKey changes, so an Expander bound to another key picks up that key's
        /// saved state. A key with no entry leaves IsExpanded unchanged.
        /// </summary>
        private static void StateKeyCached(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExpanderStateSaverBehavior behavior = (ExpanderStateSaverBehavior)d;
            behavior.UpdateState();
        }

        #region Public Members

        /// <summary>
        /// Gets or sets the key of the cache.
        /// </summary>
        public object StateKey
        {
            get => this.GetValue(StateKeyProperty);
            set => this.SetValue(StateKeyProperty, value);
        }
        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();
            // The saved state is applied before the handlers are attached, so restoring it does
            // not write the same value back into the cache.
            this.UpdateState();
            this.AssociatedObject.Expanded += this.AssociatedObject_Expanded;
            this.AssociatedObject.Collapsed += this.AssociatedObject_Collapsed;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.Expanded -= this.AssociatedObject_Expanded;
            this.AssociatedObject.Collapsed -= this.AssociatedObject_Collapsed;
            base.OnDetaching();
        }

        /// <summary>
        /// Take the cached state.
        /// </summary>
        private void UpdateState()
        {
            // Take the current state from cache
            if (this.AssociatedObject != null && this.StateKey != null && expandStateCache.TryGetValue(this.StateKey, out var state))
            {
                this.AssociatedObject.IsExpanded = state.Value;
            }
        }

        private void AssociatedObject_Collapsed(object sender, RoutedEventArgs e)
        {
            if (this.StateKey != null)
            {
                expandStateCache[this.StateKey] = new CacheValue<bool>()
                {
                    Value = false,
                };

                this.CheckCacheLength();
            }
        }

        private void AssociatedObject_Expanded(object sender, RoutedEventArgs e)
        {
            if (this.StateKey != null)
            {
                expandStateCache[this.StateKey] = new CacheValue<bool>()
                {
                    Value = true,
                };

                this.CheckCacheLength();
            }
        }

        private void CheckCacheLength()
        {
            if (expandStateCache.Count > cacheMaxLength)
            {
                // When the count passes 10000, the 3000 entries with the oldest LastUsage are
                // removed; for example, 10001 entries drop to 7001. ToArray builds the selection
                // before any Remove, so the dictionary is not changed while the query is still
                // reading it.
                foreach (var item in expandStateCache.OrderBy(x => x.Value.LastUsage).Take(cacheShrink).ToArray())
                {
                    expandStateCache.Remove(item.Key);
                }
            }
        }

        class CacheValue<T>
        {
            private T value;

            /// <summary>
            /// Gets or sets the state.
            /// </summary>
            public T Value
            {
                get
                {
                    // Reading Value counts as a use, so a restore by UpdateState keeps an entry
                    // from being trimmed. The ordering in CheckCacheLength reads LastUsage
                    // directly and does not refresh it.
                    this.LastUsage = DateTime.Now;
                    return this.value;
                }
                set
                {
                    this.value = value;
                    this.LastUsage = DateTime.Now;
                }
            }

            /// <summary>
            /// Gets the last date time.
            /// </summary>
            public DateTime LastUsage { get; private set; }
        }
    }
}
