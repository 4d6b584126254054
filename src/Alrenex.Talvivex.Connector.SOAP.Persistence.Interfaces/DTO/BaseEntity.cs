/*
 * Gives the DTO classes a shared integer Id, zero until set.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO
{
    public class BaseEntity
    {
        public int Id { get; set; }
    }
}
