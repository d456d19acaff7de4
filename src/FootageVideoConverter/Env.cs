/*
 * Returns a per-user application data folder for the converter, creating it and its parent folder
 * under the roaming ApplicationData folder if they do not exist yet.
 */
using System;
using System.IO;

namespace FootageVideoConverter
{
    class Env
    {

        public delegate void SimpleDel0();
        public delegate void SimpleDel1(Object arg);

        public static String getBaseDir()
        {
            String appdataDir = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData)
                + @"\GarraRex";
            // Each folder level is created only when missing; the returned path has no trailing
            // backslash, so callers must add one before a file name.
            if (!Directory.Exists(appdataDir)) Directory.CreateDirectory(appdataDir);

            appdataDir += @"\FootageVideoConverter";
            if (!Directory.Exists(appdataDir)) Directory.CreateDirectory(appdataDir);

            return appdataDir;
        }

    }
}
