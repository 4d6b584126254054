namespace Alrenex.Talvivex.Connector.CSV.WebApi.Models;

/// <summary>
/// An operation in the style of JSON Patch. Its value is always carried as a string.
/// </summary>
public class PatchOperation
{
    /// <summary>
    /// The type of operation to be performed. 
    /// Can be "replace", "remove", or "add".
    /// </summary>
    public string op { get; set; }

    /// <summary>
    /// Gets or sets the path of the patch operation, indicating the location of the element to be modified.
    /// </summary>
    public string path { get; set; }

    /// <summary>
    /// The value to be used in the operation. 
    /// Must be in JSON format if it is a complex type.
    /// </summary>
    public string value { get; set; }
}
