// The start: opens the first scene and runs the engine stand-in's frame loop until the game quits.
using System;

public static class Program
{
	public const string FirstScene = "PreLoading";

	public static int Main(string[] args)
	{
		typeof(Master).Assembly.GetType(); // the game's assembly is loaded before the first scene
		return UnityStandIn.Engine.Run(FirstScene, args);
	}
}
