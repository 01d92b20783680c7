/*
 * An exception that carries only a message from the caller and adds no data of its own.
 */
using System;

namespace FenleLio.SecureConnect.Application.Common.Exceptions
{
    public class RecommendedNetFrameworkVersionIsNotInstalledException : Exception
    {
        public RecommendedNetFrameworkVersionIsNotInstalledException(string message) : base(message)
        {
        }
    }
}
