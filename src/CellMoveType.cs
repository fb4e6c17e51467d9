/// <summary>
/// Four int values, from None = 0 through Scale = 3.
/// </summary>
public enum CellMoveType : int {
    None,
    Drop,
    Move,
    Scale,
}
