// The example host: does the Smart Client's part in starting a plug-in (plugin.def, the DLL, its
// PluginDefinition, Init, the plug-ins it hands over, Close) and no more: the view items need WPF.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace TelraDexHost
{
    public static class Program
    {
        /// <summary>
        /// Exceptions from plugin.def, LoadFrom, CreateInstance or a plug-in's own methods are not
        /// caught here, so they end the host; 0 is returned only after every plug-in has been
        /// started.
        /// </summary>
        public static int Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : DefaultPluginFolder();
            XmlDocument definition = new XmlDocument();
            definition.Load(Path.Combine(folder, "plugin.def"));
            // Each file element under the plugin root names one DLL in the folder by its name
            // attribute, and every concrete PluginDefinition subclass found in it is created and
            // started in turn.
            foreach (XmlElement file in definition.SelectNodes("/plugin/file"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, file.GetAttribute("name")));
                // IsSubclassOf leaves out PluginDefinition itself, and the IsAbstract test drops
                // abstract bases; a subclass without a public parameterless constructor makes
                // CreateInstance throw.
                foreach (Type type in LoadableTypes(assembly).Where(t => t.IsSubclassOf(typeof(PluginDefinition)) && !t.IsAbstract))
                {
                    Start((PluginDefinition)Activator.CreateInstance(type));
                }
            }
            return 0;
        }

        private static void Start(PluginDefinition plugin)
        {
            // Init must come first: DewarpPluginDefinition fills ViewItemPlugins and
            // ViewItemToolbarPlugins only there, so read before it they would be empty.
            plugin.Init();
            Console.WriteLine("Plug-in: {0} ({1})", plugin.Name, plugin.Id);
            foreach (ViewItemPlugin viewItemPlugin in plugin.ViewItemPlugins)
            {
                Console.WriteLine("  View item plug-in: {0} ({1})", viewItemPlugin.Name, viewItemPlugin.Id);
            }

            // Each button's Init needs a view item and the window it sits in; both are built here
            // with fresh GUIDs, and only the window's FQID gets Kind.Window.
            Item window = new Item(new FQID { ObjectId = Guid.NewGuid(), ObjectIdString = "0", Kind = Kind.Window }, "Window");
            Item viewItem = new Item(new FQID { ObjectId = Guid.NewGuid(), ObjectIdString = "1" }, "1");
            foreach (ViewItemToolbarPlugin toolbarPlugin in plugin.ViewItemToolbarPlugins)
            {
                ViewItemToolbarPluginInstance button = toolbarPlugin.GenerateViewItemToolbarPluginInstance();
                button.Init(viewItem, window);
                Console.WriteLine("  Toolbar button: {0} (tooltip: {1})", button.Title, button.Tooltip);
            }

            // An empty ExportParameters is enough for the listing; a plug-in that returns null is
            // reported as having no export manager.
            ExportManager exportManager = plugin.GenerateExportManager(new ExportParameters());
            Console.WriteLine("  Export manager: {0}", exportManager == null ? "none"
                : exportManager.GetType().Name + ", plug-in files included: " + exportManager.IncludePluginFilesInExport);
            // Close comes after the listing because DewarpPluginDefinition.Close empties the
            // plug-in lists and closes the log that Init opened.
            plugin.Close();
        }

        /// <summary>src's build output in the same configuration as this host's.</summary>
        private static string DefaultPluginFolder()
        {
            // BaseDirectory ends with a separator; trimming it lets GetFileName and
            // GetDirectoryName treat the host's own folder as the last segment.
            string hostFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // For a host in example/TelraDexHost/bin/Release/X this gives Release, and the next
            // line climbs five folders to the root above example to reach src/bin/Release/X.
            string configuration = Path.GetFileName(Path.GetDirectoryName(hostFolder));
            return Path.GetFullPath(Path.Combine(hostFolder, "..", "..", "..", "..", "..", "src", "bin", configuration, Path.GetFileName(hostFolder)));
        }

        /// <summary>The DLL's types that load: under Mono those built on WPF don't.</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // GetTypes throws when some types fail to load, but the exception's Types array
                // still holds the loaded ones, with null for each failure; dropping the nulls
                // keeps the rest usable.
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
