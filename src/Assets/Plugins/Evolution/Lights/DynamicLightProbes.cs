/*
 * Adds runtime lights to a renderer's spherical-harmonics probe lighting and pushes the result
 * into its materials. ApplyLighting samples the scene's probes at the renderer's anchor, or starts
 * from all-ones coefficients when there are none. It then adds the ambient colour and every
 * registered directional and point light into one shared 27-float buffer. SetSHEMapConstants folds
 * that buffer into seven shader vectors per material. Lights is edited through AddLight and
 * RemoveLight, which publish DynamicLightProbesChanged on the main command stream when the list
 * changes.
 */
using Assets.Plugins.Evolution.Protocols.GUICommands;
using UnityEngine;

/// <summary>
/// Carries no data; its arrival on the main command stream is the whole signal that the light list
/// changed.
/// </summary>
public sealed class DynamicLightProbesChanged : Evolution.Protocols.Command {
    public DynamicLightProbesChanged() {
    }
}

[ExecuteInEditMode]
public class DynamicLightProbes : MonoBehaviour {
    /// <summary>
    /// Nine basis functions times three colour channels, stored interleaved as basis * 3 + channel
    /// (R, G, B).
    /// </summary>
    const int COEFFICIENTS_PER_PROBE = 27;

    private const float k2SqrtPI = 3.5449078f; // 2 * Sqrt[PI]
    private const float kInv2SqrtPI = 0.2820948f; // 1 / (2 * Sqrt[PI])

    private const float kSqrt3Div2SqrtPI = 0.48860252f; // Sqrt[3] / (2 * Sqrt[PI])
    private const float kSqrt15Div2SqrtPI = 1.0925485f; // Sqrt[15] / (2 * Sqrt[PI])
    private const float k3Sqrt5Div4SqrtPI = 0.9461747f; // 3 Sqrt[5] / (4 * Sqrt[PI])
    private const float kSqrt15Div4SqrtPI = 0.54627424f; // Sqrt[15] / (4 * Sqrt[PI])

    private const float kOneThird = 0.33333334f; // 1 / 3

    private const int DIR_FACTORS_COUNT = 9;

    private const float kNormalization = 2.956793f;

    /// <summary>
    /// Scratch buffers reused on every call, so nothing is allocated per renderer; each call
    /// overwrites them, and _coefficients holds only the latest renderer's result.
    /// </summary>
    private readonly Vector4[] _vCoeff = new Vector4[3];
    private readonly float[] _dirFactors = new float[DIR_FACTORS_COUNT];
    private readonly float[] _coefficients = new float[COEFFICIENTS_PER_PROBE];
    
    /// <summary>
    /// Set by Awake and cleared by any instance's OnDestroy; with several instances, the last one
    /// to wake is the one returned.
    /// </summary>
    public static DynamicLightProbes I { get; private set; }
	public Light[] Lights = new Light[0];

    void Awake() {
        I = this;
    }

    /// <summary>
    /// Replaces the scene's probe set with an instantiated copy, so ApplyLighting samples that copy
    /// rather than the lightmap data asset.
    /// </summary>
    void Start() {
        if (LightmapSettings.lightProbes != null) {
            LightmapSettings.lightProbes = (LightProbes)Instantiate(LightmapSettings.lightProbes);
        }
    }

    void OnDestroy() {
        I = null;
    }

    /// <summary>
    /// Adds only to the first, constant basis function at index..index+2; scaling by 2 * Sqrt[PI]
    /// cancels that basis's 1 / (2 * Sqrt[PI]).
    /// </summary>
    private void AddSHAmbientLight(Color color, float[] coefficients, int index) {
        coefficients[index + 0] += color.r * k2SqrtPI;
        coefficients[index + 1] += color.g * k2SqrtPI;
        coefficients[index + 2] += color.b * k2SqrtPI;
    }

    /// <summary>
    /// Evaluates the nine basis functions at direction, which callers pass as a unit vector
    /// pointing toward the light. It then adds the colour times each value into the matching
    /// coefficient triple.
    /// </summary>
    private void AddSHDirectionalLight(Color color, Vector3 direction, float intensity, float[] coefficients, int index) {
        _dirFactors[0] = kInv2SqrtPI;
        _dirFactors[1] = -direction.y * kSqrt3Div2SqrtPI;
        _dirFactors[2] = direction.z * kSqrt3Div2SqrtPI;
        _dirFactors[3] = -direction.x * kSqrt3Div2SqrtPI;
        _dirFactors[4] = direction.x * direction.y * kSqrt15Div2SqrtPI;
        _dirFactors[5] = -direction.y * direction.z * kSqrt15Div2SqrtPI;
        _dirFactors[6] = (direction.z * direction.z - kOneThird) * k3Sqrt5Div4SqrtPI;
        _dirFactors[7] = -direction.x * direction.z * kSqrt15Div2SqrtPI;
        _dirFactors[8] = (direction.x * direction.x - direction.y * direction.y) * kSqrt15Div4SqrtPI;
        
        // Example: a white light of intensity 1 becomes r = g = b = 2 * kNormalization ≈ 5.91, so
        // its constant coefficients each grow by about 5.91 * 0.282 ≈ 1.67.
        intensity *= 2;

        float r = color.r * intensity * kNormalization;
        float g = color.g * intensity * kNormalization;
        float b = color.b * intensity * kNormalization;
        
        for (int i = 0; i < DIR_FACTORS_COUNT; ++i) {
            float factor = _dirFactors[i];
            coefficients[index + i * 3 + 0] += factor * r;
            coefficients[index + i * 3 + 1] += factor * g;
            coefficients[index + i * 3 + 2] += factor * b;
        }
    }

    /// <summary>
    /// Treats the light as directional from the probe toward the light, weakened by d = 1 / (1 + 25
    /// * distance² / range²). The weight d is 1 at the probe, 1/26 at a distance equal to range,
    /// and keeps falling beyond that without reaching zero.
    /// </summary>
    private void AddSHPointLight(Color color, Vector3 position, float range, float intensity, float[] coefficients, int index, Vector3 probePosition) {
        var dir = position - probePosition;

        var f = dir.sqrMagnitude;
        var r2 = range * range;
        var d = 1 / (1f + 25f * f / r2);

        // If the light sits exactly at the probe, dir.normalized is the zero vector and only the
        // constant term receives light.
        AddSHDirectionalLight(color, dir.normalized, intensity * d, coefficients, index);
    }

    /// <summary>
    /// Converts 27 interleaved coefficients, where offset i + 3k is basis k of channel i, into the
    /// shader vectors. cAr/cAg/cAb hold the linear terms (basis 1..3) with the constant term in w.
    /// cBr/cBg/cBb hold the quadratic terms, and cC holds basis 8 for R, G, B.
    /// </summary>
    private void SetSHEMapConstants(float[] fLight, Material pEffect) {
        float SqrtPI = (float)Mathf.Sqrt((float)Mathf.PI);
        float fC0 = 1f / (2f * SqrtPI);
        float fC1 = (float)Mathf.Sqrt(3f) / (3f * SqrtPI);
        float fC2 = (float)Mathf.Sqrt(15f) / (8f * SqrtPI);
        float fC3 = (float)Mathf.Sqrt(5f) / (16f * SqrtPI);
        float fC4 = 0.5f * fC2;

        for (int i = 0; i < 3; i++) {
            _vCoeff[i].x = -fC1 * fLight[i + 9];
            _vCoeff[i].y = -fC1 * fLight[i + 3];
            _vCoeff[i].z = fC1 * fLight[i + 6];
            // Basis 6 (offset 18) is split: one share is subtracted here from the constant term,
            // and three times that weight goes into cB*.z.
            _vCoeff[i].w = fC0 * fLight[i + 0] - fC3 * fLight[i + 18];
        }
        pEffect.SetVector("cAr", _vCoeff[0]);
        pEffect.SetVector("cAg", _vCoeff[1]);
        pEffect.SetVector("cAb", _vCoeff[2]);

        for (int i = 0; i < 3; i++) {
            _vCoeff[i].x = fC2 * fLight[i + 12];
            _vCoeff[i].y = -fC2 * fLight[i + 15];
            _vCoeff[i].z = 3f * fC3 * fLight[i + 18];
            _vCoeff[i].w = -fC2 * fLight[i + 21];
        }
        pEffect.SetVector("cBr", _vCoeff[0]);
        pEffect.SetVector("cBg", _vCoeff[1]);
        pEffect.SetVector("cBb", _vCoeff[2]);

        // A single vector suffices here, so _vCoeff[0] carries all three channels of basis 8
        // (offsets 24..26).
        _vCoeff[0].x = fC4 * fLight[24];
        _vCoeff[0].y = fC4 * fLight[25];
        _vCoeff[0].z = fC4 * fLight[26];
        _vCoeff[0].w = 1.0f;
        pEffect.SetVector("cC", _vCoeff[0]);
    }

    /// <summary>
    /// A light already present is ignored, so the list holds no duplicates; the array grows by one
    /// per addition, and the change notice goes out only then.
    /// </summary>
    public void AddLight(Light newLight) {
        if (!Utils.Contains(Lights, newLight)) {
            System.Array.Resize(ref Lights, Lights.Length + 1);
            Lights[Lights.Length - 1] = newLight;
            CommandsStreams.Main.OnNext(new DynamicLightProbesChanged());
        }
    }

    /// <summary>
    /// Removes the first match while keeping the remaining lights in order, and publishes the
    /// change notice only when a light was found.
    /// </summary>
    public bool RemoveLight(Light light) {
        if (Utils.Contains(Lights, light)) {
            int i = Utils.IndexOf(Lights, light);
            Lights[i] = null;
            for (int j = i+1; j < Lights.Length; j++) {
                Lights[j-1] = Lights[j];
            }
            System.Array.Resize(ref Lights, Lights.Length - 1);
            CommandsStreams.Main.OnNext(new DynamicLightProbesChanged());
        }
        return false;
    }

    internal void ApplyLighting(Renderer renderer) {
        if (renderer == null) {
            return;
        }
        
        // Probes are sampled at the light-probe anchor when one is set, otherwise at the
        // renderer's position; point-light falloff is measured from the same point.
        var position = renderer.lightProbeAnchor != null ? renderer.lightProbeAnchor.position : renderer.transform.position;

		if (LightmapSettings.lightProbes != null) {
            LightmapSettings.lightProbes.GetInterpolatedLightProbe(position, renderer, _coefficients);
        } else {
            // Without baked probes every coefficient starts at 1, giving all nine basis functions
            // a flat base before lights are added.
            for (int i = 0; i < _coefficients.Length; ++i) {
                _coefficients[i] = 1f;
            }
        }
        
        AddSHAmbientLight(RenderSettings.ambientLight, _coefficients, 0);

		// Null entries are skipped, and only directional and point lights contribute; other light
		// types leave the coefficients unchanged.
		foreach (var l in Lights) {
			if (l == null) {
				continue;
			}
			if (l.type == LightType.Directional) {
                // -forward points from the scene toward the light, the direction
                // AddSHDirectionalLight expects.
                AddSHDirectionalLight(l.color, -l.transform.forward, l.intensity, _coefficients, 0);
			} else if (l.type == LightType.Point) {
                // Point lights enter at ten times their intensity, before distance falloff.
                AddSHPointLight(l.color, l.transform.position, l.range, 10 * l.intensity, _coefficients, 0, position);
			}
		}

        var materials = renderer.materials;
        foreach (var m in materials) {
            if (m == null) {
                continue;
            }
            SetSHEMapConstants(_coefficients, m);
        }
        renderer.materials = materials; // update materials with shader properties
    }
}
