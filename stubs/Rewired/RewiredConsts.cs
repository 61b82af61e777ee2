// Stand-in for Rewired (input system): RewiredConsts, the constants exported from the input configuration (map and action category ids, layout ids).
namespace RewiredConsts
{
	/// <summary>Category ids of the configuration asset (Resources/Rewired/RewiredInputData).</summary>
	public static class Category
	{
		public const int Default = 0;
		public const int UI = 1;
		public const int Commands = 2;
		public const int Gameplay = 3;
		public const int Camera = 4;
		public const int ControlGroups = 5;
		public const int Observer = 6;
		public const int Console = 7;
	}

	public static class Layout
	{
		public static class Keyboard
		{
			public const int Default = 0;
		}

		public static class Mouse
		{
			public const int Default = 0;
		}
	}
}
