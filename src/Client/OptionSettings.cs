/*
 * Holds the client's option settings as an XML-serializable tree of five sections, whose
 * constructors fill in defaults. After loading, CheckAndCorrection on the root runs each section's
 * own check. That check tests every value against inclusive limits, replaces any out-of-range
 * value with its default and logs a warning, then logs the value actually kept. SystemSettings is
 * not part of that chain and its check has no body, so OutputLog is kept as loaded. Limits and
 * defaults live in private readonly fields, which XmlSerializer skips because it only handles
 * public members.
 */
using TelraDex.Client.Log;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace TelraDex.Client
{
    public class OptionSettings
    {
        /// <summary>
        /// XmlSerializer builds objects through this parameterless constructor and then overwrites
        /// only the elements present in the XML. Any section or value missing from the file keeps
        /// the default set here.
        /// </summary>
        public OptionSettings()
        {
            Dewarp = new DewarpSettings();
            Smooth = new SmoothSettings();
            System = new SystemSettings();
            FishEye = new FishEyeSettings();
            Debug = new DebugSettings();
        }

        /// <summary>
        /// Runs the Dewarp, Smooth, FishEye and Debug checks in that order, so their log lines
        /// appear in that order. A null logger skips every message, but values are still corrected.
        /// </summary>
        public void CheckAndCorrection(Action<CommonLog.OutputType, string> logger)
        {
            Dewarp.CheckAndCorrection(logger);
            Smooth.CheckAndCorrection(logger);
            FishEye.CheckAndCorrection(logger);
            Debug.CheckAndCorrection(logger);
        }

        /// <summary>
        /// Element names match the property names, so the sections appear in the file as elements
        /// named Dewarp, Smooth, System, FishEye and Debug.
        /// </summary>
        [XmlElement("Dewarp")]
        public DewarpSettings Dewarp { get; set; }

        [XmlElement("Smooth")]
        public SmoothSettings Smooth { get; set; }

        [XmlElement("System")]
        public SystemSettings System { get; set; }

        [XmlElement("FishEye")]
        public FishEyeSettings FishEye { get; set; }

        [XmlElement("Debug")]
        public DebugSettings Debug { get; set; }
    }

    /// <summary>
    /// XmlRoot only names this type when it is serialized on its own. Inside OptionSettings, the
    /// XmlElement name on the property applies.
    /// </summary>
    [XmlRoot("Dewarp")]
    public class DewarpSettings
    {
        private readonly int CAMERA_PROJECTION_DEF = 1;
        private readonly int CAMERA_PROJECTION_MIN = 0;
        private readonly int CAMERA_PROJECTION_MAX = 4;

        /// <summary>
        /// Both coordinates default to -2, the lowest allowed value; each axis may range from -2 to
        /// 3839.
        /// </summary>
        private readonly Point CENTER_POSITION_DEF = new Point(-2, -2);
        private readonly int CENTER_POSITION_MIN = -2;
        private readonly int CENTER_POSITION_MAX = 3839;

        private readonly Point ANGLEOFVIEW_DEF = new Point(90, 90);
        private readonly int ANGLEOFVIEW_MIN = 45;
        private readonly int ANGLEOFVIEW_MAX = 135;

        private readonly int CROP_ADJUST_DEF = 2;
        private readonly int CROP_ADJUST_MIN = 0;
        private readonly int CROP_ADJUST_MAX = 4;

        private readonly decimal WHEEL_ZOOM_COEFF_DEF = 1.10m;
        private readonly decimal WHEEL_ZOOM_COEFF_MIN = 1.01m;
        private readonly decimal WHEEL_ZOOM_COEFF_MAX = 2.00m;

        public DewarpSettings()
        {
            CameraProjection = CAMERA_PROJECTION_DEF;
            CenterPosition = CENTER_POSITION_DEF;
            AngleOfView = ANGLEOFVIEW_DEF;
            CropAdjust = CROP_ADJUST_DEF;
            WheelZoomCoeff = WHEEL_ZOOM_COEFF_DEF;
        }

        /// <summary>
        /// Every value is widened to decimal for the inclusive range test, so int and decimal
        /// settings share one checker. Example: a CameraProjection of 7 logs the warning
        /// "DewarpSettings argument value error(0 - 4). CameraProjection was specified as 7,
        /// CameraProjection use default." followed by "CameraProjection use 1."
        /// </summary>
        public void CheckAndCorrection(Action<CommonLog.OutputType, string> logger)
        {
            Func<string, decimal, decimal, decimal, bool> checker = (propertyName, val, min, max) =>
            {
                if (min <= val && val <= max)
                {
                    return true;
                }
                // The warning names the limits first, then the property and the rejected value.
                // The information line from logOut follows with the value that was kept, so each
                // property gives one or two log lines.
                logger?.Invoke(CommonLog.OutputType.Warning, String.Format("DewarpSettings argument value error({0} - {1})." +
                    " {2} was specified as {3}, {4} use default.", min, max, propertyName, val, propertyName));
                return false;
            };

            Action<string, decimal> logOut = (propertyName, val) =>
            {
                logger?.Invoke(CommonLog.OutputType.Information, string.Format("{0} use {1}.", propertyName, val));
            };

            CameraProjection = checker("CameraProjection", CameraProjection, CAMERA_PROJECTION_MIN, CAMERA_PROJECTION_MAX)
                ? CameraProjection : CAMERA_PROJECTION_DEF;
            logOut("CameraProjection", CameraProjection);

            // Each axis is checked and replaced separately, so (5000, 100) becomes (-2, 100)
            // rather than the whole default point. This point and AngleOfView both log under the
            // names X and Y, so their messages can be told apart only by order.
            int xVal = checker("X", CenterPosition.X, CENTER_POSITION_MIN, CENTER_POSITION_MAX) ? CenterPosition.X : CENTER_POSITION_DEF.X;
            int yVal = checker("Y", CenterPosition.Y, CENTER_POSITION_MIN, CENTER_POSITION_MAX) ? CenterPosition.Y : CENTER_POSITION_DEF.Y;
            CenterPosition = new Point(xVal, yVal);
            logOut("X", xVal);
            logOut("Y", yVal);

            // Example: (30, 120) fails only on X and becomes (90, 120).
            int xAngleVal = checker("X", AngleOfView.X, ANGLEOFVIEW_MIN, ANGLEOFVIEW_MAX) ? AngleOfView.X : ANGLEOFVIEW_DEF.X;
            int yAngleVal = checker("Y", AngleOfView.Y, ANGLEOFVIEW_MIN, ANGLEOFVIEW_MAX) ? AngleOfView.Y : ANGLEOFVIEW_DEF.Y;
            AngleOfView = new Point(xAngleVal, yAngleVal);
            logOut("X", xAngleVal);
            logOut("Y", yAngleVal);

            CropAdjust = checker("CropAdjust", CropAdjust, CROP_ADJUST_MIN, CROP_ADJUST_MAX) ? CropAdjust : CROP_ADJUST_DEF;
            logOut("CropAdjust", CropAdjust);

            // A decimal keeps its scale when formatted, so the default logs as "WheelZoomCoeff use
            // 1.10." A value of 2.5 is above 2.00 and is replaced by 1.10.
            WheelZoomCoeff = checker("WheelZoomCoeff", WheelZoomCoeff, WHEEL_ZOOM_COEFF_MIN, WHEEL_ZOOM_COEFF_MAX)
                ? WheelZoomCoeff : WHEEL_ZOOM_COEFF_DEF;
            logOut("WheelZoomCoeff", WheelZoomCoeff);
        }

        public int CameraProjection { get; set; }
        public Point CenterPosition { get; set; }
        public Point AngleOfView { get; set; }
        public int CropAdjust { get; set; }
        public decimal WheelZoomCoeff { get; set; }
    }

    [XmlRoot("Smooth")]
    public class SmoothSettings
    {
        private readonly int MOVETIME_DEF = 330;
        private readonly int MOVETIME_MIN = 20;
        private readonly int MOVETIME_MAX = 2000;

        private readonly int MOVECOUNT_DEF = 10;
        private readonly int MOVECOUNT_MIN = 10;
        private readonly int MOVECOUNT_MAX = 100;

        public SmoothSettings()
        {
            MoveTime = MOVETIME_DEF;
            MoveCount = MOVECOUNT_DEF;
        }

        public void CheckAndCorrection(Action<CommonLog.OutputType, string> logger)
        {
            Func<string, decimal, decimal, decimal, bool> checker = (propertyName, val, min, max) =>
            {
                if (min <= val && val <= max)
                {
                    return true;
                }
                logger?.Invoke(CommonLog.OutputType.Warning, String.Format("SmoothSettings argument value error({0} - {1})." +
                    " {2} was specified as {3}, {4} use default.", min, max, propertyName, val, propertyName));
                return false;
            };

            Action<string, decimal> logOut = (propertyName, val) =>
            {
                logger?.Invoke(CommonLog.OutputType.Information, string.Format("{0} use {1}.", propertyName, val));
            };

            MoveTime = checker("MoveTime", MoveTime, MOVETIME_MIN, MOVETIME_MAX) ? MoveTime : MOVETIME_DEF;
            logOut("MoveTime", MoveTime);

            // The default equals the minimum, so a MoveCount below 10 and one above 100 both end
            // up as 10.
            MoveCount = checker("MoveCount", MoveCount, MOVECOUNT_MIN, MOVECOUNT_MAX) ? MoveCount : MOVECOUNT_DEF;
            logOut("MoveCount", MoveCount);

        }

        public int MoveTime { get; set; }
        public int MoveCount { get; set; }
    }

    [XmlRoot("System")]
    public class SystemSettings
    {
        /// <summary>
        /// Kept as a string rather than an int, so XmlSerializer reads any text here without a
        /// number format error.
        /// </summary>
        private readonly string OUTPUTLOG_DEF = "0";

        public SystemSettings()
        {
            OutputLog = OUTPUTLOG_DEF;
        }

        public void CheckAndCorrection(Action<CommonLog.OutputType, string> logger)
        {
        }

        public string OutputLog { get; set; }
    }

    [XmlRoot("FishEye")]
    public class FishEyeSettings
    {
        private readonly int WHEELZOOMSTEP_DEF = 10;
        private readonly int WHEELZOOMSTEP_MIN = 1;
        private readonly int WHEELZOOMSTEP_MAX = 30;

        private readonly decimal WHEELZOOMRATIO_DEF = 0.5m;
        private readonly decimal WHEELZOOMRATIO_MIN = 0.01m;
        private readonly decimal WHEELZOOMRATIO_MAX = 1.0m;

        private readonly decimal WHEELFOCALLENGTH_DEF = 0.75m;
        private readonly decimal WHEELFOCALLENGTH_MIN = 0.25m;
        private readonly decimal WHEELFOCALLENGTH_MAX = 1.0m;

        public FishEyeSettings()
        {
            WheelZoomStep = WHEELZOOMSTEP_DEF;
            WheelZoomRatio = WHEELZOOMRATIO_DEF;
            WheelFocalLength = WHEELFOCALLENGTH_DEF;
        }

        /// <summary>
        /// Same check-then-log pattern as DewarpSettings. WheelZoomStep is an int compared as a
        /// decimal. The two ratios accept 0.01 to 1.0 and 0.25 to 1.0 inclusive, so exactly 1.0
        /// passes, while 1.5 for WheelZoomRatio becomes 0.5.
        /// </summary>
        public void CheckAndCorrection(Action<CommonLog.OutputType, string> logger)
        {
            Func<string, decimal, decimal, decimal, bool> checker = (propertyName, val, min, max) =>
            {
                if (min <= val && val <= max)
                {
                    return true;
                }
                logger?.Invoke(CommonLog.OutputType.Warning, String.Format("FishEyeSettings argument value error({0} - {1})." +
                    " {2} was specified as {3}, {4} use default.", min, max, propertyName, val, propertyName));
                return false;
            };

            Action<string, decimal> logOut = (propertyName, val) =>
            {
                logger?.Invoke(CommonLog.OutputType.Information, string.Format("{0} use {1}.", propertyName, val));
            };

            WheelZoomStep = checker("WheelZoomStep", WheelZoomStep, WHEELZOOMSTEP_MIN, WHEELZOOMSTEP_MAX) ? WheelZoomStep : WHEELZOOMSTEP_DEF;
            logOut("WheelZoomStep", WheelZoomStep);

            WheelZoomRatio = checker("WheelZoomRatio", WheelZoomRatio, WHEELZOOMRATIO_MIN, WHEELZOOMRATIO_MAX) ? WheelZoomRatio : WHEELZOOMRATIO_DEF;
            logOut("WheelZoomRatio", WheelZoomRatio);

            WheelFocalLength = checker("WheelFocalLength", WheelFocalLength, WHEELFOCALLENGTH_MIN, WHEELFOCALLENGTH_MAX) ? WheelFocalLength : WHEELFOCALLENGTH_DEF;
            logOut("WheelFocalLength", WheelFocalLength);

        }

        public int WheelZoomStep { get; set; }
        public decimal WheelZoomRatio { get; set; }
        public decimal WheelFocalLength { get; set; }
    }

    [XmlRoot("Debug")]
    public class DebugSettings
    {
        private readonly int OUTPUTMODE_DEF = 0;
        private readonly int OUTPUTMODE_MIN = 0;
        private readonly int OUTPUTMODE_MAX = 1;

        public DebugSettings()
        {
            OutputMode = OUTPUTMODE_DEF;
        }

        /// <summary>
        /// OutputMode accepts only 0 or 1. For example, 2 logs a warning and becomes 0, and -1
        /// becomes 0 as well.
        /// </summary>
        public void CheckAndCorrection(Action<CommonLog.OutputType, string> logger)
        {
            Func<string, decimal, decimal, decimal, bool> checker = (propertyName, val, min, max) =>
            {
                if (min <= val && val <= max)
                {
                    return true;
                }
                logger?.Invoke(CommonLog.OutputType.Warning, String.Format("DebugSettings argument value error({0} - {1})." +
                    " {2} was specified as {3}, {4} use default.", min, max, propertyName, val, propertyName));
                return false;
            };

            Action<string, decimal> logOut = (propertyName, val) =>
            {
                logger?.Invoke(CommonLog.OutputType.Information, string.Format("{0} use {1}.", propertyName, val));
            };

            OutputMode = checker("OutputMode", OutputMode, OUTPUTMODE_MIN, OUTPUTMODE_MAX) ? OutputMode : OUTPUTMODE_DEF;
            logOut("OutputMode", OutputMode);
        }
        public int OutputMode { get; set; }
    }
}
