/// <summary>
/// The patch client's BitTorrent settings.
/// </summary>
class PatchClientPreferences
{
    public int P2PListenPort = 6881;

    public bool UseBitTorrent = true;

    /// <summary>
    /// Bytes per second; 0 is no cap.
    /// </summary>
    public int MaxUploadSpeed = 0;
}
