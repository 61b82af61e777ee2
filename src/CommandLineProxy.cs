/*
 * Supplies command-line-style arguments from a ScriptableObject asset loaded through Resources,
 * and falls back to an empty array when that asset is missing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CommandLineProxy", menuName = "Debug/CommandLineProxy", order = 1)]
public class CommandLineProxy : ScriptableObject
{
    public string[] args;

    private static CommandLineProxy proxy;

    public static string[] commandLineArgs
    {
        get
        {
            Debug.Log("Requesting command lines");
            // The asset is loaded again on every read of the property, and each read also logs.
            proxy = Resources.Load<CommandLineProxy>("Debug/CommandLineProxy");
            if (proxy != null)
            {
                return proxy.args;
            }
            else
            {
                Debug.LogWarning("No command line proxy found");
                return new string[0];
            }
        }
    }
}
