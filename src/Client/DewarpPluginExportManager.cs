/*
 * Hooks the dewarp plugin into VideoOS export as an ExportManager that requests plugin files be
 * included; each export event handler has an empty body, Progress always reports 100 and
 * LastErrorMessage is always an empty string.
 */
using System;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace TelraDex.Client
{
    class DewarpPluginExportManager : ExportManager
    {
        public DewarpPluginExportManager(ExportParameters exportParameters)
    : base(exportParameters)
        {

        }

        public override bool IncludePluginFilesInExport
        {
            get
            {
                return true;
            }
        }

        public override void ExportCancelled()
        {
        }

        public override void ExportComplete()
        {
        }

        public override void ExportFailed()
        {
        }

        public override void ExportStarting()
        {
        }

        public override string LastErrorMessage
        {
            get { return ""; }
        }

        public override int Progress
        {
            get { return 100; }
        }
    }
}
