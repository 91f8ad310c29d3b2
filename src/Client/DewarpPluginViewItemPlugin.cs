using static TelraDex.Client.Common;
using System;
using System.Drawing;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace TelraDex.Client
{
    /// <summary>
    /// A ViewItemPlugin to generate the ViewItemManager
    /// </summary>
    public class DewarpPluginViewItemPlugin : ViewItemPlugin
    {
        #region Constructor

        /// <summary>
        /// Generate an instance of the DewarpPluginViewItemPlugin.
        /// </summary>
        public DewarpPluginViewItemPlugin()
        {            
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Called when the ViewItemPlugin is loaded.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Called when the ViewItemPlugin is closed.
        /// </summary>
        public override void Close()
        {
        }
        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Get Guid for the ViewItemPlugin.
        /// </summary>        
        public override Guid Id
        {
            // The platform identifies this view item type by this Guid, so changing it makes it a
            // different plugin from the one views were built with.
            get { return DewarpPluginDefinition.TelraDexViewItemPlugin; }
        }

        /// <summary>
        /// Get icon for the ViewItemPlugin.
        /// </summary>        
        public override Image Icon
        {
            get { return DewarpPluginDefinition.TreeNodeImage; }
        }

        /// <summary>
        /// Get/set name for the ViewItemPlugin.
        /// </summary>        
        public override string Name
        {
            // Fixed display name for the view item type; it is not localized.
            get { return "TelraDex"; }
        }
        #endregion Public properties

        /// <summary>
        /// Generate the ViewItemManager for the ViewItemPlugin
        /// </summary>
        /// <returns>Generated ViewItemManager</returns>
        public override ViewItemManager GenerateViewItemManager()
        {
            // A new manager is created on every call, so each view item placed in a view gets its
            // own manager and state.
            return new DewarpPluginViewItemManager();
        }
    }
}
