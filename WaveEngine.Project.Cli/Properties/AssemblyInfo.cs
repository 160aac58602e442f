using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WaveEngine.Project.Cli.Windows")]
[assembly: InternalsVisibleTo("WaveEngine.Project.Cli.Linux")]
