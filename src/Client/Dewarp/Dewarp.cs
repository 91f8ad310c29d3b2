using System;
using System.Runtime.InteropServices;
using TelraDex.Client.Log;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace TelraDex.Client.Dewarp
{
	/// <summary>
	/// 魚眼画像の補正(1 Screen、4 Screen、パノラマ、2重パノラマ)を行うクラス
	/// 画像はBGR32(1画素4バイト、ストライド = 幅 x 4)
	/// </summary>
	public class Dewarp : IDisposable
	{
		#region 定数

		/// <summary>焦点距離補正係数の既定値(1.0で透視投影)</summary>
		public const double FOCAL_LENGTH_COEFFICIENT = 1.0;

		/// <summary>扱える最大解像度(CenterPositionの設定で指定できる範囲)</summary>
		private const int MAX_RESOLUTION = 3840;

		/// <summary>Thoby投影の係数</summary>
		private const double THOBY_COEFFICIENT = 0.713;

		/// <summary>描画範囲外の色</summary>
		private const uint BLACK = 0xFF000000;

		#endregion 定数

		#region Private 変数

		/// <summary>エラーメッセージと共に渡すアクション</summary>
		private readonly Action _errorAction;

		/// <summary>入力画像</summary>
		private IntPtr _srcImg = IntPtr.Zero;

		/// <summary>入力画像のサイズ</summary>
		private Size _srcSize = Size.Empty;

		/// <summary>
		/// These defaults hold until SetCorrectionParam is called, so the constructor's
		/// ResetCroppingPosition sets ceiling directions.
		/// </summary>
		private Common.InstallationStyle _installationStyle = Common.InstallationStyle.Ceiling;
		/// <summary>
		/// Values 1 to 4 select a projection in LensRadius and LensAngle; any other value uses
		/// equidistant projection.
		/// </summary>
		private int _cameraProjection = 1;
		private int _angleOfViewW = 90;
		private int _angleOfViewH = 90;
		/// <summary>
		/// Any negative value makes SetImageCircle use the image centre instead.
		/// </summary>
		private int _centerPosX = -2;
		private int _centerPosY = -2;

		/// <summary>イメージサークルの中心と半径(光軸から90度)</summary>
		private double _centerX;
		private double _centerY;
		private double _radius;

		/// <summary>フレーム1～4の向きと変倍率</summary>
		private readonly double[] _roll = new double[4];
		private readonly double[] _pitch = new double[4];
		private readonly double[] _yaw = new double[4];
		private readonly double[] _zoomRatio = new double[4];

		/// <summary>最後に描画した切り出し画像1枚のサイズ</summary>
		private Size _viewSize = Size.Empty;

		/// <summary>2重パノラマの開始角度、中心角度、表示角度</summary>
		private double _startAngle;
		private double _centerAngle;
		private double _viewAngle;

		/// <summary>出力画像</summary>
		private IntPtr _dstImg = IntPtr.Zero;
		private Size _dstSize = Size.Empty;

		#endregion Private 変数

		#region Public 変数

		public LiveController.ShowMessageFunc_Delegate ShowMessageFunc;

		public delegate bool CheckSeamlessZoomFunc_Delegate();
		public CheckSeamlessZoomFunc_Delegate CheckSeamlessZoomFunc;

		public CommonLogHelper CommonLog { get; set; }

		/// <summary>焦点距離補正係数(小さいほど魚眼に近い見え方になる)</summary>
		public double FocalLengthCoefficient { get; set; } = FOCAL_LENGTH_COEFFICIENT;

		#endregion Public 変数

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="errorAction">エラーメッセージと共に渡すアクション</param>
		public Dewarp(Action errorAction)
		{
			_errorAction = errorAction;
			ResetCroppingPosition();
		}

		#region 補正処理

		/// <summary>
		/// 入力画像とレンズの設定
		/// </summary>
		public int SetCorrectionParam(IntPtr srcImg, Size srcSize, Common.InstallationStyle installationStyle, int cameraProjection,
			int angleOfViewW, int angleOfViewH, int centerPosX, int centerPosY)
		{
			// All checks run before anything is stored, so a failed call keeps the previous image
			// and lens settings.
			if (srcImg == IntPtr.Zero || srcSize.Width <= 0 || srcSize.Height <= 0)
			{
				return Fail(InternalError.ParamErr, "SetCorrectionParam：No image.");
			}
			if (srcSize.Width > MAX_RESOLUTION || srcSize.Height > MAX_RESOLUTION)
			{
				return Fail(InternalError.ConditionErr, $"SetCorrectionParam：Resolution {srcSize.Width}x{srcSize.Height} is not supported.",
					ErrorMessageManager.ShowMessageType.ResolutionError);
			}
			if (!Enum.IsDefined(typeof(Common.InstallationStyle), installationStyle))
			{
				return Fail(InternalError.ConditionErr, $"SetCorrectionParam：Installation style {installationStyle} is not supported.",
					ErrorMessageManager.ShowMessageType.InstallationStyleError);
			}

			_installationStyle = installationStyle;
			_cameraProjection = cameraProjection;
			_angleOfViewW = angleOfViewW;
			_angleOfViewH = angleOfViewH;
			_centerPosX = centerPosX;
			_centerPosY = centerPosY;
			// Must follow the assignments above, because SetImageCircle reads _centerPosX and
			// _centerPosY.
			SetImageCircle(srcSize);
			_srcImg = srcImg;
			return (int)InternalError.Success;
		}

		/// <summary>
		/// 補正の実行
		/// </summary>
		public int CorrectionExecution(ref IntPtr dstImg, ref Size dstSize, Size cropSize, Common.FishEyeDecodeMode mode, int cropAdjust)
		{
			if (_srcImg == IntPtr.Zero)
			{
				return Fail(InternalError.NoImageErr, "CorrectionExecution：No image has been set.");
			}

			bool isWall = _installationStyle == Common.InstallationStyle.Wall;
			// Crop modes work for every style. Panorama works only on a wall and WPanorama only
			// off one. FishEye and Crop6PTZ are always rejected.
			if (!(mode == Common.FishEyeDecodeMode.Crop1PTZ_A || mode == Common.FishEyeDecodeMode.Crop4PTZ
				|| (mode == Common.FishEyeDecodeMode.Panorama && isWall)
				|| (mode == Common.FishEyeDecodeMode.WPanorama && !isWall)))
			{
				return Fail(InternalError.ConditionErr, $"CorrectionExecution：{mode} is not supported for {_installationStyle}.",
					ErrorMessageManager.ShowMessageType.DewarpStyleError);
			}

			// サイズが変わった時だけ出力メモリを確保し直す
			if (_dstSize != cropSize)
			{
				FreeOutput();
				_dstImg = Marshal.AllocHGlobal(cropSize.Width * cropSize.Height * 4);
				_dstSize = cropSize;
			}

			// 光軸からこの角度を超える光線はレンズ周辺の暗い部分なので黒にする
			double rimLimit = Math.PI / 2 - DegreeToRadian(cropAdjust * 2);
			switch (mode)
			{
				case Common.FishEyeDecodeMode.Crop1PTZ_A:
					_viewSize = cropSize;
					Draw(0, 0, cropSize.Width, cropSize.Height, rimLimit, GetView(0, _viewSize).Ray);
					break;
				case Common.FishEyeDecodeMode.Crop4PTZ:
					_viewSize = new Size(cropSize.Width / 2, cropSize.Height / 2);
					for (int i = 0; i < 4; i++)
					{
						// Frame i goes to column i % 2 and row i / 2, which matches the FrameNo
						// order A to D.
						Draw(i % 2 * _viewSize.Width, i / 2 * _viewSize.Height, _viewSize.Width, _viewSize.Height, rimLimit, GetView(i, _viewSize).Ray);
					}
					break;
				// The vertical angle uses the same radians per pixel as the horizontal one, so a
				// side x side/2 crop spans ±45 degrees vertically.
				case Common.FishEyeDecodeMode.Panorama:
					// 円筒：横は左右90度、縦は上下に同じ比率
					Draw(0, 0, cropSize.Width, cropSize.Height, rimLimit, (x, y) => WallDirection(
						(x / cropSize.Width - 0.5) * Math.PI,
						(0.5 - y / cropSize.Height) * Math.PI * cropSize.Height / cropSize.Width));
					break;
				case Common.FishEyeDecodeMode.WPanorama:
					int stripHeight = cropSize.Height / 2;
					// Each strip covers 180 degrees of azimuth. The second strip starts π later,
					// so together the two go all the way round.
					Draw(0, 0, cropSize.Width, stripHeight, rimLimit, (x, y) => DoublePanoramaDirection(x / cropSize.Width, y / stripHeight, 0));
					Draw(0, stripHeight, cropSize.Width, stripHeight, rimLimit, (x, y) => DoublePanoramaDirection(x / cropSize.Width, y / stripHeight, Math.PI));
					break;
			}

			dstImg = _dstImg;
			dstSize = cropSize;
			return (int)InternalError.Success;
		}

		/// <summary>
		/// 設定済みのレンズ設定で画像のサイズとイメージサークルだけを取り込む(ResetCroppingPositionの前に呼ぶ)
		/// </summary>
		public int PreviewResetCropPositionSetting(IntPtr srcImg, Size srcSize)
		{
			if (srcImg == IntPtr.Zero || srcSize.Width <= 0 || srcSize.Height <= 0)
			{
				return Fail(InternalError.ParamErr, "PreviewResetCropPositionSetting：No image.");
			}
			// Stores only the size and the image circle; the image pointer from SetCorrectionParam
			// stays in use.
			SetImageCircle(srcSize);
			return (int)InternalError.Success;
		}

		/// <summary>
		/// 全フレームの切り出し位置、変倍率、2重パノラマの角度を初期値に戻す
		/// </summary>
		public void ResetCroppingPosition()
		{
			for (int i = 0; i < 4; i++)
			{
				_zoomRatio[i] = 1.0;
				// The defaults depend on the style set at the time of the call.
				if (_installationStyle == Common.InstallationStyle.Wall)
				{
					// 正面、右45度、左45度、下45度
					_roll[i] = 0;
					_yaw[i] = DegreeToRadian(new[] { 0, 45, -45, 0 }[i]);
					_pitch[i] = DegreeToRadian(i == 3 ? -45 : 0);
				}
				else
				{
					// 90度ずつ回した、光軸から45度の方向
					_roll[i] = DegreeToRadian(i * 90);
					_pitch[i] = DegreeToRadian(45);
					_yaw[i] = 0;
				}
			}
			// Start angle 0, centre 45 degrees and view 90 degrees from the optical axis.
			SetParamDoublePanoramaPositionRad(0, Math.PI / 4, Math.PI / 2);
		}

		#endregion 補正処理

		#region パラメータ

		/// <summary>
		/// 変倍率の設定(シームレスズーム中だけ1未満を許す)
		/// </summary>
		public int SetParamZoomRatio(uint cropping_no, float ratio)
		{
			if (!TryGetIndex(cropping_no, out int i))
			{
				return Fail(InternalError.ParamErr, $"SetParamZoomRatio：Frame {cropping_no} does not exist.");
			}
			// The callback runs only for ratios between 0 and 1. Otherwise, or when it returns
			// false, the ratio is clamped to the Zoom limits.
			bool isSeamless = ratio > 0 && ratio < 1 && CheckSeamlessZoomFunc != null && CheckSeamlessZoomFunc();
			_zoomRatio[i] = isSeamless ? ratio : Math.Max(Zoom.ZOOM_RATIO_MIN, Math.Min(Zoom.ZOOM_RATIO_MAX, ratio));
			return (int)InternalError.Success;
		}

		/// <summary>
		/// フレームの中心を入力画像の座標posに向ける
		/// </summary>
		public bool SetParamCroppingPosition(uint cropping_no, Point pos)
		{
			if (!TryGetIndex(cropping_no, out int i) || _srcSize.IsEmpty)
			{
				return Failed($"SetParamCroppingPosition：Frame {cropping_no} can't be set.");
			}
			double dx = pos.X - _centerX;
			double dy = pos.Y - _centerY;
			double rho = Math.Sqrt(dx * dx + dy * dy);
			// A point outside the circle leaves the frame unchanged.
			if (rho > _radius)
			{
				return Failed($"SetParamCroppingPosition：{pos} is outside the image circle.");
			}
			double theta = LensAngle(rho);
			// The angle is in image axes with y pointing down, matching Vector.
			double psi = Math.Atan2(dy, dx);
			SetDirection(i, new Vector(Math.Sin(theta) * Math.Cos(psi), Math.Sin(theta) * Math.Sin(psi), Math.Cos(theta)));
			return true;
		}

		/// <summary>
		/// フレームの中心の入力画像上の座標
		/// </summary>
		public Point GetParamCroppingPosition(uint cropping_no, out bool isSuccess)
		{
			isSuccess = TryGetIndex(cropping_no, out int i) && !_srcSize.IsEmpty;
			if (!isSuccess)
			{
				WriteLog($"GetParamCroppingPosition：Frame {cropping_no} can't be read.");
				return new Point();
			}
			// Size.Empty makes the focal lengths zero, which has no effect because only Forward is
			// used.
			return ToSource(GetView(i, Size.Empty).Forward);
		}

		/// <summary>
		/// 最後に描画した切り出し画像上の点pがフレームの中心に来るように向きを変える
		/// </summary>
		public bool SetParamCroppingPositionOnCropImage(uint cropping_no, Point p)
		{
			if (!TryGetIndex(cropping_no, out int i) || _srcSize.IsEmpty || _viewSize.IsEmpty)
			{
				return Failed($"SetParamCroppingPositionOnCropImage：Frame {cropping_no} can't be set.");
			}
			// Needs the view size from the last CorrectionExecution. A point outside that image
			// still gives a direction.
			SetDirection(i, GetView(i, _viewSize).Ray(p.X, p.Y));
			return true;
		}

		/// <summary>
		/// フレームの向き(天吊り・直置き：roll, pitch　壁：yaw, pitch)
		/// </summary>
		public bool GetParamCropPitching(uint cropping_no, out double roll, out double pitch, out double yaw)
		{
			roll = pitch = yaw = 0;
			if (!TryGetIndex(cropping_no, out int i))
			{
				return Failed($"GetParamCropPitching：Frame {cropping_no} does not exist.");
			}
			roll = _roll[i];
			pitch = _pitch[i];
			yaw = _yaw[i];
			return true;
		}

		/// <summary>
		/// Stored as given, with no range check or wrapping.
		/// </summary>
		public bool SetParamCropPitching(uint cropping_no, double roll, double pitch, double yaw)
		{
			if (!TryGetIndex(cropping_no, out int i))
			{
				return Failed($"SetParamCropPitching：Frame {cropping_no} does not exist.");
			}
			_roll[i] = roll;
			_pitch[i] = pitch;
			_yaw[i] = yaw;
			return true;
		}

		/// <summary>
		/// 最後に描画した切り出し画像上の点(x, y)を通る光線の角度
		/// </summary>
		public bool GetRollAngleFromCropImgPos(uint cropping_no, out double roll, out double pitch, out double yaw, out bool isInImage,
			int x, int y, int cropAdjust)
		{
			roll = pitch = yaw = 0;
			isInImage = false;
			if (!TryGetIndex(cropping_no, out int i) || _viewSize.IsEmpty)
			{
				return Failed($"GetRollAngleFromCropImgPos：Frame {cropping_no} has not been drawn.");
			}
			Vector ray = GetView(i, _viewSize).Ray(x, y);
			if (_installationStyle == Common.InstallationStyle.Wall)
			{
				yaw = Math.Atan2(ray.X, ray.Z);
				pitch = Math.Asin(-ray.Y);
			}
			else
			{
				roll = ray.Azimuth;
				pitch = ray.Theta;
			}
			// This is the same test as rimLimit in CorrectionExecution.
			isInImage = ray.Theta <= Math.PI / 2 - DegreeToRadian(cropAdjust * 2);
			return true;
		}

		public void GetParamDoublePanoramaPositionRad(out double startAngle, out double centerAngle, out double viewAngle)
		{
			startAngle = _startAngle;
			centerAngle = _centerAngle;
			viewAngle = _viewAngle;
		}

		public void SetParamDoublePanoramaPositionRad(double startAngle, double centerAngle, double viewAngle)
		{
			// Wraps into [0, 2π) for negative input too, so -π/2 becomes 3π/2. The centre and view
			// angles are stored as given.
			_startAngle = (startAngle % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
			_centerAngle = centerAngle;
			_viewAngle = viewAngle;
		}

		#endregion パラメータ

		#region 幾何計算

		/// <summary>
		/// 光軸+Z、入力画像のxが+X、y(下向き)が+Yの方向ベクトル
		/// </summary>
		private struct Vector
		{
			public readonly double X;
			public readonly double Y;
			public readonly double Z;

			public Vector(double x, double y, double z)
			{
				X = x;
				Y = y;
				Z = z;
			}

			/// <summary>光軸からの角度</summary>
			public double Theta => Math.Acos(Math.Max(-1, Math.Min(1, Z)));

			/// <summary>方位角 [0, 2π)</summary>
			public double Azimuth => (Math.Atan2(Y, X) + 2 * Math.PI) % (2 * Math.PI);

			public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

			public static Vector operator *(double k, Vector a) => new Vector(k * a.X, k * a.Y, k * a.Z);
		}

		/// <summary>
		/// フレーム1枚の視点：前方f、上u、右v
		/// </summary>
		private class View
		{
			public Vector Forward;
			public Vector Up;
			public Vector Right;
			public double FocalX;
			public double FocalY;
			public double CenterX;
			public double CenterY;
			public double Coefficient;

			/// <summary>切り出し画像上の点(x, y)を通る光線</summary>
			public Vector Ray(double x, double y)
			{
				double a = (x - CenterX) / FocalX;
				double b = (y - CenterY) / FocalY;
				double s = Math.Sqrt(a * a + b * b);
				// Avoids 0/0 in Sin(alpha)/s at the view centre.
				if (s == 0)
				{
					return Forward;
				}
				// With Coefficient 1 this is atan(s), a plain perspective view. Coefficient must
				// not be zero.
				double alpha = Math.Atan(Coefficient * s) / Coefficient;
				// b is negated because image y grows downward while Up points up.
				return Math.Cos(alpha) * Forward + Math.Sin(alpha) / s * (a * Right + -b * Up);
			}
		}

		/// <summary>
		/// Example: a width of 1080 at 90 degrees gives tan 45° = 1, so FocalX = 540 x zoom.
		/// Doubling the zoom halves the tangent of the half view angle.
		/// </summary>
		private View GetView(int i, Size viewSize)
		{
			View view = new View
			{
				FocalX = viewSize.Width / 2.0 / Math.Tan(DegreeToRadian(_angleOfViewW) / 2) * _zoomRatio[i],
				FocalY = viewSize.Height / 2.0 / Math.Tan(DegreeToRadian(_angleOfViewH) / 2) * _zoomRatio[i],
				CenterX = viewSize.Width / 2.0,
				CenterY = viewSize.Height / 2.0,
				Coefficient = FocalLengthCoefficient,
			};
			if (_installationStyle == Common.InstallationStyle.Wall)
			{
				double y = _yaw[i];
				double p = _pitch[i];
				view.Forward = WallDirection(y, p);
				view.Right = new Vector(Math.Cos(y), 0, -Math.Sin(y));
				// Right has no vertical part, so the horizon stays level for any yaw and pitch.
				view.Up = new Vector(-Math.Sin(y) * Math.Sin(p), -Math.Cos(p), -Math.Cos(y) * Math.Sin(p));
			}
			else
			{
				double r = _roll[i];
				double p = _pitch[i];
				// Desktop flips Up and Right, which turns the frame by 180 degrees.
				double sign = _installationStyle == Common.InstallationStyle.Desktop ? -1 : 1;
				view.Forward = new Vector(Math.Sin(p) * Math.Cos(r), Math.Sin(p) * Math.Sin(r), Math.Cos(p));
				view.Up = sign * new Vector(Math.Cos(p) * Math.Cos(r), Math.Cos(p) * Math.Sin(r), -Math.Sin(p));
				view.Right = sign * new Vector(-Math.Sin(r), Math.Cos(r), 0);
			}
			return view;
		}

		/// <summary>
		/// 壁設置で、光軸から右にyaw、上にpitchの方向
		/// </summary>
		private static Vector WallDirection(double yaw, double pitch)
		{
			// yaw 0 and pitch 0 give the optical axis (0, 0, 1). A positive pitch gives negative
			// Y, which is upward in the image.
			return new Vector(Math.Sin(yaw) * Math.Cos(pitch), -Math.Sin(pitch), Math.Cos(yaw) * Math.Cos(pitch));
		}

		/// <summary>
		/// 2重パノラマの帯上の位置(幅、高さに対する割合)の方向
		/// </summary>
		private Vector DoublePanoramaDirection(double xRatio, double yRatio, double stripOffset)
		{
			double azimuth;
			double theta;
			if (_installationStyle == Common.InstallationStyle.Desktop)
			{
				// Desktop runs the azimuth and the rows the other way round.
				azimuth = _startAngle - stripOffset - xRatio * Math.PI;
				theta = _centerAngle - _viewAngle / 2 + yRatio * _viewAngle;
			}
			else
			{
				azimuth = _startAngle + stripOffset + xRatio * Math.PI;
				theta = _centerAngle + _viewAngle / 2 - yRatio * _viewAngle;
			}
			return new Vector(Math.Sin(theta) * Math.Cos(azimuth), Math.Sin(theta) * Math.Sin(azimuth), Math.Cos(theta));
		}

		/// <summary>
		/// フレームの向きを方向dに合わせる
		/// </summary>
		private void SetDirection(int i, Vector d)
		{
			if (_installationStyle == Common.InstallationStyle.Wall)
			{
				_roll[i] = 0;
				_yaw[i] = Math.Atan2(d.X, d.Z);
				// Clamped because rounding can push -d.Y just past ±1, where Asin returns NaN.
				_pitch[i] = Math.Asin(Math.Max(-1, Math.Min(1, -d.Y)));
			}
			else
			{
				_roll[i] = d.Azimuth;
				_pitch[i] = d.Theta;
				_yaw[i] = 0;
			}
		}

		/// <summary>
		/// 方向dが写る入力画像上の座標
		/// </summary>
		private Point ToSource(Vector d)
		{
			double rho = LensRadius(d.Theta);
			double psi = Math.Atan2(d.Y, d.X);
			return new Point(_centerX + rho * Math.Cos(psi), _centerY + rho * Math.Sin(psi));
		}

		/// <summary>
		/// 光軸からthetaの光線が写る、中心からの距離 r(90度) = 半径
		/// </summary>
		private double LensRadius(double theta)
		{
			switch (_cameraProjection)
			{
				case 1: // 等立体角射影
					// Each formula is scaled so that 90 degrees lands on _radius. For example,
					// with equidistant projection 45 degrees gives _radius / 2.
					return _radius * Math.Sin(theta / 2) / Math.Sin(Math.PI / 4);
				case 2: // 正射影
					return _radius * Math.Sin(theta);
				case 3: // 立体射影
					return _radius * Math.Tan(theta / 2) / Math.Tan(Math.PI / 4);
				case 4: // Thoby
					return _radius * Math.Sin(THOBY_COEFFICIENT * theta) / Math.Sin(THOBY_COEFFICIENT * Math.PI / 2);
				default: // 等距離射影
					return _radius * theta / (Math.PI / 2);
			}
		}

		/// <summary>
		/// 中心からrhoの点に写る光線の光軸からの角度(LensRadiusの逆)
		/// </summary>
		private double LensAngle(double rho)
		{
			// Valid only for rho up to _radius; SetParamCroppingPosition checks this first.
			double u = rho / _radius;
			switch (_cameraProjection)
			{
				case 1:
					return 2 * Math.Asin(u * Math.Sin(Math.PI / 4));
				case 2:
					return Math.Asin(u);
				case 3:
					return 2 * Math.Atan(u * Math.Tan(Math.PI / 4));
				case 4:
					return Math.Asin(u * Math.Sin(THOBY_COEFFICIENT * Math.PI / 2)) / THOBY_COEFFICIENT;
				default:
					return u * Math.PI / 2;
			}
		}

		/// <summary>
		/// 出力画像の矩形を、各画素(中心)を通る光線が写る入力画像の画素で塗る
		/// </summary>
		private unsafe void Draw(int left, int top, int width, int height, double rimLimit, Func<double, double, Vector> ray)
		{
			uint* src = (uint*)_srcImg;
			uint* dst = (uint*)_dstImg;
			for (int j = 0; j < height; j++)
			{
				for (int i = 0; i < width; i++)
				{
					// Adding 0.5 samples at the pixel centre.
					Vector d = ray(i + 0.5, j + 0.5);
					uint color = BLACK;
					if (d.Theta <= rimLimit)
					{
						Point p = ToSource(d);
						// Floor is used rather than a cast, so -0.5 becomes -1 and is rejected
						// instead of landing on column 0. There is no interpolation.
						int x = (int)Math.Floor(p.X);
						int y = (int)Math.Floor(p.Y);
						if (0 <= x && x < _srcSize.Width && 0 <= y && y < _srcSize.Height)
						{
							// The row stride is taken as the width in pixels, as the class summary
							// requires.
							color = src[y * _srcSize.Width + x];
						}
					}
					dst[(top + j) * _dstSize.Width + left + i] = color;
				}
			}
		}

		private void SetImageCircle(Size srcSize)
		{
			_srcSize = srcSize;
			bool isCenter = _centerPosX < 0 || _centerPosY < 0;
			_centerX = isCenter ? srcSize.Width / 2.0 : _centerPosX;
			_centerY = isCenter ? srcSize.Height / 2.0 : _centerPosY;
			// Example: 1920x1080 gives radius 540, centred at (960, 540) when no centre is set.
			_radius = Math.Min(srcSize.Width, srcSize.Height) / 2.0;
		}

		private static bool TryGetIndex(uint cropping_no, out int index)
		{
			// The index is set even when the number is out of range, so use it only when the
			// method returns true.
			index = (int)cropping_no - 1;
			return (uint)Common.FrameNo.areaA <= cropping_no && cropping_no <= (uint)Common.FrameNo.areaD;
		}

		private static double DegreeToRadian(double degree)
		{
			return degree * Math.PI / 180;
		}

		#endregion 幾何計算

		#region エラー処理

		/// <summary>
		/// エラーをログに書き、必要ならメッセージを表示してエラー値を返す
		/// </summary>
		private int Fail(InternalError error, string message, ErrorMessageManager.ShowMessageType? messageType = null)
		{
			WriteLog(message);
			if (messageType.HasValue)
			{
				// A message is shown only when a type is given; otherwise the error is only
				// logged.
				ShowMessageFunc?.Invoke(messageType.Value, _errorAction);
			}
			return (int)error;
		}

		private bool Failed(string message)
		{
			WriteLog(message);
			return false;
		}

		private void WriteLog(string message)
		{
			CommonLog?.WriteLog(Log.CommonLog.OutputType.Error, message);
		}

		#endregion エラー処理

		#region Dispose処理

		private void FreeOutput()
		{
			if (_dstImg != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_dstImg);
				_dstImg = IntPtr.Zero;
				// Clearing the size makes the next CorrectionExecution allocate again.
				_dstSize = Size.Empty;
			}
		}

		public void Dispose()
		{
			FreeOutput();
		}

		#endregion Dispose処理
	}
}
