/*
 * Tracks download speed and throttles progress output. Each Update call stores the byte count,
 * recomputes the average speed since the first call, picks a B/s, KB/s or MB/s unit, and returns
 * true at most about once per second.
 */
using System;
using System.Diagnostics;

namespace WaveEngine.Project.Models
{
    public class DownloadReport
    {
        private Stopwatch reportStopwatch;

        private TimeSpan lastUpdateReported;

        public float Speed { get; set; }

        public string SpeedUnit { get; set; }

        public long DownloadedBytes { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// The first call only starts the stopwatch and returns true, which avoids dividing by zero
        /// elapsed time. Speed example: 3,145,728 bytes after 2 s is 1,572,864 B/s, which is above
        /// 1,048,576, so the report shows 1.5 MB/s.
        /// </summary>
        public bool Update(long downloaded)
        {
            this.DownloadedBytes = downloaded;

            if (this.reportStopwatch == null)
            {
                this.reportStopwatch = Stopwatch.StartNew();

                return true;
            }

            TimeSpan elapsedTimespan = this.reportStopwatch.Elapsed;

            double bytesPerSecond = this.DownloadedBytes / elapsedTimespan.TotalSeconds;

            if (bytesPerSecond > 1048576)
            {
                this.SpeedUnit = "MB/s";
                this.Speed = (float)(bytesPerSecond / 1048576);
            }
            else if (bytesPerSecond > 1024)
            {
                this.SpeedUnit = "KB/s";
                this.Speed = (float)(bytesPerSecond / 1024);
            }
            else
            {
                this.SpeedUnit = "B/s";
                this.Speed = (float)bytesPerSecond;
            }

            // lastUpdateReported starts at zero, so after the first call the next true arrives
            // only once more than a second has elapsed.
            bool shouldReport = (elapsedTimespan - this.lastUpdateReported) > TimeSpan.FromSeconds(1);
            if (shouldReport)
            {
                this.lastUpdateReported = elapsedTimespan;
            }

            return shouldReport;
        }
    }
}
