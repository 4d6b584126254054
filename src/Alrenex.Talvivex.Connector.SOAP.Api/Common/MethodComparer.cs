/*
 * Treats two Method DTOs as equivalent when Name, MethodName and Direction all match; no other
 * member is compared, and a null argument throws.
 */
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
namespace Alrenex.Talvivex.Connector.SOAP.Api.Common
{
    internal class MethodComparer
    {
        public static bool AreEquivalent(Method a, Method b)
        {
            if (a.Name != b.Name)
                return false;
            if (a.MethodName != b.MethodName)
                return false;
            if (a.Direction != b.Direction)
                return false;

            return true;
        }
    }
}
