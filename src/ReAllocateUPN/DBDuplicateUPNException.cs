/*
 * Exception holding the source file name, SQL batch and original message of a duplicate UPN
 * failure.
 */
using System;

namespace ReAllocateUPN
{
    // Duplicate UPN
    internal sealed class DBDuplicateUPNException : Exception
    {
        public string SourceFileName;
        public string SQLBatch;
        public string OriginalMessage;

        /// <summary>
        /// The message is stored only in OriginalMessage, so Exception.Message keeps its default
        /// text.
        /// </summary>
        public DBDuplicateUPNException(string sourceFileName, string sqlBatch, string message)
        {
            SourceFileName = sourceFileName;
            SQLBatch = sqlBatch;
            OriginalMessage = message;
        }
    }
}
