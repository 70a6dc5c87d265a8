/*
 * Writes timestamped text lines to FusionClass.log through one shared Log instance, but only while
 * logenabled.bin exists in the working directory. Each LogInfo call re-reads that file for its
 * size, daily and backup-slot settings. It then waits while rotatingLog is set, calls LogRotate
 * and appends the line. RemoveOldLogs deletes FusionClass*gz backups beyond backupSlots.
 */
using System;

partial class Log
{
    /// <summary>
    /// The constructor sets the defaults to 5, false and 5. Matching config entries replace them on
    /// every LoadLogConfig call, so file edits take effect on the next LogInfo.
    /// </summary>
    private int logSize;
    private bool logDaily;
    private int backupSlots;
    /// <summary>
    /// The single instance, created with the class, so threads calling getInstance at once share
    /// it.
    /// </summary>
    private static Log m_pInstance = new Log();
    /// <summary>
    /// LogInfo polls this flag every 100 ms and proceeds only once it is false.
    /// </summary>
    private bool rotatingLog = false;

    /// <summary>
    /// When logenabled.bin is absent, the call does nothing: no rotation and no write.
    /// </summary>
    public void LogInfo(string p_strTextToLog)
    {

        if (LoadLogConfig())
        {
            #region MultiThreaded access

            while (rotatingLog)
            {
                System.Threading.Thread.Sleep(100);
            }


            #endregion

            // Rotation runs before the write, so the new line lands in the file left after any
            // rotation.
            LogRotate();

            LogWrite(p_strTextToLog);
        }
    }
   
    /// <summary>
    /// The static initializer already creates the instance, so the null branch runs only if the
    /// field has been cleared.
    /// </summary>
    public static Log getInstance()
    {
        if (Log.m_pInstance == null)
            m_pInstance = new Log();

        return m_pInstance;
    }
    
    private Log()
    {
        logSize = 5;
        logDaily = false;
        backupSlots = 5;        
    }
    
    private void LogWrite(string p_strTextToLog)
    {
        // Opens, appends, flushes and closes the file on every call, creating it if missing, so no
        // handle stays open between messages.
        System.IO.StreamWriter logFile = new System.IO.StreamWriter(new System.IO.FileStream("FusionClass.log", System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Write));
        System.DateTime now = System.DateTime.Now;

        // Convert.ToString of a DateTime uses the current culture's format, so the timestamp
        // layout depends on machine settings.
        logFile.WriteLine(Convert.ToString(now) + " - " + p_strTextToLog);

        logFile.Flush();
        logFile.Close();      
    }

    /// <summary>
    /// Returns true whenever the file exists, even if no line is recognized. A non-numeric LOG_SIZE
    /// or BACKUP_SLOTS value throws FormatException after the finally block closes the reader.
    /// </summary>
    private bool LoadLogConfig()
    {
        if (System.IO.File.Exists("logenabled.bin"))
        {
            System.IO.StreamReader sr = new System.IO.StreamReader("logenabled.bin");

            string line;
            string config;
            string value;
            
            try
            {
                line = sr.ReadLine();

                while (line != null)
                {
                    // Only lines with exactly one colon count. "LOG_SIZE:10" is read, while
                    // "LOG_SIZE" and "A:B:C" are skipped.
                    if (line.Split(':').Length == 2)
                    {
                        config = line.Split(':')[0];
                        value = line.Split(':')[1];

                        // Keys match by prefix, so "LOG_SIZE_MB:10" also sets logSize. Values are
                        // not trimmed: Convert.ToInt32 accepts "LOG_SIZE: 10", but "LOG_DAILY:
                        // true" turns daily mode off.
                        if (config.StartsWith("LOG_SIZE"))
                        {
                            logSize = Convert.ToInt32(value);
                        }
                        else if (config.StartsWith("LOG_DAILY"))
                        {
                            // Only a value starting with "true" sets daily mode; any other value turns
                            // it off.
                            if (value.ToLower().StartsWith("true"))
                            {
                                logDaily = true;
                            }
                            else
                            {
                                logDaily = false;
                            }
                        }
                        else if (config.StartsWith("BACKUP_SLOTS"))
                        {
                            backupSlots = Convert.ToInt32(value);
                        }
                    }

                    line = sr.ReadLine();
                }
            }
            finally
            {
                sr.Close();
            }

            return true;
        }
        else
            return false;
    }
      
    private void RemoveOldLogs()
    {
        int i;

        //Obtener todo los logs comprimidos
        String[] LogList = System.IO.Directory.GetFiles(System.IO.Directory.GetCurrentDirectory(), "FusionClass*gz");

        // GetFiles does not guarantee any order, so the names are sorted first; the backup names
        // carry their time, and the reverse puts the newest first.
        Array.Sort(LogList, StringComparer.Ordinal);
        Array.Reverse(LogList);
        // With seven backups and backupSlots 5, indices 5 and 6 are deleted, which are the two
        // last after the reverse. Each deletion is first logged through LogWrite.
        if (LogList.Length > backupSlots)
        {            
            //borrar desde donde no se guardaran mas

            for (i = backupSlots; i < LogList.Length; i++)
            {
                LogWrite("Removing backup file " + LogList[i]);

                System.IO.File.Delete(LogList[i]);
            }
        }
    }
}
