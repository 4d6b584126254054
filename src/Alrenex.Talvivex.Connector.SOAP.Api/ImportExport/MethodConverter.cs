/*
 * Converts stored method records into export topics and back, and leaves tag conversion to
 * MethodParamConverter. Export copies the record Id only when includeAll is set. Import parses
 * Direction back with Enum.Parse, so the enum name written on export reads back as the same value.
 * The dictionary variant also returns the converted tags keyed by their import ID, and both list
 * converters return null for null or empty input.
 */
using System.Collections.Generic;
using System.Linq;
using dto = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using ie = Alrenex.Talvivex.Connector.SOAP.Api.ImportExport;

namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
    internal class MethodConverter
    {
        #region DTO > ImportExport
        static internal ie.Topic DtoToImportExport(dto.Method dto, bool includeAll)
        {
            if (dto == null)
            {
                return null;
            }
            var ie = new ie.Topic()
            {
                Name = dto.Name,
                Direction = $"{dto.Direction}",
                MethodName = dto.MethodName,
                Tags = MethodParamConverter.DtoToImportExport(dto.Params, includeAll)
            };
            if (includeAll)
            {
                ie.Id = dto.Id;
            }
            return ie;
        }

        static internal ie.Topic[] DtoToImportExport(List<dto.Method> dto, bool includeAll)
        {
            // An empty list gives null, not an empty array, so callers must check for null.
            if (dto == null || dto.Count() == 0)
            {
                return null;
            }
            List<ie.Topic> list = new List<ie.Topic>();
            foreach (dto.Method d in dto)
            {
                // A null record in the list becomes a null entry in the array.
                list.Add(MethodConverter.DtoToImportExport(d, includeAll));
            }
            return list.ToArray();
        }
        #endregion

        #region ImportExport > DTO
        static internal dto.Method ImportExportToDto(ie.Topic topic)
        {
            if (topic == null)
            {
                return null;
            }
            var dto = new dto.Method()
            {
                Name = topic.Name,
                Direction = (dto.Method.MethodDirection)(System.Enum.Parse(typeof(dto.Method.MethodDirection), topic.Direction)),
                MethodName = topic.MethodName,
                Params = MethodParamConverter.ImportExportToDto(topic.Tags)
            };
            return dto;
        }

        static internal dto.Method ImportExportToDtoTagDictionary(ie.Topic topic, out Dictionary<int, dto.MethodParam> dtoTagsByImportId)
        {
            if (topic == null)
            {
                // The out parameter must be assigned on every path, so it is set to null here.
                dtoTagsByImportId = null;
                return null;
            }
            var dto = new dto.Method()
            {
                Name = topic.Name,
                Direction = (dto.Method.MethodDirection)(System.Enum.Parse(typeof(dto.Method.MethodDirection), topic.Direction)),
                MethodName = topic.MethodName,
            };

            dtoTagsByImportId = MethodParamConverter.ImportExportToDtoTagDictionary(topic.Tags);
            if (dtoTagsByImportId != null)
            {
                // When the tag dictionary is null, Params keeps whatever value the new Method
                // starts with.
                dto.Params = dtoTagsByImportId.Values.ToList();
            }
            return dto;
        }
        static internal List<dto.Method> ImportExportToDto(ie.Topic[] topics)
        {
            if (topics == null || topics.Count() == 0)
            {
                return null;
            }
            List<dto.Method> list = new List<dto.Method>();
            foreach (ie.Topic topic in topics)
            {
                list.Add(MethodConverter.ImportExportToDto(topic));
            }
            return list;
        }
        #endregion
    }
}
