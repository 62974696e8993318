/*
 * Event data that pairs an operation id with an integer progress value.
 */
using System;

namespace FenlaLia.Contract.Operation
{
    public class OperationProgressEventArgs : EventArgs
    {
        public string operationId { get; private set; }
        public int progress { get; private set; }

    }
}
