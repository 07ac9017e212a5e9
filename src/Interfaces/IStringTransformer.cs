using System;

namespace ZallaTix.Sdk.Interfaces;

/// <summary>
/// Converts a scanned string into a value of TargetType and back.
/// </summary>
public interface IStringTransformer
{
    /// <summary>
    /// Tells whether this transformer accepts the input.
    /// </summary>
    bool CanProcess(string input);

    /// <summary>
    /// Converts the input into a value of TargetType.
    /// </summary>
    object Convert(string input);

    /// <summary>
    /// Converts a value of TargetType back into a string.
    /// </summary>
    string Revert(object value);

    Type TargetType { get; }
}
