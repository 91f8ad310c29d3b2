/*
 * Keeps a working copy of the dewarp settings of one DewarpPluginViewItemManager so a settings
 * view can edit them. The constructor stores the manager and copies each setting into protected
 * fields, which hold the manager's _DEF defaults only until that copy runs. DataManagementUnSave
 * changes only its own fields, and its SaveProperty does nothing, so edits never reach the
 * manager. DataManagementSave overrides every property setter to also write the new value through
 * to the manager, and forwards SaveProperty to it. Both reset methods assign through the virtual
 * properties, so in the saving subclass the defaults reach the manager too.
 */
using System.Windows;
using VideoOS.Platform;

namespace TelraDex.Client
{
    /// <summary>
    /// ViewItemManager layer の管理クラス
    /// </summary>
    public class DataManagementUnSave
    {
        /// <summary>
        /// 選択中のカメラ
        /// </summary>
        protected Item _selectedCamera;

        /// <summary>
        /// ViewItemManager layer の管理クラス
        /// </summary>
        protected DewarpPluginViewItemManager _viewItemManager;

        /// <summary>
        /// 選択中のカメラ
        /// </summary>
        public virtual Item SelectedCamera
        {
            get
            {
                return _selectedCamera;
            }
            // Assigning here changes only this copy; in this base class the manager keeps its own
            // camera, and DataManagementSave overrides the setter to pass the camera on.
            set
            {
                _selectedCamera = value;
            }
        }

        /// <summary>
        /// 表示モード
        /// </summary>
        protected Common.FishEyeDecodeMode _fishEyeDecodeMode = DewarpPluginViewItemManager.FishEyeDecodeMode_DEF;
        /// <summary>
        /// 表示モード
        /// </summary>
        public virtual Common.FishEyeDecodeMode FishEyeDecodeMode
        {
            get { return _fishEyeDecodeMode; }
            // The FishEyeDecodeMode_DEF initializer is visible only until Init runs in the
            // constructor; after construction the field holds whatever mode the manager reported.
            set { _fishEyeDecodeMode = value; }
        }

        /// <summary>
        /// 設置タイプ
        /// </summary>
        protected Common.InstallationStyle _installationStyle = DewarpPluginViewItemManager.InstallationStyle_DEF;
        /// <summary>
        /// 設置タイプ
        /// </summary>
        public virtual Common.InstallationStyle InstallationStyle
        {
            get { return _installationStyle; }
            // Setting the style leaves the cut positions and zoom ratios unchanged; returning
            // those to their defaults is the separate ResetCutPosProperty step.
            set { _installationStyle = value; }
        }

        /// <summary>
        /// 入力画像サイズ
        /// </summary>
        protected Size _receivedImageSize = DewarpPluginViewItemManager.ReceivedImageSize_DEF;
        /// <summary>
        /// 入力画像サイズ
        /// </summary>
        public virtual Size ReceivedImageSize
        {
            get { return _receivedImageSize; }
            // System.Windows.Size is a struct, so the getter hands out a copy and the field
            // changes only through this setter; nothing here checks for zero or empty sizes.
            set { _receivedImageSize = value; }
        }

        /// <summary>
        /// 切り出し位置1：A
        /// </summary>
        protected Point _cutPosA = DewarpPluginViewItemManager.CutPosA_DEF;
        /// <summary>
        /// 切り出し位置1：A
        /// </summary>
        public virtual Point CutPosA
        {
            get { return _cutPosA; }
            // CutPosA through CutPosD are stored independently; nothing here keeps them inside
            // ReceivedImageSize or in any order relative to each other.
            set { _cutPosA = value; }
        }

        /// <summary>
        /// 切り出し位置2：B
        /// </summary>
        protected Point _cutPosB = DewarpPluginViewItemManager.CutPosB_DEF;
        /// <summary>
        /// 切り出し位置2：B
        /// </summary>
        public virtual Point CutPosB
        {
            get { return _cutPosB; }
            set { _cutPosB = value; }
        }

        /// <summary>
        /// 切り出し位置3：C
        /// </summary>
        protected Point _cutPosC = DewarpPluginViewItemManager.CutPosC_DEF;
        /// <summary>
        /// 切り出し位置3：C
        /// </summary>
        public virtual Point CutPosC
        {
            get { return _cutPosC; }
            set { _cutPosC = value; }
        }

        /// <summary>
        /// 切り出し位置4：D
        /// </summary>
        protected Point _cutPosD = DewarpPluginViewItemManager.CutPosD_DEF;
        /// <summary>
        /// 切り出し位置4：D
        /// </summary>
        public virtual Point CutPosD
        {
            get { return _cutPosD; }
            set { _cutPosD = value; }
        }

        /// <summary>
        /// startAngle
        /// </summary>
        protected double _startAngleWPanorama = DewarpPluginViewItemManager.StartAngleWPanorama_DEF;
        /// <summary>
        /// startAngle
        /// </summary>
        public virtual double StartAngleWPanorama
        {
            get { return _startAngleWPanorama; }
            // The angle is stored exactly as given, with no wrapping or clamping, so 370 stays 370
            // rather than becoming 10.
            set { _startAngleWPanorama = value; }
        }

        /// <summary>
        /// 1 Screenのズーム率
        /// </summary>
        protected double _ratio1Ptz = DewarpPluginViewItemManager.Ratio1Ptz_DEF;
        /// <summary>
        /// 1 Screenのズーム率
        /// </summary>
        public virtual double Ratio1Ptz
        {
            get { return _ratio1Ptz; }
            // Like the other zoom ratios, any double is accepted, including zero, negatives and
            // NaN; this class does no range check.
            set { _ratio1Ptz = value; }
        }

        /// <summary>
        /// 4 ScreenのズームA率
        /// </summary>
        protected double _ratio4PtzA = DewarpPluginViewItemManager.Ratio4PtzA_DEF;
        /// <summary>
        /// 4 ScreenのズームA率
        /// </summary>
        public virtual double Ratio4PtzA
        {
            get { return _ratio4PtzA; }
            // Ratio4PtzA to Ratio4PtzD are independent values, one per letter, with no shared
            // total and no link to Ratio1Ptz.
            set { _ratio4PtzA = value; }
        }

        /// <summary>
        /// 4 ScreenのズームB率
        /// </summary>
        protected double _ratio4PtzB = DewarpPluginViewItemManager.Ratio4PtzB_DEF;
        /// <summary>
        /// 4 ScreenのズームB率
        /// </summary>
        public virtual double Ratio4PtzB
        {
            get { return _ratio4PtzB; }
            set { _ratio4PtzB = value; }
        }

        /// <summary>
        /// 4 ScreenのズームC率
        /// </summary>
        protected double _ratio4PtzC = DewarpPluginViewItemManager.Ratio4PtzC_DEF;
        /// <summary>
        /// 4 ScreenのズームC率
        /// </summary>
        public virtual double Ratio4PtzC
        {
            get { return _ratio4PtzC; }
            set { _ratio4PtzC = value; }
        }

        /// <summary>
        /// 4 ScreenのズームD率
        /// </summary>
        protected double _ratio4PtzD = DewarpPluginViewItemManager.Ratio4PtzD_DEF;
        /// <summary>
        /// 4 ScreenのズームD率
        /// </summary>
        public virtual double Ratio4PtzD
        {
            get { return _ratio4PtzD; }
            set { _ratio4PtzD = value; }
        }

        /// <summary>
        /// Panoramaのズーム率
        /// </summary>
        protected double _ratioPanorama = DewarpPluginViewItemManager.RatioPanorama_DEF;
        /// <summary>
        /// Panoramaのズーム率
        /// </summary>
        public virtual double RatioPanorama
        {
            get { return _ratioPanorama; }
            set { _ratioPanorama = value; }
        }

        /// <summary>
        /// WPanoramaのズーム率
        /// </summary>
        protected double _ratioWPanorama = DewarpPluginViewItemManager.RatioWPanorama_DEF;
        /// <summary>
        /// WPanoramaのズーム率
        /// </summary>
        public virtual double RatioWPanorama
        {
            get { return _ratioWPanorama; }
            set { _ratioWPanorama = value; }
        }

        /// <summary>
        /// Panoramaの切り出し位置
        /// </summary>
        protected Point _cutPosPanorama = DewarpPluginViewItemManager.CutPosPanorama_DEF;
        /// <summary>
        /// Panoramaの切り出し位置
        /// </summary>
        public virtual Point CutPosPanorama
        {
            // The panorama and double panorama crop points are fields separate from CutPosA to
            // CutPosD; changing one set does not move the other.
            get { return _cutPosPanorama; }
            set { _cutPosPanorama = value; }
        }

        /// <summary>
        /// WPanoramaの切り出し位置
        /// </summary>
        protected Point _cutPosWPanorama = DewarpPluginViewItemManager.CutPosWPanorama_DEF;
        /// <summary>
        /// WPanoramaの切り出し位置
        /// </summary>
        public virtual Point CutPosWPanorama
        {
            get { return _cutPosWPanorama; }
            set { _cutPosWPanorama = value; }
        }

        /// <summary>
        /// Fisheye の継ぎ目なしの場合の分割個数
        /// </summary>
        protected int _fishEyeSeamLessCount = DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF;
        /// <summary>
        /// Fisheye の継ぎ目なしの場合の分割個数
        /// </summary>
        public virtual int FishEyeSeamLessCount
        {
            get { return _fishEyeSeamLessCount; }
            // Any int is kept, including 0 or a negative count; the split count is not limited
            // here.
            set { _fishEyeSeamLessCount = value; }
        }


        /// <summary>
        /// ViewItemManager layer の管理クラス
        /// </summary>
        public DewarpPluginViewItemManager ViewItemManager
        {
            get
            {
                // Returns the manager given to the constructor, the same instance the settings
                // were read from and, in DataManagementSave, written back to; there is no setter,
                // so the pairing is fixed for the object's lifetime.
                return _viewItemManager;
            }
        }

        /// <summary>
        /// viewItemManager must not be null: Init reads from it at once and would throw a
        /// NullReferenceException, and the field is assigned nowhere else.
        /// </summary>
        public DataManagementUnSave(DewarpPluginViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            // Init runs inside the base constructor, before the DataManagementSave constructor
            // body, and writes fields rather than properties, so loading never goes through the
            // overriding setters and never echoes values back to the manager.
            Init();
        }

        /// <summary>
        /// ViewItemManager からプロパティを読み込む
        /// </summary>
        private void Init()
        {
            // Copies the manager's current values one by one over the _DEF defaults set by the
            // field initializers; Point and Size values arrive as copies, so later edits here do
            // not reach the manager unless a subclass setter forwards them.
            _selectedCamera = _viewItemManager.SelectedCamera;
            _fishEyeDecodeMode = _viewItemManager.FishEyeDecodeMode;
            _installationStyle = _viewItemManager.InstallationStyle;
            _receivedImageSize = _viewItemManager.ReceivedImageSize;
            _cutPosA = _viewItemManager.CutPosA;
            _cutPosB = _viewItemManager.CutPosB;
            _cutPosC = _viewItemManager.CutPosC;
            _cutPosD = _viewItemManager.CutPosD;
            _startAngleWPanorama = _viewItemManager.StartAngleWPanorama;
            _ratio1Ptz = _viewItemManager.Ratio1Ptz;
            _ratio4PtzA = _viewItemManager.Ratio4PtzA;
            _ratio4PtzB = _viewItemManager.Ratio4PtzB;
            _ratio4PtzC = _viewItemManager.Ratio4PtzC;
            _ratio4PtzD = _viewItemManager.Ratio4PtzD;
            _ratioPanorama = _viewItemManager.RatioPanorama;
            _ratioWPanorama = _viewItemManager.RatioWPanorama;
            _cutPosPanorama = _viewItemManager.CutPosPanorama;
            _cutPosWPanorama = _viewItemManager.CutPosWPanorama;
            // The seamless split count is loaded too, although ResetCutPosProperty later leaves it
            // untouched.
            _fishEyeSeamLessCount = _viewItemManager.FishEyeSeamLessCount;
        }

        /// <summary>
        /// プロパティリセットする
        /// </summary>
        public void ResetProperty()
        {
            // Assigns through the virtual properties instead of the fields, so in
            // DataManagementSave each default is also written to the manager, one property at a
            // time from decode mode down to the seamless count. SelectedCamera is not reset, so
            // the chosen camera survives.
            FishEyeDecodeMode = DewarpPluginViewItemManager.FishEyeDecodeMode_DEF;
            InstallationStyle = DewarpPluginViewItemManager.InstallationStyle_DEF;
            ReceivedImageSize = DewarpPluginViewItemManager.ReceivedImageSize_DEF;
            CutPosA = DewarpPluginViewItemManager.CutPosA_DEF;
            CutPosB = DewarpPluginViewItemManager.CutPosB_DEF;
            CutPosC = DewarpPluginViewItemManager.CutPosC_DEF;
            CutPosD = DewarpPluginViewItemManager.CutPosD_DEF;
            StartAngleWPanorama = DewarpPluginViewItemManager.StartAngleWPanorama_DEF;
            Ratio1Ptz = DewarpPluginViewItemManager.Ratio1Ptz_DEF;
            Ratio4PtzA = DewarpPluginViewItemManager.Ratio4PtzA_DEF;
            Ratio4PtzB = DewarpPluginViewItemManager.Ratio4PtzB_DEF;
            Ratio4PtzC = DewarpPluginViewItemManager.Ratio4PtzC_DEF;
            Ratio4PtzD = DewarpPluginViewItemManager.Ratio4PtzD_DEF;
            RatioPanorama = DewarpPluginViewItemManager.RatioPanorama_DEF;
            RatioWPanorama = DewarpPluginViewItemManager.RatioWPanorama_DEF;
            CutPosPanorama = DewarpPluginViewItemManager.CutPosPanorama_DEF;
            CutPosWPanorama = DewarpPluginViewItemManager.CutPosWPanorama_DEF;
            FishEyeSeamLessCount = DewarpPluginViewItemManager.FishEyeSeamLessCount_DEF;
        }

        /// <summary>
        /// 切り出し位置、ズーム率のみプロパティリセットする
        /// </summary>
        public void ResetCutPosProperty()
        {
            // Restores only the crop positions, the start angle and the zoom ratios; decode mode,
            // installation style, received image size, seamless split count and camera keep their
            // values. It uses the properties for the same write-through reason as ResetProperty.
            CutPosA = DewarpPluginViewItemManager.CutPosA_DEF;
            CutPosB = DewarpPluginViewItemManager.CutPosB_DEF;
            CutPosC = DewarpPluginViewItemManager.CutPosC_DEF;
            CutPosD = DewarpPluginViewItemManager.CutPosD_DEF;
            StartAngleWPanorama = DewarpPluginViewItemManager.StartAngleWPanorama_DEF;
            Ratio1Ptz = DewarpPluginViewItemManager.Ratio1Ptz_DEF;
            Ratio4PtzA = DewarpPluginViewItemManager.Ratio4PtzA_DEF;
            Ratio4PtzB = DewarpPluginViewItemManager.Ratio4PtzB_DEF;
            Ratio4PtzC = DewarpPluginViewItemManager.Ratio4PtzC_DEF;
            Ratio4PtzD = DewarpPluginViewItemManager.Ratio4PtzD_DEF;
            RatioPanorama = DewarpPluginViewItemManager.RatioPanorama_DEF;
            RatioWPanorama = DewarpPluginViewItemManager.RatioWPanorama_DEF;
            CutPosPanorama = DewarpPluginViewItemManager.CutPosPanorama_DEF;
            // Neither reset persists anything; persisting is left to SaveProperty, which has an
            // empty body in DataManagementUnSave, so there a reset only changes this copy.
            CutPosWPanorama = DewarpPluginViewItemManager.CutPosWPanorama_DEF;
        }

        /// <summary>
        /// プロパティを保存する
        /// </summary>
        public virtual void SaveProperty()
        {
        }
    }

    /// <summary>
    /// ViewItemManager layer の管理クラス
    /// </summary>
    public class DataManagementSave : DataManagementUnSave
    {

        /// <summary>
        /// プロバティ SelectedCamera
        /// </summary>
        public override Item SelectedCamera
        {
            // Getters in DataManagementSave read the same protected fields as the base class, so
            // values loaded by Init stay visible without any call to the manager.
            get
            {
                return _selectedCamera;
            }
            set
            {
                _selectedCamera = value;
                // The local field is updated before the manager, so the getter and the manager
                // agree after a normal set; if the manager's setter throws, this field already
                // holds the new value.
                _viewItemManager.SelectedCamera = _selectedCamera;
            }
        }

        /// <summary>
        /// プロバティ FishEyeDecodeMode
        /// </summary>
        public override Common.FishEyeDecodeMode FishEyeDecodeMode
        {
            // FishEyeDecodeMode and InstallationStyle are settings ResetCutPosProperty leaves
            // alone, so their write-through happens only on a direct set or a full ResetProperty.
            get { return _fishEyeDecodeMode; }
            set
            {
                _fishEyeDecodeMode = value;
                // The manager is written on every set, even when the value equals the current one.
                _viewItemManager.FishEyeDecodeMode = _fishEyeDecodeMode;
            }
        }

        /// <summary>
        /// プロバティ InstallationStyle
        /// </summary>
        public override Common.InstallationStyle InstallationStyle
        {
            get { return _installationStyle; }
            set
            {
                _installationStyle = value;
                // Only the style is forwarded; crop positions and ratios are not re-sent to the
                // manager when the style changes.
                _viewItemManager.InstallationStyle = _installationStyle;
            }
        }

        /// <summary>
        /// プロバティ ReceivedImageSize
        /// </summary>
        public override Size ReceivedImageSize
        {
            get { return _receivedImageSize; }
            set
            {
                _receivedImageSize = value;
                // The manager receives the same struct value the getter returns, as its own copy.
                _viewItemManager.ReceivedImageSize = _receivedImageSize;
            }
        }

        /// <summary>
        /// プロバティ CutPosA
        /// </summary>
        public override Point CutPosA
        {
            get { return _cutPosA; }
            set
            {
                _cutPosA = value;
                // Each crop point is forwarded on its own, so setting all four means four separate
                // writes to the manager.
                _viewItemManager.CutPosA = _cutPosA;
            }
        }

        /// <summary>
        /// プロバティ CutPosB
        /// </summary>
        public override Point CutPosB
        {
            get { return _cutPosB; }
            set
            {
                _cutPosB = value;
                _viewItemManager.CutPosB = _cutPosB;
            }
        }

        /// <summary>
        /// プロバティ CutPosC
        /// </summary>
        public override Point CutPosC
        {
            get { return _cutPosC; }
            set
            {
                _cutPosC = value;
                _viewItemManager.CutPosC = _cutPosC;
            }
        }

        /// <summary>
        /// プロバティ CutPosD
        /// </summary>
        public override Point CutPosD
        {
            get { return _cutPosD; }
            set
            {
                _cutPosD = value;
                _viewItemManager.CutPosD = _cutPosD;
            }
        }
        /// <summary>
        /// プロバティ StartAngleWPanorama
        /// </summary>
        public override double StartAngleWPanorama
        {
            get { return _startAngleWPanorama; }
            set
            {
                _startAngleWPanorama = value;
                // The start angle is passed on without wrapping, so the manager sees exactly the
                // number that was set.
                _viewItemManager.StartAngleWPanorama = _startAngleWPanorama;
            }
        }
        /// <summary>
        /// プロバティ Ratio1Ptz
        /// </summary>
        public override double Ratio1Ptz
        {
            get { return _ratio1Ptz; }
            set
            {
                _ratio1Ptz = value;
                // Ratios go to the manager unchecked, so any double the base class accepts reaches
                // it as well.
                _viewItemManager.Ratio1Ptz = _ratio1Ptz;
            }
        }
        /// <summary>
        /// プロバティ Ratio4PtzA
        /// </summary>
        public override double Ratio4PtzA
        {
            get { return _ratio4PtzA; }
            set
            {
                _ratio4PtzA = value;
                _viewItemManager.Ratio4PtzA = _ratio4PtzA;
            }
        }
        /// <summary>
        /// プロバティ Ratio4PtzB
        /// </summary>
        public override double Ratio4PtzB
        {
            get { return _ratio4PtzB; }
            set
            {
                _ratio4PtzB = value;
                _viewItemManager.Ratio4PtzB = _ratio4PtzB;
            }
        }
        /// <summary>
        /// プロバティ Ratio4PtzC
        /// </summary>
        public override double Ratio4PtzC
        {
            get { return _ratio4PtzC; }
            set
            {
                _ratio4PtzC = value;
                _viewItemManager.Ratio4PtzC = _ratio4PtzC;
            }
        }
        /// <summary>
        /// プロバティ Ratio4PtzD
        /// </summary>
        public override double Ratio4PtzD
        {
            get { return _ratio4PtzD; }
            set
            {
                _ratio4PtzD = value;
                _viewItemManager.Ratio4PtzD = _ratio4PtzD;
            }
        }
        /// <summary>
        /// プロバティ RatioPanorama
        /// </summary>
        public override double RatioPanorama
        {
            get { return _ratioPanorama; }
            set
            {
                _ratioPanorama = value;
                _viewItemManager.RatioPanorama = _ratioPanorama;
            }
        }
        /// <summary>
        /// プロバティ RatioWPanorama
        /// </summary>
        public override double RatioWPanorama
        {
            get { return _ratioWPanorama; }
            set
            {
                _ratioWPanorama = value;
                _viewItemManager.RatioWPanorama = _ratioWPanorama;
            }
        }
        /// <summary>
        /// プロバティ CutPosPanorama
        /// </summary>
        public override Point CutPosPanorama
        {
            get { return _cutPosPanorama; }
            set
            {
                _cutPosPanorama = value;
                _viewItemManager.CutPosPanorama = _cutPosPanorama;
            }
        }
        /// <summary>
        /// プロバティ CutPosWPanorama
        /// </summary>
        public override Point CutPosWPanorama
        {
            get { return _cutPosWPanorama; }
            set
            {
                _cutPosWPanorama = value;
                _viewItemManager.CutPosWPanorama = _cutPosWPanorama;
            }
        }
        /// <summary>
        /// プロバティ FishEyeSeamLessCount
        /// </summary>
        public override int FishEyeSeamLessCount
        {
            get { return _fishEyeSeamLessCount; }
            set
            {
                _fishEyeSeamLessCount = value;
                // ResetProperty sets this last, so in a reset the manager receives the split count
                // default after all crop and zoom defaults.
                _viewItemManager.FishEyeSeamLessCount = _fishEyeSeamLessCount;
            }
        }

        /// <summary>
        /// ViewItemManager layer の管理クラス
        /// </summary>
        /// <param name="viewItemManager"></param>
        public DataManagementSave(DewarpPluginViewItemManager viewItemManager) :base(viewItemManager)
        {
        }

        /// <summary>
        /// プロパティを保存する
        /// </summary>
        public override void SaveProperty()
        {
            // Unlike the empty base method, this asks the manager to persist; values already
            // reached the manager through the overriding setters, so this call stores whatever the
            // manager holds at that moment.
            _viewItemManager.SaveProperty();
        }
    }
}
