// Stand-in for COM's interface casts on the host's objects, part of the stand-in for the host's
// interop assembly: on Windows COM answers a cast of a host object to an interface by the
// interface's GUID. Mono on Linux has no COM, so a host object of this stand-in derives from
// ComObject: its constructor hands back a transparent proxy that may be cast to any interface
// carrying the GUID of one that the object implements, and forwards each call to the method of
// the same name on that interface.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;

namespace EIBA.Interop.EtecHawk
{
	[ComCast]
	public abstract class ComObject : ContextBoundObject
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class ComCastAttribute : ProxyAttribute
	{
		public override MarshalByRefObject CreateInstance(Type serverType)
		{
			return (MarshalByRefObject)new ComCastProxy(serverType).GetTransparentProxy();
		}
	}

	internal sealed class ComCastProxy : RealProxy, IRemotingTypeInfo
	{
		private object _server;

		public ComCastProxy(Type serverType)
			: base(serverType)
		{
		}

		public string TypeName { get; set; }

		public bool CanCastTo(Type fromType, object o)
		{
			return fromType.IsAssignableFrom(GetProxiedType()) || FindInterface(fromType) != null;
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;

			if (msg is IConstructionCallMessage)
			{
				// Mono has no RealProxy.InitializeServerObject: the object is made here and the
				// proxy itself is the answer.
				_server = FormatterServices.GetUninitializedObject(GetProxiedType());
				GetProxiedType().GetConstructor(Type.EmptyTypes).Invoke(_server, null);
				ConstructorInfo response = typeof(IMessage).Assembly
					.GetType("System.Runtime.Remoting.Messaging.ConstructionResponse")
					.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
						new Type[] { typeof(object), typeof(LogicalCallContext), typeof(IMethodCallMessage) }, null);
				return (IMessage)response.Invoke(new object[] { GetTransparentProxy(), null, call });
			}

			MethodBase method = call.MethodBase;
			if (!method.DeclaringType.IsAssignableFrom(GetProxiedType()))
			{
				method = FindInterface(method.DeclaringType).GetMethod(method.Name);
			}

			object[] args = call.Args;
			try
			{
				object result = method.Invoke(_server, args);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException exc)
			{
				return new ReturnMessage(exc.InnerException, call);
			}
		}

		private Type FindInterface(Type other)
		{
			if (!other.IsInterface)
			{
				return null;
			}
			return Array.Find(GetProxiedType().GetInterfaces(), candidate => candidate.GUID == other.GUID);
		}
	}
}
