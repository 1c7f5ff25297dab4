namespace ZGetLastUpdate.My {
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;

    [CompilerGenerated()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.3.0")]
    public sealed class MySettings : System.Configuration.ApplicationSettingsBase {
        private static MySettings defaultInstance = ((MySettings)(global::System.Configuration.SettingsBase.Synchronized(new MySettings())));
        public MySettings() {
        }
        public static MySettings Default {
            get {
                return defaultInstance;
            }
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [DefaultSettingValueAttribute("https://updates.example/wp-content/Download/Update/Updater19.txt")]
        public string UpdateUrl {
            get {
                return ((string)(this["UpdateUrl"]));
            }
            set {
                this["UpdateUrl"] = value;
            }
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [DefaultSettingValueAttribute("http://www.google.com")]
        public string ConnectionCheckUrl {
            get {
                return ((string)(this["ConnectionCheckUrl"]));
            }
            set {
                this["ConnectionCheckUrl"] = value;
            }
        }
    }
}
