#pragma warning disable 1591

namespace MapView {
	
	
	/// <summary>
	/// The library's own resource ids, as Xamarin generates one per Android library: only the
	/// drawables ForcesDraw and Info load, each with the id the app's Resource gives the same
	/// picture.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020004 (Clouds0_50)
			public const int cloud_a = 2130837508;
			
			// aapt resource value: 0x7f020005 (Clouds1_50)
			public const int cloud_b = 2130837509;
			
			// aapt resource value: 0x7f02000a (FlagA)
			public const int blue_flag = 2130837514;
			
			// aapt resource value: 0x7f02000b (FlagB)
			public const int red_flag = 2130837515;
			
			// aapt resource value: 0x7f020011 (Icons_50)
			public const int icons = 2130837521;
			
			// aapt resource value: 0x7f020013 (Outline)
			public const int outlines = 2130837523;
			
			// aapt resource value: 0x7f020016 (Targets_50)
			public const int targets = 2130837526;
			
			// aapt resource value: 0x7f020017 (Victory)
			public const int victory_frame = 2130837527;
			
			// aapt resource value: 0x7f020018 (VictoryA)
			public const int victory_a = 2130837528;
			
			// aapt resource value: 0x7f020019 (VictoryB)
			public const int victory_b = 2130837529;
			
			// Info's drawables, under the app's names.
			
			// aapt resource value: 0x7f020000
			public const int Aircraft = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int BlankboxH = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int CarrierHigh = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int CarrierLow = 2130837507;
			
			// aapt resource value: 0x7f020006
			public const int CloudsHigh = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int CloudsLow = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int CyberHigh = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int CyberLow = 2130837513;
			
			// aapt resource value: 0x7f02000c
			public const int GroundHigh = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int GroundLow = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int HangarHigh = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int HangarLow = 2130837519;
			
			// aapt resource value: 0x7f020014
			public const int SpaceHigh = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int SpaceLow = 2130837525;
			
			// aapt resource value: 0x7f02001a
			public const int WaterHigh = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int WaterLow = 2130837531;
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
