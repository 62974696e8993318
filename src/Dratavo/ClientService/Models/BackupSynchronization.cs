/*
 * Defines WCF message contracts for uploading a saved-game file. GameID, FileName, ComputerName,
 * Fingerprint and DateModified travel as SOAP headers marked MustUnderstand, and the file content
 * is the only body member, a Stream. SavedGameSyncMessage owns that stream and releases it in
 * Dispose. CSavedGameReurnMessage has no headers or body members, so it describes an empty
 * message.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace Dratavo.ClientService.Models
{
    [MessageContract]
    public class SavedGameSyncMessage : IDisposable
    {
        #region Header Properties

        [MessageHeader(MustUnderstand = true)]
        public Int32 GameID { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public String FileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public String ComputerName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public Int64 Fingerprint { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DateTime DateModified { get; set; }

        #endregion

        #region Body Properties

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Setting the reference to null after disposing means a second Dispose call does
            // nothing.
            if (this.FileByteStream != null)
            {
                this.FileByteStream.Dispose();
                this.FileByteStream = null;
            }
        }

        #endregion
    }

    [MessageContract]
    public class CSavedGameReurnMessage
    {
        #region Constructors

        public CSavedGameReurnMessage()
        {

        }

        #endregion
    }
}
