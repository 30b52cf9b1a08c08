/*
 * Exception carrying the duplicated directory entries and the container they were found in; it
 * passes no message to the Exception base.
 */
using System;

namespace SpExec.Enterprise.ADSync.Common
{
    public class DuplicatedADEntryException : Exception
    {
        public DuplicatedADEntryException(string[] duplicatedEntries,string container)
        {
            this.DuplicatedEntries = duplicatedEntries;
            this.Container = container;
        }

        public string[] DuplicatedEntries { get; private set; }
        public string Container { get; private set; }
    }
}
