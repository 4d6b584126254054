/*
 * Maps SOAP connector methods and their parameters between persistence records and IPC contracts,
 * and builds data topics and topics from them. Every list overload returns null for a null list
 * and otherwise converts each element in order through the matching single-item code. Direction
 * enums go through switches with a fallback: an unmatched method direction becomes Function and an
 * unmatched parameter direction becomes Result. ToDataTopic turns a contract method into a data
 * topic, and FromDataTopic, ContractToApiModel and FromDTO build topics from a data topic, a
 * contract or a record. All members are static and share no state, so calls can come in any order.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Ops;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using System.Collections.Generic;
using System.Linq;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Common
{
    public class MethodConverter
    {
        /// <summary>
        /// An empty list gives a new empty list. A null element gives a null entry through the
        /// single-item overload, so the count and order of the input are kept.
        /// </summary>
        public static List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method> DtoToContract(List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method> dto)
        {
            if (dto == null)
                return null;

            List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method> lst = new List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method>();

            foreach (var m in dto)
            {
                lst.Add(DtoToContract(m));
            }

            return lst;
        }

        /// <summary>
        /// Copies ids and names, maps the direction and converts the parameter list.
        /// </summary>
        public static Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method DtoToContract(Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method dto)
        {
            if (dto == null)
                return null;

            Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method m = new Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method();

            m.Id = dto.Id;
            m.Name = dto.Name;
            m.MethodName = dto.MethodName;

            // Any direction other than Input or Output maps to Function, so an unknown value
            // never fails.
            switch (dto.Direction)
            {
                case Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method.MethodDirection.Input:
                    m.Direction = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method.DirectionType.Input;
                    break;
                case Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method.MethodDirection.Output:
                    m.Direction = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method.DirectionType.Output;
                    break;
                default:
                    m.Direction = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method.DirectionType.Function;
                    break;
            }

            // A null parameter list stays null and is not turned into an empty list.
            m.Params = DtoToContract(dto.Params);

            // Unlike ContractToDto, this direction carries the owning web service id across.
            m.WebServiceId = dto.WebServiceId;

            return m;
        }

        /// <summary>
        /// Each parameter is read without a null check, so a null element inside a non-null list
        /// throws a NullReferenceException rather than giving a null entry.
        /// </summary>
        public static List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam> DtoToContract(List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam> dtoParams)
        {
            if (dtoParams == null)
                return null;

            List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam> lst = new List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam>();

            foreach (var p in dtoParams)
            {
                // Every parameter gets its own new contract object, so the result shares no
                // parameter instances with the record.
                Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam mp = new Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam();

                mp.Id = p.Id;
                mp.Name = p.Name;
                mp.PropertyName = p.PropertyName;
                mp.TypeName = p.TypeName;

                // As for methods, an unrecognised parameter direction becomes Result.
                switch (p.Direction)
                {
                    case Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam.ParamDirectionType.In:
                        mp.Direction = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam.DirectionType.In;
                        break;
                    case Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam.ParamDirectionType.Out:
                        mp.Direction = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam.DirectionType.Out;
                        break;
                    default:
                        mp.Direction = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam.DirectionType.Result;
                        break;
                }

                // The three flags are copied unchanged in both directions.
                mp.IsOptional = p.IsOptional;
                mp.IsComplex = p.IsComplex;
                mp.IsVirtual = p.IsVirtual;

                lst.Add(mp);
            }
            return lst;
        }

        /// <summary>
        /// Mirrors the record-to-contract list overload. A null list gives null, an empty list
        /// gives an empty list, and a null element gives a null entry.
        /// </summary>
        public static List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method> ContractToDto(List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method> methods)
        {
            if (methods == null)
                return null;

            List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method> lst = new List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method>();

            foreach (var m in methods)
            {
                lst.Add(ContractToDto(m));
            }

            return lst;
        }

        /// <summary>
        /// WebServiceId is not copied in this direction, so the resulting record keeps its default
        /// value until the caller sets it.
        /// </summary>
        public static Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method ContractToDto(Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method m)
        {
            if (m == null)
                return null;

            Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method dto = new Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method();

            dto.Id = m.Id;
            dto.Name = m.Name;
            dto.MethodName = m.MethodName;

            // Uses the same fallback as the opposite direction. For example, an Input contract
            // becomes an Input record, and any value other than Input or Output becomes Function.
            // After a round trip, any direction other than Input or Output therefore ends up as
            // Function.
            switch (m.Direction)
            {
                case Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method.DirectionType.Input:
                    dto.Direction = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method.MethodDirection.Input;
                    break;
                case Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method.DirectionType.Output:
                    dto.Direction = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method.MethodDirection.Output;
                    break;
                default:
                    dto.Direction = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method.MethodDirection.Function;
                    break;
            }

            // A null parameter list stays null here as well, so a record built from a contract
            // without parameters has no list to iterate.
            dto.Params = ContractToDto(m.Params);

            return dto;
        }

        /// <summary>
        /// Like the record-to-contract parameter conversion, this reads each element directly, so a
        /// null parameter in the list throws.
        /// </summary>
        public static List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam> ContractToDto(List<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam> contractParams)
        {
            if (contractParams == null)
                return null;

            List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam> lst = new List<Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam>();

            foreach (var p in contractParams)
            {
                Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam mp = new Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam();

                mp.Id = p.Id;
                mp.Name = p.Name;
                mp.PropertyName = p.PropertyName;
                mp.TypeName = p.TypeName;

                // An unmatched value falls back to Result. After a record-to-contract-to-record
                // round trip, In, Out and Result keep their value and any other value becomes
                // Result.
                switch (p.Direction)
                {
                    case Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam.DirectionType.In:
                        mp.Direction = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam.ParamDirectionType.In;
                        break;
                    case Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam.DirectionType.Out:
                        mp.Direction = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam.ParamDirectionType.Out;
                        break;
                    default:
                        mp.Direction = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam.ParamDirectionType.Result;
                        break;
                }

                mp.IsOptional = p.IsOptional;
                mp.IsComplex = p.IsComplex;
                mp.IsVirtual = p.IsVirtual;

                lst.Add(mp);
            }
            return lst;
        }

        /// <summary>
        /// Builds a ReadWrite topic with one data point per parameter. The method name, type names
        /// and flags are not carried over. A null method throws.
        /// </summary>
        public static Alrenex.Talvivex.Common.IPC.Contracts.DataTopic ToDataTopic(Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method method)
        {
            // Generics and Access are fixed values, so the method's own direction has no effect on
            // the topic's access.
            Alrenex.Talvivex.Common.IPC.Contracts.DataTopic dt = new Alrenex.Talvivex.Common.IPC.Contracts.DataTopic()
            {
                Id = method.Id,
                Name = method.Name,
                Generics = Alrenex.Talvivex.Common.IPC.Contracts.DataTopic.GenericsType.None,
                DataPoints = new List<Alrenex.Talvivex.Common.IPC.Contracts.DataPoint>(),
                Access = Alrenex.Talvivex.Common.IPC.Contracts.DataTopic.AccessType.ReadWrite
            };

            // With no parameters, the topic keeps the empty DataPoints list created above, not
            // null.
            if (method.Params != null)
            {
                foreach (var mp in method.Params)
                {
                    Alrenex.Talvivex.Common.IPC.Contracts.DataPoint dp = new Alrenex.Talvivex.Common.IPC.Contracts.DataPoint();

                    // Each data point reuses its parameter's id, so point ids are unique only as
                    // far as parameter ids are. For example, parameters In "a" and Result with an
                    // empty name give points "a" as Input and "Result" as Output.
                    dp.Id = mp.Id;

                    // Every unnamed parameter becomes "Result", so several unnamed results would
                    // share that name.
                    if (string.IsNullOrEmpty(mp.Name)) // A SOAP method must have a name, but SOAP methods can return results without name
                    {
                        dp.Name = "Result";
                    }
                    else
                    {
                        dp.Name = mp.Name;
                    }

                    // Only In parameters are Input. Out and Result both map to Output.
                    if (mp.Direction == Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam.DirectionType.In)
                    {
                        dp.Direction = Alrenex.Talvivex.Common.IPC.Contracts.DataPoint.DirectionType.Input;
                    }
                    else
                    {
                        dp.Direction = Alrenex.Talvivex.Common.IPC.Contracts.DataPoint.DirectionType.Output;
                    }

                    dt.DataPoints.Add(dp);
                }
            }

            return dt;
        }

        /// <summary>
        /// Only the id is taken from dataTopic. The name, method and web service come from the arguments,
        /// and the tag lists start empty.
        /// </summary>
        public static Topic FromDataTopic(Alrenex.Talvivex.Common.IPC.Contracts.DataTopic dataTopic, string name, string methodName, int webServiceId, string webServiceBindingName)
        {
            // dataTopic is read without a null check, so a null argument throws. The other
            // arguments may be null and are stored as given.
            return new Topic()
            {
                Id = dataTopic.Id,
                Name = name,
                MethodName = methodName,
                WebServiceId = webServiceId,
                WebServiceBindingName = webServiceBindingName,
                InputTags = new List<Ops.Tag>(),
                OutputTags = new List<Ops.Tag>()
            };
        }

        /// <summary>
        /// Only the id, name and method name are set. The tag lists and web-service fields keep
        /// their defaults.
        /// </summary>
        public static Ops.Topic ContractToApiModel(Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method method)
        {
            // A null method gives null, unlike ToDataTopic, which throws on null.
            if (method == null)
                return null;

            return new Ops.Topic
            {
                Id = method.Id,
                Name = method.Name,
                MethodName = method.MethodName
            };
        }

        /// <summary>
        /// The binding name is passed in because the method record does not carry it. The tag lists
        /// start empty.
        /// </summary>
        public static Topic FromDTO(Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method dto, string webServiceBindingName)
        {
            // Returns null for a null record, so callers must check the result before using its
            // tag lists.
            if (dto == null)
                return null;

            // WebServiceId comes from the record itself, unlike FromDataTopic, which takes it as
            // an argument.
            return new Topic()
            {
                Id = dto.Id,
                Name = dto.Name,
                MethodName = dto.MethodName,
                WebServiceId = dto.WebServiceId,
                WebServiceBindingName = webServiceBindingName,
                InputTags = new List<Ops.Tag>(),
                OutputTags = new List<Ops.Tag>()
            };
        }
    }
}
