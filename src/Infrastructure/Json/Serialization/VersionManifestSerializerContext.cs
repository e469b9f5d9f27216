using System.Text.Json.Serialization;

namespace Starter.Core.Infrastructure.Json.Serialization;

[JsonSerializable(typeof(VersionManifest))]
internal partial class VersionManifestSerializerContext : JsonSerializerContext;
