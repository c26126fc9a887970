// Stand-in for ClickOnce's ApplicationDeployment, which Mono's System.Deployment does not hold.
// A program run here is never network-deployed, so only IsNetworkDeployed is ever answered.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("The application is not network deployed."); }
        }

        public Version CurrentVersion { get; private set; }
    }
}
