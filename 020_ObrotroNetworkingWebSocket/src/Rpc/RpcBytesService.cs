/*
 * Creates the receiver that handles incoming byte streams for a service type. The generic subclass
 * wraps a caller-supplied factory into one shape taking the connection, the accept data and the
 * accept tag. With its parameterless constructor it instead compiles such a factory from
 * TService's constructors with Reflection.Emit. GetTarget just invokes the stored factory, and the
 * compiled one builds a new TService on every call.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Obrotro.Networking.WebSocket.Rpc
{
    /// <summary>
    /// TService must be a reference type implementing IRpcBytesReceiver, so the object made by
    /// newobj can be returned as IRpcBytesReceiver.
    /// </summary>
    public sealed class RpcBytesService<TService> : RpcBytesService where TService : class, IRpcBytesReceiver
    {
        private readonly Func<RpcConnection, object, object, IRpcBytesReceiver> m_serviceInstanceFactory;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcBytesService()
        {
            // Compiled once per service object, so a type without a usable constructor throws
            // InvalidOperationException when the service is created, not when a connection
            // arrives.
            m_serviceInstanceFactory = CompileServiceInstanceFactory(typeof(TService));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcBytesService(Func<RpcConnection, IRpcBytesReceiver> serviceInstanceFactory)
        {
            // Narrower factories are adapted by ignoring arguments; with this overload acceptData
            // and acceptTag are dropped.
            m_serviceInstanceFactory = (connection, acceptData, acceptTag) => serviceInstanceFactory(connection);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcBytesService(Func<RpcConnection, object, IRpcBytesReceiver> serviceInstanceFactory)
        {
            m_serviceInstanceFactory = (connection, acceptData, acceptTag) => serviceInstanceFactory(connection, acceptData);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcBytesService(Func<RpcConnection, object, object, IRpcBytesReceiver> serviceInstanceFactory)
        {
            m_serviceInstanceFactory = serviceInstanceFactory;
        }

        public override Type ServiceType => typeof(TService);

        internal override IRpcBytesReceiver GetTarget(RpcConnection rpcConnection, object acceptData, object acceptTag)
            => m_serviceInstanceFactory(rpcConnection, acceptData, acceptTag);

        private static Func<RpcConnection, object, object, IRpcBytesReceiver> CompileServiceInstanceFactory(Type targetType)
        {
            // Owned by targetType with skipVisibility true, so the emitted code may call the
            // service's non-public constructors.
            var instanceFactoryMethod = new DynamicMethod($"{targetType.FullName}.CreateInstance",
                typeof(IRpcBytesReceiver), new [] { typeof(RpcConnection), typeof(object), typeof(object) }, targetType, true);

            var gen = instanceFactoryMethod.GetILGenerator();

            // Constructors are tried in order (RpcConnection, object, object), then
            // (RpcConnection), then parameterless, and the first found wins; a class with both a
            // connection and a parameterless constructor gets the connection.
            var constructorInfo = targetType.GetConstructor(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                null, new [] { typeof(RpcConnection), typeof(object), typeof(object) }, null);

            if (constructorInfo != null)
            {
                // Load the three arguments that are passed to the dynamic method onto the stack
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldarg_1);
                gen.Emit(OpCodes.Ldarg_2);
            }
            else
            {
                // Only argument 0 is loaded for this constructor, so accept data and tag are not
                // passed.
                constructorInfo = targetType.GetConstructor(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new [] { typeof(RpcConnection) }, null);

                if (constructorInfo != null)
                {
                    // Load the RPC connection argument that is passed to the dynamic method onto the stack
                    gen.Emit(OpCodes.Ldarg_0);
                }
                else
                {
                    // No arguments are loaded for a parameterless constructor; all three inputs
                    // are ignored.
                    constructorInfo = targetType.GetConstructor(
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                        null, Type.EmptyTypes, null);

                    if (constructorInfo == null)
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Class: '{0}' should have either a default constructor or a constructor taking an RPC Connection as parameter", targetType.FullName));
                }
            }

            // Create an instance of the service by calling its constructor
            gen.Emit(OpCodes.Newobj, constructorInfo);

            // Return the result from the delegate
            gen.Emit(OpCodes.Ret);

            // The delegate type matches the DynamicMethod's return and parameter types, which
            // CreateDelegate requires.
            return (Func<RpcConnection, object, object, IRpcBytesReceiver>)instanceFactoryMethod.CreateDelegate(typeof(Func<RpcConnection, object, object, IRpcBytesReceiver>));
        }
    }

    /// <summary>
    /// Non-generic base so services can be handled without knowing TService; the internal abstract
    /// GetTarget means only this assembly can derive from it.
    /// </summary>
    public abstract class RpcBytesService
    {
        public abstract Type ServiceType { get; }

        internal abstract IRpcBytesReceiver GetTarget(RpcConnection rpcConnection, object acceptData, object acceptTag);
    }
}
