namespace AddinExpress.FuzzyDuplicateFinder.Localization {
    
    
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal messages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AddinExpress.FuzzyDuplicateFinder.Localization.messages", typeof(messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string msgDeleteItem {
            get {
                return ResourceManager.GetString("msgDeleteItem", resourceCulture);
            }
        }
        
        internal static string msgDeleteItems {
            get {
                return ResourceManager.GetString("msgDeleteItems", resourceCulture);
            }
        }
        
        internal static string msgFilterExists {
            get {
                return ResourceManager.GetString("msgFilterExists", resourceCulture);
            }
        }
        
        internal static string msgNoDuplicates {
            get {
                return ResourceManager.GetString("msgNoDuplicates", resourceCulture);
            }
        }
        
        internal static string msgNoString {
            get {
                return ResourceManager.GetString("msgNoString", resourceCulture);
            }
        }
        
        internal static string msgPromptSelectionRange {
            get {
                return ResourceManager.GetString("msgPromptSelectionRange", resourceCulture);
            }
        }
        
        internal static string msgSelectValues {
            get {
                return ResourceManager.GetString("msgSelectValues", resourceCulture);
            }
        }
        
        internal static string msgSomeValuesNotCorrected {
            get {
                return ResourceManager.GetString("msgSomeValuesNotCorrected", resourceCulture);
            }
        }
        
        internal static string msgWrongRange {
            get {
                return ResourceManager.GetString("msgWrongRange", resourceCulture);
            }
        }
        
        internal static string msgWrongSheet {
            get {
                return ResourceManager.GetString("msgWrongSheet", resourceCulture);
            }
        }
        
        internal static string txtProcessForm {
            get {
                return ResourceManager.GetString("txtProcessForm", resourceCulture);
            }
        }
        
        internal static string txtUndoConfirmation {
            get {
                return ResourceManager.GetString("txtUndoConfirmation", resourceCulture);
            }
        }
    }
}
