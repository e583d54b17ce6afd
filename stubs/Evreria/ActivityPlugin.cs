// Stand-in for the Evreria activity plug-in interface (Evreria.ActivityPlugin) that the workflow
// host loads plug-ins through.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evreria.Connector;
using Evreria.Logging;

namespace Evreria.ActivityPlugin
{
    public enum enWorkingStatus { Unknown, Ready, Working, Done, Error }

    public enum enConfigurationDialogType { None, Panel }

    public enum enBitmapResolution { Bit16, Bit32, Bit48, Bit64 }

    public enum enAssemblyUseableType { PreEditing, Editing, PostEditing }

    /// <summary>The host that loaded the plug-in.</summary>
    public interface IHost { }

    /// <summary>An OEM specific activity.</summary>
    public class Feature { }

    /// <summary>The feature's icons by resolution.</summary>
    public class ClsBitmapTable : Dictionary<enBitmapResolution, Bitmap> { }

    /// <summary>The status definitions a plug-in offers.</summary>
    public class ClsStatusDefinitionCollection : List<string> { }

    /// <summary>An activity plug-in as the host sees it.</summary>
    public interface IPlugin4 : IDisposable
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        string Version { get; }
        ClsBitmapTable Icons { get; }
        IHost Host { get; set; }
        ProcessStep ProcessStep { get; set; }
        byte[] Environment { get; set; }
        bool EnvironmentChanged { get; }
        enConfigurationDialogType ConfigurationDialogType { get; }
        Panel ParameterSetPanel { get; }
        bool Initialized { get; }
        ClsLogManager2 LogManager { get; }
        void Initialize();
        void InitializeForm();
        bool Execute(ref Document pDocument);
    }
}
