/*
 * An AlgorithmProblemException that carries no specific data: two constructors pass 0 as the base
 * value, one passes only a message, and the construction-code override returns an empty string.
 */
using System;

namespace GalmeRel.Shapes2
{
    public class UnknownAlgorithmProblemException : AlgorithmProblemException
    {
        public UnknownAlgorithmProblemException() : base(0f)
        {
            
        }

        public UnknownAlgorithmProblemException(Exception exception) : base(0f, exception)
        {
            
        }

        public UnknownAlgorithmProblemException(string message)
            : base(message)
        {
        }

        protected override string MakeEntitiesConstructionCodeImpl()
        {
            return string.Empty;
        }
    }
}
