// Stand-in for the Milestone XProtect MIP SDK (VideoOS.Platform.Client): the Smart Client's view item,
// toolbar and export bases and its client state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using UserControl = System.Windows.Controls.UserControl;

namespace VideoOS.Platform.Client
{
    public enum WorkSpaceState
    {
        Normal,
        Setup
    }

    public enum ToolbarPluginOverflowMode
    {
        AlwaysInOverflow
    }

    /// <summary>Creates the view item managers of one kind of view item.</summary>
    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract Image Icon { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>Holds one view item's properties, kept in memory by this stand-in.</summary>
    public abstract class ViewItemManager
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        protected ViewItemManager(string name)
        {
        }

        public FQID FQID { get; set; }

        public event EventHandler PropertyChangedEvent;

        public virtual void PropertiesLoaded()
        {
        }

        public abstract ViewItemWpfUserControl GenerateViewItemWpfUserControl();

        public string GetProperty(string key)
        {
            return _properties.TryGetValue(key, out string value) ? value : null;
        }

        public void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        /// <summary>
        /// This stub only raises PropertyChangedEvent, and the properties stay in memory, unlike
        /// the MIP SDK, which saves them with the view's configuration.
        /// </summary>
        public void SaveProperties()
        {
            PropertyChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Where a view item is shown.</summary>
    public class WindowInformation
    {
        public Item ViewAndLayoutItem { get; set; }
        public Guid WindowId { get; set; }
        public Item Window { get; set; }
        public Mode Mode { get; set; }
    }

    /// <summary>The WPF control that a view item shows.</summary>
    public class ViewItemWpfUserControl : UserControl
    {
        public event EventHandler ClickEvent;
        public event EventHandler DoubleClickEvent;

        public WindowInformation WindowInformation { get; set; }

        public virtual bool Maximizable => false;
        public virtual bool Selectable => false;
        public virtual bool Selected { get; set; }

        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }

        public virtual void Print()
        {
            Print(GetType().Name, string.Empty);
        }

        public void Print(string name, string information)
        {
            Trace.WriteLine("Print: " + name + ": " + information);
        }

        protected void FireClickEvent()
        {
            ClickEvent?.Invoke(this, EventArgs.Empty);
        }

        protected void FireDoubleClickEvent()
        {
            DoubleClickEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Where a toolbar button is shown.</summary>
    public class ViewItemToolbarPlaceDefinition
    {
        public List<Guid> ViewItemIds { get; set; } = new List<Guid>();
        public List<Guid> WorkSpaceIds { get; set; } = new List<Guid>();
        public List<WorkSpaceState> WorkSpaceStates { get; set; } = new List<WorkSpaceState>();
    }

    /// <summary>A kind of toolbar button on view items.</summary>
    public abstract class ViewItemToolbarPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual ToolbarPluginOverflowMode ToolbarPluginOverflowMode => ToolbarPluginOverflowMode.AlwaysInOverflow;
        public ViewItemToolbarPlaceDefinition ViewItemToolbarPlaceDefinition { get; } = new ViewItemToolbarPlaceDefinition();
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance();
    }

    /// <summary>A toolbar button on one view item.</summary>
    public abstract class ViewItemToolbarPluginInstance
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public Image Icon { get; set; }
        public abstract void Init(Item viewItemInstance, Item window);
        public abstract void Activate();
        public abstract void Close();
    }

    /// <summary>The Smart Client's colours.</summary>
    public class ClientTheme
    {
        public Color ViewItemHeaderColor { get; set; } = Color.FromArgb(64, 64, 64);
        public Color ViewItemHeaderTextColor { get; set; } = Color.White;
        public Color ViewItemSelectedHeaderColor { get; set; } = Color.FromArgb(0, 96, 160);
        public Color ViewItemSelectedHeaderTextColor { get; set; } = Color.White;
    }

    /// <summary>The Smart Client's state.</summary>
    public class ClientControl
    {
        public static readonly Guid LiveBuildInWorkSpaceId = new Guid("6f4d1d5b-2b8c-4cbd-8d3e-1a5f0c1a0010");
        public static readonly Guid PlaybackBuildInWorkSpaceId = new Guid("6f4d1d5b-2b8c-4cbd-8d3e-1a5f0c1a0011");
        public const string EmbeddedCameraFQIDProperty = "EmbeddedCameraFQID";

        public static ClientControl Instance { get; } = new ClientControl();

        public ClientTheme Theme { get; } = new ClientTheme();
        public WorkSpaceState WorkSpaceState { get; set; } = WorkSpaceState.Normal;
    }

    /// <summary>What an export is asked for.</summary>
    public class ExportParameters
    {
    }

    /// <summary>A plug-in's part in an export.</summary>
    public abstract class ExportManager
    {
        protected ExportManager(ExportParameters exportParameters)
        {
            ExportParameters = exportParameters;
        }

        public ExportParameters ExportParameters { get; }
        public abstract bool IncludePluginFilesInExport { get; }
        public abstract string LastErrorMessage { get; }
        public abstract int Progress { get; }
        public abstract void ExportStarting();
        public abstract void ExportComplete();
        public abstract void ExportFailed();
        public abstract void ExportCancelled();
    }
}
