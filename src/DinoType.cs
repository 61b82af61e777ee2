/// <summary>
/// The species of a dinosaur entity. A bitmask, so campaign objectives can name several species
/// at once; DT_None (0) is "not a dinosaur".
/// </summary>
[System.Flags]
public enum DinoType
{
    DT_None = 0,

    DT_Psittacosaurus = 1 << 0,
    DT_Stegosaurus = 1 << 1,
    DT_Trex = 1 << 2,
    DT_Triceratops = 1 << 3,
    DT_Velociraptor = 1 << 4,
}
