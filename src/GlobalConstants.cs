/// <summary>
/// Values shared by many systems of the match, in one place for code that imports them with
/// "using static GlobalConstants".
/// </summary>
public static class GlobalConstants
{
    /// <summary>
    /// Width in world units of one GridSystem cell; a world position divided by it gives the cell.
    /// </summary>
    public const int GRID_CELL_SIZE = GridSystem.GridSize;

    /// <summary>
    /// Highest number of players in one match.
    /// </summary>
    public const int MAX_PLAYERS = Data.MAX_PLAYERS;
}
