using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using System.Collections.Generic;
using System.Linq;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Common
{
    internal class MethodParamComparer
    {
        /// <summary>
        /// Every descriptive field must match. Id is not compared, so matching ignores storage
        /// identity. Null arguments throw.
        /// </summary>
        public static bool AreEquivalent(MethodParam a, MethodParam b)
        {
            if (a.Name != b.Name)
                return false;
            if (a.PropertyName != b.PropertyName)
                return false;
            if (a.TypeName != b.TypeName)
                return false;
            if (a.Direction != b.Direction)
                return false;
            if (a.IsOptional != b.IsOptional)
                return false;
            if (a.IsComplex != b.IsComplex)
                return false;
            if (a.IsVirtual != b.IsVirtual)
                return false;

            return true;
        }

        /// <summary>
        /// Pairs parameters by name. On success, bTagsByAId maps each key of a to its matching
        /// parameter in b. On any mismatch it is null, or partly filled if the failure comes after
        /// pairing starts.
        /// </summary>
        public static bool AreEquivalent(Dictionary<int, MethodParam> a, IEnumerable<MethodParam> b, out Dictionary<int, MethodParam> bTagsByAId)
        {
            // Compare the collections 'a' and 'b', and return the lookup with the same indexes

            bTagsByAId = null;

            int countA = a == null ? 0 : a.Count;
            int countB = b == null ? 0 : b.Count();
            if (countA != countB)
                return false;

            // Two empty or null collections are equivalent, and bTagsByAId stays null in that
            // case.
            if (countA == 0)
                return true;

            // Build a dictionary with tags in 'b', so we can detect duplicates and do lookups :
            Dictionary<string, MethodParam> bTagsByName = new Dictionary<string, MethodParam>();
            foreach (MethodParam tagB in b)
            {
                // A repeated name in b cannot be paired one to one, so it counts as not
                // equivalent. A null name in b throws.
                if (bTagsByName.ContainsKey(tagB.Name))
                    return false; // duplicates

                bTagsByName.Add(tagB.Name, tagB);
            }

            bTagsByAId = new Dictionary<int, MethodParam>();
            foreach (KeyValuePair<int, MethodParam> entryA in a)
            {
                int tagAId = entryA.Key;
                MethodParam tagA = entryA.Value;

                MethodParam tagB;

                // Equal counts together with unique names in b mean a one-to-one pairing when
                // every name in a is found. Each element of b is taken once, so duplicate names in
                // a are not equivalent.
                if (!bTagsByName.Remove(tagA.Name, out tagB))
                    return false;

                if (!AreEquivalent(tagA, tagB))
                    return false;

                bTagsByAId.Add(tagAId, tagB);
            }

            return true;
        }
    }
}
