/*
 * Holds references to a unit's weapons, state machine, root, shield and wings objects, with no
 * behaviour of its own.
 */
using System.Collections.Generic;

using UnityEngine;

using System;


public class UnitView : MonoBehaviour
{
    internal string CacheKey;

    /// <summary>
    /// Each entry groups one weapon's parameters with its object and animation clips.
    /// </summary>
    public List<Tuple<WeaponParams, GameObject, List<AnimationClip>>> WeaponTuples;
    public PlayMakerFSM Fsm;

	public GameObject Root;
    public GameObject Shield;
    public GameObject Wings;

    public float Scale;
}
