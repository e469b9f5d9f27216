using System.Text.Json.Serialization;

namespace Starter.Core.Infrastructure.Json.Serialization;

[JsonSerializable(typeof(AssemblyManifest))]
internal partial class AssemblyManifestSerializerContext : JsonSerializerContext;
