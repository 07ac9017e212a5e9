// Stand-in for the till host's exception that reports a failed payment action.
using System;

namespace Resto.Front.Api.Exceptions;

public class PaymentActionFailedException : Exception
{
    public PaymentActionFailedException(string message, bool showErrorMessage) : base(message)
    {
        ShowErrorMessage = showErrorMessage;
    }

    public bool ShowErrorMessage { get; }
}
