/*
 * Static helpers for dates, Windows folders and access rights. Two methods write DateTime values
 * as invariant-culture text with format strings from Global, and ConvertDateTimeStringToDateTime
 * reads back the REC layout by fixed character positions. Date helpers return DateTime.Now when
 * their input cannot be turned into a valid date, instead of throwing. GetIsAdmin decides whether
 * ChangeDirectoryToFullAccessRightToEveryone does anything, and that method uses the Everyone
 * account resolved once when the class is first used.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FootageVideoConverter
{
    class EnvironmentManager
    {

        /// <summary>
        /// The static fields run in textual order, so sid exists before it is translated; acct is
        /// the local-language name of the world SID, so the code does not rely on the English word
        /// "Everyone".
        /// </summary>
        private static SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        private static NTAccount acct = sid.Translate(typeof(NTAccount)) as NTAccount;
        private static String strEveryoneAccount = acct.ToString();

        private static System.Windows.Forms.Timer m_sendMsgToRemoteSettingTimer = new System.Windows.Forms.Timer();

        internal const int BCM_FIRST = 0x1600; //Normal button
        /// <summary>
        /// 0x1600 + 0x000C = 0x160C, the button message that shows the elevation shield icon when
        /// sent with SendMessage.
        /// </summary>
        internal const int BCM_SETSHIELD = (BCM_FIRST + 0x000C); //Elevated button
        public const String REMOTE_SETTING_EXE = "RemoteSetting.exe";
        public const String REMOTE_SETTING_EXE_NAME = "RemoteSetting";
        public const String REMOTE_SETTING_FORM_CAPTION = "Site Settings";
        public const String REG_WOW6432_PATH = @"Wow6432Node";

        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
        

        /// <summary>
        /// Reads fixed positions of "HH:mm:ss dd/MM/yyyy", the layout written by
        /// ConvertDateTimeToRECSDKDateTimeString. The separators are not checked.
        /// </summary>
        public static DateTime ConvertDateTimeStringToDateTime(string inputValue,string dateTimeFormat)
        {
            try
            {
                // Offsets 0, 3, 6, 9, 12 and 15 skip the one-character separators, and the year
                // takes four digits.
                int hour = Convert.ToInt32((inputValue.Substring(0,2)));
                int minute = Convert.ToInt32((inputValue.Substring(3,2)));
                int second = Convert.ToInt32((inputValue.Substring(6,2)));
                int day = Convert.ToInt32((inputValue.Substring(9,2)));
                int month = Convert.ToInt32((inputValue.Substring(12,2)));
                int year = Convert.ToInt32((inputValue.Substring(15,4)));


                // A string too short for Substring, a non-digit field, or an out-of-range value
                // such as month 13 throws and lands in the catch.
                return (new DateTime(year,month,day,hour,minute,second));
           
            }
            catch
            {
                return(DateTime.Now);
            }
        }

        public static DateTime RemoveSec(DateTime dt)
        {
            try
            {
                // Seconds and milliseconds become zero; the new value's Kind is Unspecified
                // whatever the input had.
                return (new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, 0));
            }
            catch
            {
                return (DateTime.Now);
            }
        }

        public static string ConvertDateTimeToSDKDateTimeString(DateTime inputValue)
        {

            return inputValue.ToString(Global.SDK_DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        public static string ConvertDateTimeToRECSDKDateTimeString(DateTime inputValue)
        {

            return inputValue.ToString(Global.REC_SDK_DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }


        public static String GetCommonDocumentsPath()
        {
            RegistryKey folders = null;
            try
            {
                // The key is opened only so that its full name (starting with HKEY_LOCAL_MACHINE)
                // can be passed to Registry.GetValue, which needs a full path.
                folders = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                // When the "Common Documents" value is absent, the third argument is returned, so
                // callers get that text rather than null.
                Object o = Registry.GetValue(folders.Name,
                                                    "Common Documents",
                                                    "No Shared Documents Got!"); 
                return Convert.ToString(o);
            }
            finally 
            {
                // The finally block closes the opened key on both the normal return and any
                // exception.
                if (folders != null)
                {
                    folders.Close(); 
                }
            }
        }


        public static Boolean GetIsAdmin()
        {

            try
            {
                WindowsIdentity windowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal windowsPrincipal = new System.Security.Principal.WindowsPrincipal(windowsIdentity);
                // Any failure while querying the identity is swallowed, and the method then
                // reports false.
                return windowsPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch
            {

            }
            return false;
        }

        public static bool ChangeDirectoryToFullAccessRightToEveryone(String path)
        {
            try
            {
                // Nothing is changed unless the path is non-empty and the process is in the
                // Administrator role; both failures return false.
                if (!String.IsNullOrEmpty(path) && GetIsAdmin())
                {
                    DirectorySecurity psec = Directory.GetAccessControl(path);

                    // The rule allows full control to Everyone and, through ContainerInherit and
                    // ObjectInherit, applies to the folder, its subfolders and its files.
                    psec.AddAccessRule(new FileSystemAccessRule(acct,
                                                                   FileSystemRights.FullControl,
                                                                   InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                   PropagationFlags.None,
                                                                   AccessControlType.Allow));
                    Directory.SetAccessControl(path, psec);
                }
                else
                {
                    return false;
                }

            }
            catch 
            {
                // Any exception from reading or writing the access list returns false; true is
                // returned only after SetAccessControl finishes.
                return false ;
            }

            return true;
        }


     
    }

}
