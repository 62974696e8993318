/*
 * Stores objects as user-protected files. Loading decrypts synchronously. Saving encrypts at once
 * and hands the write to a queue, so file writes happen in the order they were queued. Deleting
 * runs immediately and again through that same queue.
 */
using System;
using System.IO;
using Dratavo.Common.IO;
using Dratavo.Logging;

namespace Dratavo.Radium.Security
{
    public class ProtectedFileHelper : IProtectedFileHelper
    {
        private readonly QueuedFileOperation _saveQueue = new QueuedFileOperation();

        /// <summary>
        /// Returns null both for a missing file and for contents that fail to decrypt or
        /// deserialize.
        /// </summary>
        public T Load<T>(string filename) where T : class
        {
            if (!File.Exists(filename))
                return null;
            return ProtectedDataHelper.Decrypt<T>(File.ReadAllText(filename));
        }

        public void Save<T>(string filename, T obj)
        {
            // Encrypting before queueing captures the object's state at call time rather than when
            // the queued write runs.
            var encrypted = ProtectedDataHelper.Encrypt(obj);
            if (encrypted == null)
            {
                Logger.Warn("Skipping a protected file with null contents");
                return;
            }
            _saveQueue.Enqueue(() =>
            {
                FileEx.AtomicWriteAllText(filename, encrypted);
            });
        }

        public void Delete(string filename)
        {
            Action delete = () =>
            {
                try
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to delete file", filename);
                }
            };
            delete();
            // Also queued so that writes already queued for this file cannot recreate it.
            _saveQueue.Enqueue(delete);
        }

        public bool Exists(string filename)
        {
            return File.Exists(filename);
        }
    }
}
