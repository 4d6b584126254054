/*
 * Defines the import/export form of a WSDL part, an order number, a URL and content, and copies it
 * to and from the persistence DTO field by field. The collection conversions turn null or empty
 * input into null, map each element in input order, null elements included, and return an array on
 * export and a list on import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dto = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
    public class WsdlPart
    {
        /// <summary>
        /// OrderNo is copied as given; neither direction sorts or renumbers by it.
        /// </summary>
        public int OrderNo { get; set; }
        public string Url { get; set; }
        public string Content { get; set; }
    }

    internal class WsdlPartConverter
    {
        internal static WsdlPart DtoToImportExport(Dto.WsdlPart dto)
        {
            if (dto == null)
                return null;

            return new WsdlPart
            {
                OrderNo = dto.OrderNo,
                Url = dto.Url,
                Content = dto.Content
            };
        }
        internal static WsdlPart[] DtoToImportExport(IEnumerable<Dto.WsdlPart> dto)
        {
            // Count() enumerates the input once only to test for emptiness; a null element maps to
            // a null entry instead of being skipped.
            if (dto == null || dto.Count() == 0)
                return null;

            List<WsdlPart> lst = new List<WsdlPart>();
            foreach (Dto.WsdlPart part in dto)
            {
                lst.Add(DtoToImportExport(part));
            }
            return lst.ToArray();
        }

        internal static Dto.WsdlPart ImportExportToDto(WsdlPart part)
        {
            if (part == null)
                return null;

            return new Dto.WsdlPart
            {
                OrderNo = part.OrderNo,
                Url = part.Url,
                Content = part.Content
            };
        }
        internal static List<Dto.WsdlPart> ImportExportToDto(IEnumerable<WsdlPart> parts)
        {
            if (parts == null || parts.Count() == 0)
                return null;

            List<Dto.WsdlPart> lst = new List<Dto.WsdlPart>();
            foreach (var part in parts)
            {
                lst.Add(ImportExportToDto(part));
            }
            return lst;
        }
    }
}
