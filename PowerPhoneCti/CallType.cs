/*
 * Call direction with explicit values 1 and 2, so default(CallType) is unnamed.
 */
namespace PowerPhoneCti
{
    public enum CallType
    {
        Incoming = 1,
        Outgoing = 2,
    }
}
