/*
 * Holds one view item's dewarp settings: the selected camera, decode mode, installation style,
 * received image size, cut positions, zoom ratios, a panorama start angle and a seamless count.
 * Each setting lives in a private field that starts at its _DEF default. Each public accessor
 * updates its field and at once writes a string form under its TelraDex.* key via SetProperty.
 * When the platform calls PropertiesLoaded, LoadProperty reads those strings back into the fields,
 * keeping or restoring defaults on empty or bad text. SaveProperty persists the stored strings,
 * and the WPF control gets this manager so it can read and change the settings.
 */
using static TelraDex.Client.Common;
using System;
using System.Globalization;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.Client;


namespace TelraDex.Client
{
    /// <summary>
    /// 各画面に割り当てるカメラの配置管理と、関しては各ViewItemManagerで行う。
    /// </summary>
    public class DewarpPluginViewItemManager : VideoOS.Platform.Client.ViewItemManager
    {
        #region Property

        /// <summary>Select FishEyeDecodeMode Property ID</summary>
        public static string FishEyeDecodeModeProperty = @"TelraDex.FishEyeDecodeMode";
        /// <summary>Select InstallationStyle Property ID</summary>
        public static string InstallationStyleProperty = @"TelraDex.InstallationStyle";
        /// <summary> Select ReceivedImageSize Property ID </summary>
        public static string ReceivedImageSizeProperty = @"TelraDex.ReceivedImageSize";
        /// <summary>Select CutPosA Property ID(Position)</summary>
        public static string CutPosAProperty = @"TelraDex.CutPosA";
        /// <summary>Select CutPosB Property ID(Position)</summary>
        public static string CutPosBProperty = @"TelraDex.CutPosB";
        /// <summary>Select CutPosC Property ID(Position)</summary>
        public static string CutPosCProperty = @"TelraDex.CutPosC";
        /// <summary>Select CutPosD Property ID(Position)</summary>
        public static string CutPosDProperty = @"TelraDex.CutPosD";
        /// <summary> Select StartAngleWPanorama Property ID</summary>
        public static string StartAngleWPanoramaProperty = @"TelraDex.StartAngleWPanorama";
        /// <summary> Select Ratio1Ptz Property ID </summary>
        public static string Ratio1PtzProperty = @"TelraDex.Ratio1Ptz";
        /// <summary> Select Ratio4PtzA Property ID </summary>
        public static string Ratio4PtzAProperty = @"TelraDex.Ratio4PtzA";
        /// <summary> Select Ratio4PtzB Property ID </summary>
        public static string Ratio4PtzBProperty = @"TelraDex.Ratio4PtzB";
        /// <summary> Select Ratio4PtzC Property ID </summary>
        public static string Ratio4PtzCProperty = @"TelraDex.Ratio4PtzC";
        /// <summary> Select Ratio4PtzD Property ID </summary>
        public static string Ratio4PtzDProperty = @"TelraDex.Ratio4PtzD";
        /// <summary> Select RatioPanorama Property ID </summary>
        public static string RatioPanoramaProperty = @"TelraDex.RatioPanorama";
        /// <summary> Select RatioWPanorama Property ID </summary>
        public static string RatioWPanoramaProperty = @"TelraDex.RatioWPanorama";
        /// <summary>Select CutPosPanorama Property ID(Position)</summary>
        public static string CutPosPanoramaProperty = @"TelraDex.CutPosPanorama";
        /// <summary>Select CutPosWPanorama Property ID(Position)</summary>
        public static string CutPosWPanoramaProperty = @"TelraDex.CutPosWPanorama";
        /// <summary>Select FishEyeSeamLessCount Property ID</summary>
        public static string FishEyeSeamLessCountProperty = @"TelraDex.FishEyeSeamLessCount";
        #endregion Property


        #region Value

        /// <summary> Default Value FishEye Decode Mode </summary>
        public static readonly FishEyeDecodeMode FishEyeDecodeMode_DEF = FishEyeDecodeMode.FishEye;
        /// <summary> Default Value InstallationStyle </summary>
        public static readonly InstallationStyle InstallationStyle_DEF = InstallationStyle.Ceiling;
        /// <summary> Default Value ReceivedImageSize </summary>
        public static readonly Size ReceivedImageSize_DEF = Size.Empty;
        /// <summary>Default Value CutPosA</summary>
        public static readonly Point CutPosA_DEF = new Point(-1, -1);
        /// <summary>Default Value CutPosB</summary>
        public static readonly Point CutPosB_DEF = new Point(-1, -1);
        /// <summary>Default Value CutPosC</summary>
        public static readonly Point CutPosC_DEF = new Point(-1, -1);
        /// <summary>Default Value CutPosD</summary>
        public static readonly Point CutPosD_DEF = new Point(-1, -1);
        /// <summary> Value StartAngleWPanorama </summary>
        public static readonly double StartAngleWPanorama_DEF = 0;
        /// <summary> Default Value Ratio1Ptz </summary>
        public static readonly double Ratio1Ptz_DEF = 1.0;
        /// <summary> Default Value Ratio4PtzA </summary>
        public static readonly double Ratio4PtzA_DEF = 1.0;
        /// <summary> Default Value Ratio4PtzB </summary>
        public static readonly double Ratio4PtzB_DEF = 1.0;
        /// <summary> Default Value Ratio4PtzC </summary>
        public static readonly double Ratio4PtzC_DEF = 1.0;
        /// <summary> Default Value Ratio4PtzD </summary>
        public static readonly double Ratio4PtzD_DEF = 1.0;
        /// <summary> Default Value RatioPanorama </summary>
        public static readonly double RatioPanorama_DEF = 1.0;
        /// <summary> Default Value RatioWPanorama </summary>
        public static readonly double RatioWPanorama_DEF = 1.0;
        /// <summary>Default Value CutPosPanorama</summary>
        public static readonly Point CutPosPanorama_DEF = new Point(-1, -1);
        /// <summary>Default Value CutPosWPanorama</summary>
        public static readonly Point CutPosWPanorama_DEF = new Point(-1, -1);
        /// <summary>Default Value FishEyeSeamLessCount</summary>
        public static readonly int FishEyeSeamLessCount_DEF = 0;
        #endregion Value

        #region Common

        /// <summary>
        /// Suppliesthe Camera to watch closely.
        /// </summary>
        private Item _selectedCamera = null;

        /// <summary>
        /// FishEyeDecodeModeプロパティの値
        /// </summary>
        private FishEyeDecodeMode _fishEyeDecodeMode = FishEyeDecodeMode_DEF;

        /// <summary>
        /// InstallationStyleプロパティの値
        /// </summary>
        private InstallationStyle _installationStyle = InstallationStyle_DEF;

        /// <summary>
        /// ReceivedImageSizeプロパティの値
        /// </summary>
        private Size _receivedImageSize = ReceivedImageSize_DEF;


        /// <summary>
        /// A point property value of PositionA
        /// </summary>
        private Point _cutPosA = CutPosA_DEF;

        /// <summary>
        /// A point property value of PositionB
        /// </summary>
        private Point _cutPosB = CutPosB_DEF;

        /// <summary>
        /// A point property value of PositionC
        /// </summary>
        private Point _cutPosC = CutPosC_DEF;

        /// <summary>
        /// A point property value of PositionD
        /// </summary>
        private Point _cutPosD = CutPosD_DEF;


        /// <summary>
        /// Attribute for a StartAngleWPanorama property
        /// </summary>
        private double _startAngleWPanorama = StartAngleWPanorama_DEF;

        /// <summary>
        /// Attribute for a Ratio1Ptz property
        /// </summary>
        private double _ratio1Ptz = Ratio1Ptz_DEF;

        /// <summary>
        /// Attribute for a Ratio4PtzA property
        /// </summary>
        private double _ratio4PtzA = Ratio4PtzA_DEF;

        /// <summary>
        /// Attribute for a Ratio4PtzB property
        /// </summary>
        private double _ratio4PtzB = Ratio4PtzB_DEF;

        /// <summary>
        /// Attribute for a Ratio4PtzC property
        /// </summary>
        private double _ratio4PtzC = Ratio4PtzC_DEF;

        /// <summary>
        /// Attribute for a Ratio4PtzD property
        /// </summary>
        private double _ratio4PtzD = Ratio4PtzD_DEF;

        /// <summary>
        /// Attribute for a RatioPanorama property
        /// </summary>
        private double _ratioPanorama = RatioPanorama_DEF;

        /// <summary>
        /// Attribute for a RatioWPanorama property
        /// </summary>
        private double _ratioWPanorama = RatioWPanorama_DEF;

        /// <summary>
        /// A point property value of PositionPanorama
        /// </summary>
        private Point _cutPosPanorama = CutPosPanorama_DEF;

        /// <summary>
        /// A point property value of PositionWPanorama
        /// </summary>
        private Point _cutPosWPanorama = CutPosWPanorama_DEF;

        /// <summary>
        /// Property value FishEyeSeamLessCount
        /// </summary>
        private int _fishEyeSeamLessCount = FishEyeSeamLessCount_DEF;

        #endregion Common

        #region Constructor
        /// <summary>
        /// Generate an instance of the DewarpPluginViewItemManager.
        /// </summary>
        public DewarpPluginViewItemManager()
            : base("TelraDexViewItemManager")
        {
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// A method which is called after properties have been set
        /// </summary>
        public override void PropertiesLoaded()
        {
            // Until this runs, every field holds its _DEF value; LoadProperty only touches keys
            // whose stored string is non-empty, so a new view item with no stored properties keeps
            // every default.
            LoadProperty();
        }

        /// <summary>
        /// Generate the WPF UserControl for the ViewItemManager.
        /// The UserControl returned must be a instance of ViewItemWpfUserControl.
        /// </summary>
        /// <returns>Generated ViewItemWpfUserControl.</returns>
        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            // The control receives this manager, so the settings it reads and writes go through
            // the accessors below and their SetProperty calls.
            return new TelraDexViewItemWpfUserControl(this);
        }

        #region Other Save Method
        /// <summary>
        /// Save utilized Property(Save at correct Timing)
        /// </summary>
        public void SaveProperty()
        {
            // The accessors only call SetProperty, and nothing else in this class calls
            // SaveProperties, so values set through them are persisted only when a caller invokes
            // this method.
            SaveProperties();
        }
        #endregion Other Save Method

        #endregion Public methods

        #region Private methods


        #region Accessor

        #region Selected Camera
        /// <summary>
        /// Get or set the camera to watch closely.
        /// </summary>
        public Item SelectedCamera
        {
            get { return _selectedCamera; }
            set
            {
                _selectedCamera = value;
                // value must not be null, because its FQID is turned into XML straight away;
                // LoadProperty later hands this OuterXml to the FQID constructor to rebuild the
                // identifier.
                SetProperty(ClientControl.EmbeddedCameraFQIDProperty, _selectedCamera.FQID.ToXmlNode().OuterXml);
            }
        }
        #endregion Selected Camera

        #region FishEyeDecodeMode
        /// <summary>
        /// FishEye Decode Mode Accessor
        /// </summary>
        public FishEyeDecodeMode FishEyeDecodeMode
        {
            get { return _fishEyeDecodeMode; }
            set
            {
                _fishEyeDecodeMode = value;
                // The enum is stored by member name, e.g. FishEye for the default, which is the
                // form Enum.TryParse in LoadProperty reads back.
                SetProperty(FishEyeDecodeModeProperty, _fishEyeDecodeMode.ToString());
            }
        }
        #endregion FishEyeDecodeMode

        #region InstallationStyle
        /// <summary>
        /// FishEye Installation Style Accessor
        /// </summary>
        public InstallationStyle InstallationStyle
        {
            get { return _installationStyle; }
            set
            {
                _installationStyle = value;
                // Stored by member name, e.g. Ceiling for the default, to match the Enum.TryParse
                // in LoadProperty.
                SetProperty(InstallationStyleProperty, _installationStyle.ToString());
            }
        }
        #endregion InstallationStyle

        #region ReceivedImageSize
        /// <summary>
        ///  ReceivedImageSize Image Size Accessor
        /// </summary>
        public Size ReceivedImageSize
        {
            get { return _receivedImageSize; }
            set
            {
                _receivedImageSize = value;
                // The en-US format fixes the separators whatever the user's locale: a 1920 by 1080
                // size is stored as 1920,1080, and the default Size.Empty is stored as Empty,
                // which Size.Parse also accepts on load.
                SetProperty(ReceivedImageSizeProperty, _receivedImageSize.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion ReceivedImageSize

        #region CutPosA
        /// <summary>
        /// PositionA accessor
        /// </summary>
        public Point CutPosA
        {
            get { return _cutPosA; }
            set
            {
                _cutPosA = value;
                // Stored as x,y text in en-US form, e.g. the default point becomes -1,-1 and a
                // point at 0.5 and 2 becomes 0.5,2, which Point.Parse reads back in LoadProperty.
                SetProperty(CutPosAProperty, _cutPosA.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion CutPosA

        #region CutPosB
        /// <summary>
        /// PositionB accessor
        /// </summary>
        public Point CutPosB
        {
            get { return _cutPosB; }
            set
            {
                _cutPosB = value;
                // Same x,y text form as CutPosA, read back by the matching Point.Parse block in
                // LoadProperty.
                SetProperty(CutPosBProperty, _cutPosB.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion CutPosB

        #region CutPosC
        /// <summary>
        /// PositionC accessor
        /// </summary>
        public Point CutPosC
        {
            get { return _cutPosC; }
            set
            {
                _cutPosC = value;
                // Same x,y text form as the other cut positions.
                SetProperty(CutPosCProperty, _cutPosC.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion CutPosC

        #region CutPosD
        /// <summary>
        /// PositionD accessor
        /// </summary>
        public Point CutPosD
        {
            get { return _cutPosD; }
            set
            {
                _cutPosD = value;
                // Same x,y text form as the other cut positions; an unparsable stored value is
                // ignored on load.
                SetProperty(CutPosDProperty, _cutPosD.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion CutPosD

        #region StartAngleWPanorama
        /// <summary>
        /// StartAngleWPanorama accessor
        /// </summary>
        public double StartAngleWPanorama
        {
            get { return _startAngleWPanorama; }
            set
            {
                _startAngleWPanorama = value;
                // The angle is written with a '.' decimal point, e.g. 12.5 stays 12.5 rather than
                // 12,5 under a comma-decimal locale, so the en-US TryParse in LoadProperty gets
                // the same number back.
                SetProperty(StartAngleWPanoramaProperty, _startAngleWPanorama.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion StartAngleWPanorama

        #region Ratio1Ptz
        /// <summary>
        /// Ratio1Ptz accessor
        /// </summary>
        public double Ratio1Ptz
        {
            get { return _ratio1Ptz; }
            set
            {
                _ratio1Ptz = value;
                // Written in en-US form so the TryParse in LoadProperty, which uses the same
                // culture, reads the same number; e.g. 1.5 round-trips as 1.5.
                SetProperty(Ratio1PtzProperty, _ratio1Ptz.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion Ratio1Ptz

        #region Ratio4PtzA
        /// <summary>
        /// Ratio4PtzA accessor
        /// </summary>
        public double Ratio4PtzA
        {
            get { return _ratio4PtzA; }
            set
            {
                _ratio4PtzA = value;
                // Same en-US number form as Ratio1Ptz; bad text falls back to 1.0 on load.
                SetProperty(Ratio4PtzAProperty, _ratio4PtzA.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion Ratio4PtzA

        #region Ratio4PtzB
        /// <summary>
        /// Ratio4PtzB accessor
        /// </summary>
        public double Ratio4PtzB
        {
            get { return _ratio4PtzB; }
            set
            {
                _ratio4PtzB = value;
                // Same en-US number form as the other ratios.
                SetProperty(Ratio4PtzBProperty, _ratio4PtzB.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion Ratio4PtzB

        #region Ratio4PtzC
        /// <summary>
        /// Ratio4PtzC accessor
        /// </summary>
        public double Ratio4PtzC
        {
            get { return _ratio4PtzC; }
            set
            {
                _ratio4PtzC = value;
                // Formats through the Ratio4PtzC getter, which returns the field just assigned, so
                // the stored text is the same as for the other ratio setters.
                SetProperty(Ratio4PtzCProperty, Ratio4PtzC.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion Ratio4PtzC

        #region Ratio4PtzD
        /// <summary>
        /// Ratio4PtzD accessor
        /// </summary>
        public double Ratio4PtzD
        {
            get { return _ratio4PtzD; }
            set
            {
                _ratio4PtzD = value;
                // Same en-US number form as the other ratios.
                SetProperty(Ratio4PtzDProperty, _ratio4PtzD.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion Ratio4PtzD

        #region RatioPanorama
        /// <summary>
        /// RatioPanorama accessor
        /// </summary>
        public double RatioPanorama
        {
            get { return _ratioPanorama; }
            set
            {
                _ratioPanorama = value;
                // Same en-US number form; LoadProperty restores 1.0 if this text cannot be parsed.
                SetProperty(RatioPanoramaProperty, _ratioPanorama.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion RatioPanorama

        #region RatioWPanorama
        /// <summary>
        /// RatioWPanorama accessor
        /// </summary>
        public double RatioWPanorama
        {
            get { return _ratioWPanorama; }
            set
            {
                _ratioWPanorama = value;
                // Same en-US number form; LoadProperty restores 1.0 if this text cannot be parsed.
                SetProperty(RatioWPanoramaProperty, _ratioWPanorama.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion RatioWPanorama

        #region CutPosPanorama
        /// <summary>
        /// PositionPanorama accessor
        /// </summary>
        public Point CutPosPanorama
        {
            get { return _cutPosPanorama; }
            set
            {
                _cutPosPanorama = value;
                // Stored as x,y text like the four cut positions.
                SetProperty(CutPosPanoramaProperty, _cutPosPanorama.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion CutPosPanorama

        #region CutPosWPanorama
        /// <summary>
        /// PositionWPanorama accessor
        /// </summary>
        public Point CutPosWPanorama
        {
            get { return _cutPosWPanorama; }
            set
            {
                _cutPosWPanorama = value;
                // Stored as x,y text like the four cut positions.
                SetProperty(CutPosWPanoramaProperty, _cutPosWPanorama.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion CutPosWPanorama

        #region FishEyeSeamLessCount
        /// <summary>
        /// FishEyeSeamLessCount Accessor
        /// </summary>
        public int FishEyeSeamLessCount
        {
            get { return _fishEyeSeamLessCount; }
            set
            {
                _fishEyeSeamLessCount = value;
                // The count is stored as plain digits; on load it is capped at the fisheye
                // WheelZoomStep option, so a larger value set here comes back smaller after a
                // reload.
                SetProperty(FishEyeSeamLessCountProperty, _fishEyeSeamLessCount.ToString(CultureInfo.CreateSpecificCulture(@"en-US")));
            }
        }
        #endregion FishEyeSeamLessCount

        #endregion Accessor   

        #region Storage utilized parameters

        /// <summary>
        /// Method to Load utilized Property
        /// </summary>
        private void LoadProperty()
        {
            // Common Property
            string rawValue = GetProperty(ClientControl.EmbeddedCameraFQIDProperty);
            // A missing or empty string leaves _selectedCamera null, so a view item with no stored
            // camera has no SelectedCamera after loading.
            if (!string.IsNullOrEmpty(rawValue))
            {
                FQID fqID = new FQID(rawValue);
                // Rebuilds the FQID from the XML written by the SelectedCamera setter and looks
                // the item up in the platform configuration; the field is set directly, so loading
                // does not call SetProperty again.
                _selectedCamera = Configuration.Instance.GetItem(fqID);
            }

            rawValue = GetProperty(FishEyeDecodeModeProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Enum.TryParse always assigns its out argument, so text naming no member leaves
                // the field at the enum's zero value; numeric strings are also accepted, and the
                // name match is case-sensitive.
                Enum.TryParse(rawValue, out _fishEyeDecodeMode);
            }
            rawValue = GetProperty(InstallationStyleProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same rule as the decode mode: a failed parse writes the enum's zero value into
                // _installationStyle.
                Enum.TryParse(rawValue, out _installationStyle);
            }
            rawValue = GetProperty(ReceivedImageSizeProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Expects the w,h text or Empty written by the ReceivedImageSize setter;
                    // Size.Parse throws on malformed text or negative dimensions.
                    _receivedImageSize = Size.Parse(rawValue);
                }
                catch (Exception)
                {
                    // Unlike the point blocks below, a failed size parse restores Size.Empty
                    // explicitly.
                    _receivedImageSize = ReceivedImageSize_DEF;
                }
            }

            #region Point Property

            rawValue = GetProperty(CutPosAProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Point.Parse throws on malformed text, and the empty catch then keeps
                    // whatever _cutPosA already held, which after construction is (-1,-1).
                    _cutPosA = Point.Parse(rawValue);
                }
                catch (Exception)
                {
                }
            }

            rawValue = GetProperty(CutPosBProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Same handling as CutPosA: bad text keeps the current value.
                    _cutPosB = Point.Parse(rawValue);
                }
                catch (Exception)
                {
                }
            }

            rawValue = GetProperty(CutPosCProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Same handling as CutPosA: bad text keeps the current value.
                    _cutPosC = Point.Parse(rawValue);
                }
                catch (Exception)
                {
                }
            }

            rawValue = GetProperty(CutPosDProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Same handling as CutPosA: bad text keeps the current value.
                    _cutPosD = Point.Parse(rawValue);
                }
                catch (Exception)
                {
                }
            }

            #endregion Point Property

            #region Double Property

            rawValue = GetProperty(StartAngleWPanoramaProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // A failed parse leaves 0 in the field, which equals StartAngleWPanorama_DEF, so
                // this block needs no explicit fallback.
                double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _startAngleWPanorama);
            }

            rawValue = GetProperty(Ratio1PtzProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // TryParse writes 0 on failure, so the default 1.0 is put back by hand; e.g.
                // stored text abc loads as 1.0, while 2.5 loads as 2.5.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratio1Ptz))
                {
                    _ratio1Ptz = Ratio1Ptz_DEF;
                }
            }

            rawValue = GetProperty(Ratio4PtzAProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same fallback: unparsable text becomes 1.0, not 0.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratio4PtzA))
                {
                    _ratio4PtzA = Ratio4PtzA_DEF;
                }
            }

            rawValue = GetProperty(Ratio4PtzBProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same fallback: unparsable text becomes 1.0, not 0.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratio4PtzB))
                {
                    _ratio4PtzB = Ratio4PtzB_DEF;
                }
            }

            rawValue = GetProperty(Ratio4PtzCProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same fallback: unparsable text becomes 1.0, not 0.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratio4PtzC))
                {
                    _ratio4PtzC = Ratio4PtzC_DEF;
                }
            }

            rawValue = GetProperty(Ratio4PtzDProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same fallback: unparsable text becomes 1.0, not 0.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratio4PtzD))
                {
                    _ratio4PtzD = Ratio4PtzD_DEF;
                }
            }

            rawValue = GetProperty(RatioPanoramaProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same fallback: unparsable text becomes 1.0, not 0.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratioPanorama))
                {
                    _ratioPanorama = RatioPanorama_DEF;
                }
            }

            rawValue = GetProperty(RatioWPanoramaProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                // Same fallback: unparsable text becomes 1.0, not 0.
                if (!double.TryParse(rawValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture(@"en-US"), out _ratioWPanorama))
                {
                    _ratioWPanorama = RatioWPanorama_DEF;
                }
            }

            #endregion Double Property

            #region Point Property

            rawValue = GetProperty(CutPosPanoramaProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Bad text keeps the current value, (-1,-1) after construction.
                    _cutPosPanorama = Point.Parse(rawValue);
                }
                catch (Exception)
                {
                }
            }

            rawValue = GetProperty(CutPosWPanoramaProperty);
            if (!string.IsNullOrEmpty(rawValue))
            {
                try
                {
                    // Bad text keeps the current value, (-1,-1) after construction.
                    _cutPosWPanorama = Point.Parse(rawValue);
                }
                catch (Exception)
                {
                }
            }

            rawValue = GetProperty(FishEyeSeamLessCountProperty);
            // int.TryParse here uses the current culture, and on failure it writes 0, which
            // matches FishEyeSeamLessCount_DEF; the clamp below runs only after a successful
            // parse.
            if (!string.IsNullOrEmpty(rawValue) && int.TryParse(rawValue, out _fishEyeSeamLessCount))
            {
                // Only an upper bound is applied: e.g. with WheelZoomStep 5, a stored 8 loads as
                // 5, while 3 or a negative value loads unchanged.
                int cnt = DewarpPluginDefinition.OptionSettingInstance.FishEye.WheelZoomStep;
                if (_fishEyeSeamLessCount > cnt) { _fishEyeSeamLessCount = cnt; }
            }

            #endregion Point Property
        }
        #endregion Storage utilized parameters

        #endregion Private methods
    }
}
