/*
 * Describes one callable operation by its name, its reflected MethodInfo and a parameter list that
 * callers fill after construction. Two flags classify the operation from the directions of its
 * non-virtual parameters; when there are no such parameters, both flags are false.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    public class Method
    {
        public enum Direction
        {
            Input,
            Output,
            Function
        }

        public Method(string name, MethodInfo methodInfo)
        {
            Name = name;
            // Params starts empty, so IsInput and IsOutput both read false until parameters are
            // added.
            Params = new List<MethodParam>();
            CompiledMethod = methodInfo;
        }

        public MethodInfo CompiledMethod { get; private set; }
        public string Name { get; private set; }
        public List<MethodParam> Params { get; private set; }

        /// <summary>
        /// True only when every non-virtual parameter is a Result and at least one exists; the
        /// first In or Out parameter returns false at once.
        /// </summary>
        public bool IsInput
        {
            get
            {
                int resultParamCount = 0;
                
                foreach (MethodParam param in Params)
                {
                    if(param.IsVirtual)
                        continue;

                    if(param.Direction != MethodParam.ParamDirectionType.Result)
                        return false;

                    resultParamCount++;
                }

                if (resultParamCount == 0)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Mirrors IsInput but for In parameters: [In, Result marked virtual] gives true because
        /// the virtual one is skipped, while [In, Out] gives false.
        /// </summary>
        public bool IsOutput
        {
            get
            {
                int resultParamCount = 0;

                foreach (MethodParam param in Params)
                {
                    if (param.IsVirtual)
                        continue;

                    if (param.Direction != MethodParam.ParamDirectionType.In)
                        return false;

                    resultParamCount++;
                }

                if (resultParamCount == 0)
                    return false;

                return true;
            }
        }
    }
}
