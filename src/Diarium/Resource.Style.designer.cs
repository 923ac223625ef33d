#pragma warning disable 1591

namespace Diarium
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.3.31")]
	public partial class Resource
	{
		
		public partial class Style
		{
			
			// aapt resource value: 0x7f130131
			public const int MyTheme_Color1 = 2131951921;
			
			// aapt resource value: 0x7f130132
			public const int MyTheme_Color10 = 2131951922;
			
			// aapt resource value: 0x7f130133
			public const int MyTheme_Color2 = 2131951923;
			
			// aapt resource value: 0x7f130134
			public const int MyTheme_Color3 = 2131951924;
			
			// aapt resource value: 0x7f130135
			public const int MyTheme_Color4 = 2131951925;
			
			// aapt resource value: 0x7f130136
			public const int MyTheme_Color5 = 2131951926;
			
			// aapt resource value: 0x7f130137
			public const int MyTheme_Color6 = 2131951927;
			
			// aapt resource value: 0x7f130138
			public const int MyTheme_Color7 = 2131951928;
			
			// aapt resource value: 0x7f130139
			public const int MyTheme_Color8 = 2131951929;
			
			// aapt resource value: 0x7f13013a
			public const int MyTheme_Color9 = 2131951930;
			
			// aapt resource value: 0x7f13025e
			public const int MyTheme_Green = 2131952222;
			
			// aapt resource value: 0x7f13025f
			public const int BlackBackgroundOverlay = 2131952223;
			
			// aapt resource value: 0x7f130260
			public const int MyTheme = 2131952224;
			
			// aapt resource value: 0x7f130261
			public const int MyTheme_Splash = 2131952225;
			
			// aapt resource value: 0x7f130262
			public const int Widget_Design_TextInputLayout = 2131952226;
			
			// aapt resource value: 0x7f130263
			public const int Widget_MaterialComponents_TextInputLayout_OutlinedBox = 2131952227;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
