/*
 * Holds shared constants: display and folder names, a camera limit, and two date-time formats that
 * put the time and date parts in opposite order.
 */
using System;


namespace FootageVideoConverter
{
    class Global
    {
        public const string REC_SDK_DATE_TIME_FORMAT    = "HH:mm:ss dd/MM/yyyy"   ;
        public const int MAX_NUM_OF_CAMERA              = 32                      ; // Maximum number of camera in the system		
        public const string SDK_DATE_TIME_FORMAT        = "dd/MM/yyyy HH:mm:ss" ;
        public const String SOFTWARE_NAME				= "Footage Video Converter"	;
        public const String LICENSE_DATA_PATH			= "sureSIGHTLicense"        ;
        public const String SOFTWARE_DATA_FOLDER_NAME	= "FootageVideoConverterData"  ;
    }
}
