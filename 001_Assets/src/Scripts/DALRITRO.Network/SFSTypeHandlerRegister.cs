/*
 * Maps SFSMessage subtypes to a handler of the caller's chosen type TAction. Handlers are keyed by
 * the type's short name, so an incoming message name can be resolved with GetTypeHandler.
 */
using System;
using System.Collections.Generic;
using com.selritor.moba.data;

namespace DALRITRO.Network 
{
	public class SFSTypeHandlerRegister<TAction> {
		public class SFSTypeHandler
		{
			public Type MessageType;
			public TAction MessageProcessor;

			public SFSTypeHandler(Type messageType, TAction messageProcessor)
			{
				MessageType = messageType;
				MessageProcessor = messageProcessor;
			}
		}

		private Dictionary<string, SFSTypeHandler> m_table = new Dictionary<string, SFSTypeHandler> ();

		/// <summary>
		/// The first registration for a name wins. A later one with the same Type.Name, even from
		/// another namespace, is rejected and returns false.
		/// </summary>
		public bool RegisterTypeHandler<T>(TAction respond) where T : SFSMessage
		{
			Type type = typeof(T);
			string name = type.Name;

			SFSTypeHandler handler=null;
			if (m_table.TryGetValue (name, out handler))
				return false;
			
			handler = new SFSTypeHandler (type, respond);
			m_table.Add (name, handler);

			return true;
		}

		public bool UnregisterTypeHandlers<T>() where T : SFSMessage
		{
			Type type = typeof(T);
			string name = type.Name;

			if (m_table.ContainsKey (name)) {
				m_table.Remove (name);
				return true;
			}

			return false;
		}

		public void UnregisterAll()
		{
			m_table.Clear ();
		}
		
		
		/// <summary>
		/// Returns null for a name that has no registered handler.
		/// </summary>
		public SFSTypeHandler GetTypeHandler(string typeName)
		{
			SFSTypeHandler handler=null;
			if (m_table.TryGetValue (typeName, out handler))
				return handler;
			
			return null;
		}
    }
}
