#pragma warning disable 1591

namespace SelnoBex.Droid {
	/// <summary>
	/// All static accessors to all resources in this component
	///  Этот класс был обновлен вспомогательным средством Xamarin.Android. 
    ///  *** НЕ МЕНЯЙТЕ И НЕ УДАЛЯЙТЕ БЕЗ КРАЙНЕЙ НЕОБХОДИМОСТИ! ***
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {

		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Style {
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}
			private Style ()
			{
			}
		}
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			public const int image_share_filepaths = 2131820544;
			
			public const int standalone_badge = 2131820545;
			
			public const int standalone_badge_gravity_bottom_end = 2131820546;
			
			public const int standalone_badge_gravity_bottom_start = 2131820547;
			
			public const int standalone_badge_gravity_top_start = 2131820548;
			
			public const int standalone_badge_offset = 2131820549;
			
			public const int xamarin_essentials_fileprovider_file_paths = 2131820550;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
