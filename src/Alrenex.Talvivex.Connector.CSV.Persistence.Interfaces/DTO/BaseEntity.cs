namespace Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO
{
    /// <summary>
    /// Base type for stored entities; Id is the primary key shared by every DTO.
    /// </summary>
    public class BaseEntity
    {
        /// <summary>
        /// The primary key.
        /// </summary>
        public int Id { get; set; }
    }
}
