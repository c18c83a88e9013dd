namespace PingEmailSentinelConsole.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator"+
        "", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>192.168.5.3</string>
  <string>192.168.5.10</string>
  <string>192.168.5.1</string>
  <string>192.168.5.102</string>
  <string>192.168.5.105</string>
  <string>10.77.54.1</string>
  <string>8.8.8.8</string>
  <string>4.2.2.2</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection AdressesToCheck {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AdressesToCheck"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int PingTimeoutMilliseconds {
            get {
                return ((int)(this["PingTimeoutMilliseconds"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        public  int SleepBeforeTestMilliseconds {
            get {
                return ((int)(this["SleepBeforeTestMilliseconds"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        public double TestRoundtripMaxMarningMilliseconds {
            get {
                return ((double)(this["TestRoundtripMaxMarningMilliseconds"]));
            }
        }
        
    }
}
