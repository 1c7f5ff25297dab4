namespace ZGetLastUpdate.My {
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.ComponentModel;

    [CompilerGenerated()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.3.0")]
    internal sealed class MySettings : System.Configuration.ApplicationSettingsBase {
        private static MySettings defaultInstance = ((MySettings)(global::System.Configuration.SettingsBase.Synchronized(new MySettings())));
        public MySettings() {
        }
        public static MySettings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
