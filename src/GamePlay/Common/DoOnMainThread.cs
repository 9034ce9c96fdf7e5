/*
 * Lets code on other threads hand coroutines to Unity's main thread. Callers queue an IEnumerator
 * through Execute on the shared instance, and each frame Update empties the queue under the same
 * lock, starting every item as a coroutine. The instance is found in the scene or created on first
 * access.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.Common {
    public class DoOnMainThread : MonoBehaviour {

        static DoOnMainThread _instance = null;

        private Queue<IEnumerator> _executeOnMainThread = new Queue<IEnumerator>();

        private static object _lock = new object();

        private static bool _applicationIsQuitting = false;
        /// <summary>
        /// Access singleton instance through this propriety.
        /// </summary>
        public static DoOnMainThread Instance {
            get {
                // Once any instance's OnDestroy sets this flag, access returns null rather than
                // creating an object during teardown.
                if (_applicationIsQuitting) {
                    return null;
                }
                lock (_lock) {
                    if (ReferenceEquals(_instance, null)) {
                        _instance = (DoOnMainThread) FindObjectOfType(typeof (DoOnMainThread));
                        // With several instances present, the first one found is returned and none
                        // is created.
                        if (FindObjectsOfType(typeof (DoOnMainThread)).Length > 1) {
                            return _instance;
                        }
                        if (ReferenceEquals(_instance, null)) {
                            GameObject go = new GameObject();
                            // The created object is hidden and survives scene loads.
                            go.hideFlags = HideFlags.HideAndDontSave;
                            _instance = go.AddComponent<DoOnMainThread>();
                            go.name = "(singleton) " + typeof(DoOnMainThread).ToString();
                            DontDestroyOnLoad(go);
                        }
                    }
                    return _instance;
                }
            }
        }

        public void Init() {
        }

        public void OnDestroy() {
            _applicationIsQuitting = true;
        }

        public void Execute(IEnumerator enumerator) {
            lock (_executeOnMainThread) {
                _executeOnMainThread.Enqueue(enumerator);
            }
        }

        public void Update() {
            lock (_executeOnMainThread) {
                while (_executeOnMainThread.Count > 0) {
                    // Items queued since the last frame all start here, in queue order.
                    StartCoroutine(_executeOnMainThread.Dequeue());
                }
            }
        }

    }

}
