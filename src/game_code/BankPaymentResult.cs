/*
 * Immutable command reporting whether a bank payment succeeded; it names its base command through
 * a global-qualified path.
 */
namespace Assets.Plugins.Evolution.Protocols
{
    internal sealed class BankPaymentResult : global::Evolution.Protocols.Command
    {
        public readonly bool Success;
        public BankPaymentResult(bool success)
        {
            Success = success;
        }
    }
}
