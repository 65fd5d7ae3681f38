// Stands in for AutoMapper's AutoMapperConfigurationException: a map that is incomplete or missing.
using System;

namespace AutoMapper
{
    public class AutoMapperConfigurationException : Exception
    {
        public AutoMapperConfigurationException(string message)
            : base(message)
        {
        }
    }
}
