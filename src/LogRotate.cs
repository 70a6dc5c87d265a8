using System;

partial class Log
{
    /// <summary>
    /// Moves FusionClass.log into a gzip backup once it is bigger than logSize megabytes or, in
    /// daily mode, once it was last written on an earlier day. The backup name carries the time of
    /// the rotation, so the names sort by age, oldest first.
    /// </summary>
    private void LogRotate()
    {
        System.IO.FileInfo logFile = new System.IO.FileInfo("FusionClass.log");

        if (!logFile.Exists)
        {
            return;
        }

        if (logFile.Length <= (long)logSize * 1024 * 1024 &&
            !(logDaily && logFile.LastWriteTime.Date < DateTime.Now.Date))
        {
            return;
        }

        rotatingLog = true;
        try
        {
            string backupName = "FusionClass_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".log.gz";

            System.IO.FileStream source = new System.IO.FileStream("FusionClass.log", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.FileStream backup = new System.IO.FileStream(backupName, System.IO.FileMode.Create);
            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(backup, System.IO.Compression.CompressionMode.Compress);
            source.CopyTo(zip);
            zip.Close();
            source.Close();

            System.IO.File.Delete("FusionClass.log");

            RemoveOldLogs();
        }
        finally
        {
            rotatingLog = false;
        }
    }
}
