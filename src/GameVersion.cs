/// <summary>
/// The game's build number.
/// </summary>
static class GameVersion
{
    public const int Build = 1;
}
