/*
 * Adapts the XML parsers to IManifestFactory and passes the path provider's StarterPaths to
 * application manifest parsing; CreateDeploymentManifest never returns null because FromXml always
 * returns an object.
 */
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure.Xml;

internal sealed class XmlManifestFactory : IManifestFactory
{
    private readonly IPathProvider _pathProvider;

    public XmlManifestFactory(IPathProvider pathProvider)
    {
        _pathProvider = pathProvider;
    }

    public DeploymentManifest? CreateDeploymentManifest(string source)
    {
        return DeploymentManifestParser.FromXml(source);
    }

    public ApplicationManifest? CreateApplicationManifest(string source, string pathPrefix)
    {
        return ApplicationManifestParser.FromXml(source, pathPrefix, _pathProvider.StarterPaths);
    }
}
