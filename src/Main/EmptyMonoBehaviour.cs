using UnityEngine;

// ReSharper disable once CheckNamespace
internal class EmptyMonoBehaviour : MonoBehaviour {
}
