/// <summary>
/// The build label that the game shows and the logging server receives.
/// </summary>
static class BuildLabelUI
{
    public static string LabelText
    {
        get { return string.Format("Client build {0}", GameVersion.Build); }
    }
}
