/*
 * Converts method parameters between the persistence DTO and the import/export Tag shape, either
 * one at a time or as whole collections. The collection methods return null for null or empty
 * input. Otherwise they convert each element through the single-item overloads, so a null element
 * becomes a null entry. Export copies Id only when includeAll is set, and import never copies it
 * back onto the DTO. The dictionary variant uses the tag's Id as the key for each converted DTO
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
using dto = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using ie = Alrenex.Talvivex.Connector.SOAP.Api.ImportExport;

namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
    internal class MethodParamConverter
    {
        #region DTO > ImportExport
        /// <summary>
        /// Returns null for a null DTO. Direction is written as the enum member's name text, which
        /// ImportExportToDto parses back into the enum.
        /// </summary>
        static internal ie.Tag DtoToImportExport(dto.MethodParam dto, bool includeAll)
        {
            if (dto == null)
            {
                return null;
            }
            var ie = new ie.Tag()
            {
                Name = dto.Name,
                PropertyName = dto.PropertyName,
                TypeName = dto.TypeName,
                Direction = $"{dto.Direction}",
                IsOptional = dto.IsOptional,
                IsComplex = dto.IsComplex,
                IsVirtual = dto.IsVirtual
            };
            if (includeAll)
            {
                ie.Id = dto.Id;
            }
            return ie;
        }

        static internal ie.Tag[] DtoToImportExport(List<dto.MethodParam> dto, bool includeAll)
        {
            if (dto == null || dto.Count() == 0)
            {
                return null;
            }
            List<ie.Tag> list = new List<ie.Tag>();
            foreach (dto.MethodParam d in dto)
            {
                list.Add(MethodParamConverter.DtoToImportExport(d, includeAll));
            }
            return list.ToArray();
        }
        #endregion

        #region ImportExport > DTO
        /// <summary>
        /// Id is not copied; callers that need it use ImportExportToDtoTagDictionary, which keys by
        /// it. Enum.Parse throws when Direction is null or is not a ParamDirectionType member name,
        /// so an invalid tag fails the whole collection import.
        /// </summary>
        static internal dto.MethodParam ImportExportToDto(ie.Tag tag)
        {
            if (tag == null)
            {
                return null;
            }
            var dto = new dto.MethodParam()
            {
                Name = tag.Name,
                PropertyName = tag.PropertyName,
                TypeName = tag.TypeName,
                Direction = (dto.MethodParam.ParamDirectionType)(System.Enum.Parse(typeof(dto.MethodParam.ParamDirectionType), tag.Direction)),
                IsOptional = tag.IsOptional,
                IsComplex = tag.IsComplex,
                IsVirtual = tag.IsVirtual
            };
            return dto;
        }

        static internal List<dto.MethodParam> ImportExportToDto(ie.Tag[] tags)
        {
            if (tags == null || tags.Count() == 0)
            {
                return null;
            }
            List<dto.MethodParam> list = new List<dto.MethodParam>();
            foreach (ie.Tag tag in tags)
            {
                list.Add(MethodParamConverter.ImportExportToDto(tag));
            }
            return list;
        }

        internal static Dictionary<int, dto.MethodParam> ImportExportToDtoTagDictionary(ie.Tag[] tags)
        {
            if (tags == null || tags.Count() == 0)
            {
                return null;
            }
            Dictionary<int, dto.MethodParam> dict = new Dictionary<int, dto.MethodParam>();
            foreach (ie.Tag tag in tags)
            {
                // Every tag must carry an Id here: Id.Value throws when it is null, and
                // Dictionary.Add throws when two tags share the same Id.
                dict.Add(tag.Id.Value, MethodParamConverter.ImportExportToDto(tag));
            }
            return dict;
        }
        #endregion
    }
}
