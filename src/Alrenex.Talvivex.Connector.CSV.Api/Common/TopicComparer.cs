/*
 * Decides whether two topics share the same CSV output settings by checking each setting in turn
 * and returning false at the first difference.
 */
using Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;
namespace Alrenex.Talvivex.Connector.CSV.Api.Common;
class TopicComparer
{
    /// <summary>
    /// Only the properties checked below count toward equivalence. Passing a null topic throws a
    /// NullReferenceException. String properties are compared by value with the != operator.
    /// </summary>
    public static bool AreEquivalent(Topic a, Topic b)
    {
        if(a.Name != b.Name) return false;
        if(a.TextEncoding != b.TextEncoding) return false;
        if(a.AddHeader != b.AddHeader) return false;
        if(a.WriteSampleDateTimeUtc != b.WriteSampleDateTimeUtc) return false;
        if(a.WriteSampleDateTimeLocal != b.WriteSampleDateTimeLocal) return false;
        if(a.WriteValueTimestamp != b.WriteValueTimestamp) return false;
        if(a.WriteValueStatus != b.WriteValueStatus) return false;
        if(a.WriteUncertainValueOption != b.WriteUncertainValueOption) return false;
        if(a.WriteBadValueOption != b.WriteBadValueOption) return false;
        if(a.BeginNewFileOption != b.BeginNewFileOption) return false;
        if(a.ValueSeparatorOption != b.ValueSeparatorOption) return false;
        // The custom separator is compared whatever ValueSeparatorOption is set to. Two topics
        // that differ only in an unused custom separator therefore count as different.
        if(a.CustomValueSeparator != b.CustomValueSeparator) return false;
        if(a.DeleteFilesOlderThanHours != b.DeleteFilesOlderThanHours) return false;
        if(a.OverwriteFileContent != b.OverwriteFileContent) return false;
        if(a.LegacyStorageFormat != b.LegacyStorageFormat) return false;
        return true;
    }
}
