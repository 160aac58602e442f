namespace WaveEngine.Editor.Launcher.Services
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public static class WinServices
    {
    }
}
