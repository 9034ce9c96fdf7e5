/*
 * Draws a sprite as a grid of quads whose corners take their colors from a per-vertex color list,
 * so parts of the sprite can be tinted or faded separately. The list holds NumVertX × NumVertY
 * colors, and Changed resizes it and marks the widget dirty whenever a dimension changes. The
 * painting methods clamp grid coordinates to the edges and write only to the list. OnFill reads
 * the list when it builds vertices, UVs and colors, either as a rectangular grid with box-smoothed
 * colors or as interleaved isometric diamonds sampled by position.
 */
using UnityEngine;
using Assets.Plugins.TiledLocation;

public class UIVertexGrid : UISprite
{
    public enum ModeE
    {
        Decart,
        Isometric
    }

    private int _numVertX = 10;
    private int _numVertY = 10;
    /// <summary>
    /// One color per grid vertex, stored column by column: the vertex (x, y) is at index x *
    /// _numVertY + y.
    /// </summary>
    private BetterList<Color> _vColors = new BetterList<Color>();
    void Awake()
    {
        // Sizes the color list to the default 10×10 grid before the first fill, so that GetColor
        // has entries to read.
        Changed();
    }
    private void Changed()
    {
        // The list grows with opaque white, which leaves the sprite untinted, and shrinks from its
        // end.
        int numVert = _numVertX * _numVertY;
        while (_vColors.size < numVert)
        {
            _vColors.Add(new Color(1f, 1f, 1f, 1f));
        }
        if (numVert == 0)
        {
            _vColors.Clear();
        }
        while (_vColors.size > numVert)
        {
            _vColors.RemoveAt(_vColors.size - 1);
        }
        MarkAsChanged();
    }
    /// <summary>
    /// Multiplies each channel separately, so the widget's own color tints every grid color.
    /// </summary>
    private Color ColorMul(Color col1, Color col2)
    {
        return new Color(col1.r * col2.r, col1.g * col2.g, col1.b * col2.b, col1.a * col2.a);
    }
    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        if (Mode == ModeE.Isometric)
        {
            // Grid colors are sampled at each vertex scaled by localScale, and PointToTile divides
            // by localScale again, so the sample lands in grid units.
            var localScaleVec = (Vector2) transform.localScale;
            Vector2 up = new Vector2(mOuterUV.xMin, mOuterUV.yMax);
            Vector2 bl = new Vector2(mOuterUV.xMax, mOuterUV.yMin);

            int vertX = _numVertX;
            int vertY = _numVertY;

            //Don't need simple val. Optimized for iso 2x1 tile sprites

            Vector2 sizeWH = MaskSpaceModel.ConvertIsoToDecart(new Vector3(1f, 1f, 0));
            // The width and height of one isometric tile are worked out from the projection, and
            // their ratio is used as the diamond's aspect.
            float width = sizeWH.x*2;
            float height = MaskSpaceModel.ConvertIsoToDecart(new Vector3(-1f, 1f, 0)).y*2;

            float logWidth = width/height;
            // Each diamond is 1/(vertX-1) wide, and its height keeps the tile's aspect. With an
            // aspect of 2 and vertX = 11, the width is 0.1, the height is 0.05 and vertY is 40.
            width = 1.0f/(vertX - 1);
            height = width/logWidth;

            // The row count here replaces _numVertY. Odd rows sit half a row lower and half a step
            // to the side, so two rows fill one diamond height, which spans 2 units.
            vertY = Mathf.CeilToInt(2.0f/Mathf.Abs(height));

            Vector2 step = new Vector2(width, height);
            Vector2 texstep = new Vector2((bl.x - up.x)/(vertX - 1), (bl.y - up.y)/(vertY - 1));


            for (int i = 0; i < vertX - 1; i++)
            {
                for (int j = 0; j < vertY - 1; j++)
                {
                    float offX = j%2 != 0 ? 0.5f : 0f;

                    // The corners go top, right, bottom, left around the diamond center
                    // (step.x*(i+offX), step.y*j/2).
                    verts.Add(new Vector3(step.x*(i + offX), step.y*(j/2f - 0.5f), 0f));
                    verts.Add(new Vector3(step.x*(i + 0.5f + offX), step.y*((j/2f)), 0f));
                    verts.Add(new Vector3(step.x*(i + offX), step.y*((j/2f) + 0.5f), 0f));
                    verts.Add(new Vector3(step.x*(i - 0.5f + offX), step.y*(j/2f), 0f));

                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i + 1, j)));
                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i + 1, j + 1)));
                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i, j + 1)));
                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i, j)));
                    var nVec = verts.size;

                    // In this mode each corner is colored by its position, with no smoothing, and
                    // then tinted by the widget color.
                    cols.Add((Color32) ColorMul(GetPointColor(Vector2.Scale(verts[nVec - 4], localScaleVec)), color));
                    cols.Add((Color32) ColorMul(GetPointColor(Vector2.Scale(verts[nVec - 3], localScaleVec)), color));
                    cols.Add((Color32) ColorMul(GetPointColor(Vector2.Scale(verts[nVec - 2], localScaleVec)), color));
                    cols.Add((Color32) ColorMul(GetPointColor(Vector2.Scale(verts[nVec - 1], localScaleVec)), color));
                }
            }
        }
        else
        {
            // up is the top-left corner of the outer UV rect and bl is its bottom-right corner.
            // Because of this, texstep.y is negative and a larger j samples lower in the texture.
            Vector2 up = new Vector2(mOuterUV.xMin, mOuterUV.yMax);
            Vector2 bl = new Vector2(mOuterUV.xMax, mOuterUV.yMin);

            Vector2 texstep = new Vector2((bl.x - up.x)/(_numVertX - 1), (bl.y - up.y)/(_numVertY - 1));
            // The quads cover x from 0 to 1 and y from 0 to -1. With a 10×10 grid, each quad is
            // 1/9 wide and 1/9 high.
            Vector2 step = new Vector2(1.0f/(_numVertX - 1), 1.0f/(_numVertY - 1));

            for (int i = 0; i < _numVertX - 1; i++)
            {
                for (int j = 0; j < _numVertY - 1; j++)
                {
                    // Every quad adds its own four vertices, ordered top-right, bottom-right,
                    // bottom-left, top-left, and the UVs and colors below follow the same order.
                    verts.Add(new Vector3(step.x*(i + 1), -step.y*j, 0));
                    verts.Add(new Vector3(step.x*(i + 1), -step.y*(j + 1), 0f));
                    verts.Add(new Vector3(step.x*(i), -step.y*(j + 1), 0f));
                    verts.Add(new Vector3(step.x*(i), -step.y*j, 0f));

                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i + 1, j)));
                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i + 1, j + 1)));
                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i, j + 1)));
                    uvs.Add(up + Vector2.Scale(texstep, new Vector2(i, j)));

                    cols.Add((Color32) ColorMul(GetColorSmoth(i + 1, j), color));
                    cols.Add((Color32) ColorMul(GetColorSmoth(i + 1, j + 1), color));
                    cols.Add((Color32) ColorMul(GetColorSmoth(i, j + 1), color));
                    cols.Add((Color32) ColorMul(GetColorSmoth(i, j), color));
                }
            }
        }
    }
    public int GetVertexIndex(int coordX, int coordY)
    {
        // Out-of-range coordinates snap to the nearest edge vertex. On a 10×10 grid, (12, -3)
        // becomes (9, 0), which is index 90.
        return Mathf.Clamp(coordX, 0, _numVertX - 1)*_numVertY + Mathf.Clamp(coordY, 0, _numVertY - 1);
    }
    public void GetVertCoord(int index, out int coordX, out int coordY)
    {
        coordX = index/_numVertY;
        coordY = index%_numVertY;
    }

    public Color GetColor(int index)
    {
        return _vColors[index];
    }

    public void SetColor(int index, Color color)
    {
        _vColors[index] = color;
    }

    public Color GetColor(int coordX, int coordY)
    {
        return GetColor(GetVertexIndex(coordX, coordY));
    }

    /// <summary>
    /// Averages a (2*SmothK+1)² block around the vertex. Clamping repeats the edge colors, so with
    /// SmothK = 1 a corner vertex counts its own color four times out of nine. With SmothK = 0 the
    /// result is the vertex color itself.
    /// </summary>
    public Color GetColorSmoth(int coordX, int coordY)
    {
        Color lColor = new Color(0, 0, 0, 0);

        for (int i = -SmothK; i <= SmothK; i++)
        {
            for (int j = -SmothK; j <= SmothK; j++)
            {
                lColor += GetColor(coordX + i, coordY + j);
            }
        }
        return lColor/((SmothK*2 + 1)*(SmothK*2 + 1));
    }

    public void SetColor(int coordX, int coordY, Color value)
    {
        SetColor(GetVertexIndex(coordX, coordY), value);
    }

    public void SetRadiusColor(Vector2 coord, float inRadius, float outRadius, Color targetColor, Color borderColor,
        bool additiveAlpha,
        out int sCoordX, out int sCoordY, out int eCoordX, out int eCoordY, out Color[] color)
    {
        // The bounding box is rounded outward to whole vertices. For a center of (5,5) and an
        // outRadius of 3, it runs from 2 to 8 on both axes, which gives 49 colors.
        sCoordX = Mathf.FloorToInt(coord.x - outRadius);
        sCoordY = Mathf.FloorToInt(coord.y - outRadius);
        eCoordX = Mathf.CeilToInt(coord.x + outRadius);
        eCoordY= Mathf.CeilToInt(coord.y  + outRadius);

        color = new Color[(eCoordX - sCoordX + 1)*(eCoordY - sCoordY + 1)];
        int i = 0;
        for (int x = sCoordX; x <= eCoordX; x++)
        {
            for (int y = sCoordY; y <= eCoordY; y++)
            {
                var delt = new Vector2(Mathf.Abs(coord.x - x), Mathf.Abs(coord.y - y));
                // The fraction is 0 inside inRadius and 1 at outRadius or beyond. With inRadius =
                // 1 and outRadius = 3, vertex (6,5) gets the full target color and (8,5) gets the
                // border color.
                float delty = Mathf.Clamp((delt.magnitude - inRadius)/(outRadius - inRadius), 0.0f, 1.0f);

                var col = Color.Lerp(targetColor, borderColor, delty);
                if (additiveAlpha)
                {
                    // With additiveAlpha, the alpha can only move toward the target: a low target
                    // alpha never raises the current alpha, and a high one never lowers it.
                    if (targetColor.a < borderColor.a)
                    {
                        col.a = Mathf.Min(col.a, GetColor(x, y).a);
                    }
                    else
                    {
                        col.a = Mathf.Max(col.a, GetColor(x, y).a);
                    }
                }
                // Colors are stored with x in the outer loop and y in the inner loop, and the
                // overload below reads them back in the same order.
                color[i] = col;

                ++i;
            }
        }
    }
    public void SetRadiusColor(Vector2 coord, float inRadius, float outRadius, Color targetColor, Color borderColor,
        bool additiveAlpha)
    {
        int sCoordX;
        int sCoordY;
        int eCoordX;
        int eCoordY;
        Color[] color;
        SetRadiusColor(coord, inRadius, outRadius, targetColor, borderColor, additiveAlpha,
            out sCoordX, out sCoordY, out eCoordX, out eCoordY, out color);

        int i = 0;
        for (int x = sCoordX; x <= eCoordX; x++)
        {
            for (int y = sCoordY; y <= eCoordY; y++)
            {
                // Coordinates outside the grid are clamped, so several entries can land on the
                // same edge vertex, and the last one written is kept.
                SetColor(x, y, color[i]);
                ++i;
            }
        }
    }

    public Color GetTileColor(int coordX, int coordY)
    {
        // Gives the color of the tile's first corner (x, y) only, and not a mix of its four
        // corners.
        return GetColor(coordX, coordY);
    }

    public void SetTileColor(int coordX, int coordY, Color value)
    {
        // A tile spans the vertices (x, y) to (x+1, y+1), and all four corners get the value.
        SetColor(coordX, coordY, value);
        SetColor(coordX + 1, coordY, value);
        SetColor(coordX + 1, coordY + 1, value);
        SetColor(coordX, coordY + 1, value);
    }

    public Vector2 PointToTile(Vector2 point)
    {
        var localScaleVec = (Vector2)transform.localScale;
        // The absolute value makes the downward, negative y extent of the mesh map to positive
        // rows. With localScale (200,100), a 10×10 grid and the point (100,-50), the result is
        // (4.5, 4.5).
        return new Vector2((_numVertX - 1) * Mathf.Abs(point.x) / localScaleVec.x, (_numVertY - 1) * Mathf.Abs(point.y) / localScaleVec.y);
    }

    public Color GetPointColor(Vector2 point)
    {
        var pos = PointToTile(point);
        Color[] col = new Color[4];

        // Gives an unweighted mean of the four surrounding vertices. When a coordinate is a whole
        // number, floor and ceil pick the same vertex, so that vertex is counted more than once.
        col[0] = GetTileColor(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
        col[1] = GetTileColor(Mathf.CeilToInt(pos.x), Mathf.FloorToInt(pos.y));
        col[2] = GetTileColor(Mathf.CeilToInt(pos.x), Mathf.CeilToInt(pos.y));
        col[3] = GetTileColor(Mathf.FloorToInt(pos.x), Mathf.CeilToInt(pos.y));

        var result = new Color(0, 0, 0, 0);
        for (int i = 0; i < col.Length; i++)
        {
            result += col[i];
        }
        return result/col.Length;

    }
    public void SetPointColor(Vector2 point, Color value, bool lerpAlpha)
    {
        var pos = PointToTile(point);
        var p = new Point[4];
        p[0] = new Point(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
        p[1] = new Point(Mathf.CeilToInt(pos.x), Mathf.FloorToInt(pos.y));
        p[2] = new Point(Mathf.CeilToInt(pos.x), Mathf.CeilToInt(pos.y));
        p[3] = new Point(Mathf.FloorToInt(pos.x), Mathf.CeilToInt(pos.y));

        for (int i = 0; i < p.Length; i++)
        {
            // The weight is the mean nearness on both axes. At pos (4.25, 4.5), vertex (4,4) gets
            // an alpha factor of 0.625 and (5,4) gets 0.375.
            var delt = new Vector2(1f - Mathf.Abs(pos.x - p[i].x), 1f - Mathf.Abs(pos.y - p[i].y));
            var alpha = (delt.x + delt.y)/2;

            SetColor(p[i].x, p[i].y, new Color(value.r, value.g, value.b, lerpAlpha ? value.a*alpha : value.a));
        }
    }

    struct Point
    {
        public int x;
        public int y;

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Overwrites every stored color but does not change the grid size.
    /// </summary>
    public void Reset(Color color)
    {
        for (int i = 0; i < _vColors.size; i++)
        {
            _vColors[i] = color;
        }
    }
    public ModeE Mode { get; set; }

    /// <summary>
    /// The smoothing radius used by GetColorSmoth. At its default of 0, each vertex keeps its own
    /// color.
    /// </summary>
    public int SmothK { get; set; }

    public int NumVertX
    {
        get { return _numVertX; }
        set
        {
            if (_numVertX != value)
            {
                // Keeping at least two vertices per axis means the (n-1) divisors in OnFill and
                // PointToTile stay non-zero.
                _numVertX = Mathf.Max(value, 2);
                Changed();
            }
        }
    }

    public int NumVertY
    {
        get { return _numVertY; }
        set
        {
            if (_numVertY != value)
            {
                _numVertY = Mathf.Max(value, 2);
                Changed();
            }
        }
    }

    public int NumVert { get { return _numVertX *_numVertY; } }

}
