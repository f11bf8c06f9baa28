/*
 * Fluent extension that registers a DOTween Tweener with a provider's TweenerKiller and returns
 * the same tween, so creating it and binding it to that killer fit in one chain.
 */
using System;

using DG.Tweening;

namespace DALRITRO.Basic.BundleResource
{
    public static class TweenerExtensions
    {
        /// <summary>
        /// Each of the three null checks throws before anything reaches the killer.
        /// </summary>
        public static T BindTweenerLifeCycleTo<T>(this T tweener, ITweenerKillerProvider provider)
           where T : Tweener
        {
            if (null == tweener)
            {
                throw new ArgumentNullException("tweener");
            }
            if (null == provider)
            {
                throw new ArgumentNullException("provider");
            }
            if (null == provider.TweenerKiller)
            {
                throw new ArgumentNullException("provider.TweenerKiller ");
            }

            provider.TweenerKiller.Add(tweener);
            return tweener;
        }
    }
}
