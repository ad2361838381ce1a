namespace BrameVex.Properties {
    /// <summary>
    ///   Μια κλάση ισχυρής πληκτρολόγησης για την αναζήτηση ανά γλώσσα, κ.λπ., τοπικών συμβολοσειρών.
    /// </summary>
    // Αυτή η κλάση δημιουργήθηκε αυτόματα από την κλάση StronglyTypedResourceBuilder
    // της παλαιότερης έκδοσης με δυνατότητα αυτόματης δημιουργίας κλασών από πόρους.
    // Για να προσθέσετε ή να αφαιρέσετε ένα μέλος, επεξεργαστείτε το αρχείο .ResX και, στη συνέχεια,
    // επανεκτελέστε το δημιουργικό εργαλείο ResGen με μια επιλογή /str ή ανακατασκευάστε το
    // έργο του Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Επιστρέφει την προσωρινά αποθηκευμένη παρουσία ResourceManager που χρησιμοποιείται από αυτήν την κλάση.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrameVex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Παρακάμπτει την ιδιότητα CurrentUICulture του τρέχοντος νήματος για όλες τις
        ///   αναζητήσεις πόρων χρησιμοποιώντας αυτήν την κλάση ισχυρής πληκτρολόγησης.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Αναζητά έναν παρόμοιο με εικονίδιο πόρο τύπου System.Drawing.Icon.
        /// </summary>
        public static System.Drawing.Icon faye {
            get {
                object obj = ResourceManager.GetObject("faye", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Αναζητά μια τοπικοποιημένη συμβολοσειρά που μοιάζει με Malformatted server action.
        /// </summary>
        public static string MalformattedServerAction {
            get {
                return ResourceManager.GetString("MalformattedServerAction", resourceCulture);
            }
        }
    }
}
