/*
 * Lays out and drives one page of a story viewer: a text column on the right, an image on the left
 * that can be toggled into a rotated full-screen view, and a page counter. Init stores the page's
 * data and position, then Invalidate fills the image, text and counter. AdjustSize fits everything
 * to the screen and ends by placing the image. A toggle either snaps the image into place or
 * starts a quarter-second animation that Update advances each frame.
 */
using Assets.Plugins.GameModel;
using UnityEngine;

public class StoryPage : MonoBehaviour
{
	public const bool cImageRotateCW					= false;

	public UILabel							Text					;
	public UIPanel							TextPanel				;
	public ProfileDraggableContents			TextContents			;
	public UISprite							Image					;
	public Transform						ImageChild				;
	public ProfileDraggableContents			ImageContents			;
	public UIPanel							ImagePanel				;
	public UISprite							FrameLeft				;
	public UISprite							FrameRight				;
	public UISprite							BorderLeft				;
	public UISprite							BorderRight				;
	public BoxCollider						Box						;
	public UILabel							PageCount				;
	public ProfileDraggableContents			Contents				;


	public StoryWindow						Owner					{ get; private set; }
	public GameStory.StoryPage 				Data					{ get; private set; }

	public int 								Index					{ get; private set; }
	public int 								Count					{ get; private set; }

	public bool								ImageViewMode			{ get; private set; }

	/// <summary>
	/// Progress of the image animation; -1 means no animation is running.
	/// </summary>
	private float							_imageTime				= -1;


	public StoryPage()
	{
	}


	/// <summary>
	/// Resets to text mode with the text scrolled back before Invalidate reads the data, so the
	/// data must not be null.
	/// </summary>
	public void Init(StoryWindow owner, GameStory.StoryPage data, int index, int count)
	{
		Owner							= owner;
		Data							= data;
		Index							= index;
		Count							= count;
		_imageTime						= -1;

		ImageViewMode					= false;
		ResetTextPos					();

		Invalidate						();
	}


	/// <summary>
	/// Leaves Data null, so Invalidate must not run again until Init supplies new data.
	/// </summary>
	public void Free()
	{
		Image.atlas						= null;
		Image.spriteName				= string.Empty;
		Data							= null;
		SetImageViewMode				(false, false);
	}


	/// <summary>
	/// Poses the image between rest (alpha 0: unrotated, 470x730, 30 units in from the left edge)
	/// and view (alpha 1: turned 90 degrees, centred, scaled to cover the screen). The size is
	/// fixed and is not read from the texture.
	/// </summary>
	private void ImageAnim(float alpha)
	{
		// Rescale
		if (Image.mainTexture == null)
			return;

		var screenSize					= UICamera.ScreenSize2D;

		var texSize						= new Vector2(470, 730);
		var from						= Quaternion.identity;
		var fromSize					= new Vector3(texSize.x, texSize.y, 1);
		var fromPos						= new Vector2(-screenSize.x / 2 + 30 + fromSize.x / 2, 0);

		// The quarter turn matches width to screen height and height to screen width, and the
		// larger factor wins: for 1280x720, 720/470≈1.53 and 1280/730≈1.75, giving about 823x1278.
		var ratio						= Mathf.Max(texSize.x == 0 ? 0 : screenSize.y / texSize.x, texSize.y == 0 ? 0 : screenSize.x / texSize.y);
		
		var to							= Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
		var toSize						= new Vector3(texSize.x * ratio, texSize.y * ratio, 1);
		var toPos						= Vector2.zero;

		Image.transform.localRotation	= Quaternion.Lerp(from, to, alpha);
		Image.transform.localScale		= Vector3.Lerp(fromSize, toSize, alpha);
		var v							= Vector2.Lerp(fromPos, toPos, alpha); 
		Image.transform.localPosition	= new Vector3(v.x, v.y, alpha == 0 ? -0 : -40);	// reposition image to the front
	}


	private void StartImageAnim()
	{
		if (Image.mainTexture == null)
			return;

		_imageTime							= 0;
	}


	private void AdjustImageSize()
	{
		if (Image.mainTexture == null)
			return;

		ImageAnim(!ImageViewMode ? 0f : 1f);
	}


	private void Update()
	{
		// Each frame adds deltaTime/0.25, so at 0.1 s per frame alpha is 0.4 after one frame.
		// Leaving view mode plays the same curve backwards through 1 - alpha.
		if (_imageTime != -1)
		{
			_imageTime						+= Time.deltaTime / 0.25f;
			var alpha						= Mathf.Clamp(_imageTime, 0, 1);

			ImageAnim						(!ImageViewMode ? 1 - alpha : alpha);

			// The clamp makes alpha reach exactly 1, which ends the animation.
			if (alpha == 1)
				_imageTime					= -1;
		}
	}


	private void OnImageClick()
	{
		if (Image.mainTexture != null)
			SetImageViewMode				(!ImageViewMode);
	}


	public void AdjustSize()
	{
		var screenSize					= UICamera.ScreenSize2D;

		var scale						= FrameLeft.transform.localScale;
		scale.y							= screenSize.y;
		FrameLeft.transform.localScale	= scale;

		var pos							= FrameLeft.transform.localPosition;
		// The left frame spans the full height at the left edge, and the right frame takes the
		// rest of the width.
		pos.x							= -screenSize.x / 2 + FrameLeft.transform.localScale.x / 2 + 0;
		FrameLeft.transform.localPosition = pos;

		pos								= BorderLeft.transform.localPosition;
		pos.x							= -screenSize.x / 2;
		pos.y							= screenSize.y / 2 - 50;
		BorderLeft.transform.localPosition = pos;

		scale							= BorderLeft.transform.localScale;
		scale.y							= screenSize.y - 100;
		BorderLeft.transform.localScale	= scale;

		scale							= FrameRight.transform.localScale;
		scale.x							= screenSize.x - FrameLeft.transform.localScale.x;
		scale.y							= screenSize.y;
		FrameRight.transform.localScale	= scale;

		pos								= FrameRight.transform.localPosition;
		pos.x							= +screenSize.x / 2 - FrameRight.transform.localScale.x / 2;
		FrameRight.transform.localPosition = pos;

		pos								= BorderRight.transform.localPosition;
		pos.x							= +screenSize.x / 2;
		pos.y							= screenSize.y / 2 - 50;
		BorderRight.transform.localPosition = pos;

		scale							= BorderRight.transform.localScale;
		scale.y							= screenSize.y - 100;
		BorderRight.transform.localScale = scale;



		Box.size						= screenSize;

		// TextPanel, TextContents
		var scaleX						= FrameRight.transform.localScale.x - 30;
		var padding						= 30;
		// A 900-wide right frame gives 900 - 30 - 60 = 810.
		var width						= scaleX - padding * 2;
		var paddingVert					= 20;
		Text.lineWidth					= Mathf.FloorToInt(width);
		var clip						= TextPanel.clipRange;
		// With its centre half a width right and half a height down, the clip starts at the panel
		// origin.
		clip.x							= width / 2;
		clip.z							= width;
		clip.w							= screenSize.y - paddingVert * 2 - 100;
		clip.y							= -clip.w / 2;
		TextPanel.clipRange				= clip;
		pos								= TextPanel.transform.localPosition;
		pos.x							= FrameRight.transform.localPosition.x - FrameRight.transform.localScale.x / 2 + padding;
		pos.y							= screenSize.y / 2 - padding - paddingVert;
		TextPanel.transform.localPosition = pos;
		scale							= TextContents.transform.localScale;
		scale.x							= width;
		TextContents.transform.localScale = scale;
		pos								= TextContents.transform.localPosition;
		pos.x							= width / 2;
		TextContents.transform.localPosition = pos;

		// Centres the counter under the clipped text, 10 units below it.
		pos								= PageCount.transform.localPosition;
		pos.x							= TextPanel.transform.localPosition.x + TextPanel.clipRange.x;
		pos.y							= TextPanel.transform.localPosition.y - TextPanel.clipRange.w - 10;
		PageCount.transform.localPosition = pos;

		AdjustImageSize();
	}


	public void Invalidate()
	{
		Image.atlas						= GameController.I.LoadAtlas(Data.ImageName);
		Image.spriteName				= Data.ImageName;
		Text.text						= Data.Text;
		// Index is zero-based, so the first of five pages reads 1/5.
		PageCount.text					= string.Format("{0}/{1}", Index + 1, Count);
		AdjustImageSize					();
	}


	public void SetHorPanel(UIDraggablePanel panel)
	{
		Contents.SetHorPanel			(panel);
		TextContents.SetHorPanel		(panel);
		ImageContents.SetHorPanel		(panel);
	}


	public void SetImageViewMode(bool value, bool instant = false)
	{
		if (ImageViewMode != value)
		{
			ImageViewMode					= value;
			// The owner's horizontal panel is off while the image is viewed.
			Owner.HorPanel.enabled			= !ImageViewMode;

			if (instant)
			{
				AdjustImageSize				();
			}
			else
			{
				StartImageAnim				();
			}
		}
	}
	public void ResetTextPos()
	{
		TextPanel.GetComponent<UIDraggablePanel>().ResetPosition();
	}
}
