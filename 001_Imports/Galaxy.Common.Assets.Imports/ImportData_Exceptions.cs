/*
 * Exception type for import failures that carries only a message.
 */
using System;

namespace Galaxy.Common.Assets.Imports
{
    public class GalaxyImportException : Exception
    {
        public GalaxyImportException(String Message) : base(Message)
        {
        }
    }
}
