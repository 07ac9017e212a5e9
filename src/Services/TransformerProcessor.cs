using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Services;

/// <summary>
/// Процессор трансформаторов,
/// применяет к переданной строке первый подходящий трансформатор
/// </summary>
public class TransformerProcessor
{
    private readonly IEnumerable<IStringTransformer> _transformers;

    /// <inheritdoc />
    public TransformerProcessor(IEnumerable<IStringTransformer> transformers)
    {
        _transformers = transformers;
    }

    /// <summary>
    /// Выполняет трансформацию строки, применяет подходящий трансформатор
    /// </summary>
    /// <param name="input">Входная строка</param>
    /// <returns>Преобразованная строка или пустая строка при ошибке</returns>
    public string Process(string input)
    {
        try
        {
            // The first match in enumeration order wins, so registration order decides which
            // transformer applies when prefixes overlap.
            var transformer = _transformers.FirstOrDefault(t => t.CanProcess(input));

            if (transformer is null)
            {
                throw new InvalidOperationException("Unknown QR payload");
            }

            // The value is converted and then reverted, and what Revert returns is the result.
            var transform = transformer.Convert(input);
            return transformer.Revert(transform);
        }
        catch (Exception e)
        {
            PluginContext.Log.Error(e.Message, e);
            return string.Empty;
        }
    }
}
