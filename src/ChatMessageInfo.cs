using UnityEngine.Networking;

public class ChatMessageInfo : MessageBase
{
    public ChatMessageInfo() {}

    /// <summary>
    /// Fields are written in a fixed order that Deserialize reads back in the same order, so adding
    /// or moving a field means changing both methods.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Sender);
        // Cast to uint for the packed writer, which uses fewer bytes for small values; Deserialize
        // casts it back to int.
        writer.WritePackedUInt32((uint)SenderSlotID);
        writer.Write(Text);
        writer.Write(PassFroServer);
        writer.WritePackedUInt32((uint)PlayerColorIndex);
        writer.Write(PlaySound);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Sender          = reader.ReadString();
        SenderSlotID    = (int)reader.ReadPackedUInt32();
        Text            = reader.ReadString();
        PassFroServer   = reader.ReadBoolean();
        PlayerColorIndex = (int)reader.ReadPackedUInt32();
        PlaySound       = reader.ReadBoolean();
    }

    public string Sender;
    public int SenderSlotID; //we need this so we can change who's name we show if they differ between lobby and game...
    public string Text;
    public bool PassFroServer; //Do not show locally, just pass the message on to add the name.
    public int  PlayerColorIndex;
    public bool PlaySound;
};
