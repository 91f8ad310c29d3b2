/*
 * Shows one dewarped fisheye camera stream inside a client view item and turns mouse input into
 * changes of the dewarp view. Init picks a saving or non-saving data store, registers the platform
 * message receivers and sets Convert as the per-frame processing hook of both the live and the
 * playback controller. Workspace messages feed ModeChange, which opens the live or the playback
 * session for the selected camera. Each decoded frame goes through Convert under _lockObject, then
 * through UpdateBmpEvent, which scales, annotates and crops it before handing it to the UI thread
 * through InvokeCancellableTask. ChangeMouseFunc binds mode-specific click, wheel and drag
 * handlers; these start background _dewarpTask jobs that set dewarp parameters under
 * PanTilt.LockObject, call Redraw and write final positions back to the data store on the UI
 * thread. Close cancels _canceler, waits for running tasks, ends both sessions, unregisters
 * receivers and saves properties.
 */
using static TelraDex.Client.DewarpPluginViewItemToolbarPlugin;
using TelraDex.Client.Dewarp;
using TelraDex.Client.Log;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace TelraDex.Client
{
	/// <summary>
	/// WPF user control class which will be instantiated in MIP SC run-time when plug-in item is to be showed in the view item area.
	/// 
	/// The inheritance from class 'ViewItemWpfUserControl' is essential
	/// </summary>
	public partial class TelraDexViewItemWpfUserControl : ViewItemWpfUserControl, IDisposable
	{
		/// <summary>
		/// それぞれの機能で使用するのイベントリスナーのリスト
		/// </summary>
		private List<object> _messageRegistrationObjects = new List<object>();
		/// <summary>
		/// DewarpPluginViewItemManager
		/// </summary>
		private DewarpPluginViewItemManager _viewItemManager;
		/// <summary>
		/// ライブストリーミングコントローラ
		/// </summary>
		private LiveController _liveController = new LiveController();
		/// <summary>
		/// 再生ストリーミングコントローラ
		/// </summary>
		private PlayController _playController = new PlayController();
		/// <summary>
		/// Dewarpクラスのインスタンス
		/// </summary>
		private Dewarp.Dewarp _dewarp;
		/// <summary>
		/// マウスイベント管理クラス
		/// </summary>
		private MouseControllerManagement _mouseControllerMng = new MouseControllerManagement();
		/// <summary>
		/// Dewarp処理ロックオブジェクト
		/// </summary>
		object _lockObject = new object();
		/// <summary>
		/// Dewarp処理
		/// </summary>
		private Task _dewarpTask;
		/// <summary>
		/// 現在のフレーム番号
		/// </summary>
		private Common.FrameNo _frameNo = Common.FrameNo.areaA;
		/// <summary>
		/// 魚眼方式変更メニュー
		/// </summary>
		private ContextMenu _dewarpStyleMenu;
		/// <summary>
		/// 設置方法用メニュー
		/// </summary>
		private ContextMenu _installationMenu;
		/// <summary>
		/// 魚眼コントロール
		/// </summary>
		private FishEyeControlWpfUserControl _fisheyeControl;
		/// <summary>
		/// エラーメッセージ管理クラス
		/// </summary>
		private ErrorMessageManager _errMsgManager;
		/// <summary>
		/// CommonLog
		/// </summary>
		private CommonLogHelper _commonLog;
		/// <summary>
		/// ワークスペースの変更処理
		/// </summary>
		private Task _workSpaceChangeTask;
		/// <summary>
		/// 画像の切り出し後のサイズ
		/// </summary>
		private System.Drawing.Size _cuttingImageSize;
		/// <summary>
		/// 画像の元サイズ
		/// </summary>
		private System.Drawing.Size _originalImageSize;
		/// <summary>
		/// DataManagement
		/// </summary>
		private DataManagementUnSave _dataManagement;
		/// <summary>
		/// 魚眼コントロール操作用アクション
		/// </summary>
		private Action _fishEyeAction = null;
		/// <summary>
		/// UserControlを閉じるかどうかのフラグ
		/// </summary>
		private bool _wpfUserControlCloseFlag = false;

		/// <summary>
		/// マウスのクリックした際の切り出した画像内の現在位置
		/// </summary>
		private Point basisPosition;
		/// <summary>
		/// マウスのクリックした位置から算出した角度
		/// </summary>
		private Tuple<double, double, double> basisPosAngle;
		/// <summary>
		/// 画像の元サイズ
		/// </summary>
		private Size beforeFuncImage;
		/// <summary>
		/// 2重パノラマ表示時の切り出しの基準角度
		/// </summary>
		private double basisCuttingAngle;
		/// <summary>
		/// イレギュラーズームクラスのコントロールの切り出し領域矩形
		/// </summary>
		private Rect basisCutoutRectangle;
		/// <summary>
		/// 切り出し画像中央左ポイントから算出した角度
		/// </summary>
		private Tuple<double, double, double> midLeftAngle;
		/// <summary>
		/// 切り出し画像中央右ポイントから算出した角度
		/// </summary>
		private Tuple<double, double, double> midRightAngle;
		/// <summary>
		/// 切り出し画像Top中央点から算出した角度
		/// </summary>
		private Tuple<double, double, double> topMidAngle;
		/// <summary>
		/// 切り出し画像Bottom中央点から算出した角度
		/// </summary>
		private Tuple<double, double, double> bottomMidAngle;
		/// <summary>
		/// Set by MouseDragFunc_4PTZ when a drag leaves the selected quadrant. When the pointer
		/// comes back, the drag base is recomputed before movement resumes. It is cleared whenever
		/// that drag is ended because of a size change or a lost connection.
		/// </summary>
		private bool outsider;
		/// <summary>
		/// パノラマイレギュラーズームのコントローラクラス
		/// </summary>
		private EleZoomCtrl _eleZoomCtrlPanorama = new EleZoomCtrl();
		/// <summary>
		/// 2重パノラマイレギュラーズームのコントローラクラス
		/// </summary>
		private EleZoomCtrl _eleZoomCtrlWPanorama = new EleZoomCtrl();
		/// <summary>
		/// CropPositionリセットを行うかどうか
		/// ※設定ファイル読み込み時やカメラを変更する際に使用
		/// </summary>
		private bool _initCropPositionReset = true;
		/// <summary>
		/// キャンセラー
		/// </summary>
		private CancellationTokenSource _canceler = new CancellationTokenSource();

		/// <summary>
		/// Initializes a new Lorvolin Dewarp plug-in.
		/// </summary>
		public TelraDexViewItemWpfUserControl(DewarpPluginViewItemManager viewItemManager)
		{
			// The manager is kept until Init, which wraps it in a DataManagementSave or
			// DataManagementUnSave depending on the window kind.
			_viewItemManager = viewItemManager;
			InitializeComponent();

			// The callback handed to Dewarp forces the decode mode back to FishEye and requests a
			// redraw. Dewarp itself decides when to call it.
			_dewarp = new Dewarp.Dewarp(new Action(() =>
			{
				ChangeFishEyeDecodeModeFunc(Common.FishEyeDecodeMode.FishEye);
				Redraw();
			}));
		}

		/// <summary>
		/// コンテンツアイテムの取得
		/// </summary>
		/// <returns></returns>
		public Item GetViewItemInstance()
		{
			// Resolves the platform Item for this view item by using the manager's FQID
			// ObjectIdString as an index into the children of the view layout. It needs
			// _dataManagement, so it only works after Init has created it.
			Item item = null;
			var children = ((Item)this.WindowInformation.ViewAndLayoutItem).GetChildren();

			try
			{
				// First tries the object id as a zero-based index. When that lookup throws, for
				// example id "3" with only three children, the catch retries with index 2. An
				// exception from the retry leaves the method.
				item = children[int.Parse(this._dataManagement.ViewItemManager.FQID.ObjectIdString)];
			}
			catch
			{
				// 下位互換のためエラーの場合は基底クラスからViewItemを取得
				item = children[int.Parse(this._dataManagement.ViewItemManager.FQID.ObjectIdString) - 1];
			}
			return item;
		}

		/// <summary>
		/// 色情報の変換
		/// </summary>
		/// <param name="inColor"></param>
		/// <returns></returns>
		private static System.Windows.Media.Color GetWindowsMediaColor(System.Drawing.Color inColor)
		{
			// Keeps the alpha channel, so theme colours with transparency keep it in the WPF
			// brush.
			return System.Windows.Media.Color.FromArgb(inColor.A, inColor.R, inColor.G, inColor.B);
		}

		/// <summary>
		/// テーマにあわせた色の設定
		/// </summary>
		private void SetHeaderColors()
		{
			// Reads Selected, so the Selected setter must assign base.Selected before calling
			// this. It is also called from Init and from the theme-change receiver.
			if (Selected)
			{
				this._headerGrid.Background = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemSelectedHeaderColor));
				this._nameTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemSelectedHeaderTextColor));
			}
			else
			{
				this._headerGrid.Background = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemHeaderColor));
				this._nameTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemHeaderTextColor));
			}
		}

		/// <summary>
		/// 各種Setup処理
		/// </summary>
		private void SetUpApplicationEventListeners()
		{
			// Requires _dataManagement, which Init creates first. Every RegisterReceiver result is
			// kept in _messageRegistrationObjects so that RemoveApplicationEventListeners can
			// unregister each one.
			this._dataManagement.ViewItemManager.PropertyChangedEvent += ViewItemManagerPropertyChangedEvent;
			//テーマ変更時のイベント処理を登録
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					ThemeChangedIndicationHandler,
					new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication)));
			//ワークスペースの表示開始時のイベント処理を登録
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					ShownWorkSpaceChangedReceiver,
					new MessageIdFilter(MessageId.SmartClient.ShownWorkSpaceChangedIndication)));
			// 再生時間が変わったらPlayControllerにリクエスト時間を送信
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					PlaybackTimeChangedHandler,
					new PlaybackControllerFilter(
						"SmartClient.PlaybackCurrentTimeIndication",
						this.WindowInformation)));
			//再生時のイベント処理方法を登録
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					PlaybackCommandHandler,
					new PlaybackControllerFilter(
						"SmartClient.PlaybackIndication",
						this.WindowInformation)));

			//ツールバーの項目選択時のイベント処理を登録
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					ViewItemToolbarActivatedHandler,
					new MessageIdFilter(DewarpPluginDefinition.ViewItemToolbarActivated)));

			//ライブワークスペース表示完了のイベント処理を登録
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					WorkSpaceReadyIndicationHandler,
					new MessageIdFilter("SmartClient.WorkSpaceReadyIndication")));

			//クライアント操作で設定変更時のイベント処理を登録
			_messageRegistrationObjects.Add(
				EnvironmentManager.Instance.RegisterReceiver(
					WorkSpaceStateChangedIndication,
					new MessageIdFilter(MessageId.SmartClient.WorkSpaceStateChangedIndication)));

			// Both controllers run Convert on each received frame before raising UpdateBmpEvent.
			// The dewarp therefore happens on the controller side and UpdateBmpEvent only sees the
			// corrected bitmap.
			_liveController.ImageProcessingFunc = Convert;
			_playController.ImageProcessingFunc = Convert;
			// Lets Dewarp ask whether the seamless wheel count has moved past its default value.
			_dewarp.CheckSeamlessZoomFunc = this.CheckSeamlessZoom;

			_liveController.UpdateBmpEvent += UpdateBmpEvent;
			_playController.UpdateBmpEvent += UpdateBmpEvent;
			_liveController.NetworkErrorEvent += NetworkErrorEvent;
			_playController.NetworkErrorEvent += NetworkErrorEvent;

			// All three components report errors through ShowMessage, which passes them to
			// _errMsgManager. Init must create _errMsgManager before these hooks can fire.
			_dewarp.ShowMessageFunc = this.ShowMessage;
			_liveController.ShowMessageFunc = this.ShowMessage;
			_playController.ShowMessageFunc = this.ShowMessage;

			// 初回マウスファンクション設定
			ChangeMouseFunc(_dataManagement.FishEyeDecodeMode);
		}

		/// <summary>
		/// 登録したイベント処理を削除
		/// </summary>
		private void RemoveApplicationEventListeners()
		{

			// _dataManagement is only assigned in Init, so Close can reach this before any manager
			// subscription exists.
			if (this._dataManagement != null)
			{
				this._dataManagement.ViewItemManager.PropertyChangedEvent -= ViewItemManagerPropertyChangedEvent;
			}
			// Unregistering and then clearing the list means a second call finds nothing left to
			// remove.
			_messageRegistrationObjects.ForEach((elm) => { EnvironmentManager.Instance.UnRegisterReceiver(elm); });
			_messageRegistrationObjects.Clear();

			// Only the controller events are detached here. The fish-eye window events are
			// detached in FishEyeControlClosedFunc.
			_liveController.UpdateBmpEvent -= UpdateBmpEvent;
			_playController.UpdateBmpEvent -= UpdateBmpEvent;
			_liveController.NetworkErrorEvent -= NetworkErrorEvent;
			_playController.NetworkErrorEvent -= NetworkErrorEvent;
		}

		/// <summary>
		/// プラグインと共に ViewItemManager が初期化されたときの処理
		/// </summary>
		public override void Init()
		{
			// Saveの場合はDataManagementをセーブ可能型に
			if (base.WindowInformation.WindowId == Kind.Window)
			{
				// Only an item whose WindowId kind is Window gets the variant that can save. Every
				// other window gets DataManagementUnSave, although Close still calls SaveProperty
				// on either one.
				this._dataManagement = new DataManagementSave(this._viewItemManager);
			}
			else
			{
				this._dataManagement = new DataManagementUnSave(this._viewItemManager);
			}

			// 色の設定
			SetHeaderColors();

			// 初回はカメラプロパティを開き動作を開始
			if (EnvironmentManager.Instance.Mode == VideoOS.Platform.Mode.ClientSetup && this._dataManagement.SelectedCamera == null)
			{
				// In client setup with no camera yet, the camera picker opens at once so the item
				// has a source.
				ShowItemPicker();
			}

			// The log helper needs GetViewItemInstance, which depends on _dataManagement. That is
			// why this step comes after the data store is chosen and before any component can log.
			_commonLog = new CommonLogHelper(this.GetViewItemInstance());
			_dewarp.CommonLog = _commonLog;
			_liveController.CommonLog = _commonLog;
			_playController.CommonLog = _commonLog;

			// エラーメッセージ管理クラスのインスタンスの生成
			_errMsgManager = new ErrorMessageManager(this.viewAreaPanel);

			// Setup処理
			SetUpApplicationEventListeners();

			// カメラ登録済みならば再設定
			if (this._dataManagement.SelectedCamera != null)
			{
				// Shown again here because the camera may have been chosen in an earlier session
				// and stored in the properties.
				ShowCameraName(this._dataManagement.SelectedCamera.Name);
				this._mainGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
			}
			// Sessions start only in the Normal workspace state. The window mode is mapped to a
			// built-in workspace id, and any other mode yields an empty Guid, which closes both
			// sessions.
			if (ClientControl.Instance.WorkSpaceState == WorkSpaceState.Normal)
			{
				Guid workSpaceGuid = GetWorkSpaceGuid(base.WindowInformation.Mode);
				ModeChange(workSpaceGuid);
			}

			// Zoom controls are updated first, then the stored zoom, position and angle values are
			// pushed into Dewarp. Before any frame has been received, the first call does nothing.
			UpdateEleZoomSettings();
			UpdateSettings();
		}

		/// <summary>
		/// プラグインが破棄される時の処理
		/// </summary>
		public override void Close()
		{
			// UpdateBmpEvent checks this flag on the UI thread so it stops writing cut positions
			// while the control closes.
			_wpfUserControlCloseFlag = true;
			// Cancelling first lets a background task that is blocked in InvokeCancellableTask
			// return instead of waiting on a UI thread that is about to block in Wait below.
			_canceler.Cancel();

			// A faulted dewarp task surfaces as an AggregateException from Wait. It is logged as a
			// warning and the field is cleared in either case.
			if (IsDewarpTask())
			{
				try
				{
					this._dewarpTask.Wait();
				}
				catch (AggregateException ex)
				{
					this._commonLog.WriteLog(CommonLog.OutputType.Warning, ex.Message);
				}
				finally
				{
					this._dewarpTask = null;
				}
			}
			// Only a task whose status is still Running is waited for. A task that is queued but
			// not yet started is not awaited.
			if ((_workSpaceChangeTask != null) && (_workSpaceChangeTask.Status == TaskStatus.Running))
			{
				try
				{
					this._workSpaceChangeTask.Wait();
				}
				catch (AggregateException ex)
				{
					this._commonLog.WriteLog(CommonLog.OutputType.Warning, ex.Message);
				}
				finally
				{
					this._workSpaceChangeTask = null;
				}
			}

			// メニューを閉じる
			if (this._dewarpStyleMenu != null)
			{
				// Open context menus would otherwise stay on screen after the item is gone.
				this._dewarpStyleMenu.IsOpen = false;
			}
			if (this._installationMenu != null)
			{
				this._installationMenu.IsOpen = false;
			}
			// コントローラ終了
			this._liveController.CloseSession();
			// Stop is set before CloseSession on the playback controller, so the controller is
			// flagged as stopped before its session closes.
			this._playController.Stop = true;
			this._playController.CloseSession();
			// 魚眼コントロールを閉じる
			if (this._fisheyeControl != null)
			{
				// Closing the fish-eye window raises its Closed event, and
				// FishEyeControlClosedFunc detaches the handlers and clears the field.
				this._fisheyeControl.Close();
			}
			// Setupを戻す
			RemoveApplicationEventListeners();
			if (this._dataManagement != null)
			{
				// Persists the current zoom ratios, cut positions and modes held by the data
				// store.
				this._dataManagement.SaveProperty();
			}

			// Forces a full collection and waits for finalizers so the bitmaps and dewarp
			// resources released above are reclaimed at once.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// 表示領域のサイズ変更イベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void viewAreaPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// A panel resize does not rescale the last image. Redraw asks the active controller
			// for a new frame, and UpdateBmpEvent fits that frame to the new panel size.
			Redraw();
		}

		/// <summary>
		/// カメラの印刷用処理
		/// </summary>
		public override void Print()
		{
			Print("Name of this item", "Some extra information");
		}

		/// <summary>
		/// マウスダウン時のイベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewItemWpfUserControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Left button raises the base click event. Right button raises RightClickEvent with
			// the original mouse arguments so subscribers can read the position.
			if (e.ChangedButton == MouseButton.Left)
			{
				this.FireClickEvent();
			}
			else if (e.ChangedButton == MouseButton.Right)
			{
				this.FireRightClickEvent(e);
			}
		}

		/// <summary>
		/// マウスダウンダブルクリック時のイベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewItemWpfUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				this.FireDoubleClickEvent();
			}
		}

		/// <summary>
		/// マウスダウン右クリック時のイベント処理
		/// </summary>
		public event EventHandler RightClickEvent;
		/// <summary>
		/// マウスダウン右クリック時のイベント処理受け取り
		/// </summary>
		/// <param name="e"></param>
		protected virtual void FireRightClickEvent(EventArgs e)
		{
			// The delegate is copied to a local so a handler removed on another thread between the
			// null check and the call cannot cause a null call.
			EventHandler tmp = this.RightClickEvent;
			if (tmp != null)
			{
				tmp(this, e);
			}
		}

		/// <summary>
		/// マウスアップ時のイベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewItemWpfUserControl_MouseUp(object sender, MouseButtonEventArgs e)
		{
			//マウスアップではマウスキャプチャを外す
			this.ReleaseMouseCapture();

			// Capture was taken in image_MouseDown, so this mouse-up arrives even when the pointer
			// left the image. The position is relative to _image, like the down and move
			// positions.
			_mouseControllerMng.MouseUp(e.GetPosition(_image));
		}

		/// <summary>
		/// マウスがViewItem内で移動した場合のイベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewItemWpfUserControl_MouseMove(object sender, MouseEventArgs e)
		{
			Point mm = e.GetPosition(_image);
			// レイアウト変更時にディフォーム画像が崩れる対応
			Rect rct = new Rect(new Size(_image.ActualWidth, _image.ActualHeight));
			// The image's current rendered bounds travel with each move so the manager can judge
			// the pointer against the image after layout changes.
			_mouseControllerMng.MouseMove(mm, rct);
		}

		/// <summary>
		/// プロパティ変更時のイベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewItemManagerPropertyChangedEvent(object sender, EventArgs e)
		{
			// Only refreshes the caption and background. Session changes for a new camera are made
			// by the toolbar and workspace handlers.
			if (this._dataManagement.SelectedCamera != null)
			{
				ShowCameraName(this._dataManagement.SelectedCamera.Name);
				this._mainGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
			}
		}

		/// <summary>
		/// MIPSDK Messageのテーマ変更時の処理
		/// </summary>
		/// <param name="message"></param>
		/// <param name="destination"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		private object ThemeChangedIndicationHandler(Message message, FQID destination, FQID source)
		{
			// Header colours are taken from the current theme each time, so no previous colour
			// needs to be stored.
			SetHeaderColors();
			return null;
		}

		/// <summary>
		/// MIPSDK MessageのWorkSpace表示開始時の処理
		/// </summary>
		/// <param name="message"></param>
		/// <param name="sender"></param>
		/// <param name="related"></param>
		/// <returns></returns>
		private object ShownWorkSpaceChangedReceiver(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID sender, VideoOS.Platform.FQID related)
		{
			// With no related window the message counts only for an item in the main window;
			// otherwise the related id must match this window. Other windows' workspace switches
			// are therefore ignored.
			if (((related == null) && (this.WindowInformation.WindowId != Kind.Window)) ||
				((related != null) && (related.ObjectId != WindowInformation.Window.FQID.ObjectId)))
			{
				return null;
			}

			Item item = message.Data as Item;
			if ((item == null) || (item.FQID.Kind != Kind.WorkSpace))
			{
				// Only a workspace Item in the message data can be mapped to live or playback.
				return null;
			}

			// ワークスペース変更処理中ならば何もしない
			if ((_workSpaceChangeTask != null) && (_workSpaceChangeTask.Status == TaskStatus.Running))
			{
				// A switch that arrives while the previous one is still running is dropped rather
				// than queued.
				return null;
			}

			var workSpaceId = item.FQID.ObjectId;
			// ModeChange opens and closes streaming sessions, so it runs on a pool thread instead
			// of the message thread.
			this._workSpaceChangeTask = Task.Factory.StartNew(() =>
			{
				ModeChange(workSpaceId);
			});

			return null;
		}

		/// <summary>
		/// 再生時間が変わったら再生コントローラにリクエスト時間を送信
		/// </summary>
		/// <param name="message"></param>
		/// <param name="dest"></param>
		/// <param name="sender"></param>
		/// <returns></returns>
		private object PlaybackTimeChangedHandler(Message message, FQID dest, FQID sender)
		{
			// Only a DateTime payload is forwarded; any other data is ignored.
			if (message.Data is DateTime)
			{
				DateTime time = (DateTime)message.Data;
				// Sends the requested playback time to the playback controller.
				this._playController.UpdateRequest(time);
			}
			return null;
		}

		/// <summary>
		/// 再生の制御をしてるコントローラにメッセージを送る
		/// </summary>
		/// <param name="message"></param>
		/// <param name="destination"></param>
		/// <param name="sender"></param>
		/// <returns></returns>
		private object PlaybackCommandHandler(Message message, FQID destination, FQID sender)
		{
			PlaybackCommandData playbackCommandData = message.Data as PlaybackCommandData;
			if (playbackCommandData != null)
			{
				// Forwards playback commands only when the message carries PlaybackCommandData.
				this._playController.PlaybackCommand(playbackCommandData);
			}
			return null;
		}

		/// <summary>
		/// ツールバーのアクション処理
		/// </summary>
		/// <param name="message"></param>
		/// <param name="destination"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		private object ViewItemToolbarActivatedHandler(Message message, FQID destination, FQID source)
		{
			// The toolbar message reaches every item, so it must both come from this window and
			// target this exact view item before it is handled.
			if (this.WindowInformation.Window.FQID.ObjectId != source.ObjectId)
			{
				return null;
			}

			Item viewItem = GetViewItemInstance();
			if (destination.ObjectId != viewItem.FQID.ObjectId)
			{
				return null;
			}

			if (message.Data is ToolBarItemType)
			{
				// The cast uses the fully qualified enum while the type test uses the imported
				// name. Both refer to the toolbar plugin's ToolBarItemType.
				switch ((DewarpPluginViewItemToolbarPlugin.ToolBarItemType)message.Data)
				{
					// 魚眼方式変更メニュー
					case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.DewarpStyle:
						ShowDewarpStyleMenu();
						break;

					// 魚眼コントロール
					case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.FisheyeControl:
						ShowFishEyeControl();
						break;

					// 設置方法用メニュー
					case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.InstallationStyle:
						ShowInstallationStyleMenu();
						break;

					// カメラソース選択メニュー
					case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.CameraSetting:
						// After the picker closes, the caption is refreshed and, in the Normal
						// state, the session is reopened for the current window mode. This
						// restarts streaming, which the picker's OK path had closed.
						ShowItemPicker();
						if (this._dataManagement.SelectedCamera != null)
						{
							ShowCameraName(this._dataManagement.SelectedCamera.Name);
							this._mainGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
						}
						if (ClientControl.Instance.WorkSpaceState == WorkSpaceState.Normal)
						{
							Guid workSpaceGuid = GetWorkSpaceGuid(base.WindowInformation.Mode);
							ModeChange(workSpaceGuid);
						}
						break;
				}
			}

			return null;
		}

		/// <summary>
		/// ライブワークスペース表示完了時の処理
		/// </summary>
		/// <param name="message"></param>
		/// <param name="destination"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		private object WorkSpaceReadyIndicationHandler(Message message, FQID destination, FQID source)
		{
			// カメラ登録済みならば再設定
			if (this._dataManagement.SelectedCamera == null)
			{
				// The picker is offered only when no camera is set. The following check then
				// covers both a stored camera and one picked just now.
				ShowItemPicker();
			}
			if (this._dataManagement.SelectedCamera != null)
			{
				ShowCameraName(this._dataManagement.SelectedCamera.Name);
				this._mainGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
			}
			if (ClientControl.Instance.WorkSpaceState == WorkSpaceState.Normal)
			{
				Guid workSpaceGuid = GetWorkSpaceGuid(base.WindowInformation.Mode);
				// Unlike the workspace-shown receiver, this handler does not filter by window or
				// item, so every item restarts its own session on this message.
				ModeChange(workSpaceGuid);
			}

			return null;
		}

		/// <summary>
		/// クライアント操作で設定変更時の処理
		/// </summary>
		/// <param name="message"></param>
		/// <param name="destination"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		private object WorkSpaceStateChangedIndication(Message message, FQID destination, FQID source)
		{
			// Runs on a pool thread and casts message.Data straight to WorkSpaceState. A payload
			// of another type throws inside the task, not in the receiver.
			Task.Factory.StartNew(new Action(() =>
			{
				if ((WorkSpaceState)message.Data == WorkSpaceState.Normal)
				{
					Guid workSpaceGuid = GetWorkSpaceGuid(base.WindowInformation.Mode);
					ModeChange(workSpaceGuid);
				}
				else
				{
					// When leaving Normal, both sessions are closed and the live image is reset to
					// its default.
					this._liveController.CloseSession();
					this._liveController.RedrawImageDefault();
					this._playController.CloseSession();

					// コントローラメインウィンドウで画面を監視している場合は操作不可にする
					Dispatcher.BeginInvoke(new Action(() =>
					{
						if (this._fisheyeControl != null)
						{
							this._fisheyeControl.Close();
						}
						_image.Source = null;  //画像を消す

					}), new object[] { });
				}
			}));

			return null;
		}

		/// <summary>
		/// Gets a value indicating whether pressing in the tool bar is possible.
		/// </summary>
		public override bool Maximizable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		///  Gets a value indicating whether the item can be selected, and get focus.
		/// </summary>
		public override bool Selectable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the plug-in contents is selected(in focus).
		/// </summary>
		public override bool Selected
		{
			get
			{
				return base.Selected;
			}
			set
			{
				// base.Selected is assigned before SetHeaderColors because that method reads the
				// property.
				base.Selected = value;
				// Headerの色設定
				this.SetHeaderColors();

				// 再生コントローラへの、このビューアイテム選択か否かの通知
				if (_playController != null)
				{
					// Tells the playback controller whether this item is currently selected.
					_playController.ParentSelected = value;
				}

				// 選択解除時は５秒後の表示を可能にする
				if (!value)
				{
					// Resets the error message manager's counter whenever the item loses
					// selection.
					_errMsgManager.ResetCounter();
				}
			}
		}

		/// <summary>
		/// 画面を表示させ処理実行を可能にする
		/// キャンセレーションをかける
		/// </summary>
		/// <param name="invokeAction"></param>
		/// <param name="token"></param>
		private bool InvokeCancellableTask(Action invokeAction, CancellationToken token)
		{
			try
			{
				// Runs the action synchronously on the UI thread at Normal priority; on the UI
				// thread itself it runs inline. If the token is cancelled before the action runs,
				// the OperationCanceledException is logged and the method returns false. Any other
				// exception reaches the caller.
				this.Dispatcher.Invoke(invokeAction, DispatcherPriority.Normal, token);
			}
			catch (OperationCanceledException ex)
			{
				this._commonLog.WriteLog(CommonLog.OutputType.Warning, string.Format("{0}", ex));
				return false;
			}
			return true;
		}

		#region ストリーミング管理

		/// <summary>
		/// WorkSpaceGuidからライブ/再生ストリーミングの再起動管理をする
		/// </summary>
		/// <param name="guid"></param>
		private void ModeChange(Guid guid)
		{
			// Built-in live workspace: the playback session is closed and a live session opens.
			// Built-in playback workspace: live is closed, its image reset, and playback opens.
			// Any other id, including the empty Guid from GetWorkSpaceGuid, closes both.
			if (guid == ClientControl.LiveBuildInWorkSpaceId)
			{
				//再生終了
				this._playController.CloseSession();
				//ライブ開始
				_liveController.OpenSession(_dataManagement.SelectedCamera);

			}
			else if (guid == ClientControl.PlaybackBuildInWorkSpaceId)
			{
				//ライブ終了
				this._liveController.CloseSession();
				this._liveController.RedrawImageDefault();
				//再生開始
				this._playController.OpenSession(_dataManagement.SelectedCamera);
			}
			else
			{
				this._liveController.CloseSession();
				this._playController.CloseSession();
			}
		}

		/// <summary>
		/// カメラ名を表示
		/// </summary>
		/// <param name="name"></param>
		private void ShowCameraName(string name)
		{
			try
			{
				// Called from message handlers that may not be on the UI thread. The dispatcher
				// call sets the caption, and an InvalidOperationException from it is only logged.
				InvokeCancellableTask(new Action(() =>
						{
							this._nameTextBlock.Text = name;
						}),
						this._canceler.Token);
			}
			catch (InvalidOperationException ex)
			{
				this._commonLog.WriteLog(CommonLog.OutputType.Information, ex.Message);
			}
		}

		/// <summary>
		/// アイテムピッカーでカメラを選択させる
		/// </summary>
		private void ShowItemPicker()
		{
			// When called off the UI thread, the method re-enters itself through the dispatcher,
			// because the picker is a modal WinForms dialog.
			if (!this.Dispatcher.CheckAccess())
			{
				this.InvokeCancellableTask(new Action(() =>
				{
					this.ShowItemPicker();
				}),
				this._canceler.Token);
			}
			else
			{
				var form = new ItemPickerForm();
				form.KindFilter = Kind.Camera;
				form.SelectedItem = this._dataManagement.SelectedCamera;
				form.AutoAccept = true;

				// Centres the picker over this control. A control at screen (100,50) sized 800×600
				// with a 400×300 form gives offsets 200 and 150, so the form is placed at
				// (300,200).
				Point point = this.PointToScreen(new Point(0, 0));
				double X = (this.ActualWidth - form.Width) / 2;
				double Y = (this.ActualHeight - form.Height) / 2;
				form.Location = new System.Drawing.Point((int)(point.X + X), (int)(point.Y + Y));
				form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				form.Init(Configuration.Instance.GetItems());
				// On OK the new camera is stored, its properties reset, and the zoom settings,
				// dewarp settings, mouse bindings and fish-eye display are rebuilt for that
				// camera. Both sessions are then closed; callers reopen them through ModeChange.
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					this._dataManagement.SelectedCamera = form.SelectedItem;
					this._dataManagement.ResetProperty();
					UpdateEleZoomSettings();
					UpdateSettings();
					ChangeMouseFunc(_dataManagement.FishEyeDecodeMode);
					if (this._fisheyeControl != null)
					{
						ChangeFishEyeDisplay(_dataManagement.FishEyeDecodeMode);
					}
					this._liveController.CloseSession();
					this._playController.CloseSession();
				}
				if (form != null)
				{
					// Form is always non-null at this point, so the dialog is always closed and
					// disposed after it returns.
					form.Close();
					form.Dispose();
					form = null;
				}
			}
		}

		/// <summary>
		/// ネットワークエラー発生時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NetworkErrorEvent(object sender, NetworkErrorEventArgs e)
		{
			// A network error from either controller also closes the fish-eye window. Its Closed
			// handler detaches it from the controllers.
			if (this._fisheyeControl != null)
			{
				// ネットワークエラーなら魚眼コントロールも強制終了
				InvokeCancellableTask(new Action(() =>
				{
					this._fisheyeControl.Close();
				}),
				_canceler.Token);
			}
		}

		#endregion ストリーミング管理

		#region 画面管理

		/// <summary>
		/// 画面更新イベント処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateBmpEvent(object sender, UpdateBmpEventArgs e)
		{
			// 対象のワークスペースがセットアップだったらストリーミング更新をしない
			if (ClientControl.Instance.WorkSpaceState == WorkSpaceState.Setup)
			{
				// In the Setup workspace state the frame is dropped and the image cleared, so no
				// stream content is shown while the workspace is being set up.
				InvokeCancellableTask(new Action(() =>
				{
					this._image.Source = null;          //画像を消す
				}),
				_canceler.Token);
				return;
			}

			// The incoming bitmap belongs to the controller. Only bitmaps created here, by
			// reduction or cropping, are disposed by this method.
			Bitmap bmp = e.Bmp;

			// 切り出し後のサイズを保存
			this._cuttingImageSize = new System.Drawing.Size(bmp.Width, bmp.Height);
			// 元サイズを保存
			this._originalImageSize = e.OriginalSize;

			// 文字列を取得
			string outputString = GetOutputString(e.Fps, e.OriginalSize, this._cuttingImageSize, e.HardwareDecodingStatus);

			// 縮小画像フラグ
			bool isReducedImage = false;

			// DewarpPlugin内の画像サイズを縮小
			if ((e.Bmp.Width * e.Bmp.Height) > (viewAreaPanel.ActualWidth * viewAreaPanel.ActualHeight))
			{
				// 切り出し画像をViewItemに表示できるサイズへ縮小
				double ratio = viewAreaPanel.ActualWidth / bmp.Width;
				// 縦を基準に判定しているViewItemサイズを超えた場合
				if (bmp.Height * ratio > viewAreaPanel.ActualHeight)
				{
					// When the frame has more pixels than the panel, it is scaled to fit, first by
					// width and then by height if needed. A 1920×1080 frame in an 800×600 panel
					// gives ratio 800/1920≈0.417 and a height of 450, so it becomes 800×450. In an
					// 800×400 panel, 450 is too tall, so the ratio becomes 400/1080≈0.370 and the
					// frame becomes 711×400.
					ratio = viewAreaPanel.ActualHeight / bmp.Height;
				}

				// 縮小画像サイズが0になった場合、エラーなので戻る
				if (ratio == 0)
				{
					// Ratio is 0 when the panel has zero width or height. The frame is then
					// skipped and the previous image stays on screen.
					return;
				}

				// 表示用画像にリサイズ
				bmp = new System.Drawing.Bitmap(bmp, new System.Drawing.Size((int)(bmp.Width * ratio), (int)(bmp.Height * ratio)));
				// 縮小フラグを有効に
				isReducedImage = true;
			}

			// The zoom branch is used in Panorama or WPanorama when that mode's stored ratio
			// counts as a zoom value for Zoom.IsZoomValue. Only the cutout is shown; other modes
			// show the whole frame.
			if (((this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Panorama) && Zoom.IsZoomValue(_dataManagement.RatioPanorama))
				|| ((this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.WPanorama) && Zoom.IsZoomValue(_dataManagement.RatioWPanorama)))
			{

				// Each panorama mode has its own zoom controller, so the zoom state of one mode
				// does not leak into the other.
				EleZoomCtrl eleZoomCtrl = (this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Panorama) ?
															_eleZoomCtrlPanorama : _eleZoomCtrlWPanorama;
				// ViewItemのサイズと画像サイズを渡す
				eleZoomCtrl.SetImageSize(new Size(this.viewAreaPanel.ActualWidth, this.viewAreaPanel.ActualHeight), new Size(this._cuttingImageSize.Width, this._cuttingImageSize.Height));
				// 切り出し領域をコピーする
				Rect tmp = eleZoomCtrl.CutoutRectangle;

				// The debug text is drawn on the whole frame before the cutout is taken from it.
				bmp = Common.OverlayString(bmp, outputString);

				// 切り出し領域の画像上での位置を計算する
				float scaleW = (float)bmp.Width / this._cuttingImageSize.Width;
				// CutoutRectangle is in cut-image pixels, while bmp may have been reduced. With a
				// 1920-wide cut image shown at 800, scaleW≈0.417, so a cutout at Left 480 with
				// Width 960 becomes Left 200 with Width 400.
				float scaleH = (float)bmp.Height / this._cuttingImageSize.Height;
				var scaledRect = new RectangleF(
												(float)tmp.Left * scaleW,
												((float)tmp.Top * scaleH),
												(float)tmp.Width * scaleW,
												(float)tmp.Height * scaleH
											);

				// The cropped copy is only needed until it has been turned into an ImageSource, so
				// using disposes it before the UI update.
				using (var croppedBitmap = bmp.Clone(scaledRect, bmp.PixelFormat))
				{
					// The flag tells ToImageSource whether this call is already on the UI thread.
					var imageSource = Common.ToImageSource(croppedBitmap, this.Dispatcher.CheckAccess());
					// 使用した画像のDispose処理
					if ((isReducedImage == true) && (bmp != null))
					{
						bmp.Dispose();
						bmp = null;
					}
					// 画面更新
					InvokeCancellableTask(new Action(() =>
					{
						// While closing, the cutout origin is no longer written back to the store.
						// The image is still assigned.
						if (this._wpfUserControlCloseFlag == false)
						{
							// 縮小画像なので拡大処理をして切り出し位置を保存する
							// クローズ処理中にスレッド処理が来るとスタックするので最後捨てする
							if (this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Panorama)
							{
								this._dataManagement.CutPosPanorama = new Point(tmp.Left, tmp.Top);
							}
							else
							{
								this._dataManagement.CutPosWPanorama = new Point(tmp.Left, tmp.Top);
							}
						}
						this._image.Source = imageSource;
					}),
					_canceler.Token);
				}
			}
			else
			{
				// 画像にフレーム番号の黒枠を重ねる
				if (this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Crop4PTZ)
				{
					// In the four-area mode the selected area's border is drawn on the frame. For
					// an unreduced 640×480 frame in a 1280×720 panel, the ratios are 2.0 and 1.5
					// and the smaller, 1.5, is used.
					double widthRatio = this.viewAreaPanel.ActualWidth / bmp.Width;
					double heightRatio = this.viewAreaPanel.ActualHeight / bmp.Height;
					// A reduced frame is already at display scale, so its ratio is 1. Otherwise
					// FRAME_SIZE is divided by the display scale so the border appears at roughly
					// FRAME_SIZE on screen.
					double ratio = !isReducedImage ? Math.Min(widthRatio, heightRatio) : 1;
					// Threadで使用しているので変数に代入する
					float squareSideLength = (float)(Constants.FRAME_SIZE / ratio);
					// _frameNo chooses which of the four areas gets the selection frame.
					bmp = Common.DrawingSelectFrame(bmp, squareSideLength, this._frameNo);
				}

				bmp = Common.OverlayString(bmp, outputString);
				var imageSource = Common.ToImageSource(bmp, this.Dispatcher.CheckAccess());

				// 使用した画像のDispose処理
				if ((isReducedImage == true) && (bmp != null))
				{
					bmp.Dispose();
					bmp = null;
				}
				// 画面更新
				InvokeCancellableTask(new Action(() =>
				{
					// Only the image source changes here. Unlike the zoom branch, no position is
					// written back.
					_image.Source = imageSource;
				}),
				this._canceler.Token);
			}
		}

		/// <summary>
		/// 描画画像に表示する内容の取得
		/// </summary>
		/// <param name="fps"></param>
		/// <param name="originalSize"></param>
		/// <param name="cuttingSize"></param>
		/// <param name="hardwareAcceleration"></param>
		/// <returns></returns>
		private string GetOutputString(decimal fps, System.Drawing.Size originalSize, System.Drawing.Size cuttingSize, string hardwareAcceleration)
		{
			// Returns an empty string unless Debug.OutputMode is 1, so normally nothing is
			// overlaid.
			string retVal = "";

			// 出力モードと設定によって結果を返す
			if (DewarpPluginDefinition.OptionSettingInstance.Debug.OutputMode == 1)
			{
				// In debug mode the text has four lines: fps to one decimal (29.97 gives "30.0"),
				// the original size, the cut size and the hardware decoding status, for example
				// "1920×1080".
				retVal += string.Format("{0:0.0}", fps);
				retVal += "\n";
				retVal += originalSize.Width + "×" + originalSize.Height;
				retVal += "\n";
				retVal += cuttingSize.Width + "×" + cuttingSize.Height;
				retVal += "\n";
				retVal += hardwareAcceleration;
			}
			return retVal;

		}

		/// <summary>
		/// 再描画する
		/// </summary>
		private void Redraw()
		{
			// Only the controller of the current built-in workspace is asked to redraw. In any
			// other mode the call does nothing.
			Guid workSpaceGuid = GetWorkSpaceGuid(base.WindowInformation.Mode);
			if (workSpaceGuid == ClientControl.LiveBuildInWorkSpaceId)
			{
				this._liveController.Redraw();

			}
			else if (workSpaceGuid == ClientControl.PlaybackBuildInWorkSpaceId)
			{
				this._playController.Redraw();
			}
		}
		#endregion 画面管理

		#region 補正処理

		/// <summary>
		/// 補正処理部分
		/// </summary>
		/// <param name="dstImg"></param>
		/// <param name="dstSize"></param>
		/// <param name="srcImg"></param>
		/// <param name="srcSize"></param>
		/// <returns></returns>
		private bool Convert(out IntPtr dstImg, out System.Drawing.Size dstSize, IntPtr srcImg, System.Drawing.Size srcSize)
		{

			// Called by the live and playback controllers for each frame. Returning false means no
			// corrected image was produced for that frame.
			bool retVal = false;

			// 設定値を取得
			Common.FishEyeDecodeMode fishEyeDecodeMode = _dataManagement.FishEyeDecodeMode;
			Common.InstallationStyle decodeMode = _dataManagement.InstallationStyle;
			// All dewarp options are read from the shared option settings for each frame, so
			// changes there take effect on the next frame.
			int cameraProjection = DewarpPluginDefinition.OptionSettingInstance.Dewarp.CameraProjection;
			int angleOfViewW = DewarpPluginDefinition.OptionSettingInstance.Dewarp.AngleOfView.X;
			int angleOfViewH = DewarpPluginDefinition.OptionSettingInstance.Dewarp.AngleOfView.Y;
			int centerPosX = DewarpPluginDefinition.OptionSettingInstance.Dewarp.CenterPosition.X;
			int centerPosY = DewarpPluginDefinition.OptionSettingInstance.Dewarp.CenterPosition.Y;
			// Wall installations always use a crop adjustment of 0; the other styles use the
			// configured value.
			int cropAdjust = (_dataManagement.InstallationStyle == Common.InstallationStyle.Wall) ? 0 : DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust;

			// Outputs start empty so every early return leaves defined values.
			dstImg = new IntPtr();
			dstSize = new System.Drawing.Size();

			// Shares _lockObject with MouseClick_1PTZ so a click does not read dewarp state
			// halfway through a frame's correction.
			lock (_lockObject)
			{
				// サイズが変更された、ビューアイテムを再生成したらCrop系ポジション調整を実施する
				if (_initCropPositionReset || _dataManagement.ReceivedImageSize != new Size(srcSize.Width, srcSize.Height))
				{
					// Cut positions are re-based on the first frame after init or a camera change,
					// and whenever the frame size differs from the stored received size. If that
					// fails, the frame is rejected.
					if (!ResetCropPosition(srcImg, srcSize))
					{
						return retVal;
					}
				}

				// A return of 0 from SetCorrectionParam is success. The same 0 convention applies
				// to CorrectionExecution below.
				if (_dewarp.SetCorrectionParam(srcImg, srcSize, decodeMode,
					cameraProjection, angleOfViewW, angleOfViewH, centerPosX, centerPosY) == 0)
				{
					//frameNoを考慮するために呼び出し
					if (fishEyeDecodeMode == Common.FishEyeDecodeMode.FishEye)
					{
						// In FishEye mode the source buffer and size go out unchanged, with no
						// correction run.
						dstImg = srcImg;
						dstSize = srcSize;
						retVal = true;
					}
					else
					{
						// Each decode mode sets its own output size through Common.GetCropSize,
						// from the mode and the source size.
						System.Drawing.Size cropSize = Common.GetCropSize(fishEyeDecodeMode, srcSize);
						if (_dewarp.CorrectionExecution(ref dstImg, ref dstSize, cropSize, fishEyeDecodeMode, cropAdjust) == 0)
						{
							retVal = true;
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Crop類離のポジション調整
		/// </summary>
		/// <param name="srcImg"></param>
		/// <param name="srcSize"></param>
		/// <returns></returns>
		private bool ResetCropPosition(IntPtr srcImg, System.Drawing.Size srcSize)
		{
			// CropPositionを元に戻すにはpreviewResetCropPositionSetting関数を使わないといけないのでしょうがないから使う
			if (_dewarp.PreviewResetCropPositionSetting(srcImg, srcSize) != 0)
			{
				// A non-zero result rejects the current frame. _initCropPositionReset stays set,
				// so the reset is tried again on the next frame.
				return false;
			}

			// Clearing the flag here means later frames reset only when their size differs from
			// the stored received size.
			this._dewarp.ResetCroppingPosition();
			this._initCropPositionReset = false;

			// ReceivedImageSize changes only inside this UI call. If the call is cancelled, the
			// next frame still sees a size mismatch and resets again.
			InvokeCancellableTask(() =>
			{
				// 受信サイズとデータ保持しているサイズが違うなら、書き換えたファイルを再読み込みして更新する
				if (_dataManagement.ReceivedImageSize != new Size(srcSize.Width, srcSize.Height))
				{
					// For a new frame size, the stored cut positions are reset and the zoom
					// controllers are rebuilt for that size. Otherwise only UpdateSettings runs.
					_dataManagement.ResetCutPosProperty();
					_dataManagement.ReceivedImageSize = new Size(srcSize.Width, srcSize.Height);
					UpdateEleZoomSettings();
				}

				// DewarpPluginに保存した値を表示（Setting画面で値を監視している）
				UpdateSettings();
			},
			_canceler.Token);

			return true;
		}

		/// <summary>
		/// SmoothParamで設定したシームレスズーム切替時間変動値から、それ以上の変化かを判定する
		/// </summary>
		/// <returns></returns>
		private bool CheckSeamlessZoom()
		{
			// True only when the seamless wheel count is above its default, meaning a seamless
			// zoom is in progress.
			bool retVal = false;

			// 閾値より大きかったら
			if (_dataManagement.FishEyeSeamLessCount > DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF)
			{
				// 判定True
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// Guidで設定を取得する
		/// </summary>
		/// <param name="mode"></param>
		/// <returns></returns>
		private Guid GetWorkSpaceGuid(VideoOS.Platform.Mode mode)
		{
			// Only ClientLive and ClientPlayback map to workspace ids. Every other mode returns
			// the empty Guid, which ModeChange treats as "close both" and CheckNetworkConnection
			// treats as connected.
			Guid retVal = new Guid();
			switch (mode)
			{
				case Mode.ClientLive:
					retVal = ClientControl.LiveBuildInWorkSpaceId;
					break;
				case Mode.ClientPlayback:
					retVal = ClientControl.PlaybackBuildInWorkSpaceId;
					break;
			}
			return retVal;
		}

		/// <summary>
		/// エラーメッセージの表示
		/// </summary>
		/// <param name="messageType"></param>
		/// <param name="action"></param>
		/// <param name="title"></param>
		/// <param name="message"></param>
		private void ShowMessage(ErrorMessageManager.ShowMessageType messageType, Action action = null, string title = "", string message = "")
		{
			// Only the first four types forward the retry action. StreamError takes no arguments,
			// MIPSDKError uses only title and message, and unknown types are ignored.
			switch (messageType)
			{
				case ErrorMessageManager.ShowMessageType.ResolutionError:
					_errMsgManager.ShowResolutionError(action);
					break;
				case ErrorMessageManager.ShowMessageType.InstallationStyleError:
					_errMsgManager.ShowInstallationStyleError(action);
					break;
				case ErrorMessageManager.ShowMessageType.DewarpStyleError:
					_errMsgManager.ShowDewarpStyleError(action);
					break;
				case ErrorMessageManager.ShowMessageType.InternalError:
					_errMsgManager.ShowInternalError(action);
					break;
				case ErrorMessageManager.ShowMessageType.StreamError:
					_errMsgManager.ShowStreamError();
					break;
				case ErrorMessageManager.ShowMessageType.MIPSDKError:
					_errMsgManager.ShowMIPSDKError(title, message);
					break;
			}
		}

		#endregion 補正処理

		#region スムーズ動作処理

		/// <summary>
		/// PTZスムーズ動作
		/// </summary>
		/// <param name="startPosition">開始座標</param>
		/// <param name="endPosition">終了座標</param>
		/// <returns>1PTZイージング処理タスク</returns>
		private Task SmoothPTZDewarpTask(Point startPosition, Point endPosition)
		{
			// Time and step count are read once when the task is built, so option changes do not
			// affect a move already running.
			int dewarpTime = DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveTime;
			int dewarpFrame = DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveCount;

			// The live controller is suspended for the whole move and resumed at its end.
			var task = Task.Run(() =>
			{
				//Playのチャンネル２枚起動で処理止まる対応
				this._liveController.Suspend();

				// PanTilt calls MoveFunc once per step with a counter, and the easing turns that
				// counter into a position.
				PanTilt panTilt = new PanTilt();

				// The received size is captured once. When a camera or resolution change alters
				// it, the following steps stop moving the view and the end position is not saved.
				Size _beforeFuncImage = _dataManagement.ReceivedImageSize;				// 再描画により、受取サイズが変わるならイージングをキャンセル
				panTilt.MoveFunc = (counter) =>
				{
					// The easing gets the start value and the distance to travel. With start X 100
					// and end X 500 the change argument is 400. The result is clamped to 0..width,
					// so -20 becomes 0.
					double posX = Common.EasingInOutQuart(counter, startPosition.X, endPosition.X - startPosition.X, dewarpFrame);
					if (posX < 0)
					{
						posX = 0;
					}
					else if (posX > _beforeFuncImage.Width)
					{
						posX = _beforeFuncImage.Width;
					}

					double posY = Common.EasingInOutQuart(counter, startPosition.Y, endPosition.Y - startPosition.Y, dewarpFrame);
					if (posY < 0)
					{
						posY = 0;
					}
					else if (posY > _beforeFuncImage.Height)
					{
						posY = _beforeFuncImage.Height;
					}

					// PanTilt.LockObject serialises this write with the other tasks that set
					// dewarp parameters. Redraw still runs even when the size check skips the
					// write.
					lock (PanTilt.LockObject)
					{
						if (_beforeFuncImage == _dataManagement.ReceivedImageSize)
						{
							_dewarp.SetParamCroppingPosition((uint)_frameNo, new Point(posX, posY));
						}
					}
					Redraw();
				};

				// イージング実行
				panTilt.StartMove(dewarpTime, dewarpFrame);

				// The end position is saved only when the received size did not change during the
				// move, and only inside the original image bounds.
				if (_beforeFuncImage == _dataManagement.ReceivedImageSize)  //カメラ変更時は値の変更をキャンセル
				{
					// スムーズ動作が終了したポイントを値変更する
					InvokeCancellableTask(() =>
					{
						if (endPosition.X < 0 || _originalImageSize.Width < endPosition.X ||
							endPosition.Y < 0 || _originalImageSize.Height < endPosition.Y)
						{
							return;
						}

						// Each of the four areas keeps its own cut position. Any other frame
						// number saves nothing.
						switch (_frameNo)
						{
							case Common.FrameNo.areaA:
								_dataManagement.CutPosA = endPosition;
								break;
							case Common.FrameNo.areaB:
								_dataManagement.CutPosB = endPosition;
								break;
							case Common.FrameNo.areaC:
								_dataManagement.CutPosC = endPosition;
								break;
							case Common.FrameNo.areaD:
								_dataManagement.CutPosD = endPosition;
								break;
							default:
								break;
						}
					},
					_canceler.Token);
				}

				// _fishEyeAction runs once on the next fish-eye frame in
				// UpdateBmpToFisheyeControlEvent, and Redraw makes that frame arrive.
				if (this._fisheyeControl != null)
				{
					// 次レイアウトでポジションをBmpEventで適用させる
					this._fishEyeAction = new Action(() =>
					{
						SetCutPosOfFrameNoForFishEyeControl(_frameNo);
					});

					// 1回目の再描画に対して処理を入れる
					this.Redraw();
				}

				//Playのチャンネル２枚起動で処理止まる対応
				this._liveController.Resume();
			});

			return task;
		}

		/// <summary>
		/// 2重パノラマ回転スムーズ動作
		/// </summary>
		/// <param name="startAngle">開始角度</param>
		/// <param name="centerAngle">実行パラメータ</param>
		/// <param name="viewAngle">実行パラメータ</param>
		/// <param name="cuttingAngle"></param>
		/// <returns></returns>
		private Task SmoothWPanoramaDewarpTask(double startAngle, double centerAngle, double viewAngle, double cuttingAngle)
		{
			// Same easing scheme as SmoothPTZDewarpTask, but the value eased is the rotation angle
			// of the double panorama in radians.
			int dewarpTime = DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveTime;
			int dewarpFrame = DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveCount;

			var task = Task.Run(() =>
			{
				this._liveController.Suspend();

				PanTilt panTilt = new PanTilt();

				Size _beforeFuncImage = _dataManagement.ReceivedImageSize;	// 再描画により、受取サイズが変わるならイージングをキャンセル
				// Declared outside MoveFunc so the angle of the last step is the one stored after
				// the move.
				double posX = 0;
				panTilt.MoveFunc = (counter) =>
				{
					// 切り出し処理が左回転か右回転で計算を変更する
					if (_dataManagement.InstallationStyle == Common.InstallationStyle.Ceiling)
					{
						// Ceiling mounts ease toward cuttingAngle; other styles ease by startAngle
						// minus cuttingAngle, rotating the opposite way.
						posX = Common.EasingInOutQuart(counter, startAngle, cuttingAngle - startAngle, dewarpFrame);
					}
					else
					{
						posX = Common.EasingInOutQuart(counter, startAngle, startAngle - cuttingAngle, dewarpFrame);
					}

					//-1はおかしい動きになるので2πに補正する
					if (Common.IsGreaterThan(posX, 2 * Math.PI))
					{
						// The angle is wrapped once into 0..2π: 6.5 becomes about 0.217, and -0.3
						// becomes about 5.983. Common.IsGreaterThan decides the comparisons.
						posX -= (2 * Math.PI);
					}
					//0もおかしい動きになるので2πに補正する
					else if (Common.IsGreaterThan(0, posX))
					{
						posX += (2 * Math.PI);
					}

					lock (PanTilt.LockObject)
					{
						if (_beforeFuncImage == _dataManagement.ReceivedImageSize)
						{
							// Centre and view angles stay fixed from the click computation; only
							// the start angle changes on each step.
							_dewarp.SetParamDoublePanoramaPositionRad(posX, centerAngle, viewAngle);
						}
					}
					this.Redraw();
				};

				// イージング実行
				panTilt.StartMove(dewarpTime, dewarpFrame);

				if (_beforeFuncImage == _dataManagement.ReceivedImageSize)  //カメラ変更時は値の変更をキャンセル
				{
					// スムーズ動作が終了したポイントを値変更する
					InvokeCancellableTask(() =>
					{
						// The final eased angle is stored so UpdateSettings can restore the
						// rotation later.
						_dataManagement.StartAngleWPanorama = posX;
					},
					_canceler.Token);
				}

				//Playのチャンネル２枚起動で処理止まる対応
				this._liveController.Resume();
			});

			return task;
		}

		/// <summary>
		/// クリックポイント中央化スムーズ動作
		/// </summary>
		/// <param name="mouseClickPos"></param>
		/// <param name="eleZoomCtrl">実行対象</param>
		/// <returns>クリック中央化タスク</returns>
		private Task SmoothClickCenteringTask(Point mouseClickPos, EleZoomCtrl eleZoomCtrl)
		{
			int dewarpTime = DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveTime;
			int dewarpFrame = DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveCount;

			// イレギュラーズームの切り出し設定値を取得
			EleZoomCtrl tmpEleZoom = eleZoomCtrl.Clone() as EleZoomCtrl;
			// Works on a clone, so the start and end rectangles are computed without moving the
			// shown cutout.
			Rect startRct = tmpEleZoom.CutoutRectangle;

			// スムーズ終了座標を取得
			tmpEleZoom.SetCutoutPosition(mouseClickPos);
			// SetCutoutPosition on the clone turns the click into the end rectangle.
			Rect endRct = tmpEleZoom.CutoutRectangle;

			var task = Task.Run(() =>
			{
				this._liveController.Suspend();

				PanTilt panTilt = new PanTilt();

				// If the received size changes during the move, the remaining steps neither move
				// the cutout nor redraw.
				Size _beforeFuncImage = _dataManagement.ReceivedImageSize;	//再描画により、受取サイズが変わるならイージングをキャンセル
				panTilt.MoveFunc = (counter) =>
				{
					// Left and Top are eased independently between the start and end rectangles.
					double posX = Common.EasingInOutQuart(counter, startRct.Left, endRct.Left - startRct.Left, dewarpFrame);
					double posY = Common.EasingInOutQuart(counter, startRct.Top, endRct.Top - startRct.Top, dewarpFrame);
					if (_beforeFuncImage == _dataManagement.ReceivedImageSize)
					{
						lock (PanTilt.LockObject)
						{
							eleZoomCtrl.SetCutoutPositionOnSrcArea(new Point(posX, posY));
						}
						Redraw();
					}
				};

				// イージング実行
				panTilt.StartMove(dewarpTime, dewarpFrame);

				//Playのチャンネル２枚起動で処理止まる対応
				this._liveController.Resume();
			});

			return task;
		}

		#endregion スムーズ動作処理

		#region マウス処理

		/// <summary>
		/// 魚眼方式切替を呼び出す
		/// </summary>
		/// <param name="mode"></param>
		private void ChangeFishEyeDecodeModeFunc(Common.FishEyeDecodeMode mode)
		{
			if (_dataManagement.FishEyeDecodeMode != mode)
			{
				// Switching to another mode selects area A again. Re-selecting the current mode
				// keeps the frame.
				_frameNo = Common.FrameNo.areaA;
			}

			// Stores the mode first, so UpdateSettings, ChangeMouseFunc and ChangeFishEyeDisplay
			// all act on the new one.
			_dataManagement.FishEyeDecodeMode = mode;
			UpdateSettings();
			ChangeMouseFunc(_dataManagement.FishEyeDecodeMode);
			if (this._fisheyeControl != null)
			{
				ChangeFishEyeDisplay(_dataManagement.FishEyeDecodeMode);
			}
		}

		/// <summary>
		/// ライブビュー画面クランプ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The manager sees the press before capture is taken, and capture keeps later moves
			// and the release routed here even outside the image.
			_mouseControllerMng.MouseDown(e.GetPosition(_image));
			this.CaptureMouse();    //マウスキャプチャ
		}

		/// <summary>
		/// ライブビュー画面ホイールクリック
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void image_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// The wheel position relative to the image and the raw delta go to whichever wheel
			// function ChangeMouseFunc bound.
			_mouseControllerMng.MouseWheel(e.GetPosition(_image), e.Delta);
		}

		/// <summary>
		/// 魚眼_マウスホイールによる変倍
		/// </summary>
		/// <param name="mouseWheelPos"></param>
		/// <param name="delta"></param>
		private void MouseWheelFunc_FishEye(Point mouseWheelPos, int delta)
		{
			if (delta > 0)
			{
				// Only wheel-up does anything in FishEye mode. It is refused while another dewarp
				// task runs, when there is no connection, or before any frame size is known.
				if (IsDewarpTask() || !CheckNetworkConnection() || _dataManagement.ReceivedImageSize.IsEmpty)
				{
					return;
				}

				// Starts the seamless zoom-in out of full fisheye: the count and the one-area
				// ratio are reset, the mode becomes Crop1PTZ_A, and the first seamless step is
				// applied.
				this._dewarpTask = Task.Run(() =>
				{
					this._liveController.Suspend();

					lock (PanTilt.LockObject)
					{
						// The mode switch runs on the UI thread and rebinds the wheel to
						// PreviewMouseWheelFunc_1PTZ, so further wheel steps continue the seamless
						// zoom.
						InvokeCancellableTask(() =>
						{
							// シームレスズーム回数初期化
							this._dataManagement.FishEyeSeamLessCount = DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF;

							// 切り出したCrop画像への変倍率を初期化
							_dataManagement.Ratio1Ptz = DewarpPluginViewItemManager.Ratio1Ptz_DEF;

							// フレーム番号１の表示モードに変更
							this.ChangeFishEyeDecodeModeFunc(Common.FishEyeDecodeMode.Crop1PTZ_A);
						},
						this._canceler.Token);

						// SeamlessZoomFunc raises the just-reset count by one, which gives the
						// first intermediate step.
						this.SeamlessZoomFunc(mouseWheelPos, delta);
					}

					Redraw();

					// 更新通知を受けるまで待つ
					// 検索パネルを一定で表示しないと変倍動かず
					if (!Common.UpdateImageEndEvent.WaitOne(5000))
					{
						this._liveController.Resume();
						return;
					}

					if (this._fisheyeControl != null)
					{
						// 次レイアウトでポジションをBmpEventで適用させる
						this._fishEyeAction = new Action(() =>
						{
							SetCutPosOfFrameNoForFishEyeControl(_frameNo);
						});

						// 1回目の再描画に対して処理を入れる
						this.Redraw();
					}

					this._liveController.Resume();
				});
			}
		}

		/// <summary>
		/// シームレスズーム処理
		/// </summary>
		/// <param name="mouseWheelPos"></param>
		/// <param name="delta"></param>
		private void SeamlessZoomFunc(Point mouseWheelPos, int delta)
		{
			// シームレスズーム回数を一時変数に代入
			int seamLessCount = this._dataManagement.FishEyeSeamLessCount;
			// 倍率倍率が±する回数を算出する
			seamLessCount += (delta > 0) ? 1 : -1;

			// シームレスズーム回数を設定
			InvokeCancellableTask(() =>
			{
				// The count is written back synchronously on the UI thread, so callers can read
				// the new value from the store right after this returns.
				this._dataManagement.FishEyeSeamLessCount = seamLessCount;
			},
			this._canceler.Token);

			// シームレスズームが0以下ならNot表示モードに切り替え、設定値回数に達したら1PTZモードに切り替え
			if (seamLessCount > 0 && seamLessCount < DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep)
			{
				// 変倍率（％換算）
				double zoomRatio = Common.EasingInOutQuart(
		seamLessCount,
		(double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomRatio,
		1 - (double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomRatio,
		DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep);

				// 焦点距離補正係数を求める
				double focalLengthCoefficient = Common.EasingInOutQuart(
						seamLessCount,
						(double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelFocalLength,
						Dewarp.Dewarp.FOCAL_LENGTH_COEFFICIENT - (double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelFocalLength,
						DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep);

				// Only counts strictly between 0 and WheelZoomStep set zoom and focal length. With
				// WheelZoomStep 10 and count 3, both values are eased at step 3 of 10, from
				// WheelZoomRatio toward 1 and from WheelFocalLength toward
				// FOCAL_LENGTH_COEFFICIENT. Counts at either end change nothing here;
				// PreviewMouseWheelFunc_1PTZ handles those.
				_dewarp.FocalLengthCoefficient = focalLengthCoefficient;

				Zoom.SetZoomRatioToImageCorrection(_dewarp, _frameNo, zoomRatio);
			}
		}

		/// <summary>
		/// ワイド1PTZ_クリック時コールバック
		/// </summary>
		/// <param name="mouseClickPos">クリック位置</param>
		private void MouseClick_1PTZ(Point mouseClickPos)
		{
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			//mouseClickPos[ImageControl座標系] -> changePos[補正後の画像座標系]
			Point changePos = Common.ConvertSpace(this._image.ActualWidth, this._image.ActualHeight, this._cuttingImageSize.Width, this._cuttingImageSize.Height, mouseClickPos);

			// The click is first converted from image-control coordinates into cut-image pixels
			// through _cuttingImageSize, then resolved to a start and centre position.
			Point startPosition;
			Point centerPosition;

			// COM Objectで表示位置の取得に失敗したら止める
			bool retPTZ = true;

			// Locks the same object as Convert so the pan/tilt query does not run during a frame's
			// correction.
			lock (_lockObject)
			{
				retPTZ = PanTilt.GetPTZParam(changePos, _dewarp, (uint)_frameNo, out startPosition, out centerPosition);
			}

			// A move starts only when the query succeeded; otherwise the click does nothing.
			if (retPTZ)
			{
				this._dewarpTask = SmoothPTZDewarpTask(startPosition, centerPosition);
			}
		}

		/// <summary>
		/// 表示開始前にシームレスズームのマウスホイールを変更する
		/// </summary>
		/// <param name="mouseWheelPos"></param>
		/// <param name="delta"></param>
		private void PreviewMouseWheelFunc_1PTZ(Point mouseWheelPos, int delta)
		{
			if (IsDewarpTask() || !CheckNetworkConnection() || _dataManagement.ReceivedImageSize.IsEmpty)
			{
				return;
			}

			//規定値
			if (_dataManagement.FishEyeSeamLessCount == DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF
				   && GetZoomRatio() == 1 && delta < 0)
			{
				// At the default count with a ratio of exactly 1, a wheel-down sets the count to
				// WheelZoomStep. The seamless path then takes it one step back toward fisheye.
				_dataManagement.FishEyeSeamLessCount = DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep;
			}

			// A count above the default means the seamless phase is active. Otherwise the wheel
			// zooms normally through MouseWheelFunc_1PTZ.
			if (_dataManagement.FishEyeSeamLessCount > DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF)
			{
				this._dewarpTask = Task.Run(() =>
				 {
					 this._liveController.Suspend();

					 lock (PanTilt.LockObject)
					 {
						 // Runs under PanTilt.LockObject so no other task changes dewarp
						 // parameters while a step is applied.
						 SeamlessZoomFunc(mouseWheelPos, delta);

						 // シームレスズーム回数が規定値より上下した場合にモードを規定値（１PTZはデフォルト値が１）に初期化
						 // モードも自動的に戻すようにする
						 if (_dataManagement.FishEyeSeamLessCount <= 0 ||
							 _dataManagement.FishEyeSeamLessCount >= DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep)
						 {
							 // When the count leaves the range, the mode flips and the count goes
							 // back to its default. With WheelZoomStep 10, wheel-down from count 1
							 // gives 0 and switches to FishEye; wheel-up from 9 gives 10 and stays
							 // in Crop1PTZ_A with normal zoom.
							 InvokeCancellableTask(
							 () =>
							 {
								 Common.FishEyeDecodeMode updateMode =
										_dataManagement.FishEyeSeamLessCount <= 0 ? Common.FishEyeDecodeMode.FishEye : Common.FishEyeDecodeMode.Crop1PTZ_A;

								_dataManagement.FishEyeSeamLessCount = DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF;
								 ChangeFishEyeDecodeModeFunc(updateMode);
							 },
							 _canceler.Token);
						 }
					 }

					 Redraw();

					 // 更新通知を受けるまで待つ
					 // 検索パネルを一定で表示しないと変倍動かず
					 if (!Common.UpdateImageEndEvent.WaitOne(5000))
					 {
						 this._liveController.Resume();
						 return;
					 }

					 if (this._fisheyeControl != null)
					 {
						 // 次レイアウトでポジションをBmpEventで適用させる
						 this._fishEyeAction = new Action(() =>
						 {
							 SetCutPosOfFrameNoForFishEyeControl(_frameNo);
						 });

						 // 1回目の再描画に対して処理を入れる
						 this.Redraw();
					 }

					 this._liveController.Resume();
				 });
			}
			else
			{
				// Normal one-area zoom after the seamless phase has ended.
				MouseWheelFunc_1PTZ(mouseWheelPos, delta);
			}
		}

		/// <summary>
		/// ワイド1PTZ変倍_機能
		/// </summary>
		/// <param name="mouseWheelPos">ホイールコールバック方向</param>
		/// <param name="delta"></param>
		private void MouseWheelFunc_1PTZ(Point mouseWheelPos, int delta)
		{
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			// Runs as the dewarp task, so further wheel steps are dropped until this one ends.
			// Unlike the other tasks, it does not suspend the live controller.
			this._dewarpTask = Task.Run(() =>
			{
				//1PTZ処理の場合の処理
				double zoomRatio = this.GetZoomRatio();

				// Zoom.CalculationZoomRatio turns the wheel delta and WheelZoomCoeff into the next
				// ratio from the current mode's stored ratio.
				zoomRatio = Zoom.CalculationZoomRatio(delta, zoomRatio, (double)DewarpPluginDefinition.OptionSettingInstance.Dewarp.WheelZoomCoeff);

				Zoom.SetZoomRatioToImageCorrection(_dewarp, _frameNo, zoomRatio);
				Redraw();

				InvokeCancellableTask(() =>
				{
					SetZoomRatio(zoomRatio);
				},
				this._canceler.Token);
			});
		}

		/// <summary>
		/// 変倍率取得
		/// </summary>
		/// <returns>変倍率</returns>
		private double GetZoomRatio()
		{
			// Defaults to 1 for modes with no stored ratio, such as FishEye or Crop6PTZ. In
			// Crop4PTZ the selected frame chooses among the four ratios.
			double zoomRatio = 1;
			// ストリーミングの出力先により変倍率を変更する
			switch (this._dataManagement.FishEyeDecodeMode)
			{
				case Common.FishEyeDecodeMode.Crop1PTZ_A:
					zoomRatio = _dataManagement.Ratio1Ptz;
					break;
				case Common.FishEyeDecodeMode.Crop4PTZ:
					switch (this._frameNo)
					{
						case Common.FrameNo.areaA:
							zoomRatio = _dataManagement.Ratio4PtzA;
							break;
						case Common.FrameNo.areaB:
							zoomRatio = _dataManagement.Ratio4PtzB;
							break;
						case Common.FrameNo.areaC:
							zoomRatio = _dataManagement.Ratio4PtzC;
							break;
						case Common.FrameNo.areaD:
							zoomRatio = _dataManagement.Ratio4PtzD;
							break;
						default:
							break;
					}
					break;
				case Common.FishEyeDecodeMode.Panorama:
					zoomRatio = _dataManagement.RatioPanorama;
					break;
				case Common.FishEyeDecodeMode.WPanorama:
					zoomRatio = _dataManagement.RatioWPanorama;
					break;
				case Common.FishEyeDecodeMode.Crop6PTZ:
					// 未実装の為スルー
					break;
				default:
					break;
			}
			return zoomRatio;
		}

		/// <summary>
		/// 変更した変倍率を保存する
		/// </summary>
		private void SetZoomRatio(double zoomRatio)
		{
			// Mirrors GetZoomRatio, so a ratio read and written for the same mode and frame goes
			// back to the same property. Other modes drop the value.
			switch (this._dataManagement.FishEyeDecodeMode)
			{
				case Common.FishEyeDecodeMode.Crop1PTZ_A:
					_dataManagement.Ratio1Ptz = zoomRatio;
					break;
				case Common.FishEyeDecodeMode.Crop4PTZ:
					switch (this._frameNo)
					{
						case Common.FrameNo.areaA:
							_dataManagement.Ratio4PtzA = zoomRatio;
							break;
						case Common.FrameNo.areaB:
							_dataManagement.Ratio4PtzB = zoomRatio;
							break;
						case Common.FrameNo.areaC:
							_dataManagement.Ratio4PtzC = zoomRatio;
							break;
						case Common.FrameNo.areaD:
							_dataManagement.Ratio4PtzD = zoomRatio;
							break;
						default:
							break;
					}
					break;
				case Common.FishEyeDecodeMode.Panorama:
					_dataManagement.RatioPanorama = zoomRatio;
					break;
				case Common.FishEyeDecodeMode.WPanorama:
					_dataManagement.RatioWPanorama = zoomRatio;
					break;
				case Common.FishEyeDecodeMode.Crop6PTZ:
					// 未実装の為スルー
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// ワイド1PTZ_ドラッグ前ファンクション
		/// </summary>
		/// <param name="mousePosition">マウスダウン位置</param>
		private void PreMouseDragFunc_1PTZ(Point mousePosition)
		{
			// Drag base: the press position and the received size. Later drag steps stop as soon
			// as the received size differs from this snapshot.
			basisPosition = mousePosition;
			beforeFuncImage = _dataManagement.ReceivedImageSize;

			double cameraPanAngle, cameraTiltAngle, cameraRollAngle;
			// The frame's current pan, tilt and roll are the angles that every drag step starts
			// from.
			if (!this._dewarp.GetParamCropPitching((uint)_frameNo, out cameraPanAngle, out cameraTiltAngle, out cameraRollAngle))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.basisPosAngle = new Tuple<double, double, double>(cameraPanAngle, cameraTiltAngle, cameraRollAngle);

			double changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle;
			bool MidLeftRet, MidRightRet, TopMidRet, BottomMidRet;

			// Samples angles at the four edge midpoints of the cut image: mid-left (0,H/2),
			// mid-right (W-1,H/2), top (W/2,0) and bottom (W/2,H-1). For 1920×1080 these are
			// (0,540), (1919,540), (960,0) and (960,1079). Any failure ends the drag and releases
			// capture.
			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out MidLeftRet,
						  0, _cuttingImageSize.Height / 2, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.midLeftAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);

			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out MidRightRet,
						  _cuttingImageSize.Width - 1, _cuttingImageSize.Height / 2, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.midRightAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);

			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out TopMidRet,
						   _cuttingImageSize.Width / 2, 0, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.topMidAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);

			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out BottomMidRet,
						   _cuttingImageSize.Width / 2, _cuttingImageSize.Height - 1, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.bottomMidAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);
		}

		/// <summary>
		/// ワイド1PTZ_ドラッグ移動中_機能
		/// </summary>
		/// <param name="mouseMovePos">マウス移動先位置</param>
		private void MouseDragFunc_1PTZ(Point mouseMovePos)
		{
			// A resolution or camera change during the drag ends it, because the stored base
			// angles no longer match the image.
			if (beforeFuncImage != _dataManagement.ReceivedImageSize)  //解像度変更時
			{
				this._mouseControllerMng.TerminateDragMove();
				//ドラッグ終了時にマウスのキャプチャを外します
				//実行しないと、ドラッグ動作がしつこく残るバグ
				this.ReleaseMouseCapture();
				return;
			}

			if (!CheckNetworkConnection())   //ストリーミング中止は戻る
			{
				this._mouseControllerMng.TerminateDragMove();
				//ドラッグ終了時のイベントトリガをセットする
				this.ReleaseMouseCapture();
				return;
			}

			// While the previous step's task runs, this move event is dropped. The next one still
			// measures from the original press, so no distance is lost.
			if (IsDewarpTask())
			{
				// 他処理が終了していない、アイテムが破棄されている場合は、何もしない
				return;
			}

			// The offset is measured from the press point, not the last move, so each step's
			// angles come from the fixed base angles.
			Point onMovePoint = new Point(mouseMovePos.X - this.basisPosition.X, mouseMovePos.Y - this.basisPosition.Y);

			//マウスの動いた距離をモニターから算出 imageControl[プレビュー] -> moveDistance[レンダリングイメージ距離]
			Point moveDistance = Common.ConvertSpace(this._image.ActualWidth, this._image.ActualHeight, this._cuttingImageSize.Width, this._cuttingImageSize.Height, onMovePoint);

			// Offsets under one cut-image pixel on both axes count as a click and change nothing.
			if ((int)moveDistance.X == 0 && (int)moveDistance.Y == 0)
			{
				//マウスクリック
				return;
			}

			//マウスを動かした分のPan,Tilt,Rollの角度+クリックポジションを算出
			Tuple<double, double, double> nextAngle = PanTilt.GetRollAngleFromMovement(
					this.topMidAngle, this.bottomMidAngle, this.midLeftAngle, this.midRightAngle, this.basisPosAngle,
					moveDistance, this._dataManagement.InstallationStyle,
					new Size(this._cuttingImageSize.Width, this._cuttingImageSize.Height));
			// The angles are computed on the UI thread; applying them, redrawing and saving run in
			// the background as the dewarp task.
			this._dewarpTask = Task.Run(() =>
			{
				this._liveController.Suspend();

				lock (PanTilt.LockObject)
				{
					this._dewarp.SetParamCropPitching((uint)_frameNo, nextAngle.Item1, nextAngle.Item2, nextAngle.Item3);
				}

				// The live controller is resumed before the wait below, so the redrawn frame can
				// arrive and set UpdateImageEndEvent.
				Redraw();
				this._liveController.Resume();

				// 更新通知を受けるまで待つ
				// 検索パネルを一定で表示しないと変倍動かず
				if (!Common.UpdateImageEndEvent.WaitOne(5000))
				{
					return;
				}

				if (this._fisheyeControl != null)
				{
					// 次レイアウトでポジションをBmpEventで適用させる
					this._fishEyeAction = new Action(() =>
					{
						SetCutPosOfFrameNoForFishEyeControl(_frameNo);
					});
					this.Redraw();
				}

				// サーバーからcutposA,B,C,Dが更新されたら、updatePosを直接放り込むと、動作がおかしくなるので、
				// サーバーからのcutposA取得関数を挟む
				lock (PanTilt.LockObject)
				{
					bool getRet;
					// The position is read back from Dewarp rather than derived from the angles,
					// so the stored value matches what Dewarp applied.
					var updatePos = this._dewarp.GetParamCroppingPosition((uint)_frameNo, out getRet);
					// Positions outside the original image are not stored.
					if (updatePos.X < 0 || this._originalImageSize.Width < updatePos.X ||
						updatePos.Y < 0 || this._originalImageSize.Height < updatePos.Y)
					{
						return;
					}
					if (getRet)
					{
						if (beforeFuncImage == _dataManagement.ReceivedImageSize) //カメラ変更時は値の変更をキャンセル
						{
							InvokeCancellableTask(() =>
							{
								// One-area mode always stores the position in CutPosA.
								this._dataManagement.CutPosA = updatePos;

							},
							this._canceler.Token);
						}
					}
				}
			});
		}

		/// <summary>
		/// 疑似４面_クリック時のフレーム変更_機能
		/// </summary>
		/// <param name="mouseClickPos">クリック位置</param>
		private void MouseClick_4PTZ(Point mouseClickPos)
		{
			// Refused while a dewarp task runs or when the active session reports no connection.
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			//Viewitem表示10分割*10分割で考えた時、
			//どの分割領域に対してクリックしたかを判定してcount値を計算(１が左上，４が右下)
			Common.FrameNo basisFrameNo = Common.GetFrameNo(mouseClickPos, (int)_image.ActualWidth, (int)_image.ActualHeight);

			// 基準フレーム番号の更新を行なっていなかったら、基準フレーム番号を更新する
			// 基準フレーム枠の再描画
			if (basisFrameNo != this._frameNo)
			{
				// A click in another quadrant only selects it, highlights it in the fish-eye
				// window and redraws the selection frame. A click in the selected quadrant is
				// converted by PanTilt.ConvertCrop4Position into that area's image coordinates and
				// handled like a one-area click.
				this._frameNo = basisFrameNo;

				// 魚眼にフレームが選択されたことを通知する
				if (this._fisheyeControl != null)
				{
					this._fisheyeControl.ChangeColorOfFrameNo(this._frameNo);
				}
				Redraw();
				return;
			}

			//mouseClickPos[ImageControl座標系] -> convertPos[レンダリングイメージ座標系]
			var convertPos = PanTilt.ConvertCrop4Position(
					_frameNo, _image.ActualWidth, _image.ActualHeight, mouseClickPos);

			// 上記画像座標系からワイド1PTZのクリック処理実行
			MouseClick_1PTZ(convertPos);
		}

		/// <summary>
		/// 疑似４面_マウスホイールによる変倍_機能
		/// </summary>
		/// <param name="mouseWheelPos"></param>
		/// <param name="delta"></param>
		private void MouseWheelFunc_4PTZ(Point mouseWheelPos, int delta)
		{
			// 基準フレームエリア外なら戻る
			if (Common.GetFrameNo(mouseWheelPos, (int)_image.ActualWidth, (int)_image.ActualHeight) != this._frameNo)
			{
				// Wheel steps outside the selected quadrant are ignored. Inside it,
				// MouseWheelFunc_1PTZ zooms the selected frame through GetZoomRatio and
				// SetZoomRatio.
				return;
			}
			MouseWheelFunc_1PTZ(mouseWheelPos, delta);
		}

		/// <summary>
		/// 疑似４面_ドラッグ前ファンクション_機能
		/// </summary>
		/// <param name="mousePosition">マウスダウン位置</param>
		private void PreMouseDragFunc_4PTZ(Point mousePosition)
		{
			basisPosition = mousePosition;
			beforeFuncImage = _dataManagement.ReceivedImageSize;

			// A drag can only start inside the selected quadrant; a press elsewhere ends the drag
			// at once.
			Common.FrameNo frameNo = Common.GetFrameNo(mousePosition, (int)_image.ActualWidth, (int)_image.ActualHeight);
			// フレーム内じゃなかったら処理をしない
			if (frameNo != this._frameNo)
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			double cameraPanAngle, cameraTiltAngle, cameraRollAngle;
			if (!this._dewarp.GetParamCropPitching((uint)frameNo, out cameraPanAngle, out cameraTiltAngle, out cameraRollAngle))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.basisPosAngle = new Tuple<double, double, double>(cameraPanAngle, cameraTiltAngle, cameraRollAngle);

			double changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle;
			bool MidLeftRet, MidRightRet, TopMidRet, BottomMidRet;

			// Same sampling as the one-area drag, but on a quarter-size area: (0,H/4),
			// (W/2-1,H/4), (W/4,0) and (W/4,H/2-1). For 1920×1080 these are (0,270), (959,270),
			// (480,0) and (480,539).
			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out MidLeftRet,
						  0, this._cuttingImageSize.Height / 4, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.midLeftAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);

			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out MidRightRet,
						  this._cuttingImageSize.Width / 2 - 1, this._cuttingImageSize.Height / 4, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.midRightAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);

			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out TopMidRet,
						   this._cuttingImageSize.Width / 4, 0, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.topMidAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);

			if (!this._dewarp.GetRollAngleFromCropImgPos((uint)_frameNo, out changeCameraPanAngle, out changeCameraTiltAngle, out changeCameraRollAngle, out BottomMidRet,
						   this._cuttingImageSize.Width / 4, this._cuttingImageSize.Height / 2 - 1, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CropAdjust))
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}
			this.bottomMidAngle = new Tuple<double, double, double>(changeCameraPanAngle, changeCameraTiltAngle, changeCameraRollAngle);
		}

		/// <summary>
		/// 疑似４面_ドラッグ移動中_機能
		/// </summary>
		/// <param name="mouseMovePos">マウス移動先位置</param>
		private void MouseDragFunc_4PTZ(Point mouseMovePos)
		{
			// Clears outsider as well, so a later drag does not start by re-basing.
			if (beforeFuncImage != _dataManagement.ReceivedImageSize)  //解像度変更時
			{
				this._mouseControllerMng.TerminateDragMove();
				this.outsider = false;
				//ドラッグ終了時にマウスのキャプチャを外します
				//実行しないと、ドラッグ動作がしつこく残るバグ
				this.ReleaseMouseCapture();
				return;
			}

			if (!CheckNetworkConnection())   //ストリーミング中止は戻る
			{
				this._mouseControllerMng.TerminateDragMove();
				this.outsider = false;
				//ドラッグ終了時のイベントトリガをセットする
				this.ReleaseMouseCapture();
				return;
			}

			if (IsDewarpTask())
			{
				// 他処理が終了していない、アイテムが破棄されている場合は、何もしない
				return;
			}

			//Viewitem表示10分割*10分割で考えた時、
			//どの分割領域に対してクリックしたかを判定してcount値を計算(１が左上，４が右下)
			Common.FrameNo frameNo = Common.GetFrameNo(mouseMovePos, (int)_image.ActualWidth, (int)_image.ActualHeight);
			// Leaving the selected quadrant pauses the drag instead of ending it.
			if (this._frameNo != frameNo)
			{
				outsider = true;
				return;
			}
			// On re-entry the pre-drag function runs again at the current point, which re-bases
			// the press position and angles so the view does not jump.
			if (this.outsider == true)
			{
				this._mouseControllerMng.PreMouseDragFunc?.Invoke(mouseMovePos);
				this.outsider = false;
			}
			// The offset is again measured from the press point, which the re-entry above may just
			// have moved.
			Point onMovePoint = new Point(mouseMovePos.X - this.basisPosition.X, mouseMovePos.Y - this.basisPosition.Y);

			//マウスの動いた距離をモニターから算出 imageControl[プレビュー] -> moveDistance[レンダリングイメージ距離]
			Point moveDistance = Common.ConvertSpace(this._image.ActualWidth, this._image.ActualHeight, this._cuttingImageSize.Width / 2, this._cuttingImageSize.Height / 2, onMovePoint);

			// Conversion uses half the cut size because one quadrant fills a quarter of the image.
			if ((int)moveDistance.X == 0 && (int)moveDistance.Y == 0)
			{
				//マウスクリック
				return;
			}

			//マウスを動かした分のPan,Tilt,Rollの角度+クリックポジションを算出
			Tuple<double, double, double> nextAngle = PanTilt.GetRollAngleFromMovement(
					this.topMidAngle, this.bottomMidAngle, this.midLeftAngle, this.midRightAngle, this.basisPosAngle,
					moveDistance, this._dataManagement.InstallationStyle,
					new Size(this._cuttingImageSize.Width / 2, this._cuttingImageSize.Height / 2));
			this._dewarpTask = Task.Run(() =>
			{
				this._liveController.Suspend();

				lock (PanTilt.LockObject)
				{
					this._dewarp.SetParamCropPitching((uint)_frameNo, nextAngle.Item1, nextAngle.Item2, nextAngle.Item3);
				}

				Redraw();
				this._liveController.Resume();

				// 更新通知を受けるまで待つ
				// 検索パネルを一定で表示しないと変倍動かず
				if (!Common.UpdateImageEndEvent.WaitOne(5000))
				{
					return;
				}


				if (this._fisheyeControl != null)
				{
					// 次レイアウトでポジションをBmpEventで適用させる
					this._fishEyeAction = new Action(() =>
					{
						SetCutPosOfFrameNoForFishEyeControl(_frameNo);
					});
					this.Redraw();
				}

				// サーバーからcutposA,B,C,Dが更新されたら、updatePosを直接放り込むと、動作がおかしくなるので、
				// サーバーからのcutposA取得関数を挟む
				lock (PanTilt.LockObject)
				{
					bool getRet;
					var updatePos = this._dewarp.GetParamCroppingPosition((uint)_frameNo, out getRet);
					if (updatePos.X < 0 || this._originalImageSize.Width < updatePos.X ||
						updatePos.Y < 0 || this._originalImageSize.Height < updatePos.Y)
					{
						return;
					}
					if (getRet)
					{
						if (beforeFuncImage == _dataManagement.ReceivedImageSize) //カメラ変更時は値の変更をキャンセル
						{
							InvokeCancellableTask(() =>
							{
								// Unlike the one-area drag, the read-back position is stored in
								// the cut position of the selected frame.
								switch (this._frameNo)
								{
									case Common.FrameNo.areaA:
										_dataManagement.CutPosA = updatePos;
										break;
									case Common.FrameNo.areaB:
										_dataManagement.CutPosB = updatePos;
										break;
									case Common.FrameNo.areaC:
										_dataManagement.CutPosC = updatePos;
										break;
									case Common.FrameNo.areaD:
										_dataManagement.CutPosD = updatePos;
										break;
									default:
										break;
								}
							},
							this._canceler.Token);
						}
					}
				}
			});
		}

		/// <summary>
		/// パノラマ変換_クリック時
		/// </summary>
		/// <param name="mouseClickPos">クリック位置</param>
		private void MouseClick_Panorama(Point mouseClickPos)
		{
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			// Unzoomed panorama clicks do nothing. Zoomed ones move the cutout smoothly to centre
			// the click.
			if (Zoom.IsZoomValue(_dataManagement.RatioPanorama))
			{
				this._dewarpTask = SmoothClickCenteringTask(mouseClickPos, _eleZoomCtrlPanorama);
			}
		}

		/// <summary>
		/// パノラマ変換_マウスホイールによる変倍
		/// </summary>
		/// <param name="mouseWheelPos"></param>
		/// <param name="delta"></param>
		private void MouseWheelFunc_Panorama(Point mouseWheelPos, int delta)
		{
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			// The new ratio is stored and passed to the panorama zoom controller. Redraw brings
			// the frame that UpdateBmpEvent crops with it.
			_dataManagement.RatioPanorama = Zoom.CalculationZoomRatio(delta, _dataManagement.RatioPanorama, (double)DewarpPluginDefinition.OptionSettingInstance.Dewarp.WheelZoomCoeff);
			_eleZoomCtrlPanorama.SetZoom(_dataManagement.RatioPanorama);

			Redraw();
		}

		/// <summary>
		/// ２重パノラマ表示_クリック時
		/// </summary>
		/// <param name="mouseClickPos">クリック位置</param>
		private void MouseClick_WPanorama(Point mouseClickPos)
		{
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			// ２重パノラマからパノラマ表示はパン操作が優先
			if (!Zoom.IsZoomValue(_dataManagement.RatioWPanorama))
			{
				// Unzoomed clicks rotate the double panorama. Zoomed clicks move the cutout
				// instead.
				double startAngle = 0;
				double centerAngle = 0;
				double viewAngle = 0;
				double cuttingAngle = 0;

				// The click X relative to the image width gives the angles, with cuttingAngle as
				// the target for the smooth rotation.
				PanTilt.GetDoublePanoramaParam(this._image.ActualWidth, mouseClickPos,
						this._dewarp, out startAngle, out centerAngle, out viewAngle, out cuttingAngle);
				// 切り出し軸（回転しない軸で具体的には水平線状の位置）にスムーズを合わせる
				this._dewarpTask = this.SmoothWPanoramaDewarpTask(startAngle, centerAngle, viewAngle, cuttingAngle);
			}
			else
			{
				// Same centring task as the plain panorama, using the double-panorama zoom
				// controller.
				this._dewarpTask = SmoothClickCenteringTask(mouseClickPos, _eleZoomCtrlWPanorama);
			}
		}

		/// <summary>
		/// ２重パノラマ表示_変倍率_機能
		/// </summary>
		/// <param name="mouseWheelPos"></param>
		/// <param name="delta"></param>
		private void MouseWheelFunc_WPanorama(Point mouseWheelPos, int delta)
		{
			if (IsDewarpTask() || !CheckNetworkConnection())
			{
				return;
			}

			// Same as the panorama wheel, applied to the double-panorama ratio and its controller.
			_dataManagement.RatioWPanorama = Zoom.CalculationZoomRatio(delta, _dataManagement.RatioWPanorama, (double)DewarpPluginDefinition.OptionSettingInstance.Dewarp.WheelZoomCoeff);
			_eleZoomCtrlWPanorama.SetZoom(_dataManagement.RatioWPanorama);
			Redraw();
		}

		/// <summary>
		/// ２重パノラマ表示_ドラッグ前ファンクション
		/// </summary>
		/// <param name="mousePosition"></param>
		private void PreMouseDragFunc_WPanorama(Point mousePosition)
		{
			basisPosition = mousePosition;
			beforeFuncImage = _dataManagement.ReceivedImageSize;

			// Angles at the image centre give basisCuttingAngle, the rotation that all drag steps
			// are measured from.
			Point mouseCenterDrag = new Point(_cuttingImageSize.Width / 2, _cuttingImageSize.Height / 2);

			double startAngle = 0;
			double centerAngle = 0;
			double viewAngle = 0;
			PanTilt.GetDoublePanoramaParam(this._cuttingImageSize.Width, mouseCenterDrag,
					this._dewarp, out startAngle, out centerAngle, out viewAngle, out basisCuttingAngle);

			// The zoom cutout at press time is kept as the base for zoomed drags.
			basisCutoutRectangle = _eleZoomCtrlWPanorama.CutoutRectangle;
		}

		/// <summary>
		/// ２重パノラマ表示_ドラッグ移動中
		/// </summary>
		/// <param name="mouseMovePos"></param>
		private void MouseDragFunc_WPanorama(Point mouseMovePos)
		{
			if (beforeFuncImage != _dataManagement.ReceivedImageSize)  // 解像度変更時
			{
				this._mouseControllerMng.TerminateDragMove();
				//ドラッグ終了時にマウスのキャプチャを外します
				//実行しないと、ドラッグ動作がしつこく残るバグ
				this.ReleaseMouseCapture();
				return;
			}

			if (!CheckNetworkConnection())		//ストリーミング中止は戻る
			{
				this._mouseControllerMng.TerminateDragMove();
				this.ReleaseMouseCapture();
				return;
			}

			if (IsDewarpTask())
			{
				// 他処理が終了していない、アイテムが破棄されている場合は、何もしない
				return;
			}

			Point onMovePoint = new Point(mouseMovePos.X - this.basisPosition.X, mouseMovePos.Y - this.basisPosition.Y);

			// ２重パノラマからパノラマ表示はパン操作がドラッグ移動となる
			if (!Zoom.IsZoomValue(_dataManagement.RatioWPanorama))
			{
				//マウスの動いた距離をモニターから算出 imageControl[プレビュー] -> moveDistance[レンダリングイメージ距離]
				Point moveDistance = Common.ConvertSpace(this._image.ActualWidth, this._image.ActualHeight, this._cuttingImageSize.Width, this._cuttingImageSize.Height, onMovePoint);

				// Sub-pixel offsets are treated as a click and change nothing.
				if ((int)moveDistance.X == 0 && (int)moveDistance.Y == 0)
				{
					//マウスクリック
					return;
				}

				// The drag offset moves the sampled point away from the centre: for 1920×1080, a
				// drag of +100 X samples (860,540). The angles from that point give the rotation
				// for this drag step.
				Point point = new Point(_cuttingImageSize.Width / 2 - moveDistance.X, _cuttingImageSize.Height / 2 - moveDistance.Y);
				double startAngle = 0;
				double centerAngle = 0;
				double viewAngle = 0;
				double cuttingAngle = 0;

				PanTilt.GetDoublePanoramaParam(this._cuttingImageSize.Width, point,
						this._dewarp, out startAngle, out centerAngle, out viewAngle, out cuttingAngle);

				this._dewarpTask = Task.Run(() =>
				{
					this._liveController.Suspend();

					double posX;
					// 切り出し処理が左回転か右回転で計算を変更する
					if (_dataManagement.InstallationStyle == Common.InstallationStyle.Ceiling)
					{
						// Ceiling adds the angle difference to the base and other styles subtract
						// it, the same direction rule as the smooth rotation.
						posX = this.basisCuttingAngle + (cuttingAngle - startAngle);
					}
					else
					{
						posX = this.basisCuttingAngle - (cuttingAngle - startAngle);
					}

					//-1はおかしい動きになるので2πに補正する
					if (Common.IsGreaterThan(posX, 2 * Math.PI))
					{
						// Wraps once into 0..2π, as in SmoothWPanoramaDewarpTask.
						posX -= (2 * Math.PI);
					}
					//0もおかしい動きになるので2πに補正する
					else if (Common.IsGreaterThan(0, posX))
					{
						posX += (2 * Math.PI);
					}

					lock (PanTilt.LockObject)
					{
						// Only the start angle moves; centre and view come from the sampled point.
						_dewarp.SetParamDoublePanoramaPositionRad(posX, centerAngle, viewAngle);
					}
					this.Redraw();
					this._liveController.Resume();

					lock (PanTilt.LockObject)
					{
						// The new angle is saved only when the received size still matches the
						// press-time snapshot.
						if (beforeFuncImage == _dataManagement.ReceivedImageSize) //カメラ変更時は値の変更をキャンセル
						{
							InvokeCancellableTask(() =>
							{
								_dataManagement.StartAngleWPanorama = posX;
							},
							this._canceler.Token);
						}
					}
				});
			}
			else
			{   // パノラマからイレギュラーズームに変換でマウスクリック移動
				// In zoomed mode the offset is scaled to the base cutout size, so the content
				// moves with the pointer.
				Point convertDistance = Common.ConvertSpace(
						this._image.ActualWidth, this._image.ActualHeight,
						this.basisCutoutRectangle.Width, this.basisCutoutRectangle.Height,
						onMovePoint);

				if ((int)convertDistance.X == 0 && (int)convertDistance.Y == 0)
				{
					// マウスクリック
					return;
				}

				// A clone applies the new origin so the resulting rectangle is known before the
				// live controller is changed.
				EleZoomCtrl tmpEleZoom = _eleZoomCtrlWPanorama.Clone() as EleZoomCtrl;

				// スムーズを合わせる切り出し座標系を確定する
				tmpEleZoom.SetCutoutPositionOnSrcArea(
						new Point(this.basisCutoutRectangle.X - convertDistance.X, this.basisCutoutRectangle.Y - convertDistance.Y));
				// The drag moves content opposite to the origin, so the end rectangle starts at
				// the base origin minus the distance.
				Rect endRct = tmpEleZoom.CutoutRectangle;

				this._dewarpTask = Task.Run(() =>
				{
					this._liveController.Suspend();

					// Base plus (end minus base) is simply the end rectangle's Left; the next line
					// works the same way for Top, so the cutout jumps to the end position without
					// easing.
					double posX = this.basisCutoutRectangle.Left + (endRct.Left - this.basisCutoutRectangle.Left);
					double posY = this.basisCutoutRectangle.Top + (endRct.Top - this.basisCutoutRectangle.Top);

					lock (PanTilt.LockObject)
					{
						_eleZoomCtrlWPanorama.SetCutoutPositionOnSrcArea(new Point(posX, posY));
					}
					this.Redraw();
					this._liveController.Resume();
				});
			}
		}

		/// <summary>
		/// マウスの動作を変える
		/// </summary>
		/// <param name="mode"></param>
		private void ChangeMouseFunc(Common.FishEyeDecodeMode mode)
		{
			// Binds the mouse handlers for each decode mode. FishEye has only the wheel, Panorama
			// has click and wheel, and the crop and double-panorama modes have all four. Unlisted
			// modes such as Crop6PTZ get none.
			switch (mode)
			{
				case Common.FishEyeDecodeMode.FishEye:
					_mouseControllerMng.MouseClickFunc = null;
					_mouseControllerMng.MouseWheelFunc = MouseWheelFunc_FishEye;
					_mouseControllerMng.PreMouseDragFunc = null;
					_mouseControllerMng.MouseDragFunc = null;
					break;
				case Common.FishEyeDecodeMode.Crop1PTZ_A:
					_mouseControllerMng.MouseClickFunc = MouseClick_1PTZ;
					_mouseControllerMng.MouseWheelFunc = PreviewMouseWheelFunc_1PTZ;
					_mouseControllerMng.PreMouseDragFunc = PreMouseDragFunc_1PTZ;
					_mouseControllerMng.MouseDragFunc = MouseDragFunc_1PTZ;
					break;
				case Common.FishEyeDecodeMode.Crop4PTZ:
					_mouseControllerMng.MouseClickFunc = MouseClick_4PTZ;
					_mouseControllerMng.MouseWheelFunc = MouseWheelFunc_4PTZ;
					_mouseControllerMng.PreMouseDragFunc = PreMouseDragFunc_4PTZ;
					_mouseControllerMng.MouseDragFunc = MouseDragFunc_4PTZ;
					break;
				case Common.FishEyeDecodeMode.Panorama:
					_mouseControllerMng.MouseClickFunc = MouseClick_Panorama;
					_mouseControllerMng.MouseWheelFunc = MouseWheelFunc_Panorama;
					_mouseControllerMng.PreMouseDragFunc = null;
					_mouseControllerMng.MouseDragFunc = null;
					break;
				case Common.FishEyeDecodeMode.WPanorama:
					_mouseControllerMng.MouseClickFunc = MouseClick_WPanorama;
					_mouseControllerMng.MouseWheelFunc = MouseWheelFunc_WPanorama;
					_mouseControllerMng.PreMouseDragFunc = PreMouseDragFunc_WPanorama;
					_mouseControllerMng.MouseDragFunc = MouseDragFunc_WPanorama;
					break;
				default:
					_mouseControllerMng.MouseClickFunc = null;
					_mouseControllerMng.MouseWheelFunc = null;
					_mouseControllerMng.PreMouseDragFunc = null;
					_mouseControllerMng.MouseDragFunc = null;
					break;
			}
		}

		#endregion マウス処理

		#region Menu処理

		/// <summary>
		/// Dewarp処理中かのチェック
		/// </summary>
		/// <returns></returns>
		private bool IsDewarpTask()
		{
			// 処理中は戻る
			bool retVal = false;
			// A task that has completed, faulted or been cancelled no longer counts as running, so
			// the next operation can start.
			if (this._dewarpTask != null && !this._dewarpTask.IsCompleted)
			{
				retVal = true;
			}
			return retVal;
		}

		/// <summary>
		/// ストリーミング接続状態のチェック
		/// </summary>
		/// <returns></returns>
		private bool CheckNetworkConnection()
		{
			// Outside live and playback there is no session to check, so the result stays true.
			bool retVal = true;
			Guid workSpaceGuid = GetWorkSpaceGuid(base.WindowInformation.Mode);
			if (workSpaceGuid == ClientControl.LiveBuildInWorkSpaceId)
			{
				retVal = this._liveController.CheckNetworkConnection();
			}
			else if (workSpaceGuid == ClientControl.PlaybackBuildInWorkSpaceId)
			{
				retVal = this._playController.CheckNetworkConnection();
			}
			return retVal;
		}

		/// <summary>
		/// 魚眼方式切替メニュー
		/// </summary>
		private void ShowDewarpStyleMenu()
		{
			if (IsDewarpTask())
			{
				return;
			}

			// メニュー作成
			if (this._dewarpStyleMenu == null)
			{
				// The menu is built once and reused; each opening only refreshes the check marks
				// and enabled states.
				this._dewarpStyleMenu = CreateDewarpStyleMenu();
			}
			// Items are matched to the current mode by header text, which must equal the enum's
			// display string.
			foreach (var item in this._dewarpStyleMenu.Items.OfType<MenuItem>())
			{
				// チェックマークの入れ替え
				item.IsChecked = (string)item.Header == EnumEx.ToStringFromEnum(_dataManagement.FishEyeDecodeMode);

				// 初期化
				item.IsEnabled = true;
				// Ceiling and Desktop disable Panorama and Wall disables WPanorama. This mirrors
				// the installation menu, which blocks the opposite choice.
				if (this._dataManagement.InstallationStyle == Common.InstallationStyle.Ceiling ||
					this._dataManagement.InstallationStyle == Common.InstallationStyle.Desktop)
				{
					// チェックマークの入れ替えと切り出し方式ごとの画像設定が胃大きいので切り出し方式ごとの制御を入れておく
					item.IsEnabled = (string)item.Header != EnumEx.ToStringFromEnum(Common.FishEyeDecodeMode.Panorama);
				}
				else if (this._dataManagement.InstallationStyle == Common.InstallationStyle.Wall)
				{
					// チェックマークの入れ替えと切り出し方式ごとの画像設定が大きいので切り出し方式ごとの制御を入れておく
					item.IsEnabled = (string)item.Header != EnumEx.ToStringFromEnum(Common.FishEyeDecodeMode.WPanorama);
				}
			}

			// 魚眼切替手段の表示
			this._dewarpStyleMenu.IsOpen = true;
		}

		/// <summary>
		/// 設置方法表示メニュー
		/// </summary>
		private void ShowInstallationStyleMenu()
		{
			if (IsDewarpTask())
			{
				return;
			}

			// メニュー作成
			if (this._installationMenu == null)
			{
				// Built once, like the decode-mode menu.
				this._installationMenu = CreateInstallationStyleMenu();
			}
			foreach (var item in this._installationMenu.Items.OfType<MenuItem>())
			{
				// チェックマークの入れ替え
				item.IsChecked = (string)item.Header == EnumEx.ToStringFromEnum(_dataManagement.InstallationStyle);

				// Each item is re-enabled first, so a restriction from an earlier mode does not
				// stick.
				item.IsEnabled = true;
				// チェックマークの入れ替えと切り出し方式ごとの画像設定が大きいので切り出し方式ごとの制御を入れておく
				if (_dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Panorama)
				{
					// 壁付けにして、壁のパノラマ設定が無いので壁にはパノラマ付けしない
					if ((string)item.Header == EnumEx.ToStringFromEnum(Common.InstallationStyle.Ceiling) ||
						(string)item.Header == EnumEx.ToStringFromEnum(Common.InstallationStyle.Desktop))
					{
						item.IsEnabled = false;
					}
				}
				else if (_dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.WPanorama)
				{
					// In WPanorama mode only Wall is disabled; in Panorama mode Ceiling and
					// Desktop were disabled above.
					item.IsEnabled = (string)item.Header != EnumEx.ToStringFromEnum(Common.InstallationStyle.Wall);
				}
			}
			// 魚眼切替手段の表示
			this._installationMenu.IsOpen = true;
		}

		/// <summary>
		/// 魚眼切替手段の作成
		/// </summary>
		/// <returns></returns>
		private ContextMenu CreateDewarpStyleMenu()
		{
			// 魚眼切替を行うメニューを表示
			ContextMenu dewarpStyleMenu = new ContextMenu();
			// メニューの親を表示
			Action<object, Common.FishEyeDecodeMode> action = (sender, mode) =>
					{
						// メニューのチェックマークを切り替え
						foreach (var item in dewarpStyleMenu.Items)
						{
							// Unchecks every other item. The clicked item toggles its own check
							// because it is checkable.
							if (item != sender)
							{
								MenuItem menu = item as MenuItem;
								if (menu != null)
								{
									menu.IsChecked = false;
								}
							}
						}

						// 切り出し方式切り替え
						ChangeFishEyeDecodeModeFunc(mode);
						// The mode switch also updates settings and mouse bindings; the redraw
						// then shows the new mode.
						Redraw();
					};

			// 切り出し方式をMenuに追加
			foreach (var fishEyeDecodeMode in new List<Common.FishEyeDecodeMode>()
			{
				Common.FishEyeDecodeMode.FishEye,
				Common.FishEyeDecodeMode.Crop1PTZ_A,
				Common.FishEyeDecodeMode.Crop4PTZ,
				Common.FishEyeDecodeMode.Panorama,
				Common.FishEyeDecodeMode.WPanorama,
			})
			{
				// Five modes are offered; Crop6PTZ is not in the menu.
				MenuItem item = new MenuItem();
				item.Header = fishEyeDecodeMode.ToStringFromEnum();
				// A foreach variable is a fresh variable on each pass in current C#, so each click
				// handler keeps its own mode.
				item.Click += (sender, e) =>
				{
					action(sender, fishEyeDecodeMode);
				};
				item.IsCheckable = true;
				dewarpStyleMenu.Items.Add(item);
			}

			// Menu表示位置
			dewarpStyleMenu.PlacementTarget = this.contextTarget;
			// Opens above contextTarget, moved left by its own width.
			dewarpStyleMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
			dewarpStyleMenu.Width = Constants.TOOLBAR_MENU_SIZE;
			dewarpStyleMenu.HorizontalOffset = Constants.TOOLBAR_MENU_SIZE * -1;

			return dewarpStyleMenu;
		}

		/// <summary>
		/// 設置方法切り替えメニュー作成
		/// </summary>
		/// <returns></returns>
		private ContextMenu CreateInstallationStyleMenu()
		{
			// 魚眼切替を行うメニューを表示
			ContextMenu installationMenu = new ContextMenu();
			// メニューの親を表示
			Action<object, Common.InstallationStyle> action = (sender, mode) =>
			{
				// メニューのチェックマークを切り替え
				foreach (var item in installationMenu.Items)
				{
					if (item != sender)
					{
						MenuItem menu = item as MenuItem;
						if (menu != null)
						{
							menu.IsChecked = false;
						}
					}
				}

				// 方式切り替え
				_dataManagement.InstallationStyle = mode;
				// Only the stored style changes. Convert reads it on the next frame as the
				// installation style passed to SetCorrectionParam, and this redraw requests that
				// frame.
				Redraw();
			};

			// 設置方式をMenuに追加
			foreach (var installationType in new List<Common.InstallationStyle>()
			{
				Common.InstallationStyle.Ceiling,
				Common.InstallationStyle.Wall,
				Common.InstallationStyle.Desktop,
			})
			{
				MenuItem item = new MenuItem();
				item.Header = installationType.ToStringFromEnum();
				item.Click += (sender, e) =>
				{
					action(sender, installationType);
				};
				item.IsCheckable = true;
				installationMenu.Items.Add(item);
			}

			// Menu表示位置
			installationMenu.PlacementTarget = this.contextTarget;
			installationMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
			installationMenu.Width = Constants.TOOLBAR_MENU_SIZE;
			installationMenu.HorizontalOffset = Constants.TOOLBAR_MENU_SIZE * -1;

			return installationMenu;
		}

		#endregion Menu処理

		#region 魚眼コントローラー補助

		/// <summary>
		/// ユーザーの操作からCrop系イージングスムーズ動作_実動作_縮小画像のCrop設定関数
		/// </summary>
		private void UpdateEleZoomSettings()
		{
			// 画像受信サイズがセットされていたら更新処理を行なう
			if (this._dataManagement.ReceivedImageSize != Size.Empty)
			{
				// ViewItemのサイズと切り出し解像度を設定
				Size viewItemSize = new Size(this.viewAreaPanel.ActualWidth, this.viewAreaPanel.ActualHeight);
				// Nothing is done until a received frame size is stored. Both zoom controllers
				// then take the panel size and their mode's crop size before the stored zoom and
				// position.
				System.Drawing.Size receivedImageSize = new System.Drawing.Size((int)this._dataManagement.ReceivedImageSize.Width, (int)this._dataManagement.ReceivedImageSize.Height);
				{
					// ２重パノラマの切り出し座標系のSizeを取得する
					System.Drawing.Size cropSize = Common.GetCropSize(Common.FishEyeDecodeMode.WPanorama, receivedImageSize);
					// SetImageSizeを呼び出せるようにSize型に変換
					Size imageSize = new Size(cropSize.Width, cropSize.Height);

					// SetImageSize is called before SetZoom and the cutout position, so both are
					// interpreted for the current sizes.
					this._eleZoomCtrlWPanorama.SetImageSize(viewItemSize, imageSize);

					// 変倍率・切り出し位置を再設定する
					_eleZoomCtrlWPanorama.SetZoom(this._dataManagement.RatioWPanorama);
					_eleZoomCtrlWPanorama.SetCutoutPositionOnSrcArea(this._dataManagement.CutPosWPanorama);
				}
				{
					// パノラマの切り出し座標系のSizeを取得する
					System.Drawing.Size cropSize = Common.GetCropSize(Common.FishEyeDecodeMode.Panorama, receivedImageSize);
					// SetImageSizeを呼び出せるようにSize型に変換
					Size imageSize = new Size(cropSize.Width, cropSize.Height);

					this._eleZoomCtrlPanorama.SetImageSize(viewItemSize, imageSize);

					// 変倍率・切り出し位置を再設定する
					_eleZoomCtrlPanorama.SetZoom(this._dataManagement.RatioPanorama);
					_eleZoomCtrlPanorama.SetCutoutPositionOnSrcArea(this._dataManagement.CutPosPanorama);
				}
			}
		}

		/// <summary>
		/// 配列に沿ったDewarpPluginへのDewarp実行設定
		/// </summary>
		private void UpdateSettings()
		{
			//フレーム番号は通常0だが四分割やイレギュラーズームの動作を行う場合はこの変数をセットする
			//フレーム番号は非公開だがCropAreaE,F,G,Hは存在しているので1に設定する

			Common.FishEyeDecodeMode fishEyeDecodeMode = _dataManagement.FishEyeDecodeMode;

			// Pushes the stored values for the current decode mode into Dewarp. It runs after
			// init, camera pick, mode change and crop reset.
			switch (fishEyeDecodeMode)
			{
				case Common.FishEyeDecodeMode.Crop1PTZ_A:
					{
						// 1PTZ設定_変更値
						double zoomRatio = 0;
						double focalLengthCoefficient = 0;
						// At the default count the stored ratio and default focal length are used.
						// Otherwise both are eased from the count, as in SeamlessZoomFunc, so a
						// half-finished seamless zoom is restored.
						if (this._dataManagement.FishEyeSeamLessCount == DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF)
						{
							zoomRatio = _dataManagement.Ratio1Ptz;
							focalLengthCoefficient = Dewarp.Dewarp.FOCAL_LENGTH_COEFFICIENT;
						}
						else
						{
							zoomRatio = Common.EasingInOutQuart(
										       _dataManagement.FishEyeSeamLessCount,
										       (double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomRatio,
										       1 - (double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomRatio,
										       DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep);

							focalLengthCoefficient = Common.EasingInOutQuart(
									                         _dataManagement.FishEyeSeamLessCount,
									                         (double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelFocalLength,
									                         Dewarp.Dewarp.FOCAL_LENGTH_COEFFICIENT - (double)DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelFocalLength,
									                         DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep);

						}

						_dewarp.FocalLengthCoefficient = focalLengthCoefficient;
						this._dewarp.SetParamZoomRatio((uint)Common.FrameNo.areaA, (float)zoomRatio);
						// A stored position is applied only when both coordinates are
						// non-negative; otherwise Dewarp keeps its own position.
						if (this._dataManagement.CutPosA.X >= 0)
						{
							if (this._dataManagement.CutPosA.Y >= 0)
							{
								this._dewarp.SetParamCroppingPosition((uint)Common.FrameNo.areaA, this._dataManagement.CutPosA);
							}
						}
					}
					break;

				// 切り出し方式が疑似４面分割の場合_変倍
				case Common.FishEyeDecodeMode.Crop4PTZ:
					// All four ratios and positions are applied, not just the selected frame's.
					this._dewarp.SetParamZoomRatio((uint)Common.FrameNo.areaA, (float)_dataManagement.Ratio4PtzA);
					this._dewarp.SetParamZoomRatio((uint)Common.FrameNo.areaB, (float)_dataManagement.Ratio4PtzB);
					this._dewarp.SetParamZoomRatio((uint)Common.FrameNo.areaC, (float)_dataManagement.Ratio4PtzC);
					this._dewarp.SetParamZoomRatio((uint)Common.FrameNo.areaD, (float)_dataManagement.Ratio4PtzD);
					if (this._dataManagement.CutPosA.X >= 0)
					{
						if (this._dataManagement.CutPosA.Y >= 0)
						{
							this._dewarp.SetParamCroppingPosition((uint)Common.FrameNo.areaA, this._dataManagement.CutPosA);
						}
					}
					if (this._dataManagement.CutPosB.X >= 0)
					{
						if (this._dataManagement.CutPosB.Y >= 0)
						{
							this._dewarp.SetParamCroppingPosition((uint)Common.FrameNo.areaB, this._dataManagement.CutPosB);
						}
					}
					if (this._dataManagement.CutPosC.X >= 0)
					{
						if (this._dataManagement.CutPosC.Y >= 0)
						{
							this._dewarp.SetParamCroppingPosition((uint)Common.FrameNo.areaC, this._dataManagement.CutPosC);
						}
					}
					if (this._dataManagement.CutPosD.X >= 0)
					{
						if (this._dataManagement.CutPosD.Y >= 0)
						{
							this._dewarp.SetParamCroppingPosition((uint)Common.FrameNo.areaD, this._dataManagement.CutPosD);
						}
					}

					// 魚眼処理の焦点距離補正値をデフォルトに戻す
					this._dewarp.FocalLengthCoefficient = Dewarp.Dewarp.FOCAL_LENGTH_COEFFICIENT;
					// Non-seamless modes reset the focal length to its default, so a seamless zoom
					// left in progress does not distort them.
					break;

				case Common.FishEyeDecodeMode.WPanorama:
					{
						// ２重パノラマ回転値
						double startAngle = _dataManagement.StartAngleWPanorama;
						double centerAngle;
						double viewAngle = 0;

						// The read overwrites the startAngle local; only the centre and view
						// angles are used. The stored start angle is written back with them.
						this._dewarp.GetParamDoublePanoramaPositionRad(out startAngle, out centerAngle, out viewAngle);
						this._dewarp.SetParamDoublePanoramaPositionRad(_dataManagement.StartAngleWPanorama, centerAngle, viewAngle);

						// 魚眼処理の焦点距離補正値をデフォルトに戻す
						this._dewarp.FocalLengthCoefficient = Dewarp.Dewarp.FOCAL_LENGTH_COEFFICIENT;
					}
					break;

				default:
					// 魚眼処理の焦点距離補正値をデフォルトに戻す
					this._dewarp.FocalLengthCoefficient = Dewarp.Dewarp.FOCAL_LENGTH_COEFFICIENT;
					break;
			}
		}

		/// <summary>
		/// 魚眼コントロールを起動処理
		/// </summary>
		private void ShowFishEyeControl()
		{
			// コントローラ起動済みの場合は戻る
			if (this._fisheyeControl == null)
			{
				// 1PTZ・疑似４面以外の表示時は戻る
				if (this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Crop1PTZ_A ||
						this._dataManagement.FishEyeDecodeMode == Common.FishEyeDecodeMode.Crop4PTZ)
				{
					// ストリーミング接続されてなければ戻る
					if (CheckNetworkConnection())
					{
						// 魚眼コントロールを起動
						this._fisheyeControl = new FishEyeControlWpfUserControl();
						// Owner ties the fish-eye window to this view item's window.
						this._fisheyeControl.Owner = Window.GetWindow(this);

						// 魚眼コントロール設定
						FishEyeControlSetting();

						// イベント登録
						_liveController.UpdateBmpFishEyeControlEvent += UpdateBmpToFisheyeControlEvent;
						// Both controllers feed the fish-eye window, so it follows whichever
						// session is active.
						_playController.UpdateBmpFishEyeControlEvent += UpdateBmpToFisheyeControlEvent;
						this._fisheyeControl.Closed += FishEyeControlClosedFunc;
						this._fisheyeControl.ChangeFrameNoFromFishEyeControlEvent += ChangeFrameNoFromFishEyeControlEvent;
						this._fisheyeControl.MouseUpFunc = FishEyeControlMove;
						this._fisheyeControl.IsDewarpTaskFunc = IsDewarpTask;
						try
						{
							// Show表示
							this._fisheyeControl.Show();
							// 再描画を呼び出す
							this.Redraw();
						}
						catch (InvalidOperationException ex)
						{
							// イベントリソース解除
							DewarpPluginDefinition.CommonLogInstance.WriteLog(
								int.Parse(this._dataManagement.ViewItemManager.FQID.ObjectIdString),
								TelraDex.Client.Log.CommonLog.OutputType.Error,
								"ShowFishEyeControl：" + ex.Message + "\n" + ex.StackTrace);

							// If Show fails, the error is logged and FishEyeControlClosedFunc is
							// called directly to detach every handler and clear the field.
							FishEyeControlClosedFunc(null, null);
						}
					}
				}
			}
		}

		/// <summary>
		/// 魚眼コントロールの入室前処理
		/// </summary>
		private void FishEyeControlSetting()
		{
			// カメラ名を設定
			this._fisheyeControl.CameraName = this._nameTextBlock.Text;
			// 魚眼コントロールへ現在のフレーム番号を渡す
			this._fisheyeControl.ChangeColorOfFrameNo(this._frameNo);
			//魚眼コントロールのイレギュラーズーム選択変化
			this._fisheyeControl.ChangeVisibilityOfFrameNo(this._dataManagement.FishEyeDecodeMode);
		}

		/// <summary>
		/// 魚眼コントロールへの領域情報を送信
		/// </summary>
		/// <param name="frameNo"></param>
		private void SetCutPosOfFrameNoForFishEyeControl(Common.FrameNo frameNo)
		{
			bool getRet = true;
			// The position is sent only when Dewarp returned one. The caller must ensure
			// _fisheyeControl is not null.
			var pos = this._dewarp.GetParamCroppingPosition((uint)frameNo, out getRet);
			if (getRet)
			{
				this._fisheyeControl.SetFishEyeControlPosition(pos, frameNo);
			}
		}

		/// <summary>
		/// 魚眼切替に対して魚眼コントローラー表示切替
		/// </summary>
		/// <param name="decodeMode"></param>
		private void ChangeFishEyeDisplay(Common.FishEyeDecodeMode decodeMode)
		{
			// Only the one-area and four-area modes keep the fish-eye window; other modes close
			// it, and its Closed event clears the field.
			if (decodeMode == Common.FishEyeDecodeMode.Crop1PTZ_A
										 || decodeMode == Common.FishEyeDecodeMode.Crop4PTZ)
			{
				this.FishEyeControlSetting();
			}
			else
			{
				this._fisheyeControl.Close();
			}
		}

		/// <summary>
		/// 魚眼コントローラー操作用機能_終了時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FishEyeControlClosedFunc(object sender, EventArgs e)
		{
			//魚眼コントローラ終了
			_liveController.UpdateBmpFishEyeControlEvent -= UpdateBmpToFisheyeControlEvent;
			// Removing a handler that was never added does nothing, so this also works when Show
			// failed early.
			_playController.UpdateBmpFishEyeControlEvent -= UpdateBmpToFisheyeControlEvent;
			if (this._fisheyeControl != null)
			{
				this._fisheyeControl.Closed -= FishEyeControlClosedFunc;
				this._fisheyeControl.ChangeFrameNoFromFishEyeControlEvent -= ChangeFrameNoFromFishEyeControlEvent;
				this._fisheyeControl = null;
			}
		}

		/// <summary>
		/// 魚眼コントローラー操作用おイベント_ストリーミング受信時コールバック
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateBmpToFisheyeControlEvent(object sender, UpdateBmpFishEyeControlEventArgs e)
		{
			// スレッドのスタックを避ける為Nullだったら処理を行なわない
			if (this.Dispatcher.CheckAccess())
			{
				// Runs only on the UI thread; otherwise it calls itself again through the
				// dispatcher.
				if (this._fisheyeControl != null)
				{
					// 操作時に波紋を飛ばしスムーズを適用させる為に関数呼び出し
					if (this._fishEyeAction != null)
					{
						// The pending action from a smooth move or drag runs once on this frame
						// and is then cleared.
						this._fishEyeAction();
						this._fishEyeAction = null;
					}

					//処理画像サイズを切り出し後の外接円で算出する
					double squareLength, squareHeight, spaceWidth, spaceHeight;
					// Common.CalculateSquare splits the frame into a square part and blank
					// margins; cutRect is that square centred with half the margin on each side.
					Common.CalculateSquare(e.Bmp.Width, e.Bmp.Height, out squareLength, out squareHeight, out spaceWidth, out spaceHeight);
					// The fish-eye window's size values are updated before the area positions are
					// sent, and the previous size is kept to detect a change.
					RectangleF cutRect = new RectangleF((float)spaceWidth / 2, (float)spaceHeight / 2, (float)squareLength, (float)squareHeight);
					try
					{
						// 画像やエリア取得前に時UpdateCutOutPositionをセットするとエラーになる
						var prevImgSize = this._fisheyeControl.OriginalImageSize;
						// The previous size is compared below to decide whether the areas must be
						// sent again.
						this._fisheyeControl.OriginalImageSize = new Size(squareLength, squareHeight);
						this._fisheyeControl.BlankSpaceSize = new Size(spaceWidth, spaceHeight);

						// 切り出し領域の表示が切れるので魚眼コントロールのAreaの再設定
						if (this._fisheyeControl.ImageControl.Background == null ||
										this._fisheyeControl.DecodeMode != this._dataManagement.FishEyeDecodeMode ||
										this._fisheyeControl.OriginalImageSize != prevImgSize)
						{
							// All four area positions are sent again when the window has no image
							// yet, the mode changed, or the size changed.
							SetCutPosOfFrameNoForFishEyeControl(Common.FrameNo.areaA);
							SetCutPosOfFrameNoForFishEyeControl(Common.FrameNo.areaB);
							SetCutPosOfFrameNoForFishEyeControl(Common.FrameNo.areaC);
							SetCutPosOfFrameNoForFishEyeControl(Common.FrameNo.areaD);
						}

						// モードが設定されていないとエラーが出るのセットにしておく
						this._fisheyeControl.DecodeMode = this._dataManagement.FishEyeDecodeMode;

						// サイズ調整の為、大きすぎる画像なら小さくする
						double resizeRatio = this._fisheyeControl.ImageControl.ActualWidth / squareLength;
						// 縦を基準に判定しているコントローラサイズを超えた場合
						if (squareHeight * resizeRatio > this._fisheyeControl.ImageControl.ActualHeight)
						{
							// The square is fitted by width, then by height. A 1080×1080 square in
							// a 400×300 control gives 400/1080≈0.370, then 400 is too tall, so
							// 300/1080≈0.278 is used.
							resizeRatio = this._fisheyeControl.ImageControl.ActualHeight / squareHeight;
						}

						// The whole frame is resized first and the square is then copied from it
						// at the same scale.
						using (System.Drawing.Bitmap resizeBmp = new System.Drawing.Bitmap(e.Bmp,
								(int)(e.Bmp.Width * resizeRatio), (int)(e.Bmp.Height * resizeRatio)))
						{
							using (System.Drawing.Bitmap cutTmpBmp = new System.Drawing.Bitmap((int)(cutRect.Width * resizeRatio), (int)(cutRect.Height * resizeRatio)))
							{
								using (System.Drawing.Graphics gra = System.Drawing.Graphics.FromImage(cutTmpBmp))
								{
									// srcBlock is the scaled square inside the resized frame; dest
									// is the whole temporary bitmap.
									System.Drawing.Rectangle srcBlock =
											new System.Drawing.Rectangle((int)(cutRect.X * resizeRatio), (int)(cutRect.Y * resizeRatio), (int)(cutRect.Width * resizeRatio), (int)(cutRect.Height * resizeRatio));
									System.Drawing.Rectangle dest = new System.Drawing.Rectangle(0, 0, cutTmpBmp.Width, cutTmpBmp.Height);

									// 指定した位置から描画
									gra.DrawImage(resizeBmp, dest, srcBlock, System.Drawing.GraphicsUnit.Pixel);
									gra.Dispose();

									// 背景に画像を設定する
									ImageBrush imageBrush = new ImageBrush();
									imageBrush.ImageSource = Common.ToImageSource(cutTmpBmp, this.Dispatcher.CheckAccess());
									this._fisheyeControl.ImageControl.Background = imageBrush;
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Errors are logged with the item id and stack trace. The window keeps its
						// previous image.
						DewarpPluginDefinition.CommonLogInstance.WriteLog(
											int.Parse(this._dataManagement.ViewItemManager.FQID.ObjectIdString),
											CommonLog.OutputType.Error,
											"UpdateBmpToFisheyeControlEvent：" + ex.Message + "\n" + ex.StackTrace);
					}
				}
			}
			else
			{
				// Synchronous hop to the UI thread; after cancellation the frame is skipped.
				InvokeCancellableTask(() =>
						{
							UpdateBmpToFisheyeControlEvent(sender, e);
						},
						this._canceler.Token);
			}
		}

		/// <summary>
		/// 魚眼コントロールからフレーム番号を取得するイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ChangeFrameNoFromFishEyeControlEvent(object sender, ChangeFrameNoFromFishEyeControlEventArgs e)
		{
			// 処理中はreturn
			if (IsDewarpTask())
			{
				// The frame cannot change while a dewarp task runs, because that task uses
				// _frameNo.
				return;
			}

			// フレーム番号を魚眼コントローラから取得して黄色の枠の位置を変更する
			this._frameNo = e.FrameNo;
			// Only the fish-eye highlight is updated here. The main view draws the new frame
			// border on its next frame.
			this._fisheyeControl.ChangeColorOfFrameNo(this._frameNo);
		}

		/// <summary>
		/// 魚眼コントロールでのマウスアクションでのスムーズ動作
		/// </summary>
		/// <param name="endPosition"></param>
		private void FishEyeControlMove(Point endPosition)
		{
			// 処理中はreturn
			if (IsDewarpTask())
			{
				return;
			}

			// イージング動作の開始地点は、dewarpの切り出し原点から取る
			bool getRet = true;
			// The smooth move starts from Dewarp's current position for the selected frame and
			// ends where the fish-eye window reported the release.
			var startPosition = this._dewarp.GetParamCroppingPosition((uint)_frameNo, out getRet);
			if (getRet)
			{
				this._dewarpTask = SmoothPTZDewarpTask(startPosition, endPosition);
			}
		}

		#endregion 魚眼コントローラー補助

		#region Dispose処理
		/// <summary>
		/// Dispose処理
		/// </summary>
		private bool disposedValue = false; // 重複する呼び出しを検出するには

		/// <summary>
		/// 各クラスのDispose
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// disposedValue makes repeated calls do nothing after the first.
			if (!disposedValue)
			{
				if (disposing)
				{
					if (this._dewarp != null)
					{
						this._dewarp.Dispose();
						this._dewarp = null;
					}
					if (_canceler != null)
					{
						this._canceler.Dispose();
						this._canceler = null;
					}
				}
				// The flag is set and the collection forced whether or not disposing is true.
				disposedValue = true;

				// ガベージコレクタに対し、これから回収すべきと伝達
				System.GC.Collect();
				// ガベージコレクタの動作を待機
				System.GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~TelraDexViewItemWpfUserControl()
		{
			// The finalizer passes true as well, so it takes the same path as Dispose.
			Dispose(true);
		}

		/// <summary>
		/// disposeメソッド
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		#endregion Dispose処理
	}
}
