/*
 * Declares the callback signature for configuration messages, with an error flag.
 */
namespace Galaxy.Common.Utils
{
    public delegate void Delegate_ConfigMessage(bool isError, string header, string message);
}
