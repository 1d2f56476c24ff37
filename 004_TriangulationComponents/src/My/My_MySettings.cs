/*
 * Gives access to one shared application settings object through the static Settings property,
 * which returns MySettings.Default.
 */
namespace TriangulationComponents.My {
    [global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class MySettingsProperty {
        
        /// <summary>
        /// The help keyword lets the property be looked up as My.Settings.
        /// </summary>
        [global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
        internal static global::TriangulationComponents.My.MySettings Settings {
            get {
                return global::TriangulationComponents.My.MySettings.Default;
            }
        }
    }
}

namespace TriangulationComponents.My {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal sealed class MySettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once in the static initializer and wrapped with
        /// ApplicationSettingsBase.Synchronized, so every caller receives the same synchronized
        /// instance.
        /// </summary>
        private static MySettings defaultInstance = ((MySettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MySettings())));
        
        /// <summary>
        /// The only way to reach the shared instance; the class declares no settings of its own.
        /// </summary>
        public static MySettings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
