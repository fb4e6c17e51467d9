/// <summary>
/// Role of a board portal cell.
/// </summary>
public enum PortalType
{
	None,
	In,
	Out,
	SOut,
	Start,
    End
};
