/*
 * Fluent extension that adds an IDisposable to a provider's Disposables collection and returns the
 * same instance, so an object can be created and tied to that collection's lifetime in one
 * expression.
 */
using System;

namespace DALRITRO.Basic.BundleResource
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException for a null disposable, provider or provider.Disposables,
        /// and adds nothing unless all three checks pass.
        /// </summary>
        public static T BindLifeCycleTo<T>(this T disposable, ICompositeDisposableProvider provider)
           where T : IDisposable
        {
            if (null == disposable)
            {
                throw new ArgumentNullException("disposable");
            }
            if (null == provider)
            {
                throw new ArgumentNullException("provider");
            }
            if (null == provider.Disposables)
            {
                throw new ArgumentNullException("provider.Disposables");
            }

            provider.Disposables.Add(disposable);
            return disposable;
        }
    }
}
