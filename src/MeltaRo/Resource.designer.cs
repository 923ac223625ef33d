#pragma warning disable 1591

namespace MeltaRo
{
	public partial class Resource
	{

		public partial class Attribute
		{
			public const int materialButtonOutlinedStyle = 2113994752;

			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute()
			{
			}
		}

		public partial class Drawable
		{
			public const int account_lock = 2114060288;

			public const int book = 2114060289;

			public const int bug_outline = 2114060290;

			public const int cellphone_cog = 2114060291;

			public const int community = 2114060292;

			public const int email_outline = 2114060293;

			public const int file_document = 2114060294;

			public const int home = 2114060295;

			public const int information_outline = 2114060296;

			public const int materialic_ic_baseline_calendar_today_24 = 2114060297;

			public const int materialic_outline_calendar_today_24 = 2114060298;

			public const int message_text_outline = 2114060299;

			public const int share_variant = 2114060300;

			public const int star = 2114060301;

			public const int translate = 2114060302;

			public const int twitter = 2114060303;

			public const int update = 2114060304;

			public const int web = 2114060305;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}

		public partial class String
		{
			public const int about = 2114125824;

			public const int app_review = 2114125825;

			public const int attachments = 2114125826;

			public const int calendar = 2114125827;

			public const int cancel = 2114125828;

			public const int community = 2114125829;

			public const int date = 2114125830;

			public const int explanation_bug_1 = 2114125831;

			public const int export = 2114125832;

			public const int faq = 2114125833;

			public const int feedback = 2114125834;

			public const int jumpToDate = 2114125835;

			public const int lorbevik_website = 2114125836;

			public const int map = 2114125837;

			public const int more_apps = 2114125838;

			public const int open_source_licenses_text = 2114125839;

			public const int privacy_policy = 2114125840;

			public const int report_bug = 2114125841;

			public const int search = 2114125842;

			public const int share = 2114125843;

			public const int tags = 2114125844;

			public const int terms_of_use = 2114125845;

			public const int timeline = 2114125846;

			public const int translate = 2114125847;

			public const int twitter = 2114125848;

			public const int update = 2114125849;

			public const int version = 2114125850;

			public const int website = 2114125851;

			public const int write_an_email = 2114125852;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}
		}

		public partial class Style
		{
			public const int TextAppearance_Material3_BodyMedium = 2114191360;

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}

		public partial class Xml
		{
			public const int xamarin_essentials_fileprovider_file_paths = 2114256896;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
