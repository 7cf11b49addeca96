// Stand-in for System.Deployment.Application (ClickOnce, .NET Framework only). The program is
// not installed through ClickOnce, so there is no current deployment.
using System;

namespace System.Deployment.Application
{
    public class InvalidDeploymentException : Exception
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }

    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed => false;

        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidDeploymentException("The application is not a ClickOnce deployment.");

        public Version CurrentVersion { get; }
    }
}
