/*
 * Describes one toolbar button per ToolBarItemType for TelraDex view items. Init loads the icon
 * for its type and limits the button to the TelraDex view item in the live and playback
 * workspaces. SetIconDisplay then picks the workspace states by type.
 * GenerateViewItemToolbarPluginInstance passes the type and the one icon object to each button
 * instance. Close disposes that icon, so instances must not use it afterwards. The button is
 * always placed in the overflow menu.
 */
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Data;
using System;
using System.Windows;

namespace TelraDex.Client
{
    /// <summary>
    /// ViewItemToolbarPlugin Class
    /// </summary>
    public class DewarpPluginViewItemToolbarPlugin : ViewItemToolbarPlugin
    {
        #region ToolBarItemType enum
        /// <summary>
        /// ToolBarItemType Enumeration type
        /// </summary>
        public enum ToolBarItemType
        {
            /// <summary>
            /// None
            /// </summary>
            None,

            /// <summary>
            /// DewarpStyle
            /// </summary>
            DewarpStyle,
            /// <summary>
            /// FisheyeControl
            /// </summary>
            FisheyeControl,
            /// <summary>
            /// InstallationStyle
            /// </summary>
            InstallationStyle,
            /// <summary>
            /// CameraSetting
            /// </summary>
            CameraSetting
        }
        #endregion ToolBarItemType enum

        #region Private variables
        /// <summary>
        /// The type of item
        /// </summary>
        private ToolBarItemType _itemType;

        /// <summary>
        /// Image of Icon
        /// </summary>
        private System.Drawing.Image _icon = null;
        #endregion Private variables

        #region Constructor
        /// <summary>
        /// パラメータ付きコンストラクタ
        /// </summary>
        /// <param name="type">アイテムの種類</param>
        public DewarpPluginViewItemToolbarPlugin(ToolBarItemType type)
            : base()
        {
            // The type drives the icon, the workspace states chosen in SetIconDisplay and the data
            // each generated instance sends on activation.
            _itemType = type;
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Id
        /// </summary>
        public override Guid Id
        {
            get { return DewarpPluginDefinition.TelraDexViewItemToolbarPluginId; }
        }

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get { return "TelraDex"; }
        }

        public override ToolbarPluginOverflowMode ToolbarPluginOverflowMode
        {
            get { return ToolbarPluginOverflowMode.AlwaysInOverflow; }
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {
            // プロパティ追加にあたり、GUIDの更新がされていない場合はここで通知する
            if (Id == new Guid(@"33333333-3333-3333-3333-333333333333"))
            {
                // The box is only shown; Init carries on and registers the toolbar placement
                // regardless.
                MessageBox.Show(@"Default GUID has not been replaced for TelraDexViewItemToolbarPluginId!");
            }

            // Iconの取得
            _icon = _itemType.ToIconFromEnum();
            // Restricts the button to view items made by the TelraDex view item plugin, whose Id
            // is this same Guid.
            ViewItemToolbarPlaceDefinition.ViewItemIds = new List<Guid>() { DewarpPluginDefinition.TelraDexViewItemPlugin };
            ViewItemToolbarPlaceDefinition.WorkSpaceIds = new List<Guid>()
            {
                ClientControl.LiveBuildInWorkSpaceId,
                ClientControl.PlaybackBuildInWorkSpaceId
            };
            SetIconDisplay();
        }

        /// <summary>
        /// マルチモード（ワークスペース別）での表示有無を決定する
        /// </summary>
        private void SetIconDisplay()
        {
            // Each case replaces WorkSpaceStates with a new list; None falls to default and leaves
            // the states unchanged.
            switch (_itemType)
            {
                // Normal Mode(Box only)
                case ToolBarItemType.DewarpStyle:
                // DewarpStyle falls through to this case, so both it and CameraSetting appear in
                // the Normal and Setup states.
                case ToolBarItemType.CameraSetting:
                    ViewItemToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal, WorkSpaceState.Setup };
                    break;
                // Combination Mode
                case ToolBarItemType.FisheyeControl:
                    // FisheyeControl appears only in the Normal state.
                    ViewItemToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal };
                    break;
                // Setup method
                case ToolBarItemType.InstallationStyle:
                    // InstallationStyle appears only in the Setup state.
                    ViewItemToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Setup };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        public override void Close()
        {
            // Iconの開放
            if (_icon != null)
            {
                // The same Image object was handed to every generated instance, so disposing it
                // here affects them too; setting null guards against a second Dispose on a
                // repeated Close.
                _icon.Dispose();
                _icon = null;
            }
        }

        /// <summary>
        /// Generate ViewItemToolbarPluginInstance
        /// </summary>
        /// <returns>ViewItemToolbarPluginInstance</returns>
        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            // No copy is made: each instance gets the reference owned by this plugin.
            return new TelraDexViewItemToolbarPluginInstance(_itemType, _icon);
        }

        #endregion Public methods
    }
}
