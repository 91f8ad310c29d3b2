/*
 * Maps an electronic zoom ratio onto a cutout rectangle of the source image and lets the cutout be
 * moved by a display-space click or by a source-space position. SetImageSize and SetZoom share the
 * sizes and the _isRecalculation flag: a zoom set before the sizes are known is stored, and the
 * next size change applies it. Each recalculation keeps the cutout's center and clamps the cutout
 * inside the image. A display-space click is converted, centered and then passed to
 * SetCutoutPositionOnSrcArea, which does the clamping.
 */
using System;
using System.Linq;
using System.Windows;

namespace TelraDex.Client
{
	/// <summary>
	/// 電子ズーム操作クラス
	/// </summary>
	public class EleZoomCtrl : ICloneable
	{
		/// <summary>切出し領域を表す矩形</summary>
		private Rect _cutoutRect = Rect.Empty;

		/// <summary>ズーム率</summary>
		private double _zoomRatio = 1.0;

		/// <summary>表示先領域->原画像領域への拡大率</summary>
		private double _baseRatio = 1.0;

		/// <summary>原画像表示領域のサイズ</summary>
		private Size _displayAreaSize = Size.Empty;

		/// <summary>表示先領域サイズ</summary>
		private Size _displaySize = Size.Empty;

		/// <summary>原画像領域のサイズ</summary>
		private Size _ImageSize = Size.Empty;

		/// <summary>値を編集した際に値の再計算が必要なことを保持するフラグ</summary>
		private bool _isRecalculation;

		/// <summary>切出し領域を表す矩形の取得</summary>
		public Rect CutoutRectangle
		{
			get { return _cutoutRect; }
		}
		/// <summary>
		/// 原画像領域のサイズとレンダリング領域のサイズの設定
		/// </summary>
		/// <param name="displayAreaSize"></param>
		/// <param name="ImageSize"></param>
		public void SetImageSize(Size displayAreaSize, Size ImageSize)
		{
			//まだ切り出し位置が決まっていない場合、
			//現在保持しているサイズで、完全な矩形をあてがう
			if (_cutoutRect == Rect.Empty)
			{
				// The first call starts with the whole image as the cutout, so SetZoom has a
				// center to keep.
				_cutoutRect = new Rect(0, 0, ImageSize.Width, ImageSize.Height);
				_displaySize = _cutoutRect.Size;
			}
	
			// On the first call the stored sizes are still Size.Empty, so this always sets the
			// flag; it may also already be set by an earlier SetZoom that lacked data.
			if (_displayAreaSize != displayAreaSize
				|| _ImageSize != ImageSize)
			{
				_isRecalculation = true;
			}

			_displayAreaSize = displayAreaSize;
			_ImageSize = ImageSize;

			if (_isRecalculation)
			{
				SetZoom(_zoomRatio);
				_isRecalculation = false;
			}
		}

		/// <summary>
		/// ズーム率の変更
		/// </summary>
		/// <param name="ratio"></param>
		public void SetZoom(double ratio)
		{
			// The ratio is stored before the early return, so the next SetImageSize can apply it.
			_zoomRatio = ratio;

			//表示領域<=>データが乗っていない場合、再計算フラグを立てて終了
			if (_displayAreaSize == Size.Empty
				|| _ImageSize == Size.Empty
				|| _cutoutRect == Rect.Empty)
			{
				_isRecalculation = true;
				return;
			}

			//基本拡大率(もっとも長いところにフィットさせる)の計算
			_baseRatio = _displayAreaSize.Width / _ImageSize.Width;
			double dispWidth;
			double dispHeight;

			// Fits the image to the display area's width if the scaled height still fits;
			// otherwise it fits the height. For an 800x600 area and a 1600x900 image, the base
			// ratio is 0.5 and the fitted size is 800x450.
			if (_baseRatio * _ImageSize.Height <= _displayAreaSize.Height)
			{
				dispWidth = _displayAreaSize.Width;
				dispHeight = _baseRatio * _ImageSize.Height;
			}
			else
			{
				// For an 800x600 area and a 900x1600 image, the width fit gives 1600*0.889>600, so
				// the ratio becomes 600/1600=0.375.
				_baseRatio = _displayAreaSize.Height / _ImageSize.Height;
				dispWidth = _baseRatio * _ImageSize.Width;
				dispHeight = _displayAreaSize.Height;
			}
			//ズーム率込みの基本拡大率で表示した場合の拡大サイズにexpand
			double expWidth = Math.Min(dispWidth * ratio, _displayAreaSize.Width);
			double expHeight = Math.Min(dispHeight * ratio, _displayAreaSize.Height);

			// Continuing the 800x450 case at ratio 2, the expanded size 1600x900 is capped to the
			// area, 800x600.
			_displaySize.Width = expWidth;
			_displaySize.Height = expHeight;

			//表示倍率から、拡大前の原データサイズに戻すための逆ズーム
			double contractImgW = Math.Min(((expWidth / ratio) / _baseRatio), _ImageSize.Width);
			// This undoes the zoom and the base ratio: 800/2/0.5=800 and 600/2/0.5=600, so the
			// cutout is 800x600 source pixels, capped to the image size.
			double contractImgH = Math.Min(((expHeight / ratio) / _baseRatio), _ImageSize.Height);

			//切出し領域の中心座標を元に切出し位置を計算
			double currentCenterX = _cutoutRect.Left + _cutoutRect.Width / 2.0;
			// The previous cutout's center is kept, so zooming in or out stays on the same spot.
			double currentCenterY = _cutoutRect.Top + _cutoutRect.Height / 2.0;

			double expectedLeft = currentCenterX - contractImgW / 2.0;
			double expectedTop = currentCenterY - contractImgH / 2.0;

			// The Min is applied last, so the cutout's right and bottom edges never pass the image
			// edge.
			expectedLeft = Math.Max(expectedLeft, 0);
			expectedLeft = Math.Min(expectedLeft, _ImageSize.Width - contractImgW);

			expectedTop = Math.Max(expectedTop, 0);
			expectedTop = Math.Min(expectedTop, _ImageSize.Height - contractImgH);

			_cutoutRect = new Rect(new Point(expectedLeft, expectedTop), new Size(contractImgW, contractImgH));
		}

		public void SetCutoutPosition(Point mousePos)
		{
			if (_cutoutRect == Rect.Empty)
			{
				_isRecalculation = true;
				return;
			}

			// The click is in display coordinates; it is converted using the displayed size and
			// the cutout size, and then offset by the cutout's origin into image coordinates.
			Point cutoutPos = Common.ConvertSpace(
				_displaySize.Width,
				_displaySize.Height,
				_cutoutRect.Width,
				_cutoutRect.Height,
				mousePos);

			//切出し位置から座標に変換
			cutoutPos.Offset(_cutoutRect.Left, _cutoutRect.Top);
			//クリックした箇所が切出しの中心になるように座標を計算
			cutoutPos.X = cutoutPos.X - _cutoutRect.Width / 2.0;
			// Subtracting half the cutout size makes the clicked point the new center before
			// clamping.
			cutoutPos.Y = cutoutPos.Y - _cutoutRect.Height / 2.0;

			SetCutoutPositionOnSrcArea(cutoutPos);
		}

		public void SetCutoutPositionOnSrcArea(Point pos)
		{
			if (_cutoutRect == Rect.Empty)
			{
				return;
			}

			// Only the position changes; the size stays as SetZoom set it, and the Min taken last
			// keeps the cutout inside the image.
			pos.X = Math.Max(pos.X, 0);
			pos.X = Math.Min(pos.X, _ImageSize.Width - _cutoutRect.Width);

			pos.Y = Math.Max(pos.Y, 0);
			pos.Y = Math.Min(pos.Y, _ImageSize.Height - _cutoutRect.Height);

			_cutoutRect = new Rect(pos, _cutoutRect.Size);
		}

		/// <summary>
		/// 複製を作成する
		/// </summary>
		/// <returns></returns>
		public virtual object Clone()
		{
			// Rect and Size are value types, so the copy shares no state; _isRecalculation is not
			// copied and starts false.
			return new EleZoomCtrl
				   {
					   _cutoutRect = this._cutoutRect,
					   _zoomRatio = this._zoomRatio,
					   _baseRatio = this._baseRatio,
					   _displayAreaSize = this._displayAreaSize,
					   _displaySize = this._displaySize,
					   _ImageSize = this._ImageSize
				   };
		}
	}
}
