/*
 * Holds one parameter's name, property name, data type, owning type and direction, plus flags that
 * are set after construction; Method skips IsVirtual parameters when it classifies itself.
 */
using System;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    public class MethodParam
    {
        public enum ParamDirectionType
        {
            In,
            Out,
            Result
        }

        public MethodParam(Type type, Type parentType, string name, string propertyName, ParamDirectionType direction)
        {
            Name = name;

            // A Result with no property name gets an empty string, so PropertyName is never null
            // for results, while In and Out keep a null as given.
            if (direction == ParamDirectionType.Result && propertyName == null)
                PropertyName = "";
            else
                PropertyName = propertyName;

            DataType = type;
            ParentType = parentType;
            Direction = direction;
        }

        public string Name { get; set; }
        public string PropertyName { get; private set; }
        public Type DataType { get; private set; }
        public Type ParentType { get; private set; }
        public ParamDirectionType Direction { get; private set; }
        public bool IsOptional { get; set; }
        public bool IsComplex { get; set; }
        public bool IsVirtual { get; set; }
    }
}
