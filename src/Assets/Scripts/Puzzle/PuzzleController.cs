/*
 * Drives one puzzle piece made of three widgets (solid fill, black border, textured image) and a
 * mesh collider. SetPolygon gives each widget the piece's outline. MoveTo sets a target position
 * and scale, which Update then eases toward each frame or applies at once. Every scale change goes
 * through SetScale, which swaps the collider mesh: a cell-sized rectangle while OnDesk, otherwise
 * the solid widget's shape. StartTremble waits a short random delay, shakes the piece sideways for
 * half a second and then puts it back where it stood.
 */
using System.Collections.Generic;
using DT;
using Poly2Tri;
using UnityEngine;
using System.Collections;

public class PuzzleController : MonoBehaviour
{
	/// <summary> Ссылка на компонент, отображающий закрашенную фигуру </summary>
	public PuzzleWidget SolidWidget;

	/// <summary> Ссылка на компонент, отображающий рамку вокруг фигуры </summary>
	public PuzzleWidget BorderWidget;

	/// <summary> Ссылка на компонент, отображающий изображение внутри фигуры </summary>
	public PuzzleTextureWidget TexturedImageWidget;
	
	public MeshCollider MeshCollider;

	public ClickReroute Click;

	/// <summary> Фигура уже на игровом поле </summary>
	public bool OnBoard;

	public bool OnDesk = true;

	public bool UseCollider = true;
	private bool _isAnimate;
	private bool _animScale;
	private bool _animPos;
	private float _toScale;
	private Vector3 _toPos;
	private float _scale;
	private Transform _self;
	public PuzzleGameController.DeskDescription Desk;
	private float _scaleTime;
	private float _posTime;
	private bool _isTremble;
	private float _trembleStartTime;
	private Vector3 _defPos;
	private float _deltaX;
	private float _speed;

	public void SetPolygon(List<PuzzleGameGenerator.Vertex> polygon)
	{
		//Расчет примитива для текстурированной фигуры
		SolidWidget.SetPolygon(polygon);
		BorderWidget.SetPolygon(polygon, true, true);
		TexturedImageWidget.SetPolygon(polygon);
		if (UseCollider)
		{
			var colliderMesh = SolidWidget.GetMeshForCollider();
			MeshCollider.sharedMesh = colliderMesh;
		}
		// The enabled flag follows UseCollider either way, so a piece with UseCollider false ends
		// up with its collider switched off.
		MeshCollider.enabled = UseCollider;
	}

	public void Start()
	{
		_self = transform;
		SolidWidget.transform.localPosition = Vector3.zero;
		BorderWidget.transform.localPosition = Vector3.zero;
		TexturedImageWidget.transform.localPosition = Vector3.zero;

		// A zero z scale flattens each widget onto the piece's plane.
		SolidWidget.transform.localScale = new Vector3(1, 1, 0);
		BorderWidget.transform.localScale = new Vector3(1, 1, 0);
		TexturedImageWidget.transform.localScale = new Vector3(1, 1, 0);
	}

	public void SetColor(Color32 color)
	{
		SolidWidget.color = color;
		BorderWidget.color = Color.black;
		TexturedImageWidget.color = color;
	}
	
	private void SetScale(float factor)
	{
		_scale = factor;
		SolidWidget.Scale = factor;
		BorderWidget.Scale = factor;
		TexturedImageWidget.Scale	 = factor;
		TexturedImageWidget.MarkAsChanged();
		if (UseCollider)
		{
			Mesh colliderMesh = null;
			if(OnDesk) colliderMesh = GetQuadroMeshForCollider();
			else colliderMesh = SolidWidget.GetMeshForCollider();
			// Each call builds a new mesh, so the previous one is destroyed here unless it is the
			// very same instance.
			var oldMesh = MeshCollider.sharedMesh;
			MeshCollider.sharedMesh = colliderMesh;
			if (oldMesh != null && oldMesh != colliderMesh) Destroy(oldMesh);
		}
		MeshCollider.enabled = UseCollider;
	}

	public Polygon GetPolygonOnBoard(Vector2 LeftTop, float step, Vector3? calcFor = null)
	{
		// calcFor lets a caller test a position the piece is not at yet; without it the current
		// local position is used.
		return SolidWidget.GetPolygonOnBoard(calcFor ?? transform.localPosition, LeftTop, step);
	}

	public Polygon GetNormalPolygon()
	{
		return SolidWidget.GetPolygon();
	}
	
	public void MoveTo(Vector3 pos, float scale, bool immediate = false, float speedFactor = 1)
	{
		// Any move cancels a running tremble without restoring its start position.
		_isTremble = false;
		if (_self == null) _self = transform;
		_toPos = pos;
		_toScale = scale;
		// The rate is the remaining distance times 20 times speedFactor per second, so each
		// animation takes about 1/(20·speedFactor) s: a 100-unit move at speedFactor 1 runs at
		// 2000 units/s and lasts about 0.05 s.
		_scaleTime = Mathf.Abs(_scale - _toScale)*20*speedFactor;
		_posTime = Vector3.Distance(_self.localPosition, _toPos) * 20*speedFactor;
		if (immediate)
		{
			_isAnimate = false;
			_self.localPosition = pos;
			SetScale(scale);
		}
		else
		{
			_isAnimate = true;
			_animScale = true;
			_animPos = true;
		}
	}

	public void Update()
	{
		if(_isAnimate)
		{
			if (_animScale)
			{
				SetScale(Mathf.MoveTowards(_scale, _toScale, _scaleTime*Time.deltaTime));
			}
			if (_animPos)
			{
				_self.localPosition = Vector3.MoveTowards(_self.localPosition, _toPos, _posTime * Time.deltaTime);
			}
			// Once within 0.01 in scale or 2 units in position, each animation snaps to its exact
			// target and stops.
			if (_animScale && Mathf.Abs(_scale - _toScale) <= 0.01f)
			{
				_animScale = false;
				SetScale(_toScale);
			}
			if(_animPos && Vector3.Distance(_self.localPosition, _toPos) < 2)
			{
				_animPos = false;
				_self.localPosition = _toPos;
			}
			if(!_animPos && !_animScale)
			{
				_isAnimate = false;
			}
		}

		if (_isTremble)
		{
			// A tremble lasts 0.5 s from when the delayed start fired.
			if (Time.time - _trembleStartTime >= 0.5f)
			{
				_isTremble = false;
				_self.localPosition = _defPos;
			}
			else
			{
				// The offset steps by ±2 each frame and reverses once past 3, so starting at +2 it
				// runs 2, 4, 2, 0, −2, −4, −2, 0, 2….
				var v = _defPos;
				v.x += _deltaX;
				_deltaX += _speed;
				_self.localPosition = v;
				if (Mathf.Abs(_deltaX) > 3)
				{
					_speed *= -1;
				}
			}
		}
	}

	/// <summary>
	/// Only the textured image stays visible.
	/// </summary>
	public void FullShow()
	{
		BorderWidget.enabled = false;
		SolidWidget.enabled = false;
	}

	public Mesh GetQuadroMeshForCollider()
	{
		var mesh = new Mesh();
		var polyVertexes = new BetterList<Vector3>();
		var polyIndexes = new int[6];

		// The collider rectangle runs from the piece origin rightward by width and downward by
		// height.
		float width = Desk.CellWidth / 72;
		float height = Desk.CellHeight / 72;
		
		polyVertexes.Add(new Vector3(width, 0, 0));
		polyVertexes.Add(new Vector3(0, 0, 0));
		polyVertexes.Add(new Vector3(0, -height, 0));
		polyVertexes.Add(new Vector3(0, -height, 0));
		polyVertexes.Add(new Vector3(width, -height, 0));
		polyVertexes.Add(new Vector3(width, 0, 0));

		// Indices are read in reverse, giving triangles 5-4-3 and 2-1-0, which sets their winding
		// order.
		polyIndexes[0] = 5;
		polyIndexes[1] = 4;
		polyIndexes[2] = 3;
		polyIndexes[3] = 2;
		polyIndexes[4] = 1;
		polyIndexes[5] = 0;

		mesh.vertices = polyVertexes.ToArray();
		mesh.triangles = polyIndexes;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	public void StartTremble()
	{
		// Pieces on the desk and pieces already trembling are ignored.
		if(OnDesk || _isTremble) return;
		// The delay is 50–149 ms, so the pieces do not all start shaking on the same frame.
		StartCoroutine(DelayStart(Random.Range(50, 150)));
	}

	private IEnumerator DelayStart(int delay)
	{
		yield return new WaitForSeconds(delay / 1000f);
		_isTremble = true;
		_trembleStartTime = Time.time;
		_defPos = _self.localPosition;
		// The first swing goes left or right at random.
		_speed = Random.Range(0, 10) >= 5 ? 2 : -2;
		_deltaX = _speed;
	}
	
}
