using System.Text.Json.Serialization;

namespace Starter.Core.Models.Serialization;

[JsonSerializable(typeof(MirrorStatContract))]
internal partial class MirrorStatSerializerContext : JsonSerializerContext;
