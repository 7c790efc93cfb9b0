/*
 * Gives typed access to two icons stored as embedded resources. One shared ResourceManager is
 * created on first use. Each icon getter asks it for an object by name, passes the optional
 * Culture override, and casts the result to Icon. A null Culture lets the manager fall back to the
 * current UI culture.
 */
namespace AddinExpress.FuzzyDuplicateFinder {
	#region AddinImages

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class AddinImages {

		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal AddinImages() {
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				// The manager is built once and then reused. Its base name must match the embedded
				// resource's full name, or GetObject cannot find either icon.
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AddinExpress.FuzzyDuplicateFinder.AddinImages", typeof(AddinImages).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		internal static global::System.Drawing.Icon dedupe_group {
			get {
				// A missing key yields null, which the cast passes through. A resource of another
				// type makes the cast throw InvalidCastException.
				object obj = ResourceManager.GetObject("dedupe_group", resourceCulture);
				return ((global::System.Drawing.Icon)(obj));
			}
		}

		internal static global::System.Drawing.Icon find_fuzzy_matches_all_16_64 {
			get {
				object obj = ResourceManager.GetObject("find_fuzzy_matches_all_16_64", resourceCulture);
				return ((global::System.Drawing.Icon)(obj));
			}
		}
	}

	#endregion
}
