/*
 * Manifest kinds for bundle resources, plus interfaces that expose a TweenerKiller and a UniRx
 * CompositeDisposable.
 */
using UnityEngine;

namespace DALRITRO.Basic.BundleResource {
    public enum ManifestType {
        resource,
        scene,
        hero,
        effect,
        ui,
    }

    public interface ITweenerKillerProvider {
        TweenerKiller TweenerKiller { get; }
    }

    public interface ICompositeDisposableProvider {
        UniRx.CompositeDisposable Disposables { get; }
    }
}
