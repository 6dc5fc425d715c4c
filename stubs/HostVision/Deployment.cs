// Stand-in for the host's vision-library side: deploying a project (copying it to a deployment folder) and its records.
using System;
using System.Collections.Generic;
using System.IO;
using Cognex.Designer.Sequences;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.VisionPro;

namespace Cognex.Designer.VisionPro.Interfaces
{
    public interface IDeploymentSettings
    {
        string DeploymentFolder { get; }
        bool OverwriteFolders { get; }
    }

    public interface IDeploymentStatus
    {
        bool IsDeployed { get; }
    }

    public interface IDeploymentService
    {
        event EventHandler<IDeploymentSettings> PreDeployment;
        event EventHandler<IDeploymentSettings> Deploying;
        event EventHandler<IDeploymentSettings> Deployed;
        event EventHandler<Exception> DeploymentFailed;
    }
}

namespace Cognex.Designer.VisionPro
{
    public class DeploymentSettings : IDeploymentSettings
    {
        public string DeploymentFolder { get; set; }
        public bool OverwriteFolders { get; set; }
    }

    /// <summary>
    /// Deploys the project: PreDeployment (a handler may refuse by throwing), Deploying, then the project folder is copied
    /// into the deployment folder, then Deployed; any failure after PreDeployment raises DeploymentFailed and is rethrown.
    /// </summary>
    public class DeploymentService : IDeploymentService, IDeploymentStatus
    {
        private readonly string _projectFolder;

        public DeploymentService(string projectFolder, bool isDeployed = false)
        {
            _projectFolder = projectFolder;
            IsDeployed = isDeployed;
        }

        public bool IsDeployed { get; }

        public event EventHandler<IDeploymentSettings> PreDeployment;
        public event EventHandler<IDeploymentSettings> Deploying;
        public event EventHandler<IDeploymentSettings> Deployed;
        public event EventHandler<Exception> DeploymentFailed;

        public void Deploy(IDeploymentSettings settings)
        {
            PreDeployment?.Invoke(this, settings);
            try
            {
                Deploying?.Invoke(this, settings);
                Copy(new DirectoryInfo(_projectFolder), new DirectoryInfo(settings.DeploymentFolder));
                Deployed?.Invoke(this, settings);
            }
            catch (Exception e)
            {
                DeploymentFailed?.Invoke(this, e);
                throw;
            }
        }

        private static void Copy(DirectoryInfo from, DirectoryInfo to)
        {
            to.Create();
            foreach (var file in from.GetFiles())
                file.CopyTo(Path.Combine(to.FullName, file.Name), true);
            foreach (var folder in from.GetDirectories())
                if (!to.FullName.StartsWith(folder.FullName))
                    Copy(folder, new DirectoryInfo(Path.Combine(to.FullName, folder.Name)));
        }
    }

    /// <summary>The host's record display settings; the stand-in keeps every record as it is.</summary>
    public class RecordConfiguration
    {
        public void ApplyRecordConfiguration(ICogRecord record) { }
    }

    public interface IGraphicsRecordProvider
    {
        IReadOnlyDictionary<string, ICogRecord> GraphicsRecords { get; }
    }

    /// <summary>A host block that runs a vision-library tool.</summary>
    public abstract class VisionProToolBlock : ConfigurableBlock { }
}
