namespace WaveEngine.Editor.Launcher.Commands
{
    /// <summary>
    /// Adds nothing to StartProjectCommand.
    /// </summary>
    public class OpenProjectCommand : StartProjectCommand
    {
    }
}
