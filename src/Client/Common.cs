using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;

namespace TelraDex.Client
{
	/// <summary>
	/// 各機能で共通に使用する定義と処理
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// フレーム番号(1:左上 2:右上 3:左下 4:右下)
		/// </summary>
		public enum FrameNo
		{
			/// <summary>
			/// Values start at 1 so that Dewarp.TryGetIndex can subtract 1 to get an array index
			/// from 0 to 3.
			/// </summary>
			areaA = 1,
			areaB,
			areaC,
			areaD
		}

		/// <summary>
		/// 魚眼方式(表示モード)
		/// </summary>
		public enum FishEyeDecodeMode
		{
			FishEye,
			Crop1PTZ_A,
			Crop4PTZ,
			Panorama,
			WPanorama,
			Crop6PTZ
		}

		/// <summary>
		/// 設置方法
		/// </summary>
		public enum InstallationStyle
		{
			Ceiling,
			Wall,
			Desktop
		}

		/// <summary>画像の表示が終わったことを知らせるイベント</summary>
		public static AutoResetEvent UpdateImageEndEvent = new AutoResetEvent(false);

		/// <summary>
		/// 画像の表示終了を通知する
		/// </summary>
		public static void SetAutoResetEvent()
		{
			// AutoResetEvent wakes one waiting thread and then resets itself, so each Set releases
			// at most one wait.
			UpdateImageEndEvent.Set();
		}

		/// <summary>
		/// 座標をsrcWidth x srcHeightの空間からdstWidth x dstHeightの空間へ変換する
		/// </summary>
		public static Point ConvertSpace(double srcWidth, double srcHeight, double dstWidth, double dstHeight, Point p)
		{
			// Example: (100, 50) from 200x100 into 400x300 gives (200, 150). A zero source size
			// gives infinity or NaN, not an exception.
			return new Point(p.X * dstWidth / srcWidth, p.Y * dstHeight / srcHeight);
		}

		/// <summary>
		/// イージング(4次 in-out) t = 0 で b、t = d で b + c
		/// </summary>
		public static double EasingInOutQuart(double t, double b, double c, double d)
		{
			// t runs over 0 to d and is scaled here to 0 to 2, so d must not be zero. At t = d/2
			// the result is b + c/2.
			t /= d / 2;
			if (t < 1)
			{
				return c / 2 * t * t * t * t + b;
			}
			// The second half mirrors the first: at t = d this is (0 - 2), which gives b + c.
			t -= 2;
			return -c / 2 * (t * t * t * t - 2) + b;
		}

		/// <summary>
		/// aとbの差が許容範囲内か
		/// </summary>
		public static bool AreEqual(double a, double b, double tolerance)
		{
			return Math.Abs(a - b) <= tolerance;
		}

		/// <summary>
		/// aがbより許容範囲を超えて大きいか
		/// </summary>
		public static bool IsGreaterThan(double a, double b, double tolerance = 1e-5)
		{
			// Differences at or below the tolerance count as equal and return false.
			return a - b > tolerance;
		}

		/// <summary>
		/// 幅が180度にあたるときの、中央からのxの角度(ラジアン)
		/// </summary>
		public static double Convert180Degree(double x, double width)
		{
			// Example: x = 0 gives -π/2, x = width/2 gives 0, and x = width gives π/2.
			return (x / width - 0.5) * Math.PI;
		}

		/// <summary>
		/// 補正後の画像サイズ
		/// </summary>
		public static System.Drawing.Size GetCropSize(FishEyeDecodeMode mode, System.Drawing.Size srcSize)
		{
			// 短辺を4の倍数に切り捨てる
			int side = Math.Min(srcSize.Width, srcSize.Height) / 4 * 4;
			// Example: 1921x1083 gives side 1080, and Panorama then returns 1080x540. Crop6PTZ has
			// no case here and keeps the source size.
			switch (mode)
			{
				case FishEyeDecodeMode.FishEye:
					return srcSize;
				case FishEyeDecodeMode.Crop1PTZ_A:
				case FishEyeDecodeMode.Crop4PTZ:
				case FishEyeDecodeMode.WPanorama:
					return new System.Drawing.Size(side, side);
				case FishEyeDecodeMode.Panorama:
					return new System.Drawing.Size(side, side / 2);
				default:
					return srcSize;
			}
		}

		/// <summary>
		/// 座標が4分割のどのフレームにあるか
		/// </summary>
		public static FrameNo GetFrameNo(Point p, int width, int height)
		{
			// A point exactly on a midline belongs to the right or lower frame.
			bool left = p.X < width / 2.0;
			if (p.Y < height / 2.0)
			{
				return left ? FrameNo.areaA : FrameNo.areaB;
			}
			return left ? FrameNo.areaC : FrameNo.areaD;
		}

		/// <summary>
		/// イメージサークルを囲む中央の正方形と、その余白
		/// </summary>
		public static void CalculateSquare(double width, double height, out double squareLength, out double squareHeight, out double spaceWidth, out double spaceHeight)
		{
			squareLength = Math.Min(width, height);
			squareHeight = squareLength;
			// Example: 1920x1080 gives a 1080 square with 840 spare width and 0 spare height.
			spaceWidth = width - squareLength;
			spaceHeight = height - squareLength;
		}

		/// <summary>
		/// メモリをコピーする
		/// </summary>
		public static unsafe void CopyTo(IntPtr dst, IntPtr src, int length)
		{
			Buffer.MemoryCopy(src.ToPointer(), dst.ToPointer(), length, length);
		}

		/// <summary>
		/// 画像の左上に文字列(複数行)を重ねる
		/// </summary>
		public static Bitmap OverlayString(Bitmap bmp, string text)
		{
			// Null or empty text returns the same bitmap unchanged.
			if (string.IsNullOrEmpty(text))
			{
				return bmp;
			}

			// Draws into the given bitmap and returns that same instance, not a copy.
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel))
			using (SolidBrush back = new SolidBrush(System.Drawing.Color.FromArgb(160, 0, 0, 0)))
			{
				// どんな画像でも読めるように半透明の黒地に白で描く
				SizeF size = g.MeasureString(text, font);
				g.FillRectangle(back, 0, 0, size.Width, size.Height);
				g.DrawString(text, font, System.Drawing.Brushes.White, 0, 0);
			}
			return bmp;
		}

		/// <summary>
		/// 選択中のフレームを黄色の枠で囲む
		/// </summary>
		public static Bitmap DrawingSelectFrame(Bitmap bmp, float squareSideLength, FrameNo frameNo)
		{
			float width = bmp.Width / 2f;
			float height = bmp.Height / 2f;
			// Example: an 800x600 bitmap with areaD gives a 400x300 quarter at (400, 300).
			// squareSideLength is the bar thickness.
			float left = (frameNo == FrameNo.areaB || frameNo == FrameNo.areaD) ? width : 0;
			float top = (frameNo == FrameNo.areaC || frameNo == FrameNo.areaD) ? height : 0;

			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.FillRectangles(System.Drawing.Brushes.Yellow, new[]
				{
					new RectangleF(left, top, width, squareSideLength),
					new RectangleF(left, top + height - squareSideLength, width, squareSideLength),
					new RectangleF(left, top, squareSideLength, height),
					new RectangleF(left + width - squareSideLength, top, squareSideLength, height),
				});
			}
			return bmp;
		}

		/// <summary>
		/// BitmapをWPFで表示できるBitmapSourceに変換する(UIスレッド以外で作ったものは凍結して渡せるようにする)
		/// </summary>
		public static BitmapSource ToImageSource(Bitmap bmp, bool isUiThread)
		{
			// The lock asks for 32bpp RGB so the bytes match PixelFormats.Bgr32 whatever the
			// bitmap's own format is.
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			try
			{
				BitmapSource source = BitmapSource.Create(bmp.Width, bmp.Height, 96, 96, PixelFormats.Bgr32, null, data.Scan0, data.Stride * bmp.Height, data.Stride);
				// Frozen Freezables can be read from any thread. A source made on the UI thread is
				// left unfrozen.
				if (!isUiThread)
				{
					source.Freeze();
				}
				return source;
			}
			finally
			{
				// Runs even if Create throws, so the bitmap never stays locked.
				bmp.UnlockBits(data);
			}
		}
	}
}
