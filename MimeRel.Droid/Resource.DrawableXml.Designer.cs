#pragma warning disable 1591

namespace MimeRel.Droid {
	
	
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f08008f
			public const int ic_action_camera = 2131230863;
			
			// aapt resource value: 0x7f0800a3
			public const int icon_keyboard = 2131230883;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7f110000
			public const int image_share_filepaths = 2131886080;
			
			// aapt resource value: 0x7f110001
			public const int standalone_badge = 2131886081;
			
			// aapt resource value: 0x7f110002
			public const int standalone_badge_gravity_bottom_end = 2131886082;
			
			// aapt resource value: 0x7f110003
			public const int standalone_badge_gravity_bottom_start = 2131886083;
			
			// aapt resource value: 0x7f110004
			public const int standalone_badge_gravity_top_start = 2131886084;
			
			// aapt resource value: 0x7f110005
			public const int standalone_badge_offset = 2131886085;
			
			// aapt resource value: 0x7f110006
			public const int xamarin_essentials_fileprovider_file_paths = 2131886086;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
