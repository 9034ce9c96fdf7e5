using UnityEngine;

namespace DT
{
	/// <summary>
	/// Фигура головоломки с кусочком картинки: картинка (спрайт атласа) растянута на всё поле,
	/// фигура показывает ту её часть, что приходится на её место на поле
	/// </summary>
	public class PuzzleTextureWidget : PuzzleWidget
	{
		/// <summary>Размер поля в клетках, на который растянута картинка</summary>
		public Vector2 FieldCells = new Vector2(6f, 8f);

		/// <summary>Общий множитель размера: 0 - фигура ушла вглубь (конец игры)</summary>
		public float MainScale = 1f;

		private UIAtlas _atlas;
		private UIAtlas.Sprite _sprite;

		public override Texture mainTexture
		{
			get { return _atlas == null ? null : _atlas.texture; }
			set { }
		}

		/// <summary>
		/// Картинка из атласа; без атласа или имени - без картинки
		/// </summary>
		public void SetTexture(UIAtlas atlas, string spriteName)
		{
			_atlas = atlas;
			_sprite = atlas == null || string.IsNullOrEmpty(spriteName) ? null : atlas.GetSprite(spriteName);
			MarkAsChanged();
		}

		protected override float CellPixels
		{
			get { return base.CellPixels * MainScale; }
		}

		protected override Vector2 UV(Vector3 pixel)
		{
			float cell = CellPixels;
			if (_sprite == null || cell <= 0f)
			{
				return Vector2.zero;
			}
			float fx = (_leftTop.x + pixel.x / cell) / FieldCells.x;
			float fy = (_leftTop.y - pixel.y / cell) / FieldCells.y;
			Rect r = _sprite.outer;
			return new Vector2(r.xMin + fx * r.width, r.yMax - fy * r.height);
		}
	}
}
