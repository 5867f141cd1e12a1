/*
 * Sends text lines to anyone subscribed to NX_MessageEvent. Each public method builds a CRLF-ended
 * string, and the timestamped one puts the local long time and ": " in front. Raising the event
 * does nothing when no handler is attached.
 */
using System;

namespace NX_Session
{

    public class NX_MessageBox_Events
    {

        #region EFFORT_PROCESS MESSAGES

        public event EventHandler<string> NX_MessageEvent;

        //Prints Messages To MessaageLoggerClass
        private void NXDisplayMessage_Print(string msg)
        {
            NX_MessageEvent?.Invoke(this, msg);
        }

        public void NXDisplayMessage_Println_Blank()
        {
            string msg = "\r\n";
            NXDisplayMessage_Print(msg);
        }

        public void NXDisplayMessage_Println(string msg)
        {
            string str = msg + "\r\n";
            NXDisplayMessage_Print(str);
        }

        public void NXDisplayMessage_Println_TimeStamp(string msg)
        {
            DateTime dt = DateTime.Now;
            string str = dt.ToLongTimeString() + ": " + msg + "\r\n";
            NXDisplayMessage_Print(str);
        }

        #endregion

    }
}
