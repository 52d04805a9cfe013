using System;
using Android;

namespace garderen.Droid.Utility
{
    public class AbpmException : Exception
    {
        public Type ErrorType { get; private set; }

        /// <summary>
        /// The message of the exception is the enum member name, so it reads like
        /// "NoDataToDownload".
        /// </summary>
        public AbpmException(Type type) : base(type.ToString())
        {
            this.ErrorType = type;
        }

        public enum Type
        {
            DeviceNotConnected,     //BP monitor has not properly connected to the USB cable.
            DeviceNotAuthorized,    //Didn't have access to the USB device. 
            DifferentPatient,       //Downloaded data not match with the patient info in BP monitor device. Or not same with patient info in TabMed.
            InitializeError,        //General initialization problem.
            NoDataToDownload,       //No data stored in BP monitor device.
            DownloadError,
            UploadError,
            Generic,
            Cancelled               //The user cancelled the operation.
        }
    }
}
