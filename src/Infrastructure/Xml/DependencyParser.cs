/*
 * Maps manifest XML elements to Dependency objects. DependentAssembly reads the namespaced
 * dependentAssembly child of a dependency element, and DependentFile reads a file element
 * directly. Both take the size and a relative path from attributes, derive the remote path and the
 * bare file name from that path, and read the hash value and algorithm from a nested hash element.
 */
using System.Xml.Linq;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure.Xml;

internal static class DependencyParser {
    public static Dependency DependentAssembly(XElement dependency, string pathPrefix) {
        var result = new Dependency();

        // The lookup uses the asm.v2 namespace; a dependentAssembly in any other namespace leaves
        // the returned Dependency with its default values.
        var xDependentAssembly = dependency.Element(
            "{urn:schemas-microsoft-com:asm.v2}dependentAssembly"
        );

        if (xDependentAssembly is not null) {
            foreach (var attr in xDependentAssembly.Attributes()) {
                switch (attr.Name.LocalName) {
                    case "size":
                        // Convert.ToInt64 throws on a non-numeric size, and that exception
                        // propagates to the caller.
                        result.Size = Convert.ToInt64(attr.Value);
                        break;

                    case "codebase":
                        result.RelativePath = attr.Value;
                        // pathPrefix is combined with the manifest's relative path exactly as
                        // written, without changing its separators.
                        result.RemoteRelativePath = Path.Combine(pathPrefix, result.RelativePath);
                        result.Name = ExtractName(result.RelativePath);
                        break;
                }
            }

            result.Hash = ExtractHash(xDependentAssembly);
            result.HashMethod = ExtractHashMethod(xDependentAssembly);
        }

        return result;
    }

    public static Dependency DependentFile(XElement dependency, string pathPrefix) {
        var result = new Dependency();

        // Any element not named file returns a Dependency with default values.
        if (dependency.Name.LocalName == "file") {
            foreach (var attr in dependency.Attributes()) {
                switch (attr.Name.LocalName) {
                    case "size":
                        result.Size = Convert.ToInt64(attr.Value);
                        break;

                    case "name":
                        result.RelativePath = attr.Value;
                        result.RemoteRelativePath = Path.Combine(pathPrefix, result.RelativePath);
                        result.Name = ExtractName(result.RelativePath);
                        break;
                }
            }

            result.Hash = ExtractHash(dependency);
            result.HashMethod = ExtractHashMethod(dependency);
        }

        return result;
    }

    /// <summary>
    /// A missing hash or DigestValue element yields an empty string rather than null.
    /// </summary>
    private static string ExtractHash(XElement hashContainer) {
        return hashContainer
            .Element("{urn:schemas-microsoft-com:asm.v2}hash")
            ?.Element("{http://www.w3.org/2000/09/xmldsig#}DigestValue")
            ?.Value ?? string.Empty;
    }

    /// <summary>
    /// Returns the Algorithm attribute of DigestMethod, or an empty string when any level is
    /// missing.
    /// </summary>
    private static string ExtractHashMethod(XElement hashContainer) {
        return hashContainer
            .Element("{urn:schemas-microsoft-com:asm.v2}hash")
            ?.Element("{http://www.w3.org/2000/09/xmldsig#}DigestMethod")
            ?.Attribute("Algorithm")
            ?.Value ?? string.Empty;
    }

    private static string ExtractName(string path) {
        // Backslashes are unified first so that both separators split: bin\Lib.dll gives Lib.dll.
        // A path ending in a separator gives an empty name.
        var segments = path.Replace("\\", "/").Split('/');
        return segments.Length > 0 ? segments[^1] : string.Empty;
    }
}
