/// <summary>
/// The two sides of a match; Master is 0, the default.
/// </summary>
public enum PlayerType
{
    Master = 0,
    Client
}
