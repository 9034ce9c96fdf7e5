using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShadowCaster : MonoBehaviour
{
    private const string SHADOW_MVP = "_shadowMVP";
    private const string SHADOW_ID = "_shadowID";

    private Renderer[] _renderers = null;

    public Matrix4x4 ViewProj = new Matrix4x4();
    public Bounds Bounds = new Bounds();

    Color[] _colors = new Color[] {
        new Color(1, 0, 0, 0),
        new Color(0, 1, 0, 0),
        new Color(0, 0, 1, 0),
        new Color(0, 0, 0, 1)
    };

    readonly Dictionary<Renderer, Material[]> _materials = new Dictionary<Renderer, Material[]>();

    void Start()
    {
        RefreshRenderers();
        ShadowsManager.I.AddCaster(this);
    }

    private void RefreshRenderers()
    {
        _renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in _renderers)
        {
            _materials[renderer] = renderer.materials;
        }
    }

    void OnDestroy()
    {
        if (ShadowsManager.I != null)
            ShadowsManager.I.RemoveCaster(this);
    }

    internal void UpdateShadowMapParams(Camera shadowCamera, int id)
    {
        if (_renderers == null || _renderers.Length == 0)
            return;

        Bounds = _renderers[0].bounds;

        // Сделать общий bounds для всех рендереров.
        for (int i = 0; i < _renderers.Length; i++) 
        {
            Renderer r = _renderers[i];
            Bounds.Encapsulate(r.bounds);
        }

        // Это стандартный способ построения матрицы.
        CalculateCameraMatrices(Bounds, shadowCamera, false);
        ViewProj = GL.GetGPUProjectionMatrix(shadowCamera.projectionMatrix, true) * shadowCamera.worldToCameraMatrix;

        for (int i = 0; i < _renderers.Length; i++)
        {
            Renderer renderer = _renderers[i];

            Matrix4x4 modelTrans;
            var skinnedMR = renderer as SkinnedMeshRenderer;
            if (skinnedMR != null)
            {
                if (skinnedMR.rootBone != null)
                {
                    modelTrans = ViewProj * skinnedMR.rootBone.localToWorldMatrix;
                }
                else
                {
                    modelTrans = ViewProj * renderer.gameObject.transform.localToWorldMatrix;
                }
            }
            else
            {
                modelTrans = ViewProj * renderer.gameObject.transform.localToWorldMatrix;
            }

            Material[] materialsOrig = _materials[renderer];
            for (int j = 0; j < materialsOrig.Length; j++)
            {
                Material mat = materialsOrig[j];
                mat.SetMatrix(SHADOW_MVP, modelTrans);
                mat.SetColor(SHADOW_ID, _colors[id]);
            }
            renderer.materials = materialsOrig;
        }
    }

    /// <summary>
    /// Вычислить матрицы вью и проекции для камеры с одним переданным bounds.
    /// </summary>
    /// <param name="bounds">Bounds, по которому строятся теневые карты.</param>
    /// <param name="camera">Камера для которой рассчитываются координаты.</param>
    /// <param name="isAllBounds">Дальность отсечения считается по объединению всех bounds или берётся из менеджера теней</param>
    internal static void CalculateCameraMatrices(Bounds bounds, Camera camera, bool isAllBounds = false)
    {
        camera.transform.position = bounds.center;
        // В деревьях может быть ровно 0, это не подходит по мин. кот. для окружения куба. Ограничение снизу делается в 0.25.
        float size = Mathf.Max(bounds.extents.x, bounds.extents.y) * 1.3f;
        size = Mathf.Max(0.25f, size);
        // Отодвинуть камеру от bound так, чтобы с другой стороны были захвачены все объекты, но предел в bounds.size.
        camera.transform.position -= camera.transform.forward * bounds.size.magnitude;

        camera.orthographicSize = size;

        // Чем дальше в сценах идет охват тем больше вероятность, что длина вектора вида будет огромнае и попадет что-то, что находится вблизи другой обрезанной теневой карты.
        float farClipPlane = isAllBounds ? bounds.extents.magnitude * 4 : ShadowsManager.I.CullDistance;
        camera.farClipPlane = farClipPlane;
    }
}
