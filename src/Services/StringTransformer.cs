/*
 * Accepts strings beginning with "p.on" or "s.on" and passes them through unchanged. Revert only
 * checks that the value is a string.
 */
using System;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Services;

/// <summary>
/// Маппер строковых значений
/// </summary>
public class StringTransformer : IStringTransformer
{
    /// <inheritdoc />
    public bool CanProcess(string input)
    {
        // StartsWith(string) compares case-sensitively with the current culture, so "P.on..." is
        // rejected.
        return input.StartsWith("p.on") || input.StartsWith("s.on");
    }

    /// <inheritdoc />
    public object Convert(string input)
    {
       return input;
    }

    public string Revert(object value)
    {
        if (value is not string str)
        {
            throw new ArgumentException($"Cannot convert {value.GetType().Name} to a string");
        }

        return str;
    }

    public Type TargetType => typeof(string);
}
