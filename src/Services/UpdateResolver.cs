using System;
using System.Threading.Tasks;
using Starter.Core.Abstractions.Infrastructure;
using Starter.Core.Abstractions.Services;
using Starter.Core.Extensions;
using Starter.Core.Logging;
using Starter.Core.Models;
using Microsoft.Extensions.Logging;

namespace Starter.Core.Services;

/// <summary>
/// Loads the deployment manifest from remote storage, then the application manifest whose path it
/// names.
/// </summary>
public sealed class UpdateResolver : IUpdateResolver
{
    private readonly IConnectionStrings _connectionStrings;
    private readonly IRestClient _restClient;
    private readonly IManifestSource _manifestSource;
    private readonly IManifestFactory _manifestFactory;
    private readonly ILogger<UpdateResolver> _logger;

    public UpdateResolver(
        IConnectionStrings connectionStrings,
        IRestClient restClient,
        IManifestSource manifestSource,
        IManifestFactory manifestFactory,
        ILogger<UpdateResolver> logger)
    {
        _connectionStrings = connectionStrings;
        _restClient = restClient;
        _manifestSource = manifestSource;
        _manifestFactory = manifestFactory;
        _logger = logger;
    }

    /// <summary>
    ///     Получает и возвращает манифесты приложения и развертывания.
    /// </summary>
    /// <returns>Объект ManifestPair, содержащий манифесты приложения и развертывания.</returns>
    public async Task<ManifestPair?> FetchManifests()
    {
        // The application manifest's address comes from the deployment manifest, so this order is
        // fixed.
        var deploymentManifest = await RetrieveDeploymentManifest().ConfigureAwait(false);
        if (deploymentManifest is null)
        {
            return null;
        }

        var applicationManifest = await RetrieveApplicationManifest(deploymentManifest).ConfigureAwait(false);

        if (applicationManifest is null)
        {
            return null;
        }

        return new ManifestPair
        {
            DeploymentManifest = deploymentManifest,
            ApplicationManifest = applicationManifest
        };
    }


    /// <summary>
    ///     Создает и возвращает объект DeploymentManifest.
    /// </summary>
    /// <returns>Объект DeploymentManifest.</returns>
    private async Task<DeploymentManifest?> RetrieveDeploymentManifest()
    {
        // Network and parse errors are logged and turned into null, the same as an empty response.
        try
        {
            var deploymentManifestSource = ConstructDeploymentManifestSource();
            var result = await _restClient.GetString(deploymentManifestSource).ConfigureAwait(false);
            // An empty body is treated as a missing manifest.
            if (string.IsNullOrEmpty(result))
                return null;

            return _manifestFactory.CreateDeploymentManifest(result);
        }
        catch (Exception e)
        {
            _logger.ReportError(e);
            return null;
        }
    }

    /// <summary>
    ///     Создает и возвращает объект ApplicationManifest.
    /// </summary>
    /// <param name="deploymentManifest">Объект DeploymentManifest, содержащий информацию о развертывании.</param>
    /// <returns>Объект ApplicationManifest.</returns>
    private async Task<ApplicationManifest?> RetrieveApplicationManifest(DeploymentManifest deploymentManifest)
    {
        try
        {
            var appManifestSource = ConstructApplicationManifestSource(deploymentManifest);
            var result = await _restClient.GetString(appManifestSource).ConfigureAwait(false);

            if (string.IsNullOrEmpty(result))
                return null;

            // DeploymentPath is asserted non-null and passed to the factory alongside the manifest
            // text.
            return _manifestFactory.CreateApplicationManifest(result, deploymentManifest.DeploymentPath!);
        }
        catch (Exception e)
        {
            _logger.ReportError(e);
            return null;
        }
    }

    /// <summary>
    /// Формирует полный URL для загрузки главного манифеста развёртывания (deployment manifest).
    /// </summary>
    /// <returns>
    /// Полный адрес к файлу манифеста на удалённом сервере.
    /// </returns>
    private string ConstructDeploymentManifestSource()
    {
        // No separator is inserted, so RemoteStorage and ManifestName must already join into a
        // valid address.
        return _connectionStrings.RemoteStorage + _manifestSource.ManifestName;
    }
    
    /// <summary>
    /// Формирует полный адрес к основному манифесту приложения на удалённом сервере.
    /// </summary>
    /// <param name="deploymentManifest">
    /// Объект <see cref="DeploymentManifest"/>, содержащий информацию о расположении манифеста приложения.
    /// </param>
    /// <returns>
    /// Полный адрес к манифесту приложения для последующей загрузки.
    /// </returns>
    private string ConstructApplicationManifestSource(DeploymentManifest deploymentManifest)
    {
        // A null ApplicationManifestPath concatenates as empty, leaving just the RemoteStorage
        // address.
        return _connectionStrings.RemoteStorage + deploymentManifest.ApplicationManifestPath?.SanitizeRemotePath();
    }
}
