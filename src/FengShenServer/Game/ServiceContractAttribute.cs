/*
 * Attribute naming a service class; MessageDispatcher.Register requires it and uses the name as
 * the key that ties the instance to its operations.
 */
using System;

namespace FengShenServer.Game
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ServiceContractAttribute : Attribute
    {
        #region private member
        private string serviceName;
        #endregion

        #region property

        /// <summary>
        /// Set only by the constructor and must be unique across registered services.
        /// </summary>
        public string ServiceName
        {
            get { return serviceName; }
        }

        #endregion

        #region Constructor

        public ServiceContractAttribute(string name)
        {
            serviceName = name;
        }

        #endregion
    }

}
