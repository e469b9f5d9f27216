using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Starter.Core.Infrastructure.Serialization
{
    [JsonSerializable(typeof(Dictionary<string, string>))]
    internal partial class DictionarySerializerContext : JsonSerializerContext
    {
    }
}
