using System.ServiceModel.Activation;


namespace ESDynamicWCFService.Core
{
    /// <summary>
    /// Base of the service type that ServiceContractBuilder emits. Its operations are answered by
    /// their ESOperationAttribute invokers, which read the request from HttpContext.Current.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class BaseService
    {
    }
}
