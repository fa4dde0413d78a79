/*
 * A service provider that returns null for every requested service type, shared through Instance.
 */
using System;

namespace SydaRel.API.ComponentModel
{
    public class SydaRelServiceProvider : IServiceProvider
    {
        public object GetService(Type serviceType)
        {
            return null;
        }

        public static readonly SydaRelServiceProvider Instance = new SydaRelServiceProvider();
    }
}
