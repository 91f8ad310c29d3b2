/*
 * A toolbar button bound to one view item in one window. Init records that view item and window
 * and sets the title, tooltip and icon from the item type given by the toolbar plugin. Activate
 * then sends a ViewItemToolbarActivated message whose data is that type, addressed by the view
 * item's and window's FQIDs. Init must therefore run before Activate, since Activate reads both
 * FQIDs.
 */
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace TelraDex.Client
{
    /// <summary>
    /// ツールバーボタンクラス
    /// </summary>
    public class TelraDexViewItemToolbarPluginInstance : ViewItemToolbarPluginInstance
    {
        #region Private 変数

        /// <summary>
        /// 親となるItem
        /// </summary>
        private Item _viewItemInstance = null;
        /// <summary>
        /// Window Item
        /// </summary>
        private Item _window = null;

        /// <summary>
        /// アイテムの種類
        /// </summary>
        private DewarpPluginViewItemToolbarPlugin.ToolBarItemType _itemType;

        /// <summary>
        /// Iconのイメージ
        /// </summary>
        private System.Drawing.Image _icon = null;

        #endregion Private 変数

        #region Constructor

        /// <summary>
        /// パラメータ付きコンストラクタ
        /// </summary>
        /// <param name="type">アイテムの種類</param>
        /// <param name="icon">アイコン </param>
        public TelraDexViewItemToolbarPluginInstance(DewarpPluginViewItemToolbarPlugin.ToolBarItemType type, System.Drawing.Image icon)
            : base()
        {
            _itemType = type;
            // The icon is owned and later disposed by the toolbar plugin; this instance's Close
            // does not release it.
            _icon = icon;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="viewItemInstance"></param>
        /// <param name="window"></param>
        public override void Init(Item viewItemInstance, Item window)
        {
            _viewItemInstance = viewItemInstance;
            _window = window;
            // Title and tooltip get the same text, derived from the item type.
            Title = EnumEx.ToStringFromEnum(_itemType);
            Tooltip = EnumEx.ToStringFromEnum(_itemType);
            Icon = _icon;
        }

        /// <summary>
        /// Activate
        /// </summary>
        public override void Activate()
        {
            Message msg = new Message(DewarpPluginDefinition.ViewItemToolbarActivated);
            // Every button sends the same message id, so the receiver tells them apart by this
            // ToolBarItemType value.
            msg.Data = _itemType;
            EnvironmentManager.Instance.SendMessage(msg, _viewItemInstance.FQID, _window.FQID);
        }

        /// <summary>
        /// Close
        /// </summary>
        public override void Close()
        {
        }
        #endregion
    }
}
