#pragma warning disable 1591

namespace Diarium
{
	public partial class Resource
	{

		public partial class Color
		{
			
			// aapt resource value: 0x7f060000
			public const int bgcolor = 2131099648;
			
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color()
			{
			}
		}
	}
}
#pragma warning restore 1591
