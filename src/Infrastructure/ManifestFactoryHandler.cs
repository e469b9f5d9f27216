/*
 * Chooses the manifest factory from the extension of the resolved manifest name. A .json name gets
 * the JSON factory and every other name gets the XML factory.
 */
using System.IO;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Infrastructure.Json;
using Starter.Core.Infrastructure.Xml;

namespace Starter.Core.Infrastructure;

internal sealed class ManifestFactoryHandler {
    private readonly IManifestSource _manifestSource;
    private readonly JsonManifestFactory _jsonManifestFactory;
    private readonly XmlManifestFactory _xmlManifestFactory;

    public ManifestFactoryHandler(
        IManifestSource manifestSource,
        JsonManifestFactory jsonManifestFactory,
        XmlManifestFactory xmlManifestFactory
    ) {
        _manifestSource = manifestSource;
        _jsonManifestFactory = jsonManifestFactory;
        _xmlManifestFactory = xmlManifestFactory;
    }

    public IManifestFactory Create() {
        // GetExtension keeps the leading dot and the switch compares case-sensitively. App.json
        // selects JSON, while App.JSON or a name without an extension falls through to the XML
        // factory.
        var extension = Path.GetExtension(_manifestSource.ManifestName);

        return extension switch {
            ".json" => _jsonManifestFactory,
            ".application" => _xmlManifestFactory,
            _ => _xmlManifestFactory
        };
    }
}
