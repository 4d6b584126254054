/*
 * Converts method descriptions, their parameters, parameter values and call results between the
 * Web API model classes and the IPC contract classes, in both directions. The model side holds
 * access and direction as lowercase strings, and the contract side holds them as enums. Both
 * directions match these with exact, case-sensitive switches and throw InvalidOperationException
 * on any unrecognised value. Every single-item overload returns null for null input. The list
 * overloads convert each element through the matching single-item overload, so element order is
 * kept.
 */
using System.Collections.Generic;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Models = Alrenex.Talvivex.Connector.SOAP.WebApi.Models;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Common
{
    public class MethodConverter
    {
        /// <summary>
        /// Builds a new contract Method field by field from a model Method. One bad access or
        /// parameter direction throws, so no partly filled result is ever returned.
        /// </summary>
        public static Method ModelToContract(Models.Method m)
        {
            if (null == m)
            {
                return null;
            }

            Method c = new Method();

            c.Id = m.id;
            c.Name = m.name;
            c.MethodName = m.methodName;

            // When access is null, this step is skipped and Direction keeps the starting value of
            // a new Method. Any other string besides the exact lowercase "input", "output" or
            // "function" throws, so "Input" fails.
            if (null != m.access)
            {
                switch (m.access)
                {
                    case "input":
                        c.Direction = Method.DirectionType.Input;
                        break;
                    case "output":
                        c.Direction = Method.DirectionType.Output;
                        break;
                    case "function":
                        c.Direction = Method.DirectionType.Function;
                        break;
                    default:
                        throw new System.InvalidOperationException("Invalid method access value.");
                }
            }

            // A null methodParams leaves Params unassigned rather than empty. A non-null list,
            // even an empty one, gets a fresh list with one entry per model parameter, in the same
            // order.
            if (null != m.methodParams)
            {
                c.Params = new List<MethodParam>();

                foreach (Models.MethodParam p in m.methodParams)
                {
                    MethodParam cp = new MethodParam();
                    cp.Name = p.name;
                    cp.PropertyName = p.propertyName;
                    cp.TypeName = p.typeName;

                    // Unlike access, direction has no null guard: a null or unrecognised direction
                    // reaches default and throws, which ends the whole conversion.
                    switch (p.direction)
                    {
                        case "in":
                            cp.Direction = MethodParam.DirectionType.In;
                            break;
                        case "out":
                            cp.Direction = MethodParam.DirectionType.Out;
                            break;
                        case "result":
                            cp.Direction = MethodParam.DirectionType.Result;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid method parameter direction value");
                    }

                    cp.IsOptional = p.isOptional;
                    cp.IsComplex = p.isComplex;
                    cp.IsVirtual = p.isVirtual;
                    c.Params.Add(cp);
                }
            }

            c.WebServiceId = m.webServiceId;

            return c;
        }

        /// <summary>
        /// Returns null for a null list. Otherwise it produces one result per element in order, and
        /// a null element becomes a null entry because the single-item overload returns null for
        /// it.
        /// </summary>
        public static List<Method> ModelToContract(List<Models.Method> methods)
        {
            if (methods == null)
            {
                return null;
            }

            List<Method> list = new List<Method>();

            foreach (Models.Method method in methods)
            {
                list.Add(ModelToContract(method));
            }

            return list;
        }

        public static Models.Method ContractToModel(Method c)
        {
            if (null == c)
            {
                return null;
            }

            Models.Method m = new Models.Method();

            m.id = c.Id;
            m.name = c.Name;
            // MethodName falls back to Name, so a contract with Name "GetOrder" and a null
            // MethodName gives methodName "GetOrder". The reverse conversion copies methodName
            // without any fallback.
            m.methodName = c.MethodName ?? c.Name;

            // Any Direction value outside the three named members throws. The only way out of this
            // switch without an exception is one of these three exact strings.
            switch (c.Direction)
            {
                case Method.DirectionType.Input:
                    m.access = "input";
                    break;
                case Method.DirectionType.Output:
                    m.access = "output";
                    break;
                case Method.DirectionType.Function:
                    m.access = "function";
                    break;
                default:
                    throw new System.InvalidOperationException("Invalid method access value.");
            }

            // As in the reverse direction, a null Params leaves methodParams unassigned instead of
            // creating an empty list.
            if (null != c.Params)
            {
                m.methodParams = new List<Models.MethodParam>();

                foreach (MethodParam p in c.Params)
                {
                    Models.MethodParam mp = new Models.MethodParam();
                    mp.name = p.Name;
                    mp.propertyName = p.PropertyName;
                    mp.typeName = p.TypeName;

                    // Each enum member maps back to the same lowercase string that ModelToContract
                    // accepts, so a parameter direction survives a round trip unchanged.
                    switch (p.Direction)
                    {
                        case MethodParam.DirectionType.In:
                            mp.direction = "in";
                            break;
                        case MethodParam.DirectionType.Out:
                            mp.direction = "out";
                            break;
                        case MethodParam.DirectionType.Result:
                            mp.direction = "result";
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid method parameter direction value.");
                    }

                    mp.isOptional = p.IsOptional;
                    mp.isComplex = p.IsComplex;
                    mp.isVirtual = p.IsVirtual;
                    m.methodParams.Add(mp);
                }
            }

            m.webServiceId = c.WebServiceId;

            return m;
        }

        /// <summary>
        /// Null gives null, and a null element gives a null entry. An element whose Direction is
        /// invalid throws, and that aborts the whole list.
        /// </summary>
        public static List<Models.Method> ContractToModel(List<Method> methods)
        {
            if (methods == null)
            {
                return null;
            }

            List<Models.Method> list = new List<Models.Method>();

            foreach (Method method in methods)
            {
                list.Add(ContractToModel(method));
            }

            return list;
        }

        /// <summary>
        /// Copies Id, PropertyName and Value without validation. Its reverse overload copies the
        /// same three fields, so they survive a round trip unchanged.
        /// </summary>
        public static MethodParamValue ModelToContract(Models.MethodParamValue m)
        {
            if (null == m)
            {
                return null;
            }

            MethodParamValue c = new MethodParamValue();
            c.Id = m.Id;
            c.PropertyName = m.PropertyName;
            c.Value = m.Value;

            return c;
        }

        /// <summary>
        /// Null gives null. Otherwise each value is copied in input order, and null entries stay
        /// null.
        /// </summary>
        public static List<MethodParamValue> ModelToContract(List<Models.MethodParamValue> inputValues)
        {
            if (inputValues == null)
            {
                return null;
            }

            List<MethodParamValue> list = new List<MethodParamValue>();

            foreach (Models.MethodParamValue p in inputValues)
            {
                list.Add(ModelToContract(p));
            }

            return list;
        }

        /// <summary>
        /// Mirror of the model-to-contract value overload, copying the same three fields back.
        /// </summary>
        public static Models.MethodParamValue ContractToModel(MethodParamValue v)
        {
            if (null == v)
            {
                return null;
            }

            Models.MethodParamValue m = new Models.MethodParamValue();

            m.Id = v.Id;
            m.PropertyName = v.PropertyName;
            m.Value = v.Value;

            return m;
        }

        public static List<Models.MethodParamValue> ContractToModel(List<MethodParamValue> inputValues)
        {
            if (inputValues == null)
            {
                return null;
            }

            List<Models.MethodParamValue> list = new List<Models.MethodParamValue>();

            foreach (MethodParamValue p in inputValues)
            {
                list.Add(ContractToModel(p));
            }

            return list;
        }

        /// <summary>
        /// ResultCode and ResultMessage pass through unchanged. OutputValues goes through the list
        /// overload, so a null list stays null.
        /// </summary>
        public static Models.MethodCallResult ContractToModel(MethodCallResult c)
        {
            if (null == c)
            {
                return null;
            }

            Models.MethodCallResult m = new Models.MethodCallResult();
            m.ResultCode = c.ResultCode;
            m.ResultMessage = c.ResultMessage;
            m.OutputValues = ContractToModel(c.OutputValues);

            return m;
        }
    }
}
