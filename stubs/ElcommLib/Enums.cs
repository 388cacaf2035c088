/*
 * Stand-in for the register maker's Telbetec.ElcommLib library: the result codes and register
 * types that the dialog uses. No real cash register is driven; see CCommLib.
 */
namespace Telbetec.ElcommLib
{
    /// <summary>
    /// Result of every library call. NoError is the only success.
    /// </summary>
    public enum eGRetVal
    {
        NoError = 0,
        InvalidInputData,
        InvalidInputTooMuchData,
        InvalidIndex,
        NotInitialized,
        NotConnected,
        PortNotSet,
        UnknownCommand,
        ReceiptError_NotOpened,
        ReceiptError_WrongOrder,
        ReceiptError_OperationNotPossible
    }

    /// <summary>
    /// Register types the stand-in knows; GetCashRegisterName lists them from index 1.
    /// </summary>
    public enum eCashRegisterUID
    {
        None = 0,
        Euro50,
        Euro150,
        Euro80,
        Euro155TE,
        Euro2100i
    }

    /// <summary>
    /// The part of the library that the dialog's error handling needs.
    /// </summary>
    public interface ICommLib
    {
        eGRetVal GetErrorText(eGRetVal errorCode, out string text);
    }
}
