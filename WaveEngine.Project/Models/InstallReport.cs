/*
 * Builds the progress entries shown during installation: a download step derived from a
 * DownloadReport, and an extraction step with no percentage.
 */
using System;
using WaveEngine.Project.Properties;

namespace WaveEngine.Project.Models
{
    public class InstallReport
    {
        public string TaskName { get; private set; }

        public string TaskDescription { get; private set; }

        public float? TaskPercentage { get; private set; }

        public static InstallReport FromReportDownload(DownloadReport downloadReport)
        {
            // The percentage is downloaded bytes over FileSize, rounded to two decimals; for
            // example, 512 of 2048 gives 25. A FileSize of zero or less gives 0 instead of
            // dividing by zero.
            return new InstallReport
            {
                TaskName = Properties.Resources.InstallReportDownloadTaskName,
                TaskDescription = $"{Properties.Resources.InstallReportDownloadTaskDescriptionPre}{downloadReport.Speed:N2}{downloadReport.SpeedUnit}",
                TaskPercentage = downloadReport.FileSize <= 0 ? 0 : (float)Math.Round((downloadReport.DownloadedBytes / (double)downloadReport.FileSize) * 100, 2),
            };
        }

        public static InstallReport ExtractReport()
        {
            // TaskPercentage is left null for this step.
            return new InstallReport
            {
                TaskName = Properties.Resources.InstallReportInstallTaskName,
                TaskDescription = Properties.Resources.InstallReportInstallTaskDescrption,
            };
        }
    }
}
