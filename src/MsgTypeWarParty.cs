/// <summary>
/// Message type numbers for user state, kick and chat network messages.
/// </summary>
public static class MsgTypeWarParty
{
    public static readonly short userState		= 48;
    public static readonly short kicked 		= 49;
    public static readonly short ChatMessage	= 50;
}
