/*
 * Numeric codes of the SIM PIN operations, set explicitly from 1 to 4.
 */
namespace UI.Core.Conventions
{
    public enum SimPinOperationCode
    {
        EnterPin = 1,
        ChangePin = 2,
        EnablePin = 3,
        DisablePin = 4
    }
}
