/*
 * Signature for callbacks that receive a single message string.
 */
namespace ReAllocateUPN
{
    internal delegate void OutputDelegate(string message);
}
