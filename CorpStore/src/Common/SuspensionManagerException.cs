/*
 * Exception whose wrapping constructor keeps the caught exception as its inner exception under a
 * fixed message.
 */
using System;

namespace CorpStore.Common
{
    public class SuspensionManagerException : Exception
    {
        public SuspensionManagerException()
        {
        }

        public SuspensionManagerException(Exception e)
            : base("SuspensionManager failed", e)
        {
        }
    }
}
