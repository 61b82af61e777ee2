// The headless server's start (the ranked match host): opens its scene and runs the engine stand-in's frame loop until it quits.
// Started as `headless <region> <port> <mode> <room name>`: WarpartyPUNHeadlessLauncher joins the room named by argument 4.
using System;

public static class Program
{
	public const string FirstScene = "Headless";

	public static int Main(string[] args)
	{
		typeof(WarpartyPUNHeadlessLauncher).Assembly.GetType(); // the game's assembly is loaded before the first scene
		return UnityStandIn.Engine.Run(FirstScene, args);
	}
}
