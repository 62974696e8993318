/*
 * Defines a WCF message contract for uploading one user backup file. The session, instance,
 * fingerprint and screen size travel as SOAP headers marked MustUnderstand, and the file content
 * is the lone Stream body member. The message owns that stream and disposes of it in Dispose.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace Dratavo.ClientService.Models
{
    [MessageContract]
    public class UserBackupMessage : IDisposable
    {
        #region Head Properties

        [MessageHeader(MustUnderstand = true)]
        public String SessionID { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public Int32 InstanceID { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public Int64 Fingerprint { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public Int32 ScreenWidth { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public Int32 ScreenHeight { get; set; }

        #endregion

        #region Body Properties

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Clearing the reference after disposal makes repeated Dispose calls do nothing.
            if (this.FileByteStream != null)
            {
                this.FileByteStream.Dispose();
                this.FileByteStream = null;
            }
        }

        #endregion
    }
}
