/*
 * Turns application manifest XML into an ApplicationManifest and splits its dependencies into
 * ordinary ones and starter ones. Only direct children of the root are scanned. Install-type
 * dependentAssembly entries and file entries are each converted by DependencyParser with the
 * remote path prefix. The results are then matched by name against starterFiles.
 */
using System.Xml.Linq;
using Starter.Core.Models;

namespace Starter.Core.Infrastructure.Xml;

internal static class ApplicationManifestParser {
    public static ApplicationManifest FromXml(string xml, string pathPrefix, string[] starterFiles) {
        var result = new ApplicationManifest();
        var doc = XDocument.Parse(xml);

        // With no root element, the manifest is returned without its dependency lists being set.
        if (doc.Root is not null) {
            var assemblies = doc.Root.Elements().ToList();

            var xDependents = assemblies
                .Where(e => e.Name.LocalName == "dependency" && e.HasElements)
                .Where(e => {
                    // Only the first child element is checked, so a dependency whose
                    // dependentAssembly is not first is skipped. Element names are compared by
                    // local name, ignoring namespaces.
                    var xDependentAssembly = e.Elements().First();
                    var attribute = xDependentAssembly.Attribute("dependencyType");

                    return xDependentAssembly.Name.LocalName == "dependentAssembly"
                        && attribute != null
                        && attribute.Value == "install";
                });

            var xFiles = assemblies.Where(e => e.Name.LocalName == "file");

            var dependents = xDependents
                .Select(a => DependencyParser.DependentAssembly(a, pathPrefix))
                .ToArray();

            var fileDependents = xFiles
                .Select(f => DependencyParser.DependentFile(f, pathPrefix))
                .ToArray();

            var deps = new List<Dependency>();

            deps.AddRange(dependents);
            deps.AddRange(fileDependents);

            var dependencies = deps.ToArray();
            // Starter entries are picked from the combined list. Except then removes them from
            // Dependencies, and as a set operation it also drops duplicates, so starter files
            // appear only in StarterDependencies.
            var starterDeps = GetStarterDeps(dependencies, starterFiles);

            result.Dependencies = dependencies
                .Except(starterDeps)
                .ToArray();

            result.StarterDependencies = starterDeps;
        }

        return result;
    }

    /// <summary>
    /// Names are matched case-insensitively, so starter.exe in starterFiles picks a dependency
    /// named Starter.exe.
    /// </summary>
    private static Dependency[] GetStarterDeps(IEnumerable<Dependency> dependencies, string[] starterFiles) => 
        dependencies
            .Where(dep => starterFiles.Contains(dep.Name, StringComparer.InvariantCultureIgnoreCase))
            .ToArray();
}
