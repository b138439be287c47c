#pragma warning disable 1591

namespace ModernAirPower {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public partial class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int Aircraft = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int BlankboxH = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int CarrierHigh = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int CarrierLow = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int Clouds0_50 = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int Clouds1_50 = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int CloudsHigh = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int CloudsLow = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int CyberHigh = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int CyberLow = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int FlagA = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int FlagB = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int GroundHigh = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int GroundLow = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int HangarHigh = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int HangarLow = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int Icon = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int Icons_50 = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int Main_50 = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int Outline = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int SpaceHigh = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int SpaceLow = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int Targets_50 = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int Victory = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int VictoryA = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int VictoryB = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int WaterHigh = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int WaterLow = 2130837531;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int Main = 2130903040;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f040000
			public const int AlarmWMD = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int Bomber0 = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int Bomber1 = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int Bomber2 = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int Bomber3 = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int Bomber4 = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int Bomber5 = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int Bomber6 = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int Bomber7 = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int BomberP0 = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int BomberP1 = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int BomberP2 = 2130968587;
			
			// aapt resource value: 0x7f04000c
			public const int BomberP3 = 2130968588;
			
			// aapt resource value: 0x7f04000d
			public const int Cyberattack = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public const int Dogfight = 2130968590;
			
			// aapt resource value: 0x7f04000f
			public const int DogfightP = 2130968591;
			
			// aapt resource value: 0x7f040010
			public const int ELT = 2130968592;
			
			// aapt resource value: 0x7f040011
			public const int Explosion0 = 2130968593;
			
			// aapt resource value: 0x7f040012
			public const int Explosion1 = 2130968594;
			
			// aapt resource value: 0x7f040013
			public const int Explosion10 = 2130968595;
			
			// aapt resource value: 0x7f040014
			public const int Explosion11 = 2130968596;
			
			// aapt resource value: 0x7f040015
			public const int Explosion12l = 2130968597;
			
			// aapt resource value: 0x7f040016
			public const int Explosion12w = 2130968598;
			
			// aapt resource value: 0x7f040017
			public const int Explosion13 = 2130968599;
			
			// aapt resource value: 0x7f040018
			public const int Explosion14 = 2130968600;
			
			// aapt resource value: 0x7f040019
			public const int Explosion15 = 2130968601;
			
			// aapt resource value: 0x7f04001a
			public const int Explosion18 = 2130968602;
			
			// aapt resource value: 0x7f04001b
			public const int Explosion2 = 2130968603;
			
			// aapt resource value: 0x7f04001c
			public const int Explosion3 = 2130968604;
			
			// aapt resource value: 0x7f04001d
			public const int Explosion4 = 2130968605;
			
			// aapt resource value: 0x7f04001e
			public const int Explosion5 = 2130968606;
			
			// aapt resource value: 0x7f04001f
			public const int Explosion6 = 2130968607;
			
			// aapt resource value: 0x7f040020
			public const int Explosion7 = 2130968608;
			
			// aapt resource value: 0x7f040021
			public const int Explosion8 = 2130968609;
			
			// aapt resource value: 0x7f040022
			public const int Explosion9 = 2130968610;
			
			// aapt resource value: 0x7f040023
			public const int Fighter0 = 2130968611;
			
			// aapt resource value: 0x7f040024
			public const int Fighter1 = 2130968612;
			
			// aapt resource value: 0x7f040025
			public const int Fighter2 = 2130968613;
			
			// aapt resource value: 0x7f040026
			public const int Fighter3 = 2130968614;
			
			// aapt resource value: 0x7f040027
			public const int Fighter4 = 2130968615;
			
			// aapt resource value: 0x7f040028
			public const int Fighter5 = 2130968616;
			
			// aapt resource value: 0x7f040029
			public const int Fighter6 = 2130968617;
			
			// aapt resource value: 0x7f04002a
			public const int Fighter7 = 2130968618;
			
			// aapt resource value: 0x7f04002b
			public const int Fighter8 = 2130968619;
			
			// aapt resource value: 0x7f04002c
			public const int Fighter9 = 2130968620;
			
			// aapt resource value: 0x7f04002d
			public const int FighterP0 = 2130968621;
			
			// aapt resource value: 0x7f04002e
			public const int FighterP1 = 2130968622;
			
			// aapt resource value: 0x7f04002f
			public const int FighterP2 = 2130968623;
			
			// aapt resource value: 0x7f040030
			public const int FighterP3 = 2130968624;
			
			// aapt resource value: 0x7f040031
			public const int HvyCopter0 = 2130968625;
			
			// aapt resource value: 0x7f040032
			public const int HvyCopter1 = 2130968626;
			
			// aapt resource value: 0x7f040033
			public const int HvyCopter2 = 2130968627;
			
			// aapt resource value: 0x7f040034
			public const int HvyCopter3 = 2130968628;
			
			// aapt resource value: 0x7f040035
			public const int HvyCopter4 = 2130968629;
			
			// aapt resource value: 0x7f040036
			public const int HvyCopter5 = 2130968630;
			
			// aapt resource value: 0x7f040037
			public const int Inject = 2130968631;
			
			// aapt resource value: 0x7f040038
			public const int Lock = 2130968632;
			
			// aapt resource value: 0x7f040039
			public const int LtCopter0 = 2130968633;
			
			// aapt resource value: 0x7f04003a
			public const int LtCopter1 = 2130968634;
			
			// aapt resource value: 0x7f04003b
			public const int LtCopter2 = 2130968635;
			
			// aapt resource value: 0x7f04003c
			public const int LtCopter3 = 2130968636;
			
			// aapt resource value: 0x7f04003d
			public const int LtCopter4 = 2130968637;
			
			// aapt resource value: 0x7f04003e
			public const int LtCopter5 = 2130968638;
			
			// aapt resource value: 0x7f04003f
			public const int LtCopter6 = 2130968639;
			
			// aapt resource value: 0x7f040040
			public const int Recon = 2130968640;
			
			// aapt resource value: 0x7f040041
			public const int RWR = 2130968641;
			
			// aapt resource value: 0x7f040042
			public const int Ship0 = 2130968642;
			
			// aapt resource value: 0x7f040043
			public const int Ship1 = 2130968643;
			
			// aapt resource value: 0x7f040044
			public const int Ship2 = 2130968644;
			
			// aapt resource value: 0x7f040045
			public const int Weapon0 = 2130968645;
			
			// aapt resource value: 0x7f040046
			public const int Weapon1 = 2130968646;
			
			// aapt resource value: 0x7f040047
			public const int Weapon12 = 2130968647;
			
			// aapt resource value: 0x7f040048
			public const int Weapon14 = 2130968648;
			
			// aapt resource value: 0x7f040049
			public const int Weapon17 = 2130968649;
			
			// aapt resource value: 0x7f04004a
			public const int Weapon19 = 2130968650;
			
			// aapt resource value: 0x7f04004b
			public const int Weapon2 = 2130968651;
			
			// aapt resource value: 0x7f04004c
			public const int Weapon20 = 2130968652;
			
			// aapt resource value: 0x7f04004d
			public const int Weapon5 = 2130968653;
			
			// aapt resource value: 0x7f04004e
			public const int Weapon7 = 2130968654;
			
			static Raw() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f050000
			public const int app_name = 2131034112;
			
			// aapt resource value: 0x7f050008
			public const int help_item = 2131034120;
			
			// aapt resource value: 0x7f050005
			public const int load_item = 2131034117;
			
			// aapt resource value: 0x7f050002
			public const int pause_item = 2131034114;
			
			// aapt resource value: 0x7f050004
			public const int run10_item = 2131034116;
			
			// aapt resource value: 0x7f050003
			public const int run5_item = 2131034115;
			
			// aapt resource value: 0x7f050001
			public const int run_item = 2131034113;
			
			// aapt resource value: 0x7f050007
			public const int soundoff_item = 2131034119;
			
			// aapt resource value: 0x7f050006
			public const int soundon_item = 2131034118;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
