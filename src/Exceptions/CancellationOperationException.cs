using System;

namespace ZallaTix.Sdk.Exceptions;

/// <summary>
/// The user cancelled the operation.
/// </summary>
public class CancellationOperationException : Exception
{
    public CancellationOperationException(string message) : base(message)
    {
    }
}
