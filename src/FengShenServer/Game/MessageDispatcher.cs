/*
 * Routes incoming binary messages to methods of registered service objects. Register takes an
 * object whose class carries ServiceContractAttribute, stores it under its service name, and files
 * each public method marked with OperationContractAttribute under an int id, with requests and
 * callbacks in separate tables; working out the id also caches a delegate for the method. Dispatch
 * reads the id from the start of a message, finds the request method and its service, and decodes
 * each argument with GetParameter in declaration order. It then sets the shared OperationContext
 * session and calls the cached delegate, so services must be registered before their messages
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using System.Collections;

namespace FengShenServer.Game
{
    public static class MessageDispatcher
    {
        #region Constructor

        /// <summary>
        /// Dictionary does not support a write alongside other access and no lock is taken here, so
        /// Register calls need to finish before Dispatch runs on other threads.
        /// </summary>
        static MessageDispatcher()
        {
            _services = new Dictionary<string, object>();
            _request = new Dictionary<int, InvokeInfo>();
            _response = new Dictionary<int, InvokeInfo>();
        }

        #endregion

        #region private member

        /// <summary>
        /// Pairs a marked method with the service name it was registered under; Dispatch uses the
        /// name to find the instance in _services.
        /// </summary>
        internal class InvokeInfo
        {
            internal MethodInfo method;
            internal string serviceName;

            internal InvokeInfo(string service, MethodInfo m)
            {
                serviceName = service;
                method = m;
            }
        }

        /// <summary>
        /// Service name to registered instance, looked up by Dispatch through
        /// InvokeInfo.serviceName.
        /// </summary>
        static Dictionary<string, object> _services;
        /// <summary>
        /// Operation id to method, for methods not marked IsCallback; Dispatch looks ids up only
        /// here.
        /// </summary>
        static Dictionary<int, InvokeInfo> _request;
        /// <summary>
        /// Operation id to method, for methods marked IsCallback.
        /// </summary>
        static Dictionary<int, InvokeInfo> _response;

        #endregion

        #region public method

        public static void Register(Object service)
        {
            Type t = service.GetType();
            // Only an attribute declared on the object's own class counts, not one on a base
            // class.
            if (!t.IsDefined(typeof(ServiceContractAttribute), false))
                throw new ArgumentException("Invalid Service");

            object[] obj = t.GetCustomAttributes(typeof(ServiceContractAttribute), false);
            ServiceContractAttribute sca = obj[0] as ServiceContractAttribute;
            // Add throws ArgumentException if another service already used this name.
            _services.Add(sca.ServiceName, service);

            // GetMethods returns public methods including inherited ones, so a marked public
            // base-class method is registered too.
            MethodInfo[] ms = t.GetMethods();

            foreach (MethodInfo m in ms)
            {
                if (!m.IsDefined(typeof(OperationContractAttribute), false))
                    continue;

                obj = m.GetCustomAttributes(typeof(OperationContractAttribute), false);

                OperationContractAttribute opca = obj[0] as OperationContractAttribute;

                // Besides returning the id, this caches a delegate for m in QuickMethodReflection,
                // which Dispatch later fetches; a signature that does not fit VaryAction makes
                // delegate creation throw here.
                int HashCode = opca.GetHashCode(service, m);

                if (!opca.IsCallback)
                {
                    // Add throws on an id already present in the table, from this or any earlier
                    // service.
                    _request.Add(HashCode, new InvokeInfo(sca.ServiceName, m));
                }
                else
                {
                    _response.Add(HashCode, new InvokeInfo(sca.ServiceName, m));
                }
            }
        }

        /// <summary>
        /// Decodes one value of type t from reader, recursing for array elements and object fields;
        /// the sender must write values in exactly the order this reads them.
        /// </summary>
        static object GetParameter(Type t, BinaryReader reader)
        {
            if (t == typeof(bool))
                return reader.ReadBoolean();
            else if (t == typeof(byte))
                return reader.ReadByte();
            else if (t == typeof(char))
                return reader.ReadChar();
            else if (t == typeof(short))
                return reader.ReadInt16();
            else if (t == typeof(int))
                return reader.ReadInt32();
            else if (t == typeof(long))
                return reader.ReadInt64();
            else if (t == typeof(ushort))
                return reader.ReadUInt16();
            else if (t == typeof(uint))
                return reader.ReadUInt32();
            else if (t == typeof(ulong))
                return reader.ReadUInt64();
            else if (t == typeof(float))
                return reader.ReadSingle();
            else if (t == typeof(double))
                return reader.ReadDouble();
            else if (t == typeof(string))
                return reader.ReadString();
            else if (t.IsEnum)
            {
                // Enums are sent as the StableHash of the member's name, not its numeric value, so
                // renaming a member changes what is sent; an int that matches no field throws.
                int name = reader.ReadInt32();
                FieldInfo[] fs = t.GetFields();
                foreach (FieldInfo fi in fs)
                {
                    if (name == OperationContractAttribute.StableHash(fi.Name))
                        return Enum.Parse(t, fi.Name);
                }

                throw new ArgumentOutOfRangeException();
            }
            else if (t.IsArray)
            {
                int count = reader.ReadInt32();
                // Bounds count by the bytes left in the message before allocating. Example: a
                // 20-byte message read up to position 8 leaves 12, so a count of 13 throws.
                long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
                if (count < 0 || count > remaining)
                    throw new ArgumentOutOfRangeException();

                Array array = Array.CreateInstance(t.GetElementType(), count);
                for (int i = 0; i < count; i++)
                {
                    // Each element is decoded by the same rules as a lone value of the element
                    // type.
                    array.SetValue(GetParameter(t.GetElementType(), reader), i);
                }

                return array;
            }
            else if (t.IsClass || t.IsValueType)
            {
                int count = 1;
                // Classes need a public parameterless constructor here; value types always have
                // one.
                object ret = Activator.CreateInstance(t);
                if (t.IsAssignableFrom(typeof(IList)))
                {
                    count = reader.ReadInt32();
                }

                for (int i = 0; i < count; i++)
                {
                    FieldInfo[] fs = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
                    foreach (FieldInfo fi in fs)
                    {
                        if (t.IsAssignableFrom(typeof(IList)))
                        {
                            fi.SetValue((ret as IList)[i], GetParameter(fi.FieldType, reader));
                        }
                        else
                        {
                            // Fields are filled one after another from the stream, recursing for
                            // nested types.
                            fi.SetValue(ret, GetParameter(fi.FieldType, reader));
                        }
                    }
                }

                return ret;
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Returns false when the id is unknown, the service is missing, or anything throws,
        /// whether in argument decoding or in the handler itself; returns true only after the
        /// handler returns.
        /// </summary>
        public static bool Dispatch(int session, byte[] message)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(message))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // The first four bytes, read little-endian by BinaryReader, are the
                        // operation id.
                        int name = reader.ReadInt32();

                        InvokeInfo inv;
                        if (!_request.TryGetValue(name, out inv)) return false;

                        object o;
                        if (!_services.TryGetValue(inv.serviceName, out o)) return false;

                        // Called without state, so it only fetches the delegate that Register
                        // cached; a method not cached there throws ArgumentException, which is
                        // caught below.
                        VaryAction va = QuickMethodReflection.Invoke<VaryAction>(o, inv.method);
                        ParameterInfo[] ps = inv.method.GetParameters();

                        object[] list = new object[ps.Length];
                        for (int i = 0; i < ps.Length; i++)
                        {
                            ParameterInfo pi = ps[i];
                            // Bytes left after the last parameter are ignored.
                            list[i] = GetParameter(pi.ParameterType, reader);
                        }

                        // Sets the one shared context instance, so the handler reads its caller's
                        // session through OperationContext.Current during this call.
                        OperationContext.Current.Session = session;
                        va(list);
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors go to the console and become a false return; the caller never sees the
                // exception.
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
                return false;
            }
        }
        #endregion
    }
}
